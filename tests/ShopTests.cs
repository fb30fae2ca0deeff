// Merchant stalls, meal shops, the Grand Exchange and the commodities market, reached as a player does:
// the hero stands at the NPC or shop, E opens its window, and clicks go to the window's own buttons at
// their GUI positions (s = 1 on the stand-in's 1920x1080 screen, worked out from the HUD's layout code).
using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;
using static Realm.Tests.Game;

namespace Realm.Tests
{
    public class ShopTests
    {
        /// <summary>Stands the hero at the thing and presses E, as a player opens its window.</summary>
        internal static void Open(Hero h, IInteractable it)
        {
            Use(h, it);
            Assert.True(RealmHUD.TownOpen);
        }

        internal static void Close() { Key(KeyCode.E); Assert.False(RealmHUD.TownOpen); }

        [Fact]
        public void EveryPlacedStallSellsGearAndPotionsAndBuysFromTheBag()
        {
            var h = Game.Playing();
            var stalls = Interactables.All.OfType<TownNpc>().Where(n => n.role == NpcRole.Merchant)
                .GroupBy(n => n.shopId).Select(g => g.First()).ToList();
            Assert.Equal(8, stalls.Count);
            foreach (var npc in stalls)
            {
                var shop = Commerce.Shop(npc.shopId);
                Assert.Equal(npc.shopId, shop.id);
                h.gold = 5000; h.potions = 3; h.bag.Clear();
                h.bag.Add(Combat.Create(1, GearSlot.Body, Rarity.Magic, h.def.id));
                Open(h, npc);
                bool gear = shop.sellsWeapons || shop.sellsArmour;
                float top = 540f - (shop.sellsPotions && gear ? 560f : 500f) / 2f - 10f, y0 = top + 132f;
                if (gear)
                {
                    // The first ware, for its price, into the bag; none while the bag is full.
                    var ware = Commerce.Stock(shop.id, h)[0];
                    int price = Commerce.BuyPrice(ware), gold = h.gold;
                    float gy = y0 + (shop.sellsPotions ? 88f : 0f) + 43f;
                    Click(513, gy);
                    Assert.Equal(gold - price, h.gold);
                    Assert.Same(ware, h.bag[1]);
                    while (h.bag.Count < 20) h.bag.Add(Combat.Create(0, GearSlot.Head, Rarity.Common, h.def.id));
                    gold = h.gold;
                    Click(513, gy);
                    Assert.Equal(gold, h.gold);
                    Assert.Equal(20, h.bag.Count);
                }
                if (shop.sellsPotions)
                {
                    // One potion, then a bundle of five up to the pouch's cap (8 at level 1), then no more.
                    Click(840, y0 + 36);
                    Assert.Equal(4, h.potions);
                    Click(962, y0 + 36);
                    Assert.Equal(4, h.potions);
                    h.potions = 3;
                    int gold = h.gold;
                    Click(962, y0 + 36);
                    Assert.Equal(8, h.potions);
                    Assert.Equal(gold - Commerce.PotionBundlePrice(h), h.gold);
                    Click(840, y0 + 36);
                    Assert.Equal(8, h.potions);
                }
                {
                    // The first thing in the bag sold for the stall's price, where the stall buys.
                    var first = h.bag[0];
                    int gold = h.gold, n = h.bag.Count;
                    Click(1105, y0 + 35);
                    Assert.Equal(shop.buysItems ? gold + Commerce.SellPrice(first) : gold, h.gold);
                    Assert.Equal(shop.buysItems ? n - 1 : n, h.bag.Count);
                }
                Close();
            }
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void MealShopsSellSnacksWhoseBoostShowsAndEnds()
        {
            var h = Game.Playing();
            h.gold = 20000;
            // Al Ain has one of each kind of meal shop; row 0 is the cheapest food on the menu.
            foreach (string kind in new[] { "cafeteria", "baqala", "coffee" })
            {
                var shop = MealShop.All.Where(m => m.kind == kind).OrderBy(m => (m.Position - Regions.AlAinCenter).sqrMagnitude).First();
                var food = Meals.For(kind).Where(m => !m.drink).OrderBy(m => m.price).First();
                Open(h, shop);
                int gold = h.gold;
                Click(794, 367);   // buy
                Assert.Equal(1, Meals.Count(food.id));
                Assert.Equal(gold - Meals.PriceFor(h, food), h.gold);
                Click(889, 367);   // eat
                Assert.Equal(0, Meals.Count(food.id));
                Assert.Same(food, Meals.Food);
                if (kind == "coffee")
                {
                    // Karak chai, fourth on the coffee menu (row 1, column 1): bought and drunk in one click.
                    Click(956 + 350, 442 + 64);
                    Assert.Equal("karak", Meals.Drink?.id);
                }
                Close();
            }
            Assert.True(Meals.DefenceMult < 1f && Meals.RegenMult > 1f);
            // The boosts show in the buff strip, count down in play and end.
            Game.Steps(2);
            var buffs = Hud<IList>("buffs");
            string strip = string.Join("|", buffs.Cast<object>());
            Assert.Contains(Meals.Food.name, strip);
            Assert.Contains("Karak chai", strip);
            Time.timeScale = 600f;   // 20 s of game time a frame
            Game.Steps(62);
            Time.timeScale = 1f;
            Game.Steps(2);
            Assert.Null(Meals.Food);
            Assert.Null(Meals.Drink);
            Assert.Equal(1f, Meals.DefenceMult);
            Assert.DoesNotContain("Karak", string.Join("|", buffs.Cast<object>()));
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void GrandExchangeSellsListingsAndBuysTheBag()
        {
            var h = Game.Playing();
            h.gold = 20000;
            Open(h, Interactables.All.OfType<TownNpc>().First(n => n.role == NpcRole.Exchange));
            var stock = Commerce.Stock("exchange", h);
            Assert.Equal(8, stock.Count);
            var listing = stock[0];
            int price = Commerce.BuyPrice(listing);
            Click(522, 484);
            Assert.Equal(20000 - price, h.gold);
            Assert.Same(listing, h.bag[0]);
            Assert.Equal(7, stock.Count);
            int pays = Commerce.ExchangeSellPrice(listing);
            Assert.True(pays > Commerce.SellPrice(listing));
            Click(1125, 447);
            Assert.Empty(h.bag);
            Assert.Equal(20000 - price + pays, h.gold);
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void CommoditiesMarketTradesAndItsPricesMove()
        {
            var h = Game.Playing();
            h.gold = 1000;
            Open(h, Interactables.All.OfType<TownNpc>().First(n => n.role == NpcRole.Exchange));
            Click(1158, 314);   // the "Commodities market" tab; its first row is the first material
            var m = Skills.Materials[0];
            Skills.Add(m.id, 5);
            int each = Market.SellPrice(m.id);
            Click(1191, 447);   // sell 1
            Assert.Equal(4, Skills.Count(m.id));
            Assert.Equal(1000 + each, h.gold);
            float dented = Market.Price(m.id);
            Click(1265, 447);   // sell all
            Assert.Equal(0, Skills.Count(m.id));
            Assert.True(Market.Price(m.id) < dented);
            int gold = h.gold, cost = Market.BuyPrice(m.id);
            Click(1349, 447);   // buy
            Assert.Equal(1, Skills.Count(m.id));
            Assert.Equal(gold - cost, h.gold);
            Close();

            // Every tick moves prices and adds to their history; the trend is the last move.
            Random.InitState(15);
            var others = Skills.Materials.Skip(1).ToArray();
            var before = others.Select(x => Market.Price(x.id)).ToArray();
            int hist = Market.History(m.id).Count;
            Time.timeScale = 600f;   // one 20 s tick a frame
            Game.Steps(1);
            Assert.Equal(System.Math.Min(Market.HistoryLength, hist + 1), Market.History(m.id).Count);
            Assert.Contains(others, x => Market.Price(x.id) != before[System.Array.IndexOf(others, x)]);
            var hs = Market.History(m.id);
            Assert.Equal((hs[hs.Count - 1] - hs[hs.Count - 2]) / hs[hs.Count - 2], Market.Trend(m.id), 4);
            // A boom lifts its material above its baseline, a glut sinks one below it.
            foreach (bool boom in new[] { true, false })
            {
                Market.ForceEvent(boom);
                var hit = Skills.Materials.First(x => Market.EventText == (boom ? "Demand for " + x.name + " is surging at the Exchange" : "The market is flooded with " + x.name));
                Game.Steps(5);
                Assert.True(boom ? Market.Price(hit.id) > hit.basePrice * 1.1f : Market.Price(hit.id) < hit.basePrice * 0.9f);
                Game.Steps(3);
            }
            Time.timeScale = 1f;
            Assert.Empty(Game.Errors);
        }
    }
}
