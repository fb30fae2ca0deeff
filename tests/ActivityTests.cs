// Saif's daily contracts, the Slayer masters, the camel race, the treasure chests and the
// skill guide board, played as a player does: E beside the NPC or thing, clicks on the window's controls
// at their GUI positions (s = 1 on the stand-in's 1920x1080 screen, worked out from the HUD's layout
// code). The helpers Npc, Kill and Gather are QuestTests', Close is ShopTests', Use and Click are Game's.
using System.Linq;
using UnityEngine;
using Xunit;
using static Realm.Tests.QuestTests;
using static Realm.Tests.Game;

namespace Realm.Tests
{
    public class ActivityTests
    {
        [Fact]
        public void SaifPostsThreeContractsThatTickFromWorkAndPayEachAndABonusForAll()
        {
            var h = Game.Playing();
            var saif = Npc("Saif");
            Use(h, saif);
            Assert.True(RealmHUD.TownOpen);
            var today = Contracts.Today;
            Assert.Equal(3, today.Count);
            Assert.Equal((int)Contracts.Kind.Gather, today[0].kind);
            Assert.Contains(today[1].kind, new[] { (int)Contracts.Kind.Cook, (int)Contracts.Kind.Earn });
            Assert.Equal((int)Contracts.Kind.Hunt, today[2].kind);
            ShopTests.Close();

            // Gathering: the contract's material, from its nodes.
            Gather(h, today[0].target, today[0].count);
            Assert.Equal(today[0].count, today[0].progress);

            // A market sale counts its gold toward an earn contract only; cooking counts toward a
            // cook contract only.
            var mid = today[1];
            bool earn = mid.kind == (int)Contracts.Kind.Earn;
            Skills.Add("seedpearl", 200);
            int gold = h.gold;
            Market.Sell(h, "seedpearl", 5);
            Assert.Equal(earn ? h.gold - gold : 0, mid.progress);
            var dish = earn ? Skills.Materials.First(m => m.Cooked && m.level <= 1) : Skills.Get(mid.target);
            foreach (var need in dish.needs) Skills.Add(need, 20);
            var fire = Interactables.All.OfType<CookingFire>().OrderBy(f => (f.Position - RealmGame.WarriorsPoint).sqrMagnitude).First();
            Use(h, fire);
            int before = mid.progress;
            Skills.NeverFail = true;
            Gathering.Cook(dish, 1);
            for (int i = 0; i < 90 && Gathering.Busy; i++) Game.Steps(1);
            Skills.NeverFail = false;
            ShopTests.Close();
            Assert.Equal(earn ? before : 1, mid.progress);
            if (earn) while (mid.progress < mid.count) Market.Sell(h, "seedpearl", 5);
            else
            {
                Skills.NeverFail = true;
                Gathering.Cook(dish, mid.count - 1);
                for (int i = 0; i < 60 * mid.count && Gathering.Busy; i++) Game.Steps(1);
                Skills.NeverFail = false;
            }
            Assert.Equal(mid.count, mid.progress);

            // Kills: only the contract's monster counts.
            var prey = (EnemyType)int.Parse(today[2].target);
            h.Teleport(new Vector3(90f, 0f, 60f)); Game.Steps(2);
            Kill(h, prey == EnemyType.Scorpion ? EnemyType.SandLizard : EnemyType.Scorpion);
            Assert.Equal(0, today[2].progress);
            for (int i = 0; i < today[2].count; i++) Kill(h, prey);
            Assert.Equal(today[2].count, today[2].progress);

            // Claimed one by one at Saif (the window 820 x 500 centred; Claim on each 98-high row):
            // each pays its gold, and the third brings the bonus piece.
            Use(h, saif);
            int bag = h.bag.Count;
            for (int i = 0; i < 3; i++)
            {
                gold = h.gold;
                Click(1257, 456 + 98 * i);
                Assert.True(today[i].claimed);
                Assert.Equal(gold + Contracts.RewardGold(today[i], h), h.gold);
                Assert.Equal(i < 2 ? bag : bag + 1, h.bag.Count);
            }
            Click(1257, 456);   // claimed once
            Assert.Equal(bag + 1, h.bag.Count);
            Assert.Equal(h.def.id, h.bag.Last().bindClass);
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void SlayerMastersGiveTasksThatCountKillsPayPointsWithStreaksAndSkipDropAndTheShop()
        {
            var h = Game.Playing();
            // The window (1040 x 560 centred): the task card at the left from y 544, the shop at
            // the right (its buy buttons at x 1378, rows 94 apart from y 424).
            Use(h, Npc("Master Jaber"));
            Assert.True(RealmHUD.TownOpen);
            Click(705, 663);    // Get a Slayer task
            Assert.True(Slayer.HasTask);
            Assert.Equal("jaber", Slayer.TaskMaster);
            Assert.Equal(1, Slayer.TaskGroup);
            var hunt = Slayer.Current;
            Assert.InRange(Slayer.TaskTotal, hunt.min, hunt.max);
            ShopTests.Close();

            // Kills of the task's monster count and give Slayer XP; others do neither. The last pays
            // points, gold and the streak.
            h.Teleport(new Vector3(90f, 0f, 60f)); Game.Steps(2);
            Kill(h, EnemyType.SandLizard);
            Assert.Equal(0, Slayer.TaskCount);
            Assert.Equal(0, Slayer.Xp);
            int total = Slayer.TaskTotal;
            for (int i = 0; i < total - 1; i++) Kill(h, hunt.type);
            Assert.Equal(total - 1, Slayer.TaskCount);
            Assert.True(Slayer.Xp >= 4 * (total - 1));
            int gold = h.gold;
            Kill(h, hunt.type);
            Assert.False(Slayer.HasTask);
            Assert.Equal(10, Slayer.Points);
            Assert.Equal(1, Slayer.Streak);
            Assert.Equal(1, Slayer.TasksDone);
            Assert.Equal(gold + 40 + Slayer.Level * 12, h.gold);

            // Skip costs 20 points and keeps the streak; without them the button does nothing.
            // Drop is free and ends the streak.
            Use(h, Npc("Master Jaber"));
            Click(705, 663);
            Assert.True(Slayer.HasTask);
            Click(595, 666);    // Skip
            Assert.True(Slayer.HasTask);
            Slayer.Points = 30;
            Click(595, 666);
            Assert.False(Slayer.HasTask);
            Assert.Equal(10, Slayer.Points);
            Assert.Equal(1, Slayer.Streak);
            Click(705, 663);
            Click(815, 666);    // Drop
            Assert.False(Slayer.HasTask);
            Assert.Equal(0, Slayer.Streak);

            // The shop: the satchel fills the potion pouch; the cache, from Slayer level 5, is a
            // rare piece for the hero's school.
            Slayer.Points = 100;
            h.potions = 0;
            Click(1378, 518);   // the cache, still locked
            Assert.Empty(h.bag);
            Click(1378, 424);
            Assert.Equal(h.MaxPotions, h.potions);
            Assert.Equal(75, Slayer.Points);
            Slayer.Xp = Slayer.XpFor(5);
            Click(1378, 518);
            Assert.Equal(25, Slayer.Points);
            var piece = Assert.Single(h.bag);
            Assert.Equal(Rarity.Rare, piece.rarity);
            Assert.Equal(h.def.id, piece.bindClass);
            ShopTests.Close();

            // A regional master offers duo and trio work on his band: more to kill, more pay.
            Admin.AddCombat(h, 30);
            Slayer.Xp = Slayer.XpFor(30);
            Use(h, Npc("Slayer Master Khalid"));
            Click(705, 597);    // Duo
            Click(705, 681);    // Get a Slayer task
            Assert.True(Slayer.HasTask);
            Assert.Equal("khalid", Slayer.TaskMaster);
            Assert.Equal(2, Slayer.TaskGroup);
            hunt = Slayer.Current;
            Assert.InRange(Slayer.HuntCombat(hunt), 25, 60);
            Assert.InRange(Slayer.TaskTotal, Mathf.RoundToInt(hunt.min * 1.6f), Mathf.RoundToInt(hunt.max * 1.6f));
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void TheCamelRaceRunsRoundItsFlagsInOrderPaysByTimeAndKeepsTheBest()
        {
            var h = Game.Playing();
            var race = Interactables.All.OfType<CamelRace>().Single();
            Assert.Contains("none yet", race.Prompt);
            Use(h, race);
            Assert.Equal("Racing!", race.Prompt);
            void Ride(Vector3 to) { h.Teleport(to); Game.Steps(2); }
            // A flag out of order does not count: the gate is not yet the finish.
            Ride(race.checkpoints[1]);
            Ride(race.Position);
            Assert.Equal("Racing!", race.Prompt);
            int gold = h.gold;
            foreach (var flag in race.checkpoints) Ride(flag);
            Ride(race.Position);
            float best = PlayerPrefs.GetFloat("realm.camelBest", 0f);
            Assert.True(best > 0f);
            Assert.Equal(gold + Mathf.RoundToInt(Mathf.Clamp(9000f - best * 60f, 800f, 9000f)), h.gold);
            Assert.Contains(best.ToString("0.0") + "s", race.Prompt);

            // A slower run pays less and leaves the best time.
            gold = h.gold;
            Use(h, race);
            Time.timeScale = 30f;
            Game.Steps(30);
            Time.timeScale = 1f;
            foreach (var flag in race.checkpoints) Ride(flag);
            Ride(race.Position);
            Assert.Equal(best, PlayerPrefs.GetFloat("realm.camelBest", 0f));
            Assert.InRange(h.gold - gold, 800, Mathf.RoundToInt(9000f - 30f * 60f));
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void TreasureChestsGiveGoldAPotionAndAnItemDimWhenEmptyAndRefill()
        {
            var h = Game.Playing();
            foreach (var chest in Interactables.All.OfType<TreasureChest>().ToList())
            {
                var glow = chest.GetComponentInChildren<Light>();
                Assert.Equal(1.5f, glow.intensity, 2);
                int drops = LootDrop.All.Count;
                Use(h, chest);
                var loot = LootDrop.All.Skip(drops).ToList();
                Assert.Single(loot, l => l.gold >= 150 && l.gold < 320);
                Assert.Single(loot, l => l.potion);
                Assert.Single(loot, l => l.item != null);
                Assert.StartsWith("The chest is empty", chest.Prompt);
                Game.Steps(40);
                Assert.True(glow.intensity < 0.4f, "the glow stays lit " + glow.intensity);
                foreach (var l in LootDrop.All.ToList()) Object.Destroy(l.gameObject);
                Game.Steps(1);
                InputFeed.Press(KeyCode.E); Game.Steps(3);
                Assert.Empty(LootDrop.All);

                // Five minutes later, away in town, it is full again.
                h.Teleport(RealmGame.TownPoint); Game.Steps(2);
                Time.timeScale = 600f;
                Game.Steps(16);
                Time.timeScale = 1f;
                Game.Steps(40);
                Assert.Equal("Open the sunken chest", chest.Prompt);
                Assert.True(glow.intensity > 1.2f);
            }
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void TheSkillGuideBoardInTheAlAinMajlisOpensTheGuideOnItsFirstTab()
        {
            var h = Game.Playing();
            var board = Interactables.All.OfType<SkillGuideBoard>().Single();
            Use(h, board);
            Assert.True(Hud<bool>("showGuide"));
            Assert.Equal(0, Hud<int>("guideSkill"));
            Assert.Empty(Game.Errors);
            // The guide (1000 x 680 centred): its chapter tabs across the top, seven of them.
            float w = (940f - 6f) / 7f;
            Click(493 + w * 3 + w / 2, 303);
            Assert.Equal(3, Hud<int>("guideSkill"));
            Click(1414, 228);   // the window's close button
            Assert.False(Hud<bool>("showGuide"));
            Assert.Empty(Game.Errors);
        }
    }
}
