// Staff tools: a server role (the stand-in's --admin) and the admin chat tab (RealmHUD.DrawAdminChat):
// mute, kick, ban, gifts by mail, notices, the world boss; the owner tools it unlocks; and the admin
// key on this PC, refused and locked after three misses (no key is made: none is known). Clicks go to
// the controls' GUI positions at s = 1 on the stand-in's 1920x1080 screen, worked out from the HUD's
// layout code; the chat window stands where a new player has it (540x360 at x 24, y 590).
using System;
using System.Net.Http;
using System.Text;
using UnityEngine;
using Xunit;

namespace Realm.Tests
{
    public class StaffTests : IClassFixture<ServerStandIn>
    {
        readonly ServerStandIn server;
        public StaffTests(ServerStandIn server) { this.server = server; }
        string Url => server.Start("--admin", "zayed_a");

        static bool Until(Func<bool> done) => WorldOnlineTests.Until(done);
        static void Click(float x, float y) => AccountTests.Click(new Vector2(x, y));
        static void Type(float x, float y, string text) => AccountTests.Type(new Vector2(x, y), text);
        static void Say(string text) { Type(294, 925, text + "\n\n"); Game.Steps(2); }
        static bool Said(string text) => RealmNet.World.Exists(l => l.ch == "system" && l.text == text);

        // The admin chat tab (the 7th of the strip at y 638) and, in its body from (34, 658): the player
        // box, the Moderate row (Mute, Unmute, Kick, Ban, Unban, 100.4 wide), the amount and Give gold.
        const float ModerateY = 793;
        static void AdminTab() => Click(37 + 514f / 7 * 6.5f, 638);
        static void Target(string who) => Type(285, 715, who);

        [Fact]
        public void StaffToolsFromTheAdminChatTab()
        {
            var h = WorldOnlineTests.SignedIn(Url, "Zayed_A");
            Assert.Equal("admin", Admin.Role);
            Assert.Equal("Signed in as admin", AccountTests.Hud("bannerTitle"));
            using var other = new Peer(server.Url, "Rashid_X", "SandKnight", h.transform.position + new Vector3(4, 0, 0));
            other.Wait("hello");
            AdminTab();
            Target("rashid_x");
            Click(34 + 50.2f, ModerateY);                // Mute
            Assert.True(Until(() => Said("rashid_x is muted.")));
            using (var http = new HttpClient())
            {
                http.DefaultRequestHeaders.Add("Authorization", "Bearer " + other.Token);
                var said = http.PostAsync(server.Url + "/api/realm/chat", new StringContent("{\"user\":\"rashid_x\",\"text\":\"hello\",\"ch\":\"world\"}", Encoding.UTF8, "application/json")).Result;
                Assert.Equal(403, (int)said.StatusCode);
            }
            Click(34 + 251, ModerateY);                  // Kick
            Assert.Equal("kicked", MiniJson.S(other.Wait("err"), "code"));

            Target("zayed_a");                           // a gift, by mail, to a hero in the world
            Type(89, 847, "500");
            int gold = h.gold;
            Click(211.3f, 847);                          // Give gold
            Assert.True(Until(() => h.gold == gold + 500));
            Assert.True(Said("Zayed_A gave you 500 gold."));

            Say("/ban rashid_x");
            Assert.True(Until(() => Said("rashid_x is banned.")));
            Say("Prayer in ten minutes");                // plain text from an admin is a notice
            Assert.True(Until(() => RealmNet.World.Exists(l => l.ch == "notice" && l.text == "Prayer in ten minutes")));
            Assert.Equal("Notice", AccountTests.Hud("bannerTitle"));
            Say("/worldboss");
            Assert.True(Until(() => WorldBoss.Active));
            Assert.True(Said("Zayed_A summoned Al-Ghoul of the Dunes for everyone."));
            Assert.Empty(Game.Errors);
        }

        // The settings sheet (DrawSettings) with its Admin tab, the 7th down the left at (585, 602);
        // open and unlocked it is 820 tall, and its grid of hero tools starts at (746, 262).
        static void SettingsAdminTab()
        {
            InputFeed.Press(KeyCode.Escape);
            Game.Steps(3);
            Assert.True((bool)AccountTests.Hud("showSettings"));
            Click(585, 602);
        }

        [Fact]
        public void AnAdminsOwnerToolsRaiseEverySkillAndTeleportWhereTheLabelSays()
        {
            var h = WorldOnlineTests.SignedIn(Url, "Zayed_A");
            Assert.True(Admin.Unlocked);                 // by the server's role, with no key on this PC
            var before = new int[Skills.Xp.Length];
            for (int k = 0; k < before.Length; k++) before[k] = Skills.Level((SkillId)k);
            SettingsAdminTab();
            Click(746 + 2 * 171.5f + 81.75f, 262 + 40 + 16);   // All skills +10
            for (int k = 0; k < before.Length; k++) Assert.Equal(Mathf.Min(99, before[k] + 10), Skills.Level((SkillId)k));
            InputFeed.Press(KeyCode.Escape);
            Game.Steps(3);

            Say("/tp Jebel Jais");
            var jais = Array.Find(Frontier.All, r => r.name == "Jebel Jais");
            Assert.True(Until(() => Vector3.Distance(h.transform.position, jais.StonePos) < 6), h.transform.position.ToString());
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void AWrongAdminKeyIsRefusedAndThreeMissesLockTheInput()
        {
            Game.Start();
            Admin.SetRole("");                           // as a new process has it, whoever signed in before
            RealmNet.Enabled = false;
            AccountTests.ToLoginCard();
            Accounts.PlayAsGuest();
            WorldOnlineTests.InWorld();
            SettingsAdminTab();
            // The key field (row at y 342..386 from x 746) and Unlock beside it.
            foreach (string key in new[] { "REALM-AAAA-BBBB-CCCC-DDDD", "realm-1111-2222-3333-4444" })
            {
                Type(1005, 364, key);
                Click(1350, 364);
                Assert.Equal("That key isn't right.", AccountTests.Hud("adminMsg"));
            }
            Type(1005, 364, "REALM-0000-0000-0000-0000");
            Click(1350, 364);
            Assert.Equal("Too many tries. Wait 30 seconds.", AccountTests.Hud("adminMsg"));
            Assert.InRange(Admin.LockoutLeft, 29f, 30f);
            Type(1005, 364, "REALM-9999-9999-9999-9999");
            Click(1350, 364);                            // locked: Unlock takes nothing
            Assert.Equal("REALM-9999-9999-9999-9999", AccountTests.Hud("adminKeyInput"));
            Assert.False(Admin.Unlocked);
            Assert.Equal("", PlayerPrefs.GetString("realm.admin.token", ""));
            Assert.Empty(Game.Errors);
        }
    }
}
