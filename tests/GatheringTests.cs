// Gathering nodes, the skills window (K) and eating from the pouch, played as a player does: E beside
// a node, K for the window, clicks on its controls at their GUI positions (s = 1 on the stand-in's
// 1920x1080 screen, worked out from RealmHUD.Extras.cs).
using System.Linq;
using UnityEngine;
using Xunit;

namespace Realm.Tests
{
    public class GatheringTests
    {
        /// <summary>A ready node of the skill that a new hero can work, with no monster about.</summary>
        static GatherNode NodeOf(SkillId skill) => Interactables.All.OfType<GatherNode>().Where(n => n.skill == skill && n.Ready && n.MinLevel <= 1)
            .OrderByDescending(n => Enemy.All.Where(e => e != null).Select(e => (e.transform.position - n.Position).magnitude).DefaultIfEmpty(999f).Min()).First();

        /// <summary>Stands beside the node and presses E.</summary>
        static void Work(Hero h, GatherNode n)
        {
            h.Teleport(n.Position + new Vector3(1.5f, 0, 0));
            Game.Steps(2);
            InputFeed.Press(KeyCode.E); Game.Steps(2);
        }
        static int Held(GatherNode n) => n.yields.Distinct().Sum(Skills.Count);
        static void Click(float x, float y) => Game.Click(x, y, 2);

        [Fact]
        public void EveryKindOfNodeGivesItsItemAndXp()
        {
            var h = Game.Playing();
            Skills.NeverFail = true;
            try
            {
                foreach (var skill in new[] { SkillId.Fishing, SkillId.PearlDiving, SkillId.Harvesting, SkillId.Mining, SkillId.Woodcutting, SkillId.Freerunning, SkillId.Sleight })
                {
                    var n = NodeOf(skill);
                    Work(h, n);
                    Assert.Same(n, Gathering.Node);
                    for (int i = 0; i < 120 && Held(n) == 0; i++) Game.Steps(1);
                    Assert.Equal(1, Held(n));
                    Assert.Equal(Skills.Get(n.yields.First(y => Skills.Count(y) > 0)).xp, Skills.Xp[(int)skill]);
                }
            }
            finally { Skills.NeverFail = false; }
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void ClickedNodeRestsAfterItsChargesAndLevelGates()
        {
            var h = Game.Playing();
            var rock = NodeOf(SkillId.Mining);
            // A click on the rock walks the hero over and starts the work.
            h.Teleport(rock.Position + new Vector3(-4f, 0, -4f));
            Game.Steps(30);   // the camera settles on the hero
            var p = Camera.main.WorldToScreenPoint(rock.Position + Vector3.up * 0.6f);
            InputFeed.MoveMouse(new Vector2(p.x, p.y)); Game.Steps(1);
            InputFeed.MouseDown(0); Game.Steps(1); InputFeed.MouseUp(0);
            for (int i = 0; i < 90 && !Gathering.Busy; i++) Game.Steps(1);
            Assert.Same(rock, Gathering.Node);
            for (int i = 0; i < 3000 && Gathering.Busy; i++) Game.Steps(1);
            // An ore rock gives its 4 charges from the first round, then rests; misses cost none.
            Assert.Equal(rock.charges, Held(rock));
            Assert.Equal(rock.charges, GameStats.All.gathered);
            Assert.False(rock.Ready);
            Assert.Equal(rock.yields.Distinct().Sum(y => Skills.Get(y).xp * Skills.Count(y)), Skills.Xp[(int)SkillId.Mining]);
            InputFeed.Press(KeyCode.E); Game.Steps(2);
            Assert.False(Gathering.Busy);
            Assert.Contains("resting", rock.Prompt);

            // Below a node's level nothing starts.
            var tree = Interactables.All.OfType<GatherNode>().First(n => n.skill == SkillId.Woodcutting && n.MinLevel > 1);
            Work(h, tree);
            Assert.False(Gathering.Busy);
            Assert.Contains(RealmGame.Toasts, t => t.text.Contains("level " + tree.MinLevel));
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void MovingOrBeingHitInterrupts()
        {
            var h = Game.Playing();
            var palm = NodeOf(SkillId.Harvesting);
            Work(h, palm);
            Game.Steps(30);   // the camera settles on the hero
            Assert.True(Gathering.Busy);
            var p = Camera.main.WorldToScreenPoint(h.transform.position + new Vector3(6f, 0, -6f));
            InputFeed.MoveMouse(new Vector2(p.x, p.y)); Game.Steps(1);
            InputFeed.MouseDown(0); Game.Steps(1); InputFeed.MouseUp(0); Game.Steps(2);
            Assert.False(Gathering.Busy);

            Work(h, palm);
            Assert.True(Gathering.Busy);
            h.Health.TakeDamage(10f);
            Game.Steps(1);
            Assert.False(Gathering.Busy);
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void SkillsWindowTabsModesAndAchievementPaysOnce()
        {
            var h = Game.Playing();
            InputFeed.Press(KeyCode.K); Game.Steps(3);
            Assert.True(Game.Hud<bool>("showSkills"));
            // Combat tab: the second training mode.
            var modes = Combat.Modes(h.def.id);
            Click(1235, 462 + 42);
            Assert.Equal(modes[1].id, Combat.Mode);
            // Gathering tab, gear guide, achievements: each draws.
            foreach (int tab in new[] { 1, 2, 3 }) Click(903 + 118.5f * tab + 59f, 246);
            Assert.Equal(3, Game.Hud<int>("skillsTab"));
            // The first catch (the call a catch makes) pays its achievement, once.
            long gold = h.gold;
            Achievements.OnMade(SkillId.Fishing);
            Game.Steps(90);
            var first = Achievements.All.First(d => d.id == "first_0");
            Assert.Contains("first_0", Achievements.Unlocked);
            Assert.Equal(gold + first.gold, h.gold);
            InputFeed.Press(KeyCode.K); Game.Steps(3);
            Assert.False(Game.Hud<bool>("showSkills"));
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void EatingFromThePouchBoostsForFifteenMinutes()
        {
            var h = Game.Playing();
            Skills.Add("grilledhamour", 1);
            InputFeed.Press(KeyCode.K); Game.Steps(3);
            Click(903 + 118.5f + 59f, 246);   // the Gathering tab, with the pouch
            Click(1383, 360);                  // Eat, on the pouch's first row
            Assert.Equal(0, Skills.Count("grilledhamour"));
            Assert.Equal(2, Skills.Boost(SkillId.Fishing));
            Assert.Equal(0, Skills.Boost(SkillId.Mining));
            Assert.InRange(Skills.BoostUntil - Time.time, 899f, 900f);
            Assert.Empty(Game.Errors);
        }
    }
}
