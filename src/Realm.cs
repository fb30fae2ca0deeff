/*
 * Holds the game's fixed hero and loot data. ClassDef builds a four-entry table of hero classes
 * with base stats, damage multipliers and eight skills each, and looks a class up by using its
 * HeroClass value as an array index. Item is a serializable loot record: its properties work out
 * the gear slot, tier name, comparison score, rarity colour and equip rule from its stored fields.
 * ItemGen rolls random drops. Roll picks rarity, class and tier, then hands construction to
 * Combat.Create, while RollLegacy builds a class-bound item itself, scaling stats by level and
 * rarity and naming it from the word tables. Both rollers draw from UnityEngine.Random, so their
 * results depend on its shared global state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    /// <summary>
    /// One hero class's tuning. Get returns the instances held in All as shared references, so
    /// editing a field at run time changes it for every caller of that class.
    /// </summary>
    public class ClassDef
    {
        public HeroClass id;
        public string name, blurb;
        public Color color;
        public float baseHp, baseMana, baseDamage;
        public float attackRange, attackSpeed;   // attacks per second
        public float moveSpeed;
        public bool rangedBasic;
        public float lifeOnHit;                  // heal fraction of basic-attack damage
        /// <summary>
        /// A value of 1 leaves damage unchanged. Dune Hunter and Falcon Sage never set damageTaken,
        /// so they keep this default and only lower damageDealt.
        /// </summary>
        public float damageTaken = 1f, damageDealt = 1f;   // class identity multipliers
        /// <summary>
        /// BuildAll gives every class eight entries. The first four pass 0 and null as the last two
        /// constructor arguments, and the later four pass 20, 40, 65 and 90 with a name string.
        /// </summary>
        public SkillDef[] skills;

        /// <summary>
        /// Built once during type initialization, before any code can call Get.
        /// </summary>
        public static readonly ClassDef[] All = BuildAll();

        /// <summary>
        /// Indexes by the enum's integer value, so it works only for values 0 to 3. Any other value
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static ClassDef Get(HeroClass c) => All[(int)c];

        static ClassDef[] BuildAll()
        {
            // Size 4 matches the four classes assigned below and the Random.Range(0, 4) cast to
            // HeroClass in ItemGen. A class added to the enum needs a slot here, or Get will throw
            // or return null.
            var list = new ClassDef[4];
            // Each entry is stored at its own enum value rather than in declaration order, so
            // reordering these blocks does not change what Get returns.
            list[(int)HeroClass.SandKnight] = new ClassDef
            {
                id = HeroClass.SandKnight, name = "Sand Knight",
                blurb = "Descendants of the Watch's guards. Shield and oath; they heal as they strike.",
                color = new Color(0.85f, 0.7f, 0.35f),
                baseHp = 160, baseMana = 60, baseDamage = 14, attackSpeed = 1.1f,
                attackRange = 2.4f, moveSpeed = 6.5f, rangedBasic = false, lifeOnHit = 0.04f,
                damageTaken = 0.78f, damageDealt = 1.18f,
                skills = new[] {
                    new SkillDef("Cleave", "Sweep every foe in front of you.",
                        SkillKind.MeleeArc, 10, 1.2f, 1.6f, 3.6f, 0f, new Color(1,0.8f,0.3f), 0, null),
                    new SkillDef("Shield Charge", "Charge to the cursor, hitting everything in your path.",
                        SkillKind.Dash, 15, 5f, 1.8f, 2.2f, 12f, new Color(1,0.9f,0.5f), 0, null),
                    new SkillDef("Oath of the Watch", "Take 50% less damage for 6 seconds.",
                        SkillKind.Buff, 20, 15f, 0f, 0f, 0f, new Color(0.9f,0.9f,0.6f), 0, null),
                    new SkillDef("Watch's Judgement", "Slam the ground at the cursor.",
                        SkillKind.GroundBurst, 30, 8f, 4f, 4.5f, 10f, new Color(1,0.6f,0.2f), 0, null),
                    new SkillDef("Sand Whirl", "Spin with your blade raised, cutting and slowing every foe around you.",
                        SkillKind.Nova, 22, 7f, 2f, 4.5f, 0f, new Color(1f,0.85f,0.45f), 20, "crossed-swords"),
                    new SkillDef("Rallying Cry", "Call on the Watch: restore 30% of your life.",
                        SkillKind.Heal, 25, 18f, 0.3f, 0f, 0f, new Color(1,0.9f,0.55f), 40, "crown"),
                    new SkillDef("Rampart Leap", "Leap far to the cursor, crushing everything you land through.",
                        SkillKind.Dash, 24, 9f, 2.8f, 3f, 15f, new Color(1f,0.75f,0.35f), 65, "checked-shield"),
                    new SkillDef("Fall of the Fortress", "The castle's wrath: a huge slam at the cursor that deals enormous damage.",
                        SkillKind.GroundBurst, 45, 20f, 7.5f, 6.5f, 12f, new Color(1f,0.55f,0.15f), 90, "castle"),
                }
            };
            list[(int)HeroClass.NightViper] = new ClassDef
            {
                id = HeroClass.NightViper, name = "Night Viper",
                blurb = "The island's quiet couriers. Shadows, speed and blades that find the gap.",
                color = new Color(0.45f, 0.3f, 0.65f),
                baseHp = 115, baseMana = 80, baseDamage = 12, attackSpeed = 1.8f,
                attackRange = 2.2f, moveSpeed = 7.5f, rangedBasic = false, lifeOnHit = 0.015f,
                damageTaken = 0.88f, damageDealt = 1.15f,
                skills = new[] {
                    new SkillDef("Venom Strike", "A heavy strike on the nearest foe in front of you.",
                        SkillKind.MeleeArc, 8, 0.8f, 2.4f, 2.6f, 0f, new Color(0.5f,1,0.4f), 0, null),
                    new SkillDef("Shadow Step", "Blink to the cursor.",
                        SkillKind.Blink, 12, 4f, 0f, 0f, 14f, new Color(0.6f,0.3f,0.9f), 0, null),
                    new SkillDef("Fan of Blades", "Throw blades in every direction.",
                        SkillKind.Volley, 18, 3f, 1.3f, 0.6f, 14f, new Color(0.8f,0.8f,1), 0, null),
                    new SkillDef("Viper's Bite", "Poison bursts from the cursor.",
                        SkillKind.GroundBurst, 28, 7f, 3.5f, 4f, 12f, new Color(0.3f,0.9f,0.3f), 0, null),
                    new SkillDef("Smoke Veil", "Vanish into smoke: take 50% less damage for 6 seconds.",
                        SkillKind.Buff, 20, 16f, 0f, 0f, 0f, new Color(0.6f,0.5f,0.8f), 20, "maze"),
                    new SkillDef("Assassinate", "A thrown stiletto that seeks the foe under the cursor for a huge hit.",
                        SkillKind.Projectile, 20, 6f, 4.6f, 0.8f, 16f, new Color(0.75f,1,0.6f), 40, "stiletto"),
                    new SkillDef("Dance of Daggers", "A storm of blades flies out in every direction.",
                        SkillKind.Volley, 28, 6f, 2.2f, 0.6f, 16f, new Color(0.85f,0.9f,1), 65, "plain-dagger"),
                    new SkillDef("Death Lotus", "Burst into a whirling bloom of poison that shreds everything nearby.",
                        SkillKind.Nova, 40, 15f, 5.2f, 7f, 0f, new Color(0.35f,1,0.45f), 90, "crystal-cluster"),
                }
            };
            list[(int)HeroClass.DuneHunter] = new ClassDef
            {
                id = HeroClass.DuneHunter, name = "Dune Hunter",
                blurb = "Caravan scouts and falconers. Their arrows are tuned to the desert's long sightlines.",
                color = new Color(0.4f, 0.65f, 0.35f),
                baseHp = 120, baseMana = 75, baseDamage = 11, attackSpeed = 1.4f,
                attackRange = 13f, moveSpeed = 7f, rangedBasic = true, lifeOnHit = 0.01f,
                damageDealt = 0.9f,
                skills = new[] {
                    new SkillDef("Multishot", "Fire a fan of arrows at the cursor.",
                        SkillKind.Volley, 12, 1.5f, 1.1f, 0.5f, 16f, new Color(0.9f,1,0.6f), 0, null),
                    new SkillDef("Desert Roll", "Roll quickly toward the cursor.",
                        SkillKind.Dash, 8, 3f, 0.5f, 1.5f, 8f, new Color(0.9f,0.8f,0.5f), 0, null),
                    new SkillDef("Falcon Strike", "A falcon dives on the foe at the cursor.",
                        SkillKind.Projectile, 15, 2f, 3.2f, 1.2f, 20f, new Color(1,0.95f,0.8f), 0, null),
                    new SkillDef("Rain of Arrows", "Arrows rain down on the cursor.",
                        SkillKind.GroundBurst, 30, 8f, 3.8f, 5f, 16f, new Color(0.7f,1,0.5f), 0, null),
                    new SkillDef("Oasis Rest", "Bind your wounds in a heartbeat: restore 30% of your life.",
                        SkillKind.Heal, 25, 16f, 0.3f, 0f, 0f, new Color(0.5f,1,0.7f), 20, "palm-tree"),
                    new SkillDef("Piercing Shot", "A long, heavy arrow at the foe under the cursor.",
                        SkillKind.Projectile, 18, 4f, 4.4f, 1.0f, 26f, new Color(1,1,0.75f), 40, "pocket-bow"),
                    new SkillDef("Sand Trap", "Sand erupts around you, hurting and slowing every foe nearby.",
                        SkillKind.Nova, 24, 9f, 2.2f, 5.5f, 0f, new Color(0.95f,0.8f,0.45f), 65, "stone-pile"),
                    new SkillDef("Storm of Falcons", "A flight of falcons tears into everything at the cursor.",
                        SkillKind.GroundBurst, 45, 18f, 6.6f, 7f, 18f, new Color(1,0.95f,0.8f), 90, "eagle-emblem"),
                }
            };
            list[(int)HeroClass.FalconSage] = new ClassDef
            {
                id = HeroClass.FalconSage, name = "Falcon Sage",
                blurb = "Keepers of sand-craft. Fire, frost and wind drawn from the dunes.",
                color = new Color(0.3f, 0.55f, 0.9f),
                baseHp = 100, baseMana = 120, baseDamage = 13, attackSpeed = 1.2f,
                attackRange = 12f, moveSpeed = 6.5f, rangedBasic = true, lifeOnHit = 0f,
                damageDealt = 0.9f,
                skills = new[] {
                    new SkillDef("Fireball", "A fireball that explodes on impact.",
                        SkillKind.Projectile, 14, 1f, 2.6f, 3f, 18f, new Color(1,0.45f,0.1f), 0, null),
                    new SkillDef("Frost Nova", "Freeze and slow everything around you.",
                        SkillKind.Nova, 20, 6f, 1.5f, 6f, 0f, new Color(0.5f,0.85f,1), 0, null),
                    new SkillDef("Sand Step", "Teleport to the cursor.",
                        SkillKind.Blink, 15, 3f, 0f, 0f, 16f, new Color(0.95f,0.85f,0.5f), 0, null),
                    new SkillDef("Oasis Mend", "Restore 40% of your health.",
                        SkillKind.Heal, 35, 12f, 0.4f, 0f, 0f, new Color(0.4f,1,0.7f), 0, null),
                    new SkillDef("Sun Ward", "A shield of sunlight: take 50% less damage for 6 seconds.",
                        SkillKind.Buff, 22, 18f, 0f, 0f, 0f, new Color(1,0.85f,0.4f), 20, "sunbeams"),
                    new SkillDef("Meteor", "Call down a burning stone on the cursor.",
                        SkillKind.GroundBurst, 35, 10f, 5f, 5f, 18f, new Color(1,0.4f,0.1f), 40, "earth-crack"),
                    new SkillDef("Arcane Volley", "Five bolts of raw magic fan out toward the cursor.",
                        SkillKind.Volley, 24, 4f, 1.9f, 0.5f, 18f, new Color(0.7f,0.6f,1), 65, "wizard-staff"),
                    new SkillDef("Sandstorm", "Become the eye of a sandstorm that flays everything around you.",
                        SkillKind.Nova, 50, 16f, 5.6f, 8f, 0f, new Color(0.95f,0.8f,0.5f), 90, "frozen-orb"),
                }
            };
            return list;
        }
    }

    /// <summary>
    /// [Serializable] lets Unity store and show these public fields. The expression-bodied members
    /// below are properties, so they are recomputed from the fields and never saved.
    /// </summary>
    [Serializable]
    public class Item
    {
        public string name;
        public Rarity rarity;
        public bool isWeapon;
        public int itemLevel;
        public float damage, armor, bonusHp, bonusMana;
        public ItemType type;             // sword, bow, plate...
        public HeroClass bindClass;       // class the item is bound to
        public bool bound;                // true = class-bound (legacy); false = universal
        /// <summary>
        /// With the default of -1, TierName returns null until a tier is set.
        /// </summary>
        public int tier = -1;              // index into Combat.Tiers for universal items
        /// <summary>
        /// None is the unset value. The Slot property turns None into Body for non-weapons.
        /// </summary>
        public GearSlot slot = GearSlot.None;
        public int reqLevel;
        public float accuracy;
        public bool relic;

        /// <summary>
        /// isWeapon wins over whatever slot holds. For example, an armour item left at
        /// GearSlot.None reports Body, and a weapon reports Weapon even if slot was set to
        /// something else.
        /// </summary>
        public GearSlot Slot => isWeapon ? GearSlot.Weapon : (slot == GearSlot.None ? GearSlot.Body : slot);
        /// <summary>
        /// The bounds check covers the default -1 and any index past the end of Combat.Tiers,
        /// returning null instead of throwing.
        /// </summary>
        public string TierName => (tier >= 0 && tier < Combat.Tiers.Length) ? Combat.Tiers[tier].name : null;

        /// <summary>
        /// A weighted sum for comparing items. For example, damage 10 and armor 4 with no other
        /// stats give 10×2 + 4×1.5 = 26.
        /// </summary>
        public float Score => damage * 2 + armor * 1.5f + accuracy * 1.2f + bonusHp * 0.3f + bonusMana * 0.2f;
        public Color Color => RarityColor(rarity);
        /// <summary>
        /// Unbound items fit any class. Bound items fit only bindClass.
        /// </summary>
        public bool CanEquip(HeroClass c) => !bound || bindClass == c;

        /// <summary>
        /// Any class other than the first three falls through to Staff, and ArmorFor likewise falls
        /// through to Robe. Every type these two methods return is a key in ItemGen's Bases and
        /// Legendary tables.
        /// </summary>
        public static ItemType WeaponFor(HeroClass c) => c == HeroClass.SandKnight
            ? ItemType.Sword : c == HeroClass.NightViper ? ItemType.Dagger
            : c == HeroClass.DuneHunter ? ItemType.Bow : ItemType.Staff;

        public static ItemType ArmorFor(HeroClass c) => c == HeroClass.SandKnight
            ? ItemType.Plate : c == HeroClass.NightViper ? ItemType.Leather
            : c == HeroClass.DuneHunter ? ItemType.Mail : ItemType.Robe;

        public static string RarityName(Rarity r) => r == Rarity.Common ? "Common" : r.ToString();

        /// <summary>
        /// Common and any rarity not listed here share the off-white colour.
        /// </summary>
        public static Color RarityColor(Rarity r) => r == Rarity.Legendary ? new Color(1f, 0.56f, 0.16f)
            : r == Rarity.Rare ? new Color(1f, 0.86f, 0.36f)
            : r == Rarity.Magic ? new Color(0.45f, 0.62f, 1f) : new Color(0.88f, 0.86f, 0.82f);

        /// <summary>
        /// Lists only positive stats, joined by ", ". An item with no positive stat gives an empty
        /// string, and a weapon with damage and life gives the form "+X damage, +Y life".
        /// </summary>
        public string StatLine()
        {
            var parts = new List<string>();
            if (damage > 0) parts.Add("+" + Num.F(damage) + " damage");
            // Armour uses the fixed "0" format, which shows a whole number, while the other stats
            // go through Num.F.
            if (armor > 0) parts.Add($"+{armor:0} armour");
            if (bonusHp > 0) parts.Add("+" + Num.F(bonusHp) + " life");
            if (bonusMana > 0) parts.Add("+" + Num.F(bonusMana) + " mana");
            return string.Join(", ", parts);
        }
    }

    public static class ItemGen
    {
        /// <summary>
        /// Has an entry for every type WeaponFor and ArmorFor can return, so the Bases[it.type]
        /// lookup in RollLegacy always finds a list.
        /// </summary>
        static readonly Dictionary<ItemType, string[]> Bases = new Dictionary<ItemType, string[]>
        {
            [ItemType.Sword] = new[] { "Scimitar", "Watch Blade", "Broadsword", "Warden's Sabre" },
            [ItemType.Dagger] = new[] { "Khanjar", "Viper Fang", "Night Stiletto", "Courier's Knife" },
            [ItemType.Bow] = new[] { "Falcon Bow", "Dune Longbow", "Caravan Recurve", "Scout's Bow" },
            [ItemType.Staff] = new[] { "Sand Staff", "Oasis Rod", "Sage's Staff", "Watch Sceptre" },
            [ItemType.Plate] = new[] { "Warden Plate", "Watch Cuirass", "Oathbound Mail-plate" },
            [ItemType.Leather] = new[] { "Souq Leathers", "Shadow Jerkin", "Courier's Wrap" },
            [ItemType.Mail] = new[] { "Caravan Mail", "Falconer's Hauberk", "Scout's Scale" },
            [ItemType.Robe] = new[] { "Dune Robe", "Diver's Vestment", "Sage's Mantle" },
        };
        static readonly string[] Prefixes = { "Sunscorched", "Deepbound", "Pearl-lit", "Viper's", "Hollow", "Tidebroken", "Glasswrought", "Elder's" };
        static readonly string[] Suffixes = { "of the Watch", "of the Dunes", "of Sweet Water", "of the Deep", "of Broken Caravans", "of the Old Well" };
        /// <summary>
        /// One fixed name per type, so every legendary of the same type gets the same name.
        /// </summary>
        static readonly Dictionary<ItemType, string> Legendary = new Dictionary<ItemType, string>
        {
            [ItemType.Sword] = "Sultan's Oath", [ItemType.Dagger] = "Zain's Edge",
            [ItemType.Bow] = "Falconer's Gaze", [ItemType.Staff] = "Staff of the Sweet Spring",
            [ItemType.Plate] = "Watchkeeper's Aegis", [ItemType.Leather] = "Shroud of the Night Courier",
            [ItemType.Mail] = "Rex-Bone Hauberk", [ItemType.Robe] = "Mantle of the Serpent King",
        };

        /// Universal drop: a weapon or armor piece at the given realm level,
        /// biased toward the class that would find it most useful.
        public static Item Roll(int level, float luck, HeroClass? forClass = null)
        {
            // rarity
            float r = UnityEngine.Random.value * (1f + luck);
            // r lies between 0 and 1 + luck. With luck 0, r never exceeds 1, so Legendary is
            // impossible, Rare takes 10%, Magic 30% and Common 60%. With luck 0.5, Legendary needs
            // a random value above 1.12/1.5 ≈ 0.747, which is about 25%. Rare then takes about
            // 15%, Magic 20% and Common 40%.
            var rar = r > 1.12f ? Rarity.Legendary : r > 0.9f ? Rarity.Rare : r > 0.6f ? Rarity.Magic : Rarity.Common;
            // The uniform fallback can also land on forClass. With a class given, the total chance
            // of that class is 0.7 + 0.3 × 0.25 = 77.5%. Random.Range with ints excludes its upper
            // bound, so the fallback yields values 0 to 3.
            var cls = forClass.HasValue && UnityEngine.Random.value < 0.7f
                ? forClass.Value : (HeroClass)UnityEngine.Random.Range(0, 4);
            int tier = Combat.TierFor(level);
            // Tier 0 is never lowered. A computed tier of 3 becomes 2 a quarter of the time, and
            // never drops by more than one step.
            if (tier > 0 && UnityEngine.Random.value < 0.25f) tier--; // a little leftover gear
            // The slot choice, stats and naming come from Combat, so this method only decides
            // rarity, class and tier.
            return Combat.Create(tier, Combat.RandomSlot(cls), rar, cls);
        }

        /// Original class-bound drop logic. Prefer Roll() for world drops.
        public static Item RollLegacy(int level, float luck, HeroClass? forClass = null)
        {
            // rarity
            float r = UnityEngine.Random.value * (1f + luck);
            // Uses the same rarity thresholds as Roll, so luck shifts the odds in the same way.
            var rar = r > 1.12f ? Rarity.Legendary : r > 0.9f ? Rarity.Rare : r > 0.6f ? Rarity.Magic : Rarity.Common;

            // Weapon or armour with equal odds. The choice fixes both the item type and which of
            // damage or armor gets a value.
            bool isW = UnityEngine.Random.value < 0.5f;
            var cls = forClass.HasValue && UnityEngine.Random.value < 0.7f ? forClass.Value : (HeroClass)UnityEngine.Random.Range(0, 4);

            // Grows by 0.45 per step of the rarity's integer value. For example, a rarity whose
            // value is 2 gives 1.9.
            float mult = 1f + (int)rar * 0.45f;

            var it = new Item
            {
                rarity = rar, isWeapon = isW, itemLevel = level,
                bound = true, bindClass = cls,
                type = isW ? Item.WeaponFor(cls) : Item.ArmorFor(cls),
            };
            // A weapon gets only damage, and armour gets only armor. For example, at level 10 with
            // mult 1, the base is 19, and the 0.8–1.2 spread rounds to a value between 15 and 23.
            if (isW) it.damage = Mathf.Round((3 + level * 1.6f) * mult * UnityEngine.Random.Range(0.8f, 1.2f));
            else it.armor = Mathf.Round((2 + level * 1.10f) * mult * UnityEngine.Random.Range(0.8f, 1.2f));
            // Rarities at or above Magic get life 70% of the time, and those at or above Rare
            // always get mana. For example, at level 10 with mult 1.45, life is 58 × 0.6–1.2,
            // which gives about 35 to 70.
            if (rar >= Rarity.Magic && UnityEngine.Random.value < 0.7f) it.bonusHp = Mathf.Round(level * 4 * mult * UnityEngine.Random.Range(0.6f, 1.2f));
            if (rar >= Rarity.Rare) it.bonusMana = Mathf.Round(level * 2 * mult * UnityEngine.Random.Range(0.6f, 1.2f));

            // Picked before the switch, even for Legendary, which ignores it and uses the fixed
            // name.
            string baseName = Pick(Bases[it.type]);
            switch (rar)
            {
                case Rarity.Common: it.name = baseName; break;
                // Magic items get either a prefix or a suffix with even odds, never both. Rare
                // items always get both.
                case Rarity.Magic: it.name = UnityEngine.Random.value < 0.5f ? Pick(Prefixes) + " " + baseName : baseName + " " + Pick(Suffixes); break;
                case Rarity.Rare: it.name = Pick(Prefixes) + " " + baseName + " " + Pick(Suffixes); break;
                // Catches Legendary and any rarity beyond Rare, using the type's single fixed
                // name.
                default: it.name = Legendary[it.type]; break;
            }
            return it;
        }

        /// <summary>
        /// The int overload of Random.Range excludes its upper bound, so each index from 0 to
        /// Length − 1 is equally likely. An empty array would throw, but every table above has
        /// entries.
        /// </summary>
        static string Pick(string[] a) => a[UnityEngine.Random.Range(0, a.Length)];
    }
}
