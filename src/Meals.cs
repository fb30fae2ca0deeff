/*
 * Runs the timed food and drink buffs, all as static state that every caller shares. Menu is the
 * fixed catalogue. Bag counts carried snacks by id, and two slots each hold one active snack with
 * its own countdown. Buy charges gold scaled by level and adds to Bag. Use takes one from Bag,
 * fills the food or drink slot and restarts that slot's clock. Tick runs both clocks down and
 * empties a slot when it expires, while the multiplier properties read the active snacks and
 * Load/Store copy Bag and both slots to and from SaveData.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    /// <summary>
    /// 🍽️ Food & drink that boosts you for a while.
    ///
    /// You carry a pocket of meals and eat or drink them between fights.
    /// Each one buys a timed boost — a snack's worth of buff. Food and
    /// drink run in separate slots, so one of each can be active at a time.
    /// Bought from the cafeteria, the coffee shop or the baqala.
    /// </summary>
    public static class Meals
    {
        /// <summary>
        /// One catalogue entry, filled in by object initializers in Menu and never changed by this
        /// class afterwards.
        /// </summary>
        public class Snack
        {
            /// <summary>
            /// An entry with shop "both" is returned by For whatever shop name is asked for.
            /// </summary>
            public string id, name, desc, shop;       // shop = "cafeteria"|"coffee"|"baqala"|"both"
            public int price;
            /// <summary>
            /// True sends the snack to the Drink slot in Use; false sends it to the Food slot.
            /// </summary>
            public bool drink;                        // drink = held in the other slot
            // timed buffs (0..1 fractions), all optional
            public float str, atk, def, mana, regen, magic;
            /// <summary>Readable boost list with the duration.</summary>
            public string Boosts
            {
                // Lists only the boosts above zero, each shown as a percentage by the P0 format,
                // so a str of 0.12 reads as about 12 percent of strength; the duration is always
                // added at the end.
                get
                {
                    var b = new List<string>();
                    if (str > 0) b.Add($"+{str:P0} strength");
                    if (atk > 0) b.Add($"+{atk:P0} attack");
                    if (def > 0) b.Add($"+{def:P0} defence");
                    if (mana > 0) b.Add($"+{mana:P0} mana");
                    if (regen > 0) b.Add($"+{regen:P0} mana regen");
                    if (magic > 0) b.Add($"+{magic:P0} magic");
                    return string.Join("  ·  ", b) + $"  ·  {minutes:0} min";
                }
            }
            /// <summary>
            /// Duration in minutes, 20 unless the entry sets its own; Use turns it into seconds for
            /// the slot clocks.
            /// </summary>
            public float minutes = 20f;
        }

        /// <summary>
        /// Ids are looked up by Get, which returns the first match. Load keeps saved bag entries
        /// and slots only when their id is still found here.
        /// </summary>
        public static readonly Snack[] Menu = new[]
        {
            // ── cafeteria food ──
            new Snack { id = "francisco",  name = "Francisco",            shop = "cafeteria", price = 1800, str = 0.12f,  desc = "Chicken, cheese and the house sauce, pressed hot. Pure strength." },
            new Snack { id = "london",     name = "London",               shop = "cafeteria", price = 2400, str = 0.08f,  atk = 0.10f,  desc = "The cafeteria's pride: strength and attack in one roll." },
            new Snack { id = "zinger",     name = "Zinger combo",         shop = "cafeteria", price = 2200, def = 0.15f,  desc = "Crispy fillet, fries and a can. Stand your ground." },
            new Snack { id = "tikka",      name = "Chicken tikka",        shop = "cafeteria", price = 1500, str = 0.06f,  def = 0.06f,  desc = "Charred and spiced: a little of everything." },
            new Snack { id = "shawarma",   name = "Shawarma",             shop = "cafeteria", price = 1300, str = 0.05f,  atk = 0.08f,  desc = "Rolled tight with garlic and pickles. Quick hands." },
            new Snack { id = "falafel",    name = "Falafel",              shop = "cafeteria", price = 900,  def = 0.08f,  desc = "Crunchy and cheap. Keeps you standing." },
            new Snack { id = "chipsroll",  name = "Chips and cheese roll",shop = "cafeteria", price = 1100, str = 0.05f,  def = 0.05f,  desc = "Crisps and cream cheese in a paratha: a late-night classic." },
            new Snack { id = "club",       name = "Club sandwich",        shop = "cafeteria", price = 3000, str = 0.07f,  atk = 0.07f,  def = 0.07f,  minutes = 25,  desc = "Three layers, three boosts. The all-rounder." },
            // ── cafeteria drinks ──
            new Snack { id = "karak",      name = "Karak chai",           shop = "both", price = 500,  drink = true, regen = 0.15f, magic = 0.05f, desc = "Strong, sweet and spiced. The Realm runs on it." },
            new Snack { id = "sulaimani",  name = "Sulaimani",            shop = "cafeteria", price = 600,  drink = true, mana = 0.10f,   desc = "Black tea with lemon: a clear head." },
            new Snack { id = "avocado",    name = "Avocado juice",        shop = "cafeteria", price = 1400, drink = true, mana = 0.20f,   desc = "Thick, sweet, topped with honey and nuts." },
            new Snack { id = "cocktail",   name = "Fruit cocktail",       shop = "cafeteria", price = 1600, drink = true, mana = 0.10f, magic = 0.10f, desc = "Layered mango, strawberry and avocado." },
            new Snack { id = "mango",      name = "Mango juice",          shop = "cafeteria", price = 900,  drink = true, magic = 0.12f,  desc = "Fresh Alphonso mango." },
            new Snack { id = "lemonmint",  name = "Lemon mint",           shop = "cafeteria", price = 800,  drink = true, regen = 0.25f,  desc = "Ice cold and sharp: mana flows back fast." },
            // ── coffee shop ──
            new Snack { id = "gahwa",      name = "Gahwa",                shop = "coffee", price = 700,  drink = true, magic = 0.10f, regen = 0.10f, desc = "Arabic coffee with cardamom and saffron, poured from the dallah." },
            new Snack { id = "saffrontea", name = "Saffron tea",          shop = "coffee", price = 900,  drink = true, mana = 0.15f,   desc = "Golden and fragrant." },
            new Snack { id = "camelmilk",  name = "Camel milk",           shop = "coffee", price = 800,  drink = true, mana = 0.10f, regen = 0.10f, desc = "From the Al Ain herds." },
            new Snack { id = "gahwadates", name = "Dates and gahwa",      shop = "coffee", price = 1200, str = 0.08f,  def = 0.04f,   desc = "The majlis welcome: three dates, a small cup." },
            new Snack { id = "luqaimat",   name = "Luqaimat",             shop = "coffee", price = 1000, def = 0.10f,   desc = "Golden dumplings in date syrup." },
            new Snack { id = "khameer",    name = "Khameer bread",        shop = "coffee", price = 1100, str = 0.06f,  atk = 0.06f,  desc = "Soft sweet bread with dates and cheese." },
            // ── baqala ──
            new Snack { id = "chillicrisps", name = "Chilli crisps",      shop = "baqala", price = 350,  str = 0.05f,  minutes = 10, desc = "The red bag. Hot enough to hit harder." },
            new Snack { id = "cheesepuffs",  name = "Cheese puffs",       shop = "baqala", price = 350,  atk = 0.05f,  minutes = 10, desc = "Orange fingers, sharp aim." },
            new Snack { id = "peanuts",      name = "Salted peanuts",     shop = "baqala", price = 300,  def = 0.06f,  minutes = 10, desc = "A handful of armour." },
            new Snack { id = "datebiscuit",  name = "Date biscuits",      shop = "baqala", price = 450,  str = 0.04f, def = 0.04f, minutes = 12, desc = "Ma'amoul filled with dates." },
            new Snack { id = "wafer",        name = "Chocolate wafer",    shop = "baqala", price = 400,  str = 0.03f, atk = 0.03f, minutes = 10, desc = "Snaps clean." },
            new Snack { id = "bizr",         name = "Sunflower seeds",    shop = "baqala", price = 250,  atk = 0.08f,  minutes = 10, desc = "Bizr: crack, spit, aim." },
            new Snack { id = "laban",        name = "Laban",              shop = "baqala", price = 400,  drink = true, mana = 0.10f,   minutes = 15, desc = "Cold salted buttermilk." },
            new Snack { id = "orange",       name = "Orange juice",       shop = "baqala", price = 450,  drink = true, magic = 0.08f,  minutes = 15, desc = "Fresh from the fridge by the door." },
            new Snack { id = "grape",        name = "Sparkling grape",    shop = "baqala", price = 500,  drink = true, magic = 0.06f, regen = 0.06f, minutes = 15, desc = "Fizzy and purple." },
            new Snack { id = "energy",       name = "Energy drink",       shop = "baqala", price = 900,  drink = true, regen = 0.15f, magic = 0.06f, minutes = 15, desc = "A tall can of lightning." },
            new Snack { id = "water",        name = "Water",              shop = "baqala", price = 100,  drink = true, regen = 0.05f, minutes = 15, desc = "Never leave the baqala without one." },
        };

        /// <summary>Price for one snack — prices scale with the hero's level,
        /// and you can still eat at level 1.</summary>
        public static int PriceFor(Hero hero, Snack s)
        {
            // A null hero counts as level 1. The factor is 0.15 + level/35, kept between 0.2 and
            // 2.5: level 1 gives about 0.179, which is raised to 0.2; level 10 gives about 0.436;
            // from level 83 on it is capped at 2.5.
            float f = Mathf.Clamp(0.15f + (hero != null ? hero.level : 1) / 35f, 0.2f, 2.5f);
            // Rounds to the nearest 10 gold with a floor of 10: Francisco (1800) at level 1 costs
            // 1800 × 0.2 = 360, and Karak (500) at level 10 gives 217.9, which rounds to 220.
            return Mathf.Max(10, Mathf.RoundToInt(s.price * f / 10f) * 10);
        }

        /// <summary>What you're carrying, by snack id → count.</summary>
        public static readonly Dictionary<string, int> Bag = new Dictionary<string, int>();

        /// <summary>
        /// Active food snack, or null. Only Use, Tick and Load set it.
        /// </summary>
        public static Snack Food { get; private set; }        // active food boost
        public static Snack Drink { get; private set; }       // active drink boost
        /// <summary>Seconds left on each.</summary>
        public static float FoodLeft { get; private set; }
        /// <summary>
        /// Seconds remaining on the drink slot; Tick lowers it only while Drink is set.
        /// </summary>
        public static float DrinkLeft { get; private set; }

        /// <summary>
        /// Linear search of Menu; returns null for an unknown or null id.
        /// </summary>
        public static Snack Get(string id)
        {
            foreach (var s in Menu) if (s.id == id) return s;
            return null;
        }
        /// <summary>
        /// Lazily yields the entries of one shop plus every "both" entry, so Karak appears in the
        /// cafeteria, coffee and baqala lists.
        /// </summary>
        public static IEnumerable<Snack> For(string shop)
        {
            foreach (var s in Menu) if (s.shop == shop || s.shop == "both") yield return s;
        }
        /// <summary>
        /// Returns 0 for ids not in Bag, which lets Buy and Use treat an absent snack like an empty
        /// count.
        /// </summary>
        public static int Count(string id) => Bag.TryGetValue(id, out var n) ? n : 0;

        /// <summary>🍽️ Buy one — gold in, snack in your pocket.</summary>
        public static void Buy(Hero hero, Snack s, int n = 1)
        {
            // The cost is worked out before the null check, which does no harm because PriceFor
            // treats a null hero as level 1.
            int cost = PriceFor(hero, s) * n;
            // While Admin.Unlocked is set, the gold check is skipped here and the next line takes
            // no gold, so the purchase is free.
            if (hero == null || (hero.gold < cost && !Admin.Unlocked))
            { RealmGame.Toast("Not enough gold"); return; }
            if (!Admin.Unlocked) { hero.gold -= cost; GameStats.Gold(-cost); }
            // Adds n to the count already carried, or creates the entry.
            Bag[s.id] = Count(s.id) + n;
            RealmAudio.Play(Sfx.Coin, 1f, 0.05f);
            // Buying changes gold and Bag, so a save is requested.
            RealmGame.SaveSoon();
        }

        /// <summary>Eat or drink: take one and start the boost clock.
        /// Food and drink are separate slots, so you can hold one of each.</summary>
        public static void Use(Hero hero, Snack s)
        {
            // Does nothing, without a message, when the snack is not carried.
            if (hero == null || s == null || Count(s.id) <= 0) return;
            Bag[s.id] = Count(s.id) - 1;
            // Drops ids that reach zero, so Bag and the saved list never hold empty entries.
            if (Bag[s.id] <= 0) Bag.Remove(s.id);
            // A new snack replaces the one in its slot and its clock starts over from the full
            // duration; boosts of the same kind never stack across two snacks in one slot.
            if (s.drink) { Drink = s; DrinkLeft = s.minutes * 60f; }
            else         { Food = s;  FoodLeft  = s.minutes * 60f; }
            // Mana works two ways: ManaMult raises max mana while the snack is active, and here
            // the hero also gets that fraction of MaxMana back at once, capped at MaxMana. Avocado
            // juice (0.20) with 100 max mana restores 20.
            if (s.mana > 0) hero.mana = Mathf.Min(hero.MaxMana, hero.mana + hero.MaxMana * s.mana);
            RealmAudio.Play(Sfx.Potion, 1f, 0.05f);
            // Floating name above the hero, bluish for drinks and warm for food, and the toast
            // below uses matching colours.
            Fx.DamageNumber(hero.transform.position + Vector3.up * 2.4f, s.name,
                            s.drink ? new Color(0.55f, 0.75f, 1f) : new Color(1f, 0.8f, 0.45f), 0.9f, Fx.Kind.Text);
            RealmGame.Toast($"{s.name}: {s.Boosts}",
                            s.drink ? new Color(0.6f, 0.8f, 1f) : new Color(1f, 0.85f, 0.55f));
            RealmGame.SaveSoon();
        }

        /// <summary>Count the boosts down — each runs out separately.</summary>
        public static void Tick(float dt)
        {
            // Expects the seconds elapsed since the last call. Each slot runs on its own, and the
            // slot is nulled once its time reaches zero, so the toast appears only once.
            if (Food != null)
            {
                FoodLeft -= dt;
                if (FoodLeft <= 0f) { RealmGame.Toast($"Your {Food.name} has worn off."); Food = null; }
            }
            if (Drink != null)
            {
                DrinkLeft -= dt;
                if (DrinkLeft <= 0f) { RealmGame.Toast($"Your {Drink.name} has worn off."); Drink = null; }
            }
        }

        /// <summary>Stat multipliers from whatever's active (food + drink).</summary>
        static float Sum(System.Func<Snack, float> f) =>
            (Food != null ? f(Food) : 0f) + (Drink != null ? f(Drink) : 0f);

        /// <summary>
        /// Strength counts in full and attack at half: London (0.08 str, 0.10 atk) gives 1 + 0.08 +
        /// 0.05 = 1.13.
        /// </summary>
        public static float DamageMult  => 1f + Sum(s => s.str) + Sum(s => s.atk) * 0.5f;     // strength and half of attack add to damage
        /// <summary>
        /// A flat bonus, not a multiplier: attack 0.10 adds 6.
        /// </summary>
        public static float AccuracyBonus => Sum(s => s.atk) * 60f;
        /// <summary>
        /// Multiplies incoming damage. The defence total is capped at 0.4, so the result never
        /// drops below 0.6; a Zinger combo (0.15) gives 0.85.
        /// </summary>
        public static float DefenceMult => 1f - Mathf.Min(0.4f, Sum(s => s.def));              // incoming damage
        /// <summary>
        /// Each of these three adds the food and drink fractions to 1, so with nothing active they
        /// are 1.
        /// </summary>
        public static float ManaMult    => 1f + Sum(s => s.mana);                              // max mana
        public static float RegenMult   => 1f + Sum(s => s.regen);
        public static float MagicMult   => 1f + Sum(s => s.magic);

        /// <summary>Persist & restore. Active boosts keep the time they had left.</summary>
        public static void Load(SaveData s)
        {
            // Clears everything first, so a null save or one without meals leaves an empty bag and
            // no active boosts.
            Bag.Clear(); Drink = Food = null; DrinkLeft = FoodLeft = 0f;
            // Skips null entries, counts of zero or less and ids missing from Menu; if an id
            // repeats, the last count wins.
            if (s?.meals != null)
                foreach (var m in s.meals)
                    if (m != null && m.count > 0 && Get(m.id) != null) Bag[m.id] = m.count;
            // A slot comes back only with time left above zero and an id found in Menu, and it
            // keeps the seconds it had.
            if (s != null && s.mealFoodLeft > 0)
            { Food = Get(s.mealFood); FoodLeft = Food != null ? s.mealFoodLeft : 0f; }
            if (s != null && s.mealDrinkLeft > 0)
            { Drink = Get(s.mealDrink); DrinkLeft = Drink != null ? s.mealDrinkLeft : 0f; }
        }
        /// <summary>
        /// Replaces any earlier list in the save rather than adding to it.
        /// </summary>
        public static void Store(SaveData s)
        {
            s.meals = new List<PouchSave>();
            foreach (var kv in Bag) s.meals.Add(new PouchSave { id = kv.Key, count = kv.Value });
            // An empty slot is saved as a null id with 0 seconds, which Load reads as no boost.
            s.mealFood = Food?.id;      s.mealFoodLeft  = Food  != null ? FoodLeft  : 0f;
            s.mealDrink = Drink?.id;    s.mealDrinkLeft = Drink != null ? DrinkLeft : 0f;
        }
    }
}
