// Staff tools: a server role (the stand-in's --admin) and the admin chat tab (RealmHUD.DrawAdminChat):
// mute, kick, ban, gifts by mail, notices, the world boss; the owner tools it unlocks; and the admin
// key on this PC, refused and locked after three misses (no key is made: none is known). Clicks go to
// the controls' GUI positions at s = 1 on the stand-in's 1920x1080 screen, worked out from the HUD's
// layout code; the chat window stands where a new player has it (540x360 at x 24, y 590).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Realm.Tests
{
    /// <summary>The server stand-in with zayed_a as an admin, started on first use.</summary>
    public sealed class StaffServer : IDisposable
    {
        Process proc;
        public string Url { get; private set; }

        public string Start()
        {
            if (proc != null) return Url;
            string root = AppContext.BaseDirectory;
            while (!System.IO.Directory.Exists(System.IO.Path.Combine(root, "stubs", "server"))) root = System.IO.Path.GetDirectoryName(root);
            string conf = new System.IO.DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            string dll = System.IO.Path.Combine(root, "stubs", "server", "bin", conf, "net10.0", "RealmServer.dll");
            proc = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" --port 0 --admin zayed_a") { RedirectStandardOutput = true, UseShellExecute = false });
            var ready = new ManualResetEventSlim();
            proc.OutputDataReceived += (s, e) =>
            {
                var m = Regex.Match(e.Data ?? "", @"listening on (http://\S+)");
                if (m.Success) { Url = m.Groups[1].Value; ready.Set(); }
            };
            proc.BeginOutputReadLine();
            Assert.True(ready.Wait(30000), "the server stand-in did not start");
            return Url;
        }

        public void Dispose()
        {
            if (proc == null) return;
            try { proc.Kill(); proc.WaitForExit(5000); } catch (InvalidOperationException) { }
            proc.Dispose();
        }
    }

    public class StaffTests : IClassFixture<StaffServer>
    {
        readonly StaffServer server;
        public StaffTests(StaffServer server) { this.server = server; }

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
            var h = WorldOnlineTests.SignedIn(server.Start(), "Zayed_A");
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
    }
}
