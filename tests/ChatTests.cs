// The online jobs of the chat window (RealmHUD.Chat and RealmHUD.Services) and the riddle window, signed in with online play
// on against the server stand-in: world chat, whispers, friends, block and mute, the Qowm, reports and
// support tickets, the riddle of the hour. Clicks go to the controls' GUI positions at s = 1 on the
// stand-in's 1920x1080 screen, worked out from the HUD's layout code; the chat window stands where a
// new player has it (540x360 at x 24, y 590). Other players are other computers: plain HTTP clients.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using UnityEngine;
using Xunit;
using static Realm.Tests.Game;

namespace Realm.Tests
{
    /// <summary>Another player, on another computer: signed in to the stand-in, posting as them.</summary>
    internal sealed class Remote : IDisposable
    {
        readonly HttpClient http = new HttpClient();
        readonly string url;
        public readonly string User;

        public Remote(string url, string user)
        {
            this.url = url; User = user.ToLowerInvariant();
            http.DefaultRequestHeaders.Add("Authorization", "Bearer " + MiniJson.S(Post("/api/r3d/auth", new Dictionary<string, object> { { "user", user }, { "pass", "password1" } }), "token"));
        }

        public object Post(string path, Dictionary<string, object> body) =>
            MiniJson.Parse(http.PostAsync(url + path, new StringContent(MiniJson.Write(body), Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result);

        public void Mail(string to, string kind) =>
            Post("/api/mail/send", new Dictionary<string, object> { { "to", to }, { "from", User }, { "name", User }, { "kind", kind }, { "data", new Dictionary<string, object>() } });
        public List<object> TakeMail() => Post("/api/mail/take", new Dictionary<string, object> { { "user", User } }) as List<object>;
        public void Here() => Post("/api/presence", new Dictionary<string, object> { { "user", User }, { "name", User }, { "where", "realm" }, { "since", 0 } });
        public void Say(string text) => Post("/api/realm/chat", new Dictionary<string, object> { { "user", User }, { "name", User }, { "text", text }, { "ch", "world" } });

        public void Dispose() => http.Dispose();
    }

    public class ChatTests : IDisposable
    {
        // A server of its own for each test, so nobody from another test is still online in it.
        readonly ServerStandIn server = new ServerStandIn();
        public void Dispose() => server.Dispose();

        // The window: a strip of six tabs at y 624..652 from x 37, 85.67 each; the body (34, 658, 520, 248);
        // the input row at y 910..940.
        static void Tab(int i) => Click(37 + 85.67f * (i + 0.5f), 638);
        static void Click(float x, float y) => AccountTests.Click(new Vector2(x, y));
        static void Type(float x, float y, string text) => AccountTests.Type(new Vector2(x, y), text);
        static void Say(string text) { Type(294, 925, text + "\n"); Game.Steps(2); }
        static string Note => (string)AccountTests.Hud("chatNote");

        /// <summary>A new account signed in to the server and its first hero in the world, tour closed.</summary>
        Hero SignedIn(string user)
        {
            Game.Start();
            PlayerPrefs.SetString("realm.net.url", server.Start());
            RealmNet.Enabled = true;
            AccountTests.ToLoginCard();             // as a new start has the HUD
            Assert.Null(Accounts.Create(user, user + "@example.com", "password1", "password1", true, false));
            Assert.True(Until(() => RealmOnline.Token != null), RealmOnline.Status);
            RealmGame.Instance.StartGame(ClassDef.Get(HeroClass.SandKnight), null, 0, "Tester", null);
            Game.Steps(3);
            Game.EndTour();
            return Hero.Instance;
        }

        /// <summary>The People tab's rows: friends first, then everyone else online but you.</summary>
        static float PeopleRow(string user)
        {
            var rows = Social.Friends.ToList();
            rows.AddRange(RealmNet.Online.Where(p => !Social.IsFriend(p.user) && p.user != RealmNet.Me).Select(p => p.user));
            Assert.Contains(user, rows);
            return 658 + 30 * rows.IndexOf(user) + 15;
        }
        // The row's buttons, and those of the panel that More opens (at y 870..896).
        const float AddFriend = 383, Mute = 445, More = 507;
        const float QowmInvite = 102.75f, Block = 230.25f, Report = 357.75f, PanelY = 883;

        [Fact]
        public void WorldChatComesBackWithWhoIsOnlineAndTheMask()
        {
            SignedIn("Layla_W");
            Say("salaam, damn sand");
            Assert.True(Until(() => RealmNet.World.Exists(l => l.mine && l.text == "salaam, damn sand")), RealmNet.Status);
            Assert.True(Until(() => RealmNet.Online.Exists(p => p.user == "layla_w")), RealmNet.Status);
            Assert.Contains(RealmNet.Online, p => p.user == "echo");
            Assert.Equal("salaam, d*** sand", RealmSupport.Mask("salaam, damn sand"));
            RealmSettings.ProfanityFilter = false;
            Assert.Equal("salaam, damn sand", RealmSupport.Mask("salaam, damn sand"));
            RealmSettings.ProfanityFilter = true;

            Click(489, 607);                        // Go offline
            Assert.False(RealmNet.Enabled);
            using (var other = new Remote(server.Url, "Badr_W")) other.Say("anyone there?");
            Game.Steps(200);
            Assert.False(RealmNet.Connected);
            Assert.DoesNotContain(RealmNet.World, l => l.text == "anyone there?");
            Click(489, 607);                        // Go online
            Assert.True(Until(() => RealmNet.World.Exists(l => l.user == "badr_w" && l.text == "anyone there?")), RealmNet.Status);
            Assert.True(RealmNet.Connected);
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void AWhisperToEchoIsAnsweredAndTheThreadKeepsItsHistory()
        {
            SignedIn("Omar_W");
            Tab(2);
            Type(133, 671, "echo");                 // To:
            Click(122, 697);                        // Open
            Say("marhaba");
            Assert.True(Until(() => RealmNet.Threads.TryGetValue("echo", out var t) && t.lines.Exists(l => !l.mine && l.text == "marhaba")), RealmNet.Status);

            // Signed in again later, the conversation is read back from the server.
            RealmGame.Instance.LeaveGame(true);
            Game.Steps(2);
            Assert.Null(Accounts.SignIn("Omar_W", "password1"));
            Assert.True(Until(() => RealmOnline.Token != null), RealmOnline.Status);
            RealmGame.Instance.StartGame(ClassDef.Get(HeroClass.SandKnight), RealmSave.LoadSlot(0), 0);
            Game.Steps(3);
            Assert.True(Until(() => RealmNet.Threads.ContainsKey("echo")), RealmNet.Status);
            Click(122, 733);                        // the first conversation in the list
            var th = RealmNet.Threads["echo"];
            Assert.True(Until(() => th.loaded && th.lines.Count == 2));
            Assert.Equal(new[] { true, false }, th.lines.Select(l => l.mine));
            Assert.All(th.lines, l => Assert.Equal("marhaba", l.text));
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void FriendsAreMadeAnsweredMutedAndBlocked()
        {
            SignedIn("Noura_F");
            using var salem = new Remote(server.Url, "Salem_F");
            using var hind = new Remote(server.Url, "Hind_F");
            Tab(4);
            Assert.True(Until(() => RealmNet.Online.Exists(p => p.user == "echo")));
            Click(AddFriend, PeopleRow("echo"));
            Assert.True(Until(() => Social.IsFriend("echo")), Note);

            // Requests from others wait in the inbox with Accept and Decline.
            salem.Mail("noura_f", "friend_req");
            hind.Mail("noura_f", "friend_req");
            Assert.True(Until(() => Social.Inbox.Count(i => i.kind == "friend_req") == 2));
            Tab(3);
            Assert.Equal("hind_f", Social.Inbox[0].from);
            Click(499, 678);                        // Decline Hind (the newest, at the top)
            Click(427, 718);                        // Accept Salem
            Assert.True(Social.Inbox.All(i => i.done));
            Assert.True(Social.IsFriend("salem_f"));
            Assert.False(Social.IsFriend("hind_f"));
            var salemMail = new List<object>();
            Assert.True(Until(() => { salemMail.AddRange(salem.TakeMail()); return salemMail.Exists(m => MiniJson.S(m, "kind") == "friend_ok" && MiniJson.S(m, "from") == "noura_f"); }));

            // Muted, Salem's world lines stay out of the feed; blocked, Hind is off the list and her mail is dropped.
            hind.Here();
            Tab(4);
            Assert.True(Until(() => RealmNet.Online.Exists(p => p.user == "hind_f")));
            Click(Mute, PeopleRow("salem_f"));
            Assert.True(Social.IsMuted("salem_f"));
            Click(More, PeopleRow("hind_f"));
            Click(Block, PanelY);
            Assert.True(Social.IsBlocked("hind_f"));
            salem.Say("hello?");
            hind.Mail("noura_f", "friend_req");
            salem.Mail("noura_f", "note");
            hind.Here();
            salem.Here();
            Tab(0);
            Say("quiet here");
            Assert.True(Until(() => RealmNet.World.Exists(l => l.mine && l.text == "quiet here") && Social.Inbox.Any(i => i.kind == "note" && i.from == "salem_f")
                && RealmNet.Online.Exists(p => p.user == "salem_f")));
            Assert.DoesNotContain(RealmNet.World, l => l.user == "salem_f");
            Assert.DoesNotContain(Social.Inbox, i => i.from == "hind_f" && !i.done);
            Assert.DoesNotContain(RealmNet.Online, p => p.user == "hind_f");
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void AQowmIsFoundedJoinedByEchoTalksAndIsLeft()
        {
            SignedIn("Farah_Q");
            Tab(1);
            Click(294, 760);                        // Found a Qowm
            Assert.Equal("farah_q", Social.MyQowm?.leader);
            Tab(4);
            Assert.True(Until(() => RealmNet.Online.Exists(p => p.user == "echo")));
            Click(More, PeopleRow("echo"));
            Click(QowmInvite, PanelY);
            Assert.True(Until(() => Social.MyQowm.members.Contains("echo")), Note);
            Assert.Contains(RealmNet.QowmChat, l => l.text == "Echo joined the Qowm.");
            Tab(1);
            Say("ready for the dungeon");
            Assert.True(Until(() => RealmNet.QowmChat.Exists(l => l.user == "echo" && l.text == "ready for the dungeon")));
            Click(524, 667);                        // Leave
            Assert.Null(Social.MyQowm);
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void AReportGetsAReferenceAndATicketIsOpenedListedAndAnswered()
        {
            SignedIn("Huda_S");
            Tab(4);
            Assert.True(Until(() => RealmNet.Online.Exists(p => p.user == "echo")));
            Click(More, PeopleRow("echo"));
            Click(Report, PanelY);
            Click(294, 778);                        // Reason: the next one
            Type(294, 823, "rude in the souq");
            Click(166.5f, 869);                     // Send report
            Assert.True(Until(() => Note != null && Note.Contains("R-")), Note);

            Tab(5);
            Click(138, 692);                        // category: bug
            Type(403, 692, "Lost my falcon");
            Type(294, 735, "It flew off in Al Ain.");
            Click(294, 779);                        // Send to support
            Assert.True(Until(() => RealmSupport.Tickets.Exists(t => t.subject == "Lost my falcon")), Note + " " + RealmSupport.TicketsNote);
            Assert.Equal("bug", RealmSupport.Tickets[0].category);
            Click(294, 832);                        // open it
            Type(257, 888, "It is grey with a gold hood.");
            Click(520, 888);                        // Send
            Assert.True(Until(() => RealmSupport.Tickets[0].messages.Count == 2), Note);
            Assert.Equal("It is grey with a gold hood.", RealmSupport.Tickets[0].messages[1].text);
            Assert.Empty(Game.Errors);
        }

        static readonly Dictionary<string, string> Answers = new Dictionary<string, string>
        {
            { "keys", "a piano" }, { "leave behind", "footsteps" }, { "neck", "a bottle" }, { "wetter", "a towel" },
            { "wings", "a cloud" }, { "one eye", "a needle" }, { "lungs", "fire" }, { "bed", "a river" },
        };

        [Fact]
        public void TheRiddleOfTheHourIsAskedAnsweredAndPaid()
        {
            var h = SignedIn("Rashid_R");
            Assert.True(Until(() => Riddle.Active), RealmOnline.Status);
            Click(1597, 245);                       // the riddle button, under the wardrobe
            // The answer box sits under the question, at the window's x 670 and y 395 + its height.
            float y = 395 + UIKit.Style(19, Color.white, TextAnchor.UpperLeft, UIKit.Face.Display, true)
                .CalcHeight(new GUIContent("“" + Riddle.Question + "”"), 580) + 52 + 20;
            Type(880, y, "a camel\n");
            Assert.True(Until(() => Riddle.Note != null), RealmOnline.Status);
            Assert.Equal("Not quite. Try again.", Riddle.Note);
            int gold = h.gold;
            Type(880, y, Answers.First(a => Riddle.Question.Contains(a.Key)).Value + "\n");
            Assert.True(Until(() => Riddle.Solved), Riddle.Note);
            Assert.Equal(gold + 250000, h.gold);
            Assert.Empty(Game.Errors);
        }
    }
}
