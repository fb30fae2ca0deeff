// Cloud saves (CloudSaves) against the server stand-in, as a player meets them: a guest's hero brought
// into a new account goes up at sign-in, a later save follows by itself, another computer signing in
// gets the hero back, and a save made over a copy that another computer has moved on from is answered
// with the conflict and kept. The other computer's writes are plain HTTP (Remote, in ChatTests.cs).
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Realm.Tests
{
    public class CloudTests : IClassFixture<ServerStandIn>
    {
        readonly ServerStandIn server;
        public CloudTests(ServerStandIn server) { this.server = server; }

        static readonly Dictionary<string, object> Slot0 = new Dictionary<string, object> { { "cls", "slot0" } };
        static object OnServer(Remote pc) => pc.Post("/api/r3d/char/get", Slot0);
        static int Rev(Remote pc) => (int)MiniJson.N(OnServer(pc), "rev");
        static int Gold(Remote pc) => JsonUtility.FromJson<SaveData>(MiniJson.S(OnServer(pc), "save")).gold;

        void Computer()
        {
            Game.Start();
            PlayerPrefs.SetString("realm.net.url", server.Start());
            RealmNet.Enabled = true;
            AccountTests.ToLoginCard();
        }

        static void Play(int gold)
        {
            RealmGame.Instance.StartGame(ClassDef.Get(HeroClass.SandKnight), RealmSave.LoadSlot(0), 0, "Zayed");
            Game.Steps(2);
            Hero.Instance.gold = gold;
            RealmGame.SaveSoon();
        }

        [Fact]
        public void HeroesGoUpFollowEachSaveComeBackElsewhereAndAStaleSaveIsKept()
        {
            Computer();
            Accounts.PlayAsGuest();
            Play(700);
            RealmGame.Instance.LeaveGame(true);
            Assert.Null(Accounts.Create("Zayed_C", "zayed@example.com", "password1", "password1", true, true));   // bring the guest's heroes
            using var other = new Remote(server.Url, "Zayed_C");
            Assert.True(Game.Until(() => !CloudSaves.Syncing && Rev(other) == 1), CloudSaves.Note);
            Assert.Equal(700, Gold(other));
            Play(900);
            Assert.True(Game.Until(() => Rev(other) == 2), CloudSaves.Note);
            Assert.Equal(900, Gold(other));

            // Another computer, which has never seen the account: the hero comes down with the sign-in. (The
            // first is left as it is: leaving would save again, and this process would carry that upload over.)
            Computer();
            AccountTests.Type(AccountTests.InUser, "Zayed_C");
            AccountTests.Type(AccountTests.InPass, "password1\n");   // Enter: the card asks the server first
            Assert.True(Game.Until(() => RealmGame.Current == RealmGame.State.ChooseClass));
            Assert.True(Game.Until(() => RealmOnline.Token != null && !CloudSaves.Syncing && RealmSave.Exists(0)), CloudSaves.Note);
            Assert.Equal(900, RealmSave.LoadSlot(0).gold);

            // The first computer saves again meanwhile; this one's next save is over a stale copy.
            var first = JsonUtility.ToJson(new SaveData { heroClass = HeroClass.SandKnight, heroName = "Zayed", gold = 1000 });
            Assert.Equal(3.0, MiniJson.N(other.Post("/api/r3d/char/put", new Dictionary<string, object> { { "cls", "slot0" }, { "base", 2 }, { "save", first } }), "rev"));
            Play(1200);
            Assert.True(Game.Until(() => RealmGame.Toasts.Exists(t => t.text == "This hero was also saved on another PC; this session's progress is kept.")), CloudSaves.Note);
            Assert.Equal((4, 1200), (Rev(other), Gold(other)));

            // The account also holds an old per-class save; a hero deleted here doesn't come back from it at the next sync.
            other.Post("/api/r3d/char/put", new Dictionary<string, object> { { "cls", "SandKnight" }, { "base", 0 }, { "save", first } });
            RealmGame.Instance.LeaveGame(false);
            RealmSave.Delete(0);
            Assert.True(Game.Until(() => Rev(other) == 0));
            CloudSaves.Sync();
            Assert.True(Game.Until(() => !CloudSaves.Syncing), CloudSaves.Note);
            Assert.False(RealmSave.Exists(0));
            RealmGame.Instance.LeaveGame(true);
            Assert.Empty(Game.Errors);
        }
    }
}
