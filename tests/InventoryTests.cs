// The inventory (I or B) and the spellbook (N), worked through their windows with the mouse.
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Realm.Tests
{
    public class InventoryTests
    {
        // Where the windows draw their controls at the stand-in's 1920x1080 screen (UI scale 1).
        static Vector2 BagCell(int i) => new Vector2(885f + (i % 5) * 120f, 317f + (i / 5) * 120f);
        static readonly Vector2 WeaponCell = new Vector2(556f, 381f);
        /// <summary>
        /// The right-click menu's corner is capped at x 1700 and y 896, then row r lies 105 right
        /// and 50 + 32r down: for BagCell(0) (885, 317) and row 2 that gives (990, 431).
        /// </summary>
        static Vector2 MenuRow(Vector2 at, int row) => new Vector2(Mathf.Min(at.x, 1920f - 220f) + 105f, Mathf.Min(at.y, 1080f - 174f - 10f) + 50f + row * 32f);
        /// <summary>
        /// Key slots sit 94.8 apart from x 490 and the key button is 43.4 into a slot, so slot 1's
        /// is clicked at (628.2, 382).
        /// </summary>
        static Vector2 SlotKey(int slot) => new Vector2(490f + slot * 94.8f + 43.4f, 382f);
        /// <summary>
        /// The clear button is 73.8 into a slot and higher up: slot 4 gives (943, 335).
        /// </summary>
        static Vector2 SlotClear(int slot) => new Vector2(490f + slot * 94.8f + 73.8f, 335f);
        static readonly Vector2 DefaultKeys = new Vector2(1355f, 419f);
        /// <summary>
        /// Abilities are laid out two to a row, 467 apart across and 162 down, with their key
        /// buttons 27.9 apart: PlaceOn(0, 4) is (775.6, 582).
        /// </summary>
        static Vector2 PlaceOn(int ability, int key) => new Vector2(490f + (ability % 2) * 467f + 174f + key * 27.9f, 454f + (ability / 2) * 162f + 128f);

        /// <summary>
        /// Three frames let the GUI take the click before the asserts read its effect.
        /// </summary>
        static void Click(Vector2 gui, int button = 0) { InputFeed.Click(gui, button); Game.Steps(3); }
        static bool Toasted(string text) => RealmGame.Toasts.Any(t => t.text.Contains(text));

        [Fact]
        public void TheInventoryEquipsUnequipsPricesDropsPreviewsAndAStallBuysFromTheBag()
        {
            // The hero holds a starter weapon, kept in starter so its move into the bag can be
            // checked.
            var h = PlayTests.Hero();
            var sword = Combat.Create(0, GearSlot.Weapon, Rarity.Legendary, h.def.id);
            var helm = Combat.Create(0, GearSlot.Head, Rarity.Magic, h.def.id);
            var starter = h.weapon;
            h.bag.Add(sword); h.bag.Add(helm);
            // The score before any change feeds both the tip's "from" figure and the later check
            // that the sword raised it.
            int score = GearScore.Total(h);

            InputFeed.Press(KeyCode.B); Game.Steps(2);
            // MoveMouse takes screen coordinates with y from the bottom, so the cell's GUI y is
            // flipped against the 1080 height.
            InputFeed.MoveMouse(new Vector2(BagCell(0).x, 1080f - BagCell(0).y)); Game.Steps(2);   // the tip shows
            var hud = RealmGame.Instance.GetComponent<RealmHUD>();
            // ItemTip is private, so it is called by reflection with the hero, the sword and a
            // null third argument to get the text the hover shows.
            var tip = (string)typeof(RealmHUD).GetMethod("ItemTip", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(hud, new object[] { h, sword, null });
            // N0 formats with group separators, so the expected line matches the tip's number
            // format.
            Assert.Contains("Gear Score " + score.ToString("N0") + " → " + GearScore.With(h, sword).ToString("N0"), tip);

            Click(BagCell(0));                                     // equip: the starter goes to the bag
            Assert.Same(sword, h.weapon);
            // The sword leaves the bag and the starter is appended, which moves the helm into cell
            // 0.
            Assert.Equal(new[] { helm, starter }, h.bag);
            Assert.True(GearScore.Total(h) > score);
            Click(WeaponCell);                                     // unequip to the bag
            Assert.Null(h.weapon);
            // The unequipped sword goes to the end of the bag, behind the helm and the starter.
            Assert.Equal(new[] { helm, starter, sword }, h.bag);

            // Button 1 is the right click; cell 0 holds the helm here, so the price answer names
            // it.
            Click(BagCell(0), 1); Click(MenuRow(BagCell(0), 2));   // right-click: Check price
            Assert.StartsWith(helm.name + ": the Grand Exchange pays", Game.Hud<string>("priceCheck"));
            Click(new Vector2(1393f, 775f));                       // the answer's ×
            Assert.Null(Game.Hud<string>("priceCheck"));
            Click(BagCell(0), 1); Click(MenuRow(BagCell(0), 3));   // Drop
            // Dropping takes the helm out of the bag and leaves it on the ground as a LootDrop.
            Assert.Equal(new[] { starter, sword }, h.bag);
            Assert.Contains(LootDrop.All, l => l.item == helm);
            // After the drop the sword has moved to cell 1.
            Click(BagCell(1), 1); Click(MenuRow(BagCell(1), 1));   // Preview
            Assert.Same(sword, Game.Hud<Item>("previewItem"));
            InputFeed.Press(KeyCode.Escape); Game.Steps(2);        // closes the preview and the bag
            Assert.Null(Game.Hud<Item>("previewItem"));

            // a stall buys from the bag
            var stall = Object.FindObjectsByType<TownNpc>(FindObjectsSortMode.None)
                .Where(n => n.role == NpcRole.Merchant && Commerce.Shop(n.shopId).buysItems)
                .OrderBy(n => (n.Position - h.transform.position).sqrMagnitude).First();
            // The hero is put two units in front of the nearest merchant whose shop buys items,
            // and 40 frames pass before the keeper is used.
            h.Teleport(stall.Position + stall.transform.forward * 2f);
            Game.Steps(40);
            stall.Interact();                                      // what a click on the keeper does
            Game.Steps(2);
            var shop = Commerce.Shop(stall.shopId);
            // The stall window is 560 tall when the shop sells potions and weapons or armour,
            // otherwise 500; with 500 the cell below is (1104.8, 446.8), the stall's first bag
            // slot, which holds the starter.
            float gh = shop.sellsPotions && (shop.sellsWeapons || shop.sellsArmour) ? 560f : 500f;
            var cell = new Vector2(960f - 520f + 630f + 34.8f, 540f - gh / 2f - 10f + 104f + 28f + 34.8f);
            // Gold and the sell price are read before the click so the sale's gain can be checked
            // exactly.
            int gold = h.gold, price = Commerce.SellPrice(starter);
            Click(cell);
            Assert.Equal(new[] { sword }, h.bag);
            Assert.Equal(gold + price, h.gold);                    // the price the stall shows
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void TheSpellbookPlacesClearsAndRebindsAndNewAbilitiesTakeTheFirstFreeKey()
        {
            var h = PlayTests.Hero();
            InputFeed.Press(KeyCode.N); Game.Steps(2);
            // Placing an ability on a key moves it rather than copying it, so slot 0 turns empty
            // (-1).
            Click(PlaceOn(0, 4));                                  // Cleave onto key 5: it leaves key 1
            Assert.Equal(0, Spellbook.Loadout[4]);
            Assert.Equal(-1, Spellbook.Loadout[0]);
            Click(SlotClear(4));
            Assert.Equal(-1, Spellbook.Loadout[4]);

            // A click on a slot's key button waits for the next key pressed.
            Click(SlotKey(1));                                     // rebind slot 2
            InputFeed.Press(KeyCode.Q); Game.Steps(2);             // reserved: refused, still waiting
            Assert.Equal(KeyCode.Alpha2, Spellbook.Keys[1]);
            Assert.True(Toasted("Q is already used by the game"));
            InputFeed.Press(KeyCode.F); Game.Steps(2);
            Assert.Equal(KeyCode.F, Spellbook.Keys[1]);
            InputFeed.Press(KeyCode.N); Game.Steps(2);             // closes the book
            Click(DefaultKeys);
            // DefaultKeys with the book shut leaves the binding to F.
            Assert.Equal(KeyCode.F, Spellbook.Keys[1]);            // the book is closed: no click lands there
            InputFeed.Press(KeyCode.N); Game.Steps(2);
            Click(DefaultKeys);
            // With the book open, DefaultKeys puts slot 2 back on Alpha2.
            Assert.Equal(KeyCode.Alpha2, Spellbook.Keys[1]);
            InputFeed.Press(KeyCode.N); Game.Steps(2);

            // combat level 20 brings a new ability, placed on the first free key: 1, emptied above
            Assert.Equal(20, h.def.skills[4].unlock);
            while (Combat.CombatLevel < 20) Combat.AwardFlat(h.def.id, 400f);
            // Slot 0, emptied by the move above, is the first -1 in the loadout, so ability 4
            // lands there while slots 4 to 9 stay empty.
            Assert.Equal(4, Spellbook.Loadout[0]);
            Assert.Equal(new[] { 4, 1, 2, 3, -1, -1, -1, -1, -1, -1 }, Spellbook.Loadout);
            Assert.Empty(Game.Errors);
        }
    }
}
