// Travel as a player reaches it: waystones (E) and the map (M), the doors between worlds, the dungeon
// finder at the Castle's gate, and the world boss summoned through the server stand-in. Clicks go to
// the windows' own buttons at their GUI positions (s = 1 on the stand-in's 1920x1080 screen, worked
// out from the HUD's layout code).
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Realm.Tests.Game;

namespace Realm.Tests
{
    public class TravelTests
    {
        static float Fade => (float)typeof(RealmHUD).GetProperty("FadeNow", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>Steps until the hero has been moved (at most 2 s), and gives the darkest fade seen before.</summary>
        static float UntilMoved(Hero h)
        {
            Vector3 from = h.transform.position;
            float dark = 0f;
            for (int i = 0; i < 60 && h.transform.position == from; i++) { dark = Mathf.Max(dark, Fade); Game.Steps(1); }
            Game.Steps(2);
            return dark;
        }

        static void AssertAt(Vector3 want, Hero h)
        {
            var p = h.transform.position;
            Assert.True(new Vector2(p.x - want.x, p.z - want.z).magnitude < 0.5f, "hero at " + p + ", wanted " + want);
        }

        /// <summary>The atlas region's place on the map window (1200 x 720 at (360, 170), the map panel at (390, 270), 820 x 590).</summary>
        static void ClickAtlas(float fx, float fy) => Click(390 + fx * 820, 270 + fy * 590);

        [Fact]
        public void WaystonesAndTheMapFadeToTheChosenStoneAndCountTheVisit()
        {
            var h = Game.Playing();
            QuestLog.Accept("alain");
            // E at the Castle's stone lists every stone; Al Ain is sixth (column 1, row 2 of the
            // 900 x 800 window at (510, 130), whose list starts at (540, 226)).
            var castle = Waystone.All.Find(w => w.id == "castle");
            var alain = Waystone.All.Find(w => w.id == "alain");
            Assert.Equal(16, Waystone.All.Count);
            Assert.Equal(5, Waystone.All.IndexOf(alain));
            h.Teleport(castle.Arrival);
            Game.Steps(2);
            Assert.Same(castle, Interactables.Nearest(h.transform.position));
            Key(KeyCode.E);
            Assert.True(RealmHUD.TownOpen);
            Click(540 + 426 + 357, 226 + 2 * 70 + 31);
            Assert.False(RealmHUD.TownOpen);
            Assert.True(UntilMoved(h) > 0.95f);
            AssertAt(alain.Arrival, h);
            Assert.Equal(QuestState.Ready, QuestLog.Progress("alain").state);

            // The map refuses where there is no safe zone and no stone: inside a class dungeon.
            h.Teleport(ClassDungeons.All[0].Start);
            Game.Steps(2);
            Assert.False(h.InSafeZone);
            Key(KeyCode.M);
            ClickAtlas(0.55f, 0.74f);                                  // KLD & the Dunes
            Game.Steps(30);
            AssertAt(ClassDungeons.All[0].Start, h);
            Key(KeyCode.M);
            Assert.False(Hud<bool>("showMap"));
            // Beside a stone outside the safe zones (Airport Road) it takes the hero to the plaza's stone.
            var airport = Waystone.All.Find(w => w.id == "airport");
            h.Teleport(airport.Arrival);
            Game.Steps(2);
            Assert.False(h.InSafeZone);
            Key(KeyCode.M);
            ClickAtlas(0.55f, 0.74f);
            Assert.False(Hud<bool>("showMap"));
            Assert.True(UntilMoved(h) > 0.95f);
            AssertAt(Waystone.All.Find(w => w.id == "galnotec").Arrival, h);
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void DungeonDoorsTakeTheHeroToTheirFarSide()
        {
            var h = Game.Playing();
            QuestLog.Accept("southgate");
            var doors = Interactables.All.OfType<DungeonDoor>().ToList();
            // the house's way out, the tunnels in and out, the Hollow Cave in and out, four class dungeon exits
            Assert.Equal(new[] { "castle", "castle", "castle", "castle", "castle", "corniche", "dunes", "hollowcave", "tunnels" },
                doors.Select(d => d.visitId).OrderBy(v => v));
            foreach (var d in doors)
            {
                Use(h, d);
                UntilMoved(h);
                AssertAt(d.arrival, h);
            }
            Assert.Equal(QuestState.Ready, QuestLog.Progress("southgate").state);
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void DungeonFinderOpensTheHollowCaveAtCombat15AndAClassDungeonAt70WhoseBossDropsItsLoot()
        {
            var h = Game.Playing();
            var gate = Interactables.All.OfType<DungeonGate>().Single();
            // The finder is 980 x 660 at (470, 200): the Hollow Cave's Enter at (1336, 348), then a
            // row of 112 for each class dungeon from y = 406.
            void Enter(float y) { Use(h, gate); Assert.True(RealmHUD.TownOpen); Click(1336, y); }
            Enter(348);
            Assert.True(RealmHUD.TownOpen);                             // combat 3: Enter is shut
            while (Combat.CombatLevel < 15) Admin.AddCombat(h, 1);
            Click(1336, 348);
            Assert.False(RealmHUD.TownOpen);
            UntilMoved(h);
            AssertAt(Regions.HollowCaveCenter + new Vector3(0, 0, -2), h);

            var hall = ClassDungeons.All[1];                            // Hall of the Sand Kings
            float row = 406 + 112 + 52;
            Enter(row);
            Assert.True(RealmHUD.TownOpen);                             // combat 15: still shut
            Key(KeyCode.Escape);
            while (Combat.CombatLevel < 70) Admin.AddCombat(h, 1);
            Enter(row);
            Assert.False(RealmHUD.TownOpen);
            var boss = Enemy.All.Single(e => e.type == hall.boss);
            Assert.Equal("d" + hall.id, boss.netId);
            Assert.True((boss.transform.position - hall.BossPoint).magnitude < 1f);
            UntilMoved(h);
            AssertAt(hall.Start, h);

            boss.TakeHit(1e9f, false);
            Game.Steps(3);
            var cls = Combat.ClassOf(hall.focus);
            var near = LootDrop.All.Where(l => (l.transform.position - boss.transform.position).magnitude < 4f).ToList();
            Assert.Contains(near, l => l.gold >= 30000 && l.gold <= 60000);
            Assert.True(near.Count(l => l.item != null && l.item.bindClass == cls && l.item.rarity >= Rarity.Epic) >= 2);
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void WorldBossRisesOnTheStaffCommandIsTrackedTeleportsNearAndPaysForItsKill()
        {
            using var server = new ServerStandIn();
            string url = server.Start("--admin", "warden_one");
            try
            {
                Game.Start();
                PlayerPrefs.SetString("realm.net.url", url);
                Assert.Null(Accounts.Create("warden_one", "warden@example.com", "password1", "password1", true, false));
                Until(() => Admin.Role == "admin");
                Assert.Equal("admin", Admin.Role);
                RealmGame.Instance.StartGame(ClassDef.Get(HeroClass.SandKnight), null, 0, "Tester", null);
                Game.Steps(3);
                var h = Hero.Instance;
                EndTour();

                // The chat line's /worldboss goes to the server, which tells every player through the feed.
                Assert.Null(RealmNet.SendWorld("/worldboss"));
                Until(() => WorldBoss.Active);
                Assert.True(WorldBoss.Active);
                var boss = WorldBoss.Current;
                Assert.Contains(Enemy.All, e => e == boss);
                Game.Steps(2);
                // The tracker (300 x 92 at (1596, 756)) and its Teleport button.
                Click(1830, 830);
                UntilMoved(h);
                float d = (h.transform.position - boss.transform.position).magnitude;
                Assert.True(d > 15f && d < 30f, "landed " + d + " m from the boss");

                int gold = h.gold, paid = Rewards;
                boss.TakeHit(1e9f, false);
                Game.Steps(3);
                Assert.False(WorldBoss.Active);
                Assert.Equal(gold + 200000 + Rewards - paid, h.gold);
                Assert.Equal(10, Skills.Count("cobalt"));
                Assert.Equal(3, Skills.Count("danapearl"));
                Assert.Contains(h.bag, it => it.itemLevel > 0 && it.rarity >= Rarity.Rare);
                Assert.Empty(Game.Errors);
            }
            finally { RealmOnline.SignOut(); }
        }
    }
}
