// The shared world, signed in with online play on against the server stand-in: other players with
// their class, gear, mount, name plate, bubbles and emotes; party; trade; duels; mob tags and the
// Qowm board, the boss board; shared ground loot. The other player is a raw WebSocket client on the
// stand-in (another computer). Clicks go to the controls' GUI positions at s = 1 on the stand-in's
// 1920x1080 screen, worked out from the HUD's layout code.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Realm.Tests
{
    /// <summary>Another player in the world: signed in over HTTP, then a raw /ws3d socket.</summary>
    internal sealed class Peer : IDisposable
    {
        readonly ClientWebSocket ws = new ClientWebSocket();
        readonly ConcurrentQueue<object> inbox = new ConcurrentQueue<object>();
        public readonly List<object> Got = new List<object>();
        public readonly string User, Token;

        public Peer(string url, string user, string cls, Vector3 at, Dictionary<string, object> look = null)
        {
            User = user.ToLowerInvariant();
            using (var http = new HttpClient())
            {
                string auth = MiniJson.Write(new Dictionary<string, object> { { "user", user }, { "pass", "password1" } });
                var answer = http.PostAsync(url + "/api/r3d/auth", new StringContent(auth, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
                Token = MiniJson.S(MiniJson.Parse(answer), "token");
            }
            ws.ConnectAsync(new Uri("ws" + url.Substring(4) + "/ws3d"), CancellationToken.None).Wait();
            System.Threading.Tasks.Task.Run(async () =>
            {
                var buf = new byte[1 << 16];
                var sb = new StringBuilder();
                try
                {
                    while (ws.State == WebSocketState.Open)
                    {
                        var r = await ws.ReceiveAsync(new ArraySegment<byte>(buf), CancellationToken.None);
                        if (r.MessageType == WebSocketMessageType.Close) break;
                        sb.Append(Encoding.UTF8.GetString(buf, 0, r.Count));
                        if (r.EndOfMessage) { inbox.Enqueue(MiniJson.Parse(sb.ToString())); sb.Clear(); }
                    }
                }
                catch (Exception) { }
            });
            Send("join", "token", Token, "cls", cls, "lvl", 30, "x", at.x, "y", at.y, "z", at.z, "look", look);
        }

        public void Send(string t, params object[] kv)
        {
            var m = new Dictionary<string, object> { { "t", t } };
            for (int i = 0; i + 1 < kv.Length; i += 2) if (kv[i + 1] != null) m[(string)kv[i]] = kv[i + 1];
            lock (ws) ws.SendAsync(Encoding.UTF8.GetBytes(MiniJson.Write(m)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        }

        /// <summary>Steps the game until this player got a message of the type (that passes the check).</summary>
        public object Wait(string t, Func<object, bool> ok = null)
        {
            object found = null;
            WorldOnlineTests.Until(() =>
            {
                while (inbox.TryDequeue(out var m)) Got.Add(m);
                found = Got.Find(m => MiniJson.S(m, "t") == t && (ok == null || ok(m)));
                return found != null;
            });
            Assert.True(found != null, User + " never got " + t);
            Got.Remove(found);
            return found;
        }

        public void Dispose() { try { ws.Abort(); ws.Dispose(); } catch (Exception) { } }
    }

    public class WorldOnlineTests : IClassFixture<ServerStandIn>
    {
        readonly ServerStandIn server;
        public WorldOnlineTests(ServerStandIn server) { this.server = server; }

        internal static bool Until(Func<bool> done, int ms = 15000) => AccountTests.Until(done, ms);
        static void Click(float x, float y) => AccountTests.Click(new Vector2(x, y));
        static void Say(string text) { AccountTests.Type(new Vector2(294, 925), text + "\n\n"); Game.Steps(2); }   // sent, then the game has the keys back

        /// <summary>A new account signed in to the server, its first hero in the world and joined, tour closed.</summary>
        internal static Hero SignedIn(string url, string user, HeroClass cls = HeroClass.SandKnight)
        {
            Game.Start();
            Admin.SetRole("");                      // as a new process has it, whoever signed in before
            PlayerPrefs.SetString("realm.net.url", url);
            RealmNet.Enabled = true;
            AccountTests.ToLoginCard();             // as a new start has the HUD
            Assert.Null(Accounts.Create(user, user + "@example.com", "password1", "password1", true, false));
            var h = InWorld(cls);
            Assert.True(Until(() => RealmOnline.Live), RealmOnline.Status);
            return h;
        }

        /// <summary>A new hero of the class in slot 0 in the world, the tour closed.</summary>
        internal static Hero InWorld(HeroClass cls = HeroClass.SandKnight)
        {
            RealmGame.Instance.StartGame(ClassDef.Get(cls), null, 0, "Tester", null);
            Game.Steps(3);
            InputFeed.Clear();
            InputFeed.Press(KeyCode.Escape);
            Game.Steps(3);
            if (RealmHUD.BlocksGameInput) { InputFeed.Press(KeyCode.Escape); Game.Steps(3); }
            return Hero.Instance;
        }

        static RemotePlayer Seen(string user)
        {
            RemotePlayer rp = null;
            Assert.True(Until(() => RealmOnline.Others.TryGetValue(user, out rp) && rp != null), user + " never appeared");
            return rp;
        }

        /// <summary>Steps until the camera, following the hero, has come to rest.</summary>
        static void AtRest()
        {
            Vector3 was, at = Camera.main.transform.position;
            do { was = at; Game.Steps(1); at = Camera.main.transform.position; } while ((at - was).magnitude > 0.001f);
        }

        /// <summary>Right-clicks the player's body once the camera is at rest: the player menu under the cursor
        /// (Hero.HandleInput, RealmHUD.OpenPlayerMenuAtMouse); answers the menu's top left in GUI space.</summary>
        static Vector2 Menu(RemotePlayer rp)
        {
            AtRest();
            Vector3 sp = Camera.main.WorldToScreenPoint(rp.transform.position + Vector3.up * 1.1f);
            InputFeed.Click(new Vector2(sp.x, Screen.height - sp.y), 1);
            Game.Steps(3);
            Assert.Equal(rp.user, AccountTests.Hud("menuUser"));
            return new Vector2(sp.x + 12, Screen.height - sp.y);
        }

        /// <summary>Clicks the menu's row i (DrawPlayerMenu: 190 wide, rows of 32 from 38 down).</summary>
        static void MenuRow(Vector2 menu, int i) => Click(Mathf.Min(menu.x, Screen.width - 200) + 95, menu.y + 38 + i * 32 + 14);

        [Fact]
        public void OtherPlayersAreSeenWithClassGearMountPlateBubblesAndEmotes()
        {
            var h = SignedIn(server.Start(), "Salem_O");
            string mount = Mounts.All[0].id;
            var p = h.transform.position + new Vector3(3, 0, 0);
            using var peer = new Peer(server.Url, "Fatima_O", "DuneHunter", p,
                new Dictionary<string, object> { { "weapon", 43 }, { "body", 42 }, { "mount", mount }, { "gs", 160 } });
            peer.Send("state", "x", p.x, "y", p.y, "z", p.z, "yaw", 90, "a", 0, "m", mount, "hp", 0.5, "lvl", 30, "cls", "DuneHunter");
            var rp = Seen("fatima_o");
            Assert.True(Until(() => (rp.transform.position - p).magnitude < 0.05f));   // where they are
            Assert.Equal(HeroClass.DuneHunter, rp.cls);
            Assert.Equal("Fatima_O", rp.displayName);
            Assert.True(Until(() => rp.Worn(GearSlot.Weapon) != null && rp.transform.Find("Mount").childCount > 0));
            Assert.Equal(4, rp.Worn(GearSlot.Weapon).tier);
            Assert.True(rp.lvl == 30 && rp.hp == 0.5f);   // the name plate's level and health bar
            Menu(rp);                                    // their menu, under the cursor

            peer.Send("say", "text", "salaam alaikum");
            Assert.True(Until(() => rp.bubble == "salaam alaikum"));
            Assert.Contains(RealmNet.World, l => l.user == "fatima_o" && l.text == "salaam alaikum");
            peer.Send("emote", "e", "bows");
            Assert.True(Until(() => rp.bubble == "*" + RealmGame.EmoteIcon("bows") + "*"));

            Say("/wave");
            Assert.Equal("waves", MiniJson.S(peer.Wait("emote", m => MiniJson.S(m, "user") == "salem_o"), "e"));
            Assert.Empty(Game.Errors);
        }

        /// <summary>The other player, standing next to the hero and seen.</summary>
        Peer Beside(Hero h, string user, out RemotePlayer rp)
        {
            var p = h.transform.position + new Vector3(3, 0, 0);
            var peer = new Peer(server.Url, user, "DuneHunter", p);
            peer.Send("state", "x", p.x, "y", p.y, "z", p.z, "yaw", 0, "a", 0, "m", "", "hp", 1, "lvl", 30, "cls", "DuneHunter");
            rp = Seen(user.ToLowerInvariant());
            return peer;
        }

        [Fact]
        public void PartyInviteAcceptFramesKillsKickAndLeave()
        {
            var h = SignedIn(server.Start(), "Hamad_P");
            using var peer = Beside(h, "Noura_P", out var rp);
            Say("/invite Noura_P");
            peer.Wait("party_inv");
            peer.Send("party_ok", "from", "hamad_p");
            Assert.True(Until(() => RealmOnline.InParty && RealmOnline.PartyLeader == "hamad_p"), RealmOnline.Status);
            Assert.Contains(RealmOnline.Party, m => m.user == "noura_p" && m.cls == "DuneHunter" && m.on);

            // Their kills count here for quests, the Slayer task and the day's contracts.
            QuestLog.Accept("stings");
            Slayer.Assign(h);
            Contracts.EnsureToday(h);
            var hunt = Contracts.Today.Find(c => c.kind == (int)Contracts.Kind.Hunt);
            var kinds = new[] { (int)EnemyType.Scorpion, Slayer.TaskType, int.Parse(hunt.target) };
            foreach (int k in kinds) peer.Send("party_kill", "type", k, "boss", false);
            int Of(int k) => Array.FindAll(kinds, x => x == k).Length;
            Assert.True(Until(() => QuestLog.Progress("stings").count == Of((int)EnemyType.Scorpion)
                && Slayer.TaskCount == Of(Slayer.TaskType) && hunt.progress == Of(int.Parse(hunt.target))));

            MenuRow(Menu(rp), 2);                        // Remove from party (the leader's)
            Assert.True(Until(() => !RealmOnline.InParty));
            peer.Wait("party", m => MiniJson.S(m, "leader") == null);

            peer.Send("party_inv", "to", "hamad_p");     // asked the other way: the prompt's Join
            Assert.True(Until(() => RealmOnline.Prompts.Exists(x => x.kind == "party")));
            Click(1036, 143);
            Assert.True(Until(() => RealmOnline.InParty && RealmOnline.PartyLeader == "noura_p"));
            Click(24 + 250 - 32, RealmHUD.PlateBottom + 12 + 28 + 10);   // the party frames' Leave
            Assert.True(Until(() => !RealmOnline.InParty));
            Assert.Empty(Game.Errors);
        }

        // The trade window (DrawTrade) at s = 1: 1080x560 at (420, 250); the bag's tiles 57.6 wide from
        // (450, 374) five to a row; the gold field at (846, 660); Cancel, Lock offer, Accept along y 767.
        static void BagTile(int i) => Click(450 + (i % 5) * 65.6f + 28.8f, 374 + (i / 5) * 65.6f + 28.8f);
        const float TradeButtons = 767, Cancel = 1075, Lock = 1235, Accept = 1395;

        [Fact]
        public void TradeItemsAndGoldChangeHandsAndACancelledOneDoesNot()
        {
            var h = SignedIn(server.Start(), "Omar_T");
            using var peer = Beside(h, "Reem_T", out var rp);
            h.gold = 100;
            var mine = ItemGen.Roll(3, 1f, h.def.id);
            h.bag.Add(mine);
            var theirs = ItemGen.Roll(5, 1f, HeroClass.DuneHunter);

            MenuRow(Menu(rp), 3);                        // Trade
            peer.Wait("trade_req");
            peer.Send("trade_ok", "from", "omar_t");
            Assert.True(Until(() => RealmOnline.Trade != null));
            BagTile(h.bag.IndexOf(mine));                // offer the item
            AccountTests.Type(new Vector2(983, 678), "40");
            peer.Wait("trade", m => MiniJson.L(MiniJson.Get(m, "theirs"), "items").Count == 1 && MiniJson.N(MiniJson.Get(m, "theirs"), "gold", 0) == 40);
            peer.Send("trade_offer", "items", new List<object> { MiniJson.Parse(JsonUtility.ToJson(theirs)) }, "gold", 25);
            peer.Send("trade_lock", "on", true);
            Click(Lock, TradeButtons);
            Assert.True(Until(() => RealmOnline.Trade.locked && RealmOnline.Trade.theyLocked && RealmOnline.Trade.theirs.Count == 1));
            Click(Accept, TradeButtons);
            Assert.True(Until(() => RealmOnline.Trade.accepted));
            peer.Send("trade_accept");
            Assert.True(Until(() => RealmOnline.Trade == null));
            Assert.DoesNotContain(mine, h.bag);
            Assert.Contains(h.bag, it => it.name == theirs.name && it.tier == theirs.tier);
            Assert.Equal(100 - 40 + 25, h.gold);
            var got = MiniJson.Get(peer.Wait("trade_done"), "get");      // and theirs the other way
            Assert.True(MiniJson.N(got, "gold", 0) == 40 && JsonUtility.FromJson<Item>(MiniJson.Write(MiniJson.L(got, "items")[0])).name == mine.name);

            peer.Send("trade_req", "to", "omar_t");      // asked the other way, then cancelled
            Assert.True(Until(() => RealmOnline.Prompts.Exists(x => x.kind == "trade")));
            Click(1036, 143);
            Assert.True(Until(() => RealmOnline.Trade != null));
            Click(Cancel, TradeButtons);
            peer.Wait("trade_end");
            Assert.True(Until(() => RealmOnline.Trade == null));
            Assert.Equal(85, h.gold);
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void ADuelCountsDownMirrorsHitsAndBannersTheWinner()
        {
            var h = SignedIn(server.Start(), "Khalid_D");
            using var peer = Beside(h, "Maitha_D", out var rp);
            MenuRow(Menu(rp), 4);                        // Challenge to a duel
            peer.Wait("duel_req");
            peer.Send("duel_ok", "from", "khalid_d", "hp", 200);
            Assert.True(Until(() => Duels.Active));
            var started = Stopwatch.StartNew();
            Assert.Equal("Duel!", AccountTests.Hud("bannerTitle"));
            Assert.False(Duels.Started);                 // the countdown
            Enemy proxy = null;
            Assert.True(Until(() => (proxy = Enemy.All.Find(e => e != null && e.DuelProxy)) != null));
            proxy.TakeHit(1234);                         // not sent during the countdown
            Assert.True(Until(() => Duels.Started && started.ElapsedMilliseconds > 3300));   // the server counts by the clock

            peer.Send("duel_hit", "dmg", 50, "crit", false);
            Assert.True(Until(() => Duels.MyHp == Duels.MyMax - 50));
            Assert.InRange(h.Health.current, h.Health.max * (Duels.MyMax - 50) / Duels.MyMax, h.Health.max * (Duels.MyMax - 50) / Duels.MyMax + 1);   // the bar follows (and regenerates a little)
            AtRest();                                    // then at them
            Vector3 sp = Camera.main.WorldToScreenPoint(proxy.transform.position + Vector3.up);
            Click(sp.x, Screen.height - sp.y);
            var hit = peer.Wait("duel_hp", m => MiniJson.S(m, "by") == "khalid_d");
            double dmg = MiniJson.N(hit, "dmg", 0);
            Assert.True(dmg > 0 && dmg < 1234, MiniJson.Write(hit));
            Assert.Equal(Math.Round(200 - dmg, 1), MiniJson.N(MiniJson.Get(hit, "hp"), "maitha_d", 0), 1);   // their first hit from us
            Assert.True(Until(() => Duels.TheirHp < 200));

            peer.Send("duel_yield");
            Assert.True(Until(() => !Duels.Active));
            Assert.Equal("Victory", AccountTests.Hud("bannerTitle"));
            Assert.Equal("Maitha_D yielded", AccountTests.Hud("bannerSub"));
            Assert.Equal(h.Health.max, h.Health.current);
            Assert.Empty(Game.Errors);
        }

        /// <summary>The hero's blow landing on the enemy (Enemy.TakeHit, behind every attack), until one is not a miss.</summary>
        static void Land(Enemy e, float amount)
        {
            float was = e.Health.current;
            for (int i = 0; i < 100 && e.Health.current == was; i++) e.TakeHit(amount);
            Assert.True(e.Health.current < was, e.displayName + " was never hit");
        }

        [Fact]
        public void MobTagsTheQowmBoardAndTheBossBoardUntilItHasFallen()
        {
            var h = SignedIn(server.Start(), "Sultan_M");
            using var peer = Beside(h, "Hessa_M", out _);
            var mob = Enemy.All.Find(e => e != null && !e.isBoss && e.netId != null);
            var other = Enemy.All.Find(e => e != null && !e.isBoss && e.netId != null && e != mob);
            var boss = Enemy.All.Find(e => e != null && e.isBoss && e.netId != null);

            // A stranger's first blow tags the mob: ours is refused while the tag holds.
            peer.Send("mob_hit", "id", mob.netId, "dmg", 5, "frac", 0.1);
            Assert.True(Until(() => Qowm.TaggedBy(mob) == "Hessa_M" && mob.Health.current < mob.Health.max));
            float left = mob.Health.current;
            mob.TakeHit(50);
            Assert.Equal(left, mob.Health.current);
            Assert.Contains(RealmGame.Toasts, t => t.text.Contains("already under attack by Hessa_M"));

            // In a party, both sides' damage stands on the Qowm board.
            Say("/invite Hessa_M");
            peer.Wait("party_inv");
            peer.Send("party_ok", "from", "sultan_m");
            Assert.True(Until(() => RealmOnline.InParty));
            peer.Send("mob_hit", "id", other.netId, "dmg", 30, "frac", 0.2);
            Land(other, 20);
            Assert.True(Until(() => Qowm.Board.Exists(r => r.user == "hessa_m" && r.dmg == 30) && Qowm.Board.Exists(r => r.user == "sultan_m" && r.dmg > 0)));

            // The boss board: every fighter's damage, then the fall for everyone.
            Land(boss, 40);
            peer.Send("boss_hit", "id", boss.netId, "name", boss.displayName, "dealt", 500, "taken", 20, "frac", 0.3);
            Assert.True(Until(() => BossBoard.Showing && BossBoard.Rows.Count == 2 && BossBoard.Rows[0].user == "hessa_m"));
            Assert.Equal(boss.displayName, BossBoard.Boss);
            Assert.True(BossBoard.Rows[1].user == "sultan_m" && BossBoard.Rows[1].dealt > 0);
            peer.Send("party_kill", "type", (int)boss.type, "boss", true, "id", boss.netId);
            Assert.True(Until(() => RealmGame.Toasts.Exists(t => t.text.StartsWith(boss.displayName + " has fallen to 2 fighters. Top damage: Hessa_M"))));
            Assert.True(BossBoard.Final);
            Assert.True(Until(() => boss.Health.Dead));   // their kill, seen here
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void SharedGroundLootIsOfferedToOthersAndTakenByOne()
        {
            var h = SignedIn(server.Start(), "Ali_G");
            using var peer = Beside(h, "Mira_G", out _);

            // Theirs, offered here: a click on it, and the server gives it to the first to ask.
            var theirs = ItemGen.Roll(4, 1f, h.def.id);
            peer.Send("ground_drop", "lid", "l1", "x", h.transform.position.x - 2, "z", h.transform.position.z + 1, "item", MiniJson.Parse(JsonUtility.ToJson(theirs)));
            string id = MiniJson.S(peer.Wait("ground_id"), "id");
            LootDrop drop = null;
            Assert.True(Until(() => (drop = LootDrop.ByGround(id)) != null));
            AtRest();
            Vector3 sp = Camera.main.WorldToScreenPoint(drop.transform.position + Vector3.up * 0.5f);
            Click(sp.x, Screen.height - sp.y);
            Assert.True(Until(() => h.bag.Exists(it => it.name == theirs.name)));
            Assert.Equal("Ali_G", MiniJson.S(peer.Wait("ground_gone", m => MiniJson.S(m, "id") == id), "by"));

            // Ours, left lying its two minutes (aged here), is offered to the others; one of them takes it.
            var mine = LootDrop.SpawnItem(h.transform.position + new Vector3(0, 0, -3), ItemGen.Roll(4, 1f, h.def.id));
            var born = typeof(LootDrop).GetField("born", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            born.SetValue(mine, (float)born.GetValue(mine) - LootDrop.KeepSeconds);
            var offered = peer.Wait("ground_new", m => JsonUtility.FromJson<Item>(MiniJson.Write(MiniJson.Get(m, "item"))).name == mine.item.name);
            Assert.True(Until(() => mine.open && mine.groundId == MiniJson.S(offered, "id")));
            peer.Send("ground_take", "id", mine.groundId);
            peer.Wait("ground_ok");
            Assert.True(Until(() => mine == null));
            Assert.DoesNotContain(mine.item, h.bag);
            Assert.Empty(Game.Errors);
        }
    }
}
