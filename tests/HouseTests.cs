// The house as a player reaches it: Mariam sells the plot, Yusuf's sawmill cuts logs into planks, the
// My House portal goes home, the ledger lays floors and walls and each spot builds and changes its
// furniture from the bag and the bank together; the house comes back after a save. Clicks go to the
// windows' own buttons at their GUI positions (s = 1 on the stand-in's 1920x1080 screen, worked out
// from the HUD's layout code).
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static Realm.Tests.Game;

namespace Realm.Tests
{
    public class HouseTests
    {
        /// <summary>The Build/Change button of option i in a spot's window (820 wide, 150 + 80 a row
        /// tall, 60 more once built, centred 10 above the middle), below the use button where there is one.</summary>
        static Vector2 SpotButton(House.Spot sp, int i, bool built)
        {
            float wh = 150 + sp.opts.Length * 80 + (built ? 60 : 0), top = 540 - wh / 2 - 10;
            bool use = built && (sp.id == "chest" || sp.id == "pool" || sp.id == "portal");
            return new Vector2(1257, top + 100 + (use ? 56 : 0) + 80 * i + 34);
        }

        static int Have(string[] ids) => ids.Sum(House.Have);

        [Fact]
        public void BuyThePlotGoHomeBuildAndChangeEverySpotFloorAndWallsAndFindItAllAfterASave()
        {
            var h = Game.Playing();
            var npcs = Interactables.All.OfType<TownNpc>().ToList();

            // Mariam (760 x 520 at (580, 270)): "Buy the plot" at (760, 454).
            h.gold = 30000;
            Use(h, npcs.Single(n => n.role == NpcRole.EstateAgent));
            int paid = Rewards;
            Click(760, 454);
            Assert.True(House.Owned);
            Assert.Equal(30000 - House.PlotPrice + Rewards - paid, h.gold);
            Key(KeyCode.Escape);

            // Yusuf (640 x 380 at (640, 340)): "Cut them all" at (810, 561), 20 gold a log.
            Skills.Add("ghaf", 30); Skills.Add("mangrove", 30); Skills.Add("juniper", 30);
            Use(h, npcs.Single(n => n.role == NpcRole.Sawmill));
            int gold = h.gold;
            paid = Rewards;
            Click(810, 561);
            Assert.Equal(gold - 90 * 20 + Rewards - paid, h.gold);
            Assert.Equal(0, Skills.Count("ghaf") + Skills.Count("mangrove") + Skills.Count("juniper"));
            Assert.Equal(30, Skills.Count("plank_juniper"));
            Key(KeyCode.Escape);

            // The planks go to the bank; nails, marble and gold leaf stay in the bag.
            var planks = new[] { "plank_ghaf", "plank_mangrove", "plank_juniper" };
            foreach (var p in planks) Bank.DepositMat(p, 30);
            Skills.Add("nails", 40); Skills.Add("marble", 40); Skills.Add("goldleaf", 40);
            Skills.GainXp(SkillId.Construction, Skills.XpFor(99));

            Use(h, Interactables.All.OfType<HousePortal>().Single());
            Game.Steps(25);
            var arrived = h.transform.position;
            Assert.True(new Vector2(arrived.x - House.Arrival.x, arrived.z - House.Arrival.z).magnitude < 0.5f);

            // The ledger (900 x 660 at (510, 200)): option i's button at (1297, 334 + 80 i); the Walls tab at (1160, 236).
            Use(h, Interactables.All.OfType<HouseLedger>().Single());
            Click(1297, 334 + 80);                                        // Ghaf boards: 4 planks, 1 nail
            Click(1160, 236);
            Click(1297, 334 + 80 * 2);                                    // Mud brick: 6 planks, 3 nails
            Key(KeyCode.Escape);
            Assert.Equal((1, 2), (House.Floor, House.Wall));
            int spent = 4 + 6, nails = 1 + 3;

            foreach (var sp in House.Spots)
            {
                HouseSpot Spot() => Interactables.All.OfType<HouseSpot>().Single(s => s.spot == sp);
                for (int i = 0; i < 2; i++)
                {
                    Use(h, Spot());
                    var at = SpotButton(sp, i, i > 0);
                    Click(at.x, at.y);
                    Assert.Equal(i, House.Built[sp.id]);
                    Assert.False(RealmHUD.TownOpen);
                    foreach (var m in sp.opts[i].mats) { if (m.id.StartsWith("plank")) spent += m.n; if (m.id == "nails") nails += m.n; }
                }
                // The room is built again with the new piece on this spot.
                Assert.NotNull(Spot().transform.Find("Piece"));
            }
            Assert.Equal(90 - spent, Have(planks));
            Assert.Equal(0, planks.Sum(Skills.Count));
            Assert.Equal(40 - nails, Skills.Count("nails"));
            Assert.Empty(Game.Errors);

            // Saved, then the game started again in the same data folder and the hero entered from the save.
            RealmGame.Instance.SaveNow();
            Game.Restart();
            Accounts.PlayAsGuest();
            RealmGame.Instance.StartGame(ClassDef.Get(HeroClass.SandKnight), RealmSave.LoadSlot(0), 0, null, null);
            Game.Steps(3);
            Assert.True(House.Owned);
            Assert.Equal((1, 2), (House.Floor, House.Wall));
            Assert.Equal(House.Spots.Length, House.Built.Count);
            Assert.All(House.Built.Values, v => Assert.Equal(1, v));
            Assert.All(Interactables.All.OfType<HouseSpot>(), s => Assert.NotNull(s.transform.Find("Piece")));
            Assert.Equal(90 - spent, Have(planks));
            Assert.Empty(Game.Errors);
        }
    }
}
