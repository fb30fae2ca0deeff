// Cooking fires, the furnace, the anvil and the crafting stations, played as a player does: E beside
// the fire or station, then the window's own buttons, clicked at their GUI positions (s = 1 on the
// stand-in's 1920x1080 screen, worked out from RealmHUD.Stations.cs and RealmHUD.Extras.cs).
using System.Linq;
using UnityEngine;
using Xunit;

namespace Realm.Tests
{
    public class CraftingTests
    {
        static string Win() => Game.Hud<object>("townWin").ToString();
        static void Click(float x, float y) => Game.Click(x, y, 2);
        static void Open(Hero h, Component c)
        {
            h.Teleport(c.transform.position + new Vector3(2f, 0, 0));
            Game.Steps(2);
            InputFeed.Press(KeyCode.E); Game.Steps(3);
        }
        static void Work() { for (int i = 0; i < 3000 && Gathering.Busy; i++) Game.Steps(1); }

        [Fact]
        public void CookOneOrAllAtAFire()
        {
            var h = Game.Playing();
            Random.InitState(3);
            Open(h, Interactables.All.OfType<CookingFire>().First());
            Assert.Equal("Cooking", Win());
            Skills.Add("hamour", 12);
            Click(1124, 415);   // Cook 1, grilled hamour
            Assert.Equal("grilledhamour", Gathering.Recipe.id);
            Work();
            Assert.Equal(11, Skills.Count("hamour"));
            Click(1241, 415);   // Cook all
            Work();
            // One hamour per attempt; a burnt one still teaches an eighth of the xp.
            int made = Skills.Count("grilledhamour"), burnt = GameStats.All.failed;
            Assert.Equal(0, Skills.Count("hamour"));
            Assert.Equal(12, made + burnt);
            Assert.True(burnt > 0 && made > 0);
            Assert.Equal(made * 18 + burnt * 2, Skills.Xp[(int)SkillId.Cooking]);
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void SmeltOneOrAllAtTheFurnace()
        {
            var h = Game.Playing();
            Skills.NeverFail = true;
            try
            {
                Open(h, Interactables.All.OfType<Workstation>().First(w => w.kind == StationKind.Furnace));
                Assert.Equal("Furnace", Win());
                Skills.Add("copper", 3);
                Click(1124, 415);   // Smelt 1, bronze bar
                Work();
                Assert.Equal(1, Skills.Count("bronzebar"));
                Click(1241, 415);   // Smelt all
                Work();
                Assert.Equal(3, Skills.Count("bronzebar"));
                Assert.Equal(0, Skills.Count("copper"));
                Assert.Equal(3 * 12, Skills.Xp[(int)SkillId.Smithing]);
            }
            finally { Skills.NeverFail = false; }
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void ForgeAtTheAnvilByTierLevelAndBagSpace()
        {
            var h = Game.Playing();
            Open(h, Interactables.All.OfType<Workstation>().First(w => w.kind == StationKind.Anvil));
            Assert.Equal("Anvil", Win());
            h.bag.Clear();
            Skills.Add("bronzebar", 2); Skills.Add("ghaf", 1);
            Click(1341, 445);   // Forge, the weapon row of the bronze tier
            var made = Assert.Single(h.bag);
            Assert.Equal(GearSlot.Weapon, made.slot);
            Assert.Equal(Rarity.Common, made.rarity);   // no level above the recipe, no rarer roll
            Assert.Equal(0, Skills.Count("bronzebar") + Skills.Count("ghaf"));
            Assert.Equal(Mathf.RoundToInt((2 * 12 + 10) * 1.5f), Skills.Xp[(int)SkillId.Smithing]);

            // The iron tier needs Forging 15.
            Skills.Add("ironbar", 2); Skills.Add("ghaf", 1);
            Click(513 + 178.8f + 89.4f, 348);
            Click(1341, 445);
            Assert.Single(h.bag);

            // Well above the bronze recipe, the roll gives some bronze (Magic) and silver (Rare) pieces.
            Skills.Xp[(int)SkillId.Smithing] = Skills.XpFor(40);
            Click(513 + 89.4f, 348);
            Random.InitState(1);
            Skills.Add("bronzebar", 2 * 19);
            for (int i = 0; i < 19; i++) Click(1341, 523);   // Forge, the head row
            Assert.Equal(20, h.bag.Count);
            Assert.Contains(h.bag, it => it.rarity == Rarity.Magic || it.rarity == Rarity.Rare);
            Assert.All(h.bag, it => Assert.True(it.rarity <= Rarity.Rare));

            // A full bag forges nothing and keeps the bars.
            Skills.Add("bronzebar", 2);
            Click(1341, 523);
            Assert.Equal(20, h.bag.Count);
            Assert.Equal(2, Skills.Count("bronzebar"));
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void BrazierLoomAndBowyerCraftTheirOwnSkill()
        {
            var h = Game.Playing();
            Skills.NeverFail = true;
            try
            {
                foreach (var (kind, skill, made, needs) in new[] {
                    (StationKind.Brazier, SkillId.Kindling, "charcoal", "ghaf"),
                    (StationKind.Loom, SkillId.Artisanry, "palmbasket", "khalas"),
                    (StationKind.Bowyer, SkillId.Bowcraft, "arrowshafts", "ghaf") })
                {
                    Open(h, Interactables.All.OfType<Workstation>().First(w => w.kind == kind));
                    Assert.Equal("Craft", Win());
                    Skills.Add(needs, 2);
                    Click(1126, 361);   // Make 1, the window's first recipe
                    Assert.Equal(skill, Gathering.Recipe.skill);
                    Work();
                    Assert.Equal(1, Skills.Count(made));
                    Assert.Equal(Skills.Get(made).xp, Skills.Xp[(int)skill]);
                    InputFeed.Press(KeyCode.E); Game.Steps(2);   // closes the window
                    Skills.Add(needs, -Skills.Count(needs));
                }
            }
            finally { Skills.NeverFail = false; }
            Assert.Empty(Game.Errors);
        }
    }
}
