// The vault, reached as a player does: E at a banker (or the house chest's "Open the bank"), then the
// window's own buttons at their GUI positions (s = 1 on the stand-in's 1920x1080 screen, from the
// HUD's layout code). Helpers Open and Close are in ShopTests, Click in Game.
using System.Linq;
using UnityEngine;
using Xunit;
using static Realm.Tests.ShopTests;
using static Realm.Tests.Game;

namespace Realm.Tests
{
    public class BankTests
    {
        // The bank window at s = 1: its tab row, the vault's first cell, the bag's first cell.
        static void Tab(int i) => Click(453 + 128.5f * (i + 0.5f), 303);
        static void Sort(int i) => Click(993 + 98f * (i + 0.5f), 303);
        static void TakeFirst() => Click(483, 399);

        static Hero AtBanker()
        {
            var h = Game.Playing();
            Open(h, Interactables.All.OfType<TownNpc>().First(n => n.role == NpcRole.Banker));
            return h;
        }

        [Fact]
        public void BankerKeepsItemsGoldAndMaterials()
        {
            var h = AtBanker();
            Tab(0);
            for (int i = 0; i < 3; i++) h.bag.Add(Combat.Create(i, GearSlot.Body, Rarity.Common, h.def.id));
            var first = h.bag[0];
            Click(1105, 401);              // the bag's first item into the vault
            Assert.Equal(new[] { first }, Bank.Items);
            Click(1280, 773);              // the whole bag
            Assert.Empty(h.bag);
            Assert.Equal(3, Bank.Items.Count);
            TakeFirst();
            Assert.Single(h.bag);
            Assert.Equal(2, Bank.Items.Count);

            h.gold = 1000;
            Click(763, 806); Assert.Equal((900, 100), (h.gold, Bank.Gold));    // +100
            Click(841, 806); Assert.Equal((0, 1000), (h.gold, Bank.Gold));     // + All
            Click(919, 806); Assert.Equal((100, 900), (h.gold, Bank.Gold));    // -100
            Click(997, 806); Assert.Equal((1000, 0), (h.gold, Bank.Gold));     // - All

            var m = Skills.Materials[0];
            Skills.Add(m.id, 30);
            Click(1280, 819);              // every material in the pouch
            Assert.Equal((0, 30), (Skills.Count(m.id), Bank.MatCount(m.id)));
            Tab(3);                        // materials: the vault's rows left, the pouch's right
            Click(907, 381); Assert.Equal((1, 29), (Skills.Count(m.id), Bank.MatCount(m.id)));    // take 1
            Click(957, 381); Assert.Equal((11, 19), (Skills.Count(m.id), Bank.MatCount(m.id)));   // take 10
            Click(1327, 381); Assert.Equal((6, 24), (Skills.Count(m.id), Bank.MatCount(m.id)));   // store 5
            Click(1427, 381); Assert.Equal((0, 30), (Skills.Count(m.id), Bank.MatCount(m.id)));   // store all
            Click(1007, 381); Assert.Equal((30, 0), (Skills.Count(m.id), Bank.MatCount(m.id)));   // take all
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void VaultSortsAndShowsWeaponsAndArmourByTab()
        {
            var h = AtBanker();
            var cheap = Combat.Create(0, GearSlot.Weapon, Rarity.Common, h.def.id);
            var dear = Combat.Create(6, GearSlot.Body, Rarity.Rare, h.def.id);
            var mid = Combat.Create(3, GearSlot.Head, Rarity.Magic, h.def.id);
            Bank.Items.AddRange(new[] { mid, cheap, dear });
            // Sorted by value, high to low: the first cell holds the dearest piece.
            typeof(RealmHUD).GetField("bankDesc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            Tab(0); Sort(1);
            Click(1385, 303);
            TakeFirst();
            Assert.Same(dear, h.bag.Last());
            // The weapons tab shows only the weapon, the armour tab only armour.
            Tab(1); TakeFirst();
            Assert.Same(cheap, h.bag.Last());
            Tab(2); TakeFirst();
            Assert.Same(mid, h.bag.Last());
            Assert.Empty(Bank.Items);
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void HouseChestOpensTheVault()
        {
            var h = Game.Playing();
            Skills.GainXp(SkillId.Construction, 200000);
            Skills.Add("plank_juniper", 3); Skills.Add("nails", 3);
            Assert.Null(House.Build("chest", 0));
            House.Owned = true;
            int paid;                      // the achievements that level and the house pay, one a second, are paid
            do { paid = Achievements.Unlocked.Count; Game.Steps(31); } while (Achievements.Unlocked.Count > paid);
            h.Teleport(House.Arrival);
            Game.Steps(2);
            Open(h, Interactables.All.OfType<HouseSpot>().First(sp => sp.spot.id == "chest"));
            Click(730, 466);               // "Open the bank"
            Assert.True(RealmHUD.TownOpen);
            Tab(0);
            h.gold = 500;
            Click(841, 806);               // + All
            Assert.Equal((0, 500), (h.gold, Bank.Gold));
            Game.Steps(10);                // the vault stays open inside the house
            Assert.True(RealmHUD.TownOpen);
            Assert.Empty(Game.Errors);
        }
    }
}
