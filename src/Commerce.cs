/*
 * Handles prices, shop stock and the hero's trades with shops, plus a vault that keeps items, gold
 * and gathering materials apart from the hero. Shops are looked up by id. Stock rolls a shop's
 * wares and caches them until the hero's level or class changes, and Buy takes items from that
 * cached list. Each trade checks its limits before changing any gold or bag contents, then records
 * the gold change, plays a sound and, for most trades, asks for a save. Bank keeps its contents in
 * static fields that Load and LoadMats replace and StoreMats copies out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Realm
{
    /// <summary>Buying, selling and the vault.</summary>
    public static class Commerce
    {
        /// <summary>
        /// The flags say which wares a shop carries. Stock reads sellsWeapons and sellsArmour to
        /// decide what to roll.
        /// </summary>
        public class ShopDef
        {
            public string id, name, keeper, subtitle;
            public bool sellsPotions, buysItems, sellsWeapons, sellsArmour;
        }
        /// <summary>
        /// Looked up by id through Shop. The first entry doubles as the fallback for any unknown
        /// id.
        /// </summary>
        public static readonly ShopDef[] Shops =
        {
            new ShopDef { id = "dutyfree", name = "Airport Duty Free", keeper = "Aisha", subtitle = "Airport Road  ·  supplies for the journey, and a fair price for your finds", sellsPotions = true, buysItems = true },
            new ShopDef { id = "general", name = "Salem's stall", keeper = "Salem", subtitle = "Souq Guild  ·  fair prices since the Age of Pearls", sellsPotions = true, buysItems = true },
            new ShopDef { id = "goods", name = "Khalid's Goods", keeper = "Khalid", subtitle = "Souq Guild  ·  supplies and a fair price for your finds", sellsPotions = true, buysItems = true },
            new ShopDef { id = "weapons", name = "Yousef's Forge", keeper = "Yousef", subtitle = "Bladesmith of the Watch  ·  arms for your school", sellsWeapons = true, buysItems = true },
            new ShopDef { id = "armour", name = "Mariam's Armoury", keeper = "Mariam", subtitle = "Armourer of the Watch  ·  plate, leather, mail and robes", sellsArmour = true, buysItems = true },
            new ShopDef { id = "park", name = "Umm Saif's Kiosk", keeper = "Umm Saif", subtitle = "Family Park  ·  remedies for hunters, and a fair price for trophies", sellsPotions = true, buysItems = true },
            new ShopDef { id = "marina", name = "Latifa's Marina Atelier", keeper = "Latifa", subtitle = "Marina Mall  ·  fine arms and armour for your school", sellsPotions = true, sellsWeapons = true, sellsArmour = true, buysItems = true },
            new ShopDef { id = "alchemy", name = "Rashed's Alchemy", keeper = "Rashed", subtitle = "Remedies from the sweet spring", sellsPotions = true },
        };
        /// <summary>
        /// Keyed by shop id. Each entry holds the hero level and class the list was rolled for, and
        /// the rolled items themselves.
        /// </summary>
        static readonly Dictionary<string, (int level, HeroClass cls, List<Item> items)> stock = new Dictionary<string, (int, HeroClass, List<Item>)>();
        /// <summary>
        /// Unknown ids fall back to the first shop, including "exchange", which has no entry. For
        /// the exchange, neither sellsWeapons nor sellsArmour is then set, so Stock skips straight
        /// to the exchange block.
        /// </summary>
        public static ShopDef Shop(string id) => Array.Find(Shops, s => s.id == id) ?? Shops[0];
        /// <summary>
        /// 12 gold plus 5 per hero level, assuming level 1 for a null hero. A level 10 hero pays
        /// 62.
        /// </summary>
        public static int PotionPrice(Hero h) => Mathf.RoundToInt(12 + (h != null ? h.level : 1) * 5);
        /// <summary>A bundle is five potions, at a little under the price of five single flasks.</summary>
        public const int PotionBundle = 5;
        /// <summary>
        /// At level 10 this is 62 × 5 × 0.9 = 279, against 310 for five single flasks.
        /// </summary>
        public static int PotionBundlePrice(Hero h) => Mathf.RoundToInt(PotionPrice(h) * PotionBundle * 0.9f);
        /// <summary>
        /// Score times one plus the rarity's enum value, plus one, so even a zero score sells for
        /// 1. For example, score 10 at rarity value 2 gives 31.
        /// </summary>
        public static int SellPrice(Item it) => Mathf.RoundToInt(it.Score * (1 + (int)it.rarity)) + 1;
        /// <summary>What the exchange gives for an item.</summary>
        public static int ExchangeSellPrice(Item it) => Mathf.RoundToInt(SellPrice(it) * 1.5f);
        /// <summary>
        /// Four times the base value plus 15, so the item that sells for 31 costs 135.
        /// </summary>
        public static int BuyPrice(Item it) => Mathf.RoundToInt(it.Score * (1 + (int)it.rarity) * 4f) + 15;
        /// <summary>A shop's wares, rolled once per shop per level, carrying the hero's build class.</summary>
        public static List<Item> Stock(string shopId, Hero hero)
        {
            // The cached stock is reused only while both the level and the class match. A level-up
            // or a class change rerolls the whole list, dropping anything left in the old one.
            if (stock.TryGetValue(shopId, out var s) && s.level == hero.level && s.cls == hero.def.id)
                return s.items;
            var list = new List<Item>();
            var shop = Shop(shopId);
            // One common, three magic and two rare items. Rares are made one level above the hero.
            var rarities = new[] { Rarity.Common, Rarity.Magic, Rarity.Magic, Rarity.Magic, Rarity.Rare, Rarity.Rare };
            if (shop.sellsWeapons || shop.sellsArmour)
            {
                int i = 0;
                foreach (var r in rarities)
                    list.Add(Make(hero.level + (r == Rarity.Rare ? 1 : 0), r, hero.def.id, shop.sellsWeapons && (!shop.sellsArmour || i++ % 2 == 0)));
            }
            if (shopId == "exchange")
            {
                // Eight items in all: a weapon and a non-weapon for each of three rare entries and
                // one legendary, all one level above the hero.
                foreach (var r in new[] { Rarity.Rare, Rarity.Rare, Rarity.Rare, Rarity.Legendary })
                {
                    for (int i = 0; i < 2; i++)
                        list.Add(Make(hero.level + 1, r, hero.def.id, i == 0));
                }
            }
            stock[shopId] = (hero.level, hero.def.id, list);
            return list;
        }
        static Item Make(int level, Rarity rarity, HeroClass cls, bool weapon)
        {
            var slot = weapon ? GearSlot.Weapon : Combat.RandomSlot(cls);
            // If the class's random slot comes back as None, a body piece is made instead.
            if (slot == GearSlot.None && !weapon) slot = GearSlot.Body;
            return Combat.Create(Combat.TierFor(level), slot, rarity, cls);
        }
        /// <summary>Buys a shop's item into the bag.</summary>
        public static bool Buy(Hero hero, string shopId, Item it)
        {
            int price = BuyPrice(it);
            // Both checks come before any gold is taken, so a refused purchase changes nothing.
            if (hero.gold < price) { RealmGame.Toast("Not enough gold"); return false; }
            if (hero.bag.Count >= Hero.BagSize) { RealmGame.Toast("Your bag is full"); return false; }
            hero.gold -= price;
            GameStats.Gold(-price);
            // Removing the item from the cached list keeps it from being offered again until the
            // stock is rerolled.
            Stock(shopId, hero).Remove(it);
            hero.bag.Add(it);
            RealmAudio.Play(Sfx.Coin, 1f, 0.05f);
            RealmHUD.Feed("Bought " + it.name, it.Color, RealmIcons.ForItem(it));
            RealmGame.SaveSoon();
            return true;
        }
        public static void BuyPotions(Hero hero, int count, int price)
        {
            // The price is taken as given and not derived from count here. A purchase that would
            // overfill the pouch is refused whole, never filled in part.
            if (hero.gold < price) { RealmGame.Toast("Not enough gold"); return; }
            if (hero.potions + count > hero.MaxPotions)
            {
                RealmGame.Toast($"Your pouch holds {hero.MaxPotions} potions");
                return;
            }
            hero.gold -= price;
            GameStats.Gold(-price);
            hero.AddPotions(count);
            RealmAudio.Play(Sfx.Coin, 1f, 0.05f);
            RealmHUD.Feed($"+{count} healing potion{(count > 1 ? "s" : "")}", new Color(1f, 0.45f, 0.42f), "health-potion");
        }
        public static void SellToExchange(Hero hero, Item it)
        {
            // Pays only if the item was actually in the bag, so a repeated call for the same item
            // gives nothing.
            if (!hero.bag.Remove(it)) return;
            int gold = ExchangeSellPrice(it);
            hero.gold += gold;
            GameStats.Gold(gold);
            RealmAudio.Play(Sfx.Coin, 1f, 0.05f);
            RealmHUD.Feed($"Sold {it.name} for {gold:N0}", new Color(1f, 0.84f, 0.4f), "two-coins");
            RealmGame.SaveSoon();
        }
    }

    /// <summary>The vault — items, gold and materials kept apart from a hero's bag.</summary>
    public static class Bank
    {
        public const int Slots = 40;
        public static readonly List<Item> Items = new List<Item>();
        public static int Gold;
        /// <summary>
        /// Inside Bank, the name Mats means this dictionary of material id to count, not the Mats
        /// helper class. Only positive counts are kept in it.
        /// </summary>
        public static readonly Dictionary<string, int> Mats = new Dictionary<string, int>();
        public static void Deposit(Hero hero, Item it)
        {
            // Nothing is stored unless the item actually left the bag.
            if (!hero.bag.Remove(it)) return;
            Items.Add(it);
            RealmAudio.Play(Sfx.Pickup, 1f, 0.05f);
            RealmGame.SaveSoon();
        }
        public static void Withdraw(Hero hero, Item it)
        {
            // Bag space is checked first, and the item moves only if the vault held it.
            if (hero.bag.Count >= Hero.BagSize) { RealmGame.Toast("Your bag is full"); return; }
            if (!Items.Remove(it)) return;
            hero.bag.Add(it);
            RealmAudio.Play(Sfx.Pickup, 1f, 0.05f);
            RealmGame.SaveSoon();
        }
        public static void DepositGold(Hero hero, int amount)
        {
            // The amount is clamped to what the hero carries, so asking for 80 with 50 in hand
            // moves 50. Zero or negative requests do nothing.
            amount = Mathf.Min(amount, hero.gold);
            if (amount <= 0) return;
            hero.gold -= amount;
            Gold += amount;
            RealmAudio.Play(Sfx.Coin, 1f, 0.05f);
            RealmGame.SaveSoon();
        }
        public static void WithdrawGold(Hero hero, int amount)
        {
            // The same clamp, this time against the vault's balance.
            amount = Mathf.Min(amount, Gold);
            if (amount <= 0) return;
            Gold -= amount;
            hero.gold += amount;
            RealmAudio.Play(Sfx.Coin, 1f, 0.05f);
            RealmGame.SaveSoon();
        }

        public static int MatCount(string id) => Mats.TryGetValue(id, out var n) ? n : 0;
        public static void DepositMat(string id, int n)
        {
            // Only as many as the gathering pouch holds are moved. The pouch is reduced through
            // Skills.Add with a negative count.
            n = Mathf.Min(n, Skills.Count(id));
            if (n <= 0) return;
            Skills.Add(id, -n);
            Mats[id] = MatCount(id) + n;
            RealmAudio.Play(Sfx.Pickup, 1f, 0.05f);
            RealmGame.SaveSoon();
        }
        public static void WithdrawMat(string id, int n)
        {
            n = Mathf.Min(n, MatCount(id));
            if (n <= 0) return;
            Mats[id] = MatCount(id) - n;
            // Emptied entries are removed so the dictionary keeps only positive counts.
            if (Mats[id] <= 0) Mats.Remove(id);
            Skills.Add(id, n);
            RealmAudio.Play(Sfx.Pickup, 1f, 0.05f);
            RealmGame.SaveSoon();
        }
        /// <summary>Sends the player's whole gathering pouch to the vault.</summary>
        public static void DepositAllMats()
        {
            // Iterates over a copy, because each DepositMat goes through Skills.Add and the pouch
            // may change while the loop runs.
            foreach (var kv in new List<KeyValuePair<string, int>>(Skills.Pouch))
                DepositMat(kv.Key, kv.Value);
        }
        public static void LoadMats(List<PouchSave> list)
        {
            Mats.Clear();
            // Skips null entries, non-positive counts and ids that Skills.Get does not recognise.
            // A null list leaves the vault with no materials.
            if (list != null) foreach (var m in list) if (m != null && m.count > 0 && Skills.Get(m.id) != null) Mats[m.id] = m.count;
        }
        public static List<PouchSave> StoreMats()
        {
            var list = new List<PouchSave>();
            foreach (var kv in Mats) list.Add(new PouchSave { id = kv.Key, count = kv.Value });
            return list;
        }
        /// <summary>
        /// Replaces the vault's items and gold outright. A null list leaves it with no items.
        /// </summary>
        public static void Load(List<Item> items, int gold)
        {
            Items.Clear();
            if (items != null) Items.AddRange(items);
            Gold = gold;
        }
    }
}
