/*
 * Keeps the hero's six combat skills as static XP totals and turns them into levels through a
 * precomputed XP table. From those levels it derives a combat level, a total level and a coarse
 * power level. XP enters through AwardDamage and AwardFlat, which split it over the current
 * training mode's skills via Add. When a level rises, Add fires effects, recalculates the hero and
 * requests a save. Load and Store move the XP array and the mode between SaveData and this static
 * state, and older saves are seeded from their power level. The levels also feed the hit-chance
 * and level-gap multipliers, while the tier ladder and per-line name tables drive Create, which
 * rolls gear stats and names for a class.
 */
using UnityEngine;

namespace Realm
{
    // RuneScape-style combat: six skills that level independently, one combat
    // level as the headline number, tier gear with named pieces, and level
    // differences that scale damage both ways.
    public static class Combat
    {
        /// <summary>
        /// Each hero class maps to one of these through LineOf, and the line picks weapon names,
        /// armour part names, training modes and which skills count for accuracy and power.
        /// </summary>
        public enum Line { Melee, Assassin, Ranged, Magic }

        /// <summary>
        /// Display names indexed by (int)CombatSkill, so their order must match that enum; Add
        /// reads them for level-up toasts.
        /// </summary>
        public static readonly string[] Names = { "Precision", "Might", "Guard", "Vitality", "Marksmanship", "Sorcery" };
        public static readonly string[] Icons = { "crossed-swords", "earth-crack", "shield-reflect", "healing", "high-shot", "fireball" };

        /// <summary>
        /// Cumulative XP per level, built once: XPT[l] is the total XP needed to reach level l, for
        /// levels 1 to 99.
        /// </summary>
        static readonly int[] XPT = BuildTable();
        /// <summary>
        /// Raw XP for the six skills, indexed by (int)CombatSkill; this one static array is what
        /// Level, Add, SetAll, Reset, Load and Store all read or write.
        /// </summary>
        public static readonly int[] Xp = new int[6];
        public static string Mode;      // chosen attack-XP split; null = recommended for the class

        // Skill XP scales with damage dealt.
        public const float XpRate = 1.5f;

        // The ladder, weakest → strongest. lvl is the recommended level and the
        // item's level requirement.
        public class Tier
        {
            public string id, name;
            public int    lvl;
            /// <summary>
            /// Stat multiplier that Create applies linearly to damage, armour and accuracy, so a
            /// Mythic piece rolls about fifteen times a Bronze one of the same slot and rarity.
            /// </summary>
            public float  m;
            public Color  col;
            public bool   glow;
        }

        public static readonly Tier[] Tiers = new Tier[]
        {
            new Tier { id = "bronze",  name = "Bronze",       lvl = 1,  m = 1f,    col = new Color(.72f, .46f, .24f) },
            new Tier { id = "iron",    name = "Iron",         lvl = 10, m = 2f,    col = new Color(.60f, .64f, .67f) },
            new Tier { id = "steel",   name = "Steel",        lvl = 20, m = 3f,    col = new Color(.73f, .76f, .80f) },
            new Tier { id = "glass",   name = "Desert Glass", lvl = 30, m = 4.2f,  col = new Color(.37f, .83f, .75f), glow = true },
            new Tier { id = "obsidian",name = "Obsidian",     lvl = 40, m = 5.6f,  col = new Color(.69f, .50f, 1f),  glow = true },
            new Tier { id = "gold",    name = "Falcon Gold",  lvl = 55, m = 7.4f,  col = new Color(.89f, .73f, .35f), glow = true },
            new Tier { id = "sunfire", name = "Sunfire",      lvl = 70, m = 9.6f,  col = new Color(1f,  .48f, .10f), glow = true },
            new Tier { id = "ascend",  name = "Ascendant",    lvl = 85, m = 12.5f, col = new Color(.96f, .87f, .61f), glow = true },
            new Tier { id = "mythic",  name = "Mythic",       lvl = 99, m = 15f,   col = new Color(1f,  .42f, .55f), glow = true },
        };

        // Weapon names per line, weakest to strongest.
        static readonly System.Collections.Generic.Dictionary<Line, string[]> WeaponNames =
            new System.Collections.Generic.Dictionary<Line, string[]>
        {
            { Line.Melee, new[] { "Sword", "Scimitar", "Greatsword", "Twin Khanjars", "War Axe", "Falcon Glaive", "Blade", "Kingsblade of the Deep" } },
            { Line.Assassin, new[] { "Daggers", "Katars", "Twin Khanjars", "Glass Shivs", "Claws", "Falcon Talons", "Fangs", "Viper's Kiss" } },
            { Line.Ranged, new[] { "Short Bow", "Crossbow", "Longbow", "Chakram", "Repeater", "Falcon Bow", "Harpoon", "Dunestorm Bow" } },
            { Line.Magic, new[] { "Staff", "Wand", "Orb Staff", "Prism", "Tome", "Falcon Scepter", "Lantern", "Oasis Heartstaff" } },
        };

        /// <summary>
        /// Armour part names per line; relic is a prefix that PieceName uses only for Ascendant
        /// armour.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<Line, (string head, string body, string legs, string relic)> Parts =
            new System.Collections.Generic.Dictionary<Line, (string, string, string, string)>
        {
            { Line.Melee,    ("Helm", "Platebody", "Platelegs", "Kingsguard") },
            { Line.Assassin, ("Cowl", "Shadow vest", "Shadow leggings", "Nightstalker") },
            { Line.Ranged,   ("Coif", "Leathers", "Chaps", "Falconer") },
            { Line.Magic,    ("Hat", "Robe Top", "Robe Skirt", "Oracle") },
        };

        /// <summary>
        /// Create appends one of these at random to Magic-rarity item names.
        /// </summary>
        static readonly string[] Suffixes = { "of the Watch", "of the Dunes", "of Sweet Water", "of the Deep", "of Broken Caravans", "of KLD" };

        // Weapons need the class's accuracy skill; every other piece needs Guard.
        public static CombatSkill ReqSkill(Item it) =>
            it.Slot != GearSlot.Weapon ? CombatSkill.Defence : AccuracySkill(it.bindClass);


        // ---- table & progression ---------------------------------------------

        private static int[] BuildTable()
        {
            // t[1] is never written and stays 0, so zero XP is level 1.
            int[] t = new int[101];
            double points = 0;
            for (int l = 1; l < 99; l++)
            {
                // Runescape.wiki formula: floor(l + 300 × 2^(l / 7)), as running xp.
                points += System.Math.Floor(l + 300.0 * System.Math.Pow(2, l / 7.0));
                // Entry l+1 gets a quarter of the running sum. l = 1 adds floor(1 + 331.2) = 332,
                // so t[2] = 83; l = 2 adds 367 for 699, so t[3] = 174. The last entry filled is
                // t[99].
                t[l + 1] = (int)System.Math.Floor(points / 4);
            }
            t[100] = int.MaxValue;
            return t;
        }

        /// <summary>
        /// Out-of-range levels clamp to 1..99, so XpFor(0) is 0 and XpFor(120) equals XpFor(99).
        /// </summary>
        public static int XpFor(int level) => XPT[Mathf.Clamp(level, 1, 99)];

        public static int Level(CombatSkill s)
        {
            // Walks up from level 1 while the XP reaches the next threshold, stopping at 99; 100
            // XP passes XPT[2] = 83 but not XPT[3] = 174, so the level is 2.
            int x = Xp[(int)s], l = 1;
            while (l < 99 && x >= XPT[l + 1]) l++;
            return l;
        }
        // 0..1 progress toward the next level.
        public static float Progress(CombatSkill s)
        {
            int l = Level(s);
            // Share of the current level's span already earned: at 100 XP, (100 - 83) / (174 - 83)
            // ≈ 0.19. Level 99 reports 1 because it has no next threshold.
            return l >= 99 ? 1f : (Xp[(int)s] - XPT[l]) / (float)(XPT[l + 1] - XPT[l]);
        }

        static int L(CombatSkill s) => Level(s);

        /// <summary>
        /// Defence and Hitpoints count a quarter; the best of Attack plus Strength, or XpRate (1.5)
        /// times Magic or Ranged, counts 0.325. After Reset every skill is 1 except Hitpoints at
        /// 10: 0.25 × 11 + 0.325 × 2 = 3.4, floored to 3.
        /// </summary>
        public static int CombatLevel =>
            Mathf.FloorToInt(0.25f * (L(CombatSkill.Defence) + L(CombatSkill.Hitpoints))
                + 0.325f * Mathf.Max(L(CombatSkill.Attack) + L(CombatSkill.Strength),
                                     Mathf.FloorToInt(XpRate * L(CombatSkill.Magic)),
                                     Mathf.FloorToInt(XpRate * L(CombatSkill.Ranged))));

        // Same formula over a saved snapshot; saves without skills estimate
        // from their power level.
        public static int CombatLevelOf(SaveData s)
        {
            // A null save, or one whose skill array is missing or not six long, falls back to
            // ToCombat of its power level; a null save counts as power 1, giving 3.
            if (s?.combatXp == null || s.combatXp.Length != 6)
                return ToCombat(s != null ? s.level : 1);   // pre-skills save: estimate
            // The same walk as Level, run over the save's array instead of the live Xp.
            int Lv(int i) { int l = 1; while (l < 99 && s.combatXp[i] >= XPT[l + 1]) l++; return l; }
            // Indices 2 and 3 stand where Defence and Hitpoints stand in CombatLevel, 0 and 1
            // where Attack and Strength do, and 5 and 4 where Magic and Ranged do.
            return Mathf.FloorToInt(0.25f * (Lv(2) + Lv(3))
                + 0.325f * Mathf.Max(Lv(0) + Lv(1), Mathf.FloorToInt(XpRate * Lv(5)), Mathf.FloorToInt(XpRate * Lv(4))));
        }
        public static int TotalLevel { get { int t = 0; for (int i = 0; i < 6; i++) t += Level((CombatSkill)i); return t; } }

        /// <summary>
        /// Integer division groups combat levels into bands of eight starting at 3: combat 3 to 10
        /// is power 1, combat 50 is 1 + 47 / 8 = 6, and the result is clamped to 1..15.
        /// </summary>
        public static int PowerLevel => Mathf.Clamp(1 + (CombatLevel - 3) / 8, 1, 15);
        /// <summary>
        /// Reverse of PowerLevel's banding, giving the lowest combat level in a band: power 6 gives
        /// 43, and any power below 1 counts as 1.
        /// </summary>
        public static int ToCombat(int power) => 3 + (Mathf.Max(1, power) - 1) * 8;

        // ---- classes -----------------------------------------------------------
        public static Line LineOf(HeroClass c)
        {
            // SandKnight, NightViper and DuneHunter have their own lines; every other class value
            // falls to Magic.
            switch (c)
            {
                case HeroClass.DuneHunter: return Line.Ranged;
                case HeroClass.NightViper: return Line.Assassin;
                case HeroClass.SandKnight: return Line.Melee;
                default:                   return Line.Magic;
            }
        }
        public static CombatSkill AccuracySkill(HeroClass c)
        {
            // Melee and Assassin split accuracy (Attack) from power (Strength), while Ranged and
            // Magic use one skill for both, as PowerSkill mirrors.
            switch (LineOf(c))
            {
                case Line.Magic:  return CombatSkill.Magic;
                case Line.Ranged: return CombatSkill.Ranged;
                default:          return CombatSkill.Attack;
            }
        }
        public static CombatSkill PowerSkill(HeroClass c)
        {
            switch (LineOf(c))
            {
                case Line.Magic:  return CombatSkill.Magic;
                case Line.Ranged: return CombatSkill.Ranged;
                default:          return CombatSkill.Strength;
            }
        }

        // The combat tab's training focus; the first entry is the class's
        // recommended mode.
        public static (string id, string title, CombatSkill[] s)[] Modes(HeroClass c)
        {
            // These ids are what Mode holds and Store writes to the save, so a renamed id makes
            // saved choices fall back to the first entry.
            switch (LineOf(c))
            {
                case Line.Ranged: return new[] { ("rng", "Marksmanship only", new[] { CombatSkill.Ranged }),
                                                 ("rngdef", "Marksmanship and Guard", new[] { CombatSkill.Ranged, CombatSkill.Defence }) };
                case Line.Magic:  return new[] { ("mag", "Sorcery only", new[] { CombatSkill.Magic }),
                                                 ("magdef", "Sorcery and Guard", new[] { CombatSkill.Magic, CombatSkill.Defence }) };
                default:          return new[] { ("shared", "Precision, Might, Guard", new[] { CombatSkill.Attack, CombatSkill.Strength, CombatSkill.Defence }),
                                                 ("att", "Precision only", new[] { CombatSkill.Attack }),
                                                 ("str", "Might only", new[] { CombatSkill.Strength }),
                                                 ("def", "Guard only", new[] { CombatSkill.Defence }),
                                                 ("attstr", "Precision and Might", new[] { CombatSkill.Attack, CombatSkill.Strength }) };
            }
        }
        public static CombatSkill[] Targets(HeroClass c)
        {
            var modes = Modes(c);
            // Mode is a single static value for every class, so an id that belongs to another
            // class's list also falls through to the recommended mode.
            foreach (var m in modes) if (m.id == Mode) return m.s;
            return modes[0].s;      // unset or a stale id → the class's recommended mode
        }

        // ---- awarding XP -------------------------------------------------------

        public static void Add(CombatSkill s, float amount)
        {
            // Zero and negative amounts award nothing, not even season XP.
            if (amount <= 0) return;
            // The season gets the unrounded amount but the skill gets it rounded, so an award
            // below 0.5 counts for the season and adds no skill XP.
            Season.AddXp(amount);
            // Both levels are captured before the XP changes so the rise can be detected below.
            int before = Level(s), beforeCombat = CombatLevel;
            Xp[(int)s] = (int)Mathf.Min(int.MaxValue, Xp[(int)s] + Mathf.Round(amount));
            int now = Level(s);
            var hero = Hero.Instance;
            // Effects, Recalc and the save request happen only when a skill level rises and a Hero
            // instance exists; other gains only change the array.
            if (now > before && hero != null)
            {
                RealmGame.Toast($"{Names[(int)s]} level {now}!", UIKit.Accent2);
                Fx.DamageNumber(hero.transform.position + Vector3.up * 2.8f, $"{Names[(int)s]} {now}",
                    new Color(1f, .87f, .55f), 1.2f, Fx.Kind.Text);
                RealmAudio.Play(Sfx.LevelUp, 1f, 0.05f);
                // Combat level depends only on skill levels, so it can rise only inside this
                // branch, which is why it is checked here.
                if (CombatLevel > beforeCombat)
                {
                    FxParticles.Pillar(hero.transform.position, new Color(1f, .85f, .40f, 1f));
                    RealmPostFX.Flash = 0.30f;
                    RealmHUD.Banner($"Combat level {CombatLevel}", "Your skills grow", UIKit.Accent2);
                    Spellbook.CheckUnlocks(true);
                }
                hero.Recalc();
                RealmGame.SaveSoon();
            }
        }

        // Damage dealt splits evenly over the mode's skills, plus Vitality (×1.33).
        public static void AwardDamage(HeroClass c, float dealt)
        {
            if (dealt <= 0) return;
            GameStats.Dealt(dealt);
            var targets = Targets(c);
            // Each mode skill gets 6 × dealt split evenly: 10 damage in the three-skill shared
            // mode gives 20 XP each, and Vitality then gets 10 × 1.33 × 1.5 = 19.95, which Add
            // rounds to 20.
            foreach (var s in targets) Add(s, dealt * 4f * XpRate / targets.Length);
            Add(CombatSkill.Hitpoints, dealt * 1.33f * XpRate);
        }

        public static void AwardFlat(HeroClass c, float amount)
        {
            if (amount <= 0) return;
            // Flat awards skip XpRate. The amount is multiplied by six, then three quarters are
            // spread over the mode's skills and a quarter goes to Hitpoints, so 10 in a
            // single-skill mode gives 45 and 15.
            amount *= 6f;
            var targets = Targets(c);
            foreach (var s in targets) Add(s, amount * 0.75f / targets.Length);
            Add(CombatSkill.Hitpoints, amount * 0.25f);
        }

        // ---- combat formula ----------------------------------------------------

        // RS accuracy: your skill vs the defender's, mapped so even play lands
        // mostly.
        public static float HitChance(Hero hero, Enemy e)
        {
            // A missing hero or enemy means a certain hit.
            if (hero == null || e == null) return 1f;
            float attk = Level(AccuracySkill(hero.def.id)) + hero.Accuracy;
            float defn = DefenceLevel(e);
            // Each point of skill-plus-gear accuracy over the enemy's defence adds 1/60 to a base
            // of 0.8. A total of 40 against a level-5 enemy's 31.5 gives 0.8 + 8.5 / 60 ≈ 0.94.
            return Mathf.Clamp(0.8f + (attk - defn) / 60f, 0.35f, 0.98f);
        }
        // RS Defence = 0.9 × combat level, + 20 for a boss, + 8 for an elite.
        public static float DefenceLevel(Enemy e) =>
            ToCombat(e.level) * 0.9f + (e.isBoss ? 20f : e.isElite ? 8f : 0f);

        // Level difference bends the damage both ways: overleveling
        // shreds a mob (up to +25%), fighting above your level means withering —
        // and taking more.
        public static float GapDealt(Hero h, Enemy e)
        { return (h == null || e == null) ? 1f : Mathf.Clamp(1f + (h.CombatLevel - ToCombat(e.level)) * 0.008f, 0.60f, 1.25f); }
        /// <summary>
        /// Damage taken moves faster per level than damage dealt, 0.012 against 0.008. Fifty combat
        /// levels below the enemy, GapTaken hits its 1.6 cap and GapDealt its 0.6 floor. Both
        /// return 1 when either side is null.
        /// </summary>
        public static float GapTaken(Hero h, Enemy e)
        { return (h == null || e == null) ? 1f : Mathf.Clamp(1f + (ToCombat(e.level) - h.CombatLevel) * 0.012f, 0.60f, 1.60f); }

        // ---- save wiring --------------------------------------------------------

        public static void Reset()
        {
            for (int i = 0; i < 6; i++) Xp[i] = 0;
            // Hitpoints starts with level 10's XP, which puts a fresh hero at combat level 3.
            Xp[(int)CombatSkill.Hitpoints] = XPT[10];
            // Null makes Targets use the class's recommended mode.
            Mode = null;
        }

        // The one-time conversion for heroes saved before skills existed: their
        // power level translates to an approximate combat level, dealt out from
        // whatever the class trains (Hitpoints included), so nobody wakes up at 3.
        public static void SeedFromLevel(HeroClass c, int oldLevel)
        {
            // Reset must come first: SetAll writes only the class's own skills, so the rest keep
            // their reset values.
            Reset();
            int want = ToCombat(oldLevel);
            // Raises all trained skills together one level at a time until the combat level
            // reaches the target. A SandKnight with old level 5 wants 35; level 30 gives 0.25 × 60
            // + 0.325 × 60 = 34.5, so it stops at 31 with 35.65, floored to 35. If even 99 falls
            // short, the level-99 values stay.
            for (int lvl = 1; lvl <= 99; lvl++)
            {
                SetAll(c, lvl);
                if (CombatLevel >= want) return;
            }
        }

        public static void SetAll(HeroClass c, int level)
        {
            int v = XpFor(level);
            Xp[(int)CombatSkill.Hitpoints] = Mathf.Max(XPT[10], v);   // 10 is the RS floor
            Xp[(int)CombatSkill.Defence] = v;
            // Defence is set for every line; the line picks whether Ranged, Magic, or Attack and
            // Strength get the same XP.
            var line = LineOf(c);
            if (line == Line.Ranged) Xp[(int)CombatSkill.Ranged] = v;
            else if (line == Line.Magic) Xp[(int)CombatSkill.Magic] = v;
            else { Xp[(int)CombatSkill.Attack] = v; Xp[(int)CombatSkill.Strength] = v; }
        }

        public static void Load(SaveData s, HeroClass c)
        {
            // Saved skills are used only when the array has six entries and a positive Hitpoints
            // value; a zero Hitpoints entry is treated like no skill data.
            if (s?.combatXp != null && s.combatXp.Length == 6 && s.combatXp[(int)CombatSkill.Hitpoints] > 0)
            {
                // Copied element by element, so later changes to Xp don't write back into the save
                // object.
                for (int i = 0; i < 6; i++) Xp[i] = s.combatXp[i];
                Mode = s.xpMode;
                return;
            }
            // Older saves above power 1 get seeded; everything else, including a null save, starts
            // from Reset.
            if (s != null && s.level > 1) { SeedFromLevel(c, s.level); return; }
            Reset();
        }

        public static void Store(SaveData s)
        {
            // Cloned so the save holds its own array rather than sharing the live Xp that Add
            // keeps changing.
            s.combatXp = (int[])Xp.Clone();
            s.xpMode = Mode;
        }

        // ---- loot --------------------------------------------------------------

        // RS-style piece names: <Tier> piece, Sunfire <Weapon>, <Relic> piece.
        public static string PieceName(Line line, int tier, GearSlot slot)
        {
            var t = Tiers[tier];
            // Mythic ignores the weapon and relic tables and uses one fixed prefix per line, e.g.
            // Desert Warden Greatblade and Desert Warden Platelegs for Melee.
            if (t.id == "mythic")
            {
                string choice = line == Line.Ranged ? "Falcon's Eye" : line == Line.Assassin ? "Nightfang" : line == Line.Melee ? "Desert Warden" : "Starfall Oracle";
                if (slot == GearSlot.Weapon) return choice + " " + (line == Line.Ranged ? "Bow" : line == Line.Assassin ? "Blades" : line == Line.Melee ? "Greatblade" : "Staff");
                var p = Parts[line];
                return choice + " " + (slot == GearSlot.Offhand ? "Kiteshield" : slot == GearSlot.Legs ? p.legs : slot == GearSlot.Head ? p.head : p.body);
            }
            bool synth = t.id == "ascend";
            // Each weapon list has eight names, one per tier below Mythic, which returned above,
            // so the tier index picks directly.
            string weapon = WeaponNames[line][tier];
            // Bronze to Obsidian give tier name plus lower-cased weapon (Iron scimitar), Sunfire
            // prefixes its name (Sunfire Blade), and Falcon Gold and Ascendant use the weapon name
            // alone (Falcon Glaive).
            if (slot == GearSlot.Weapon) return (!synth && tier < 5 ? t.name + " " + weapon.ToLowerInvariant() : t.id == "sunfire" ? "Sunfire " + weapon : weapon);
            var parts = Parts[line];
            // Any slot other than Offhand, Legs or Head is named as the body piece.
            string piece = slot == GearSlot.Offhand ? "Kiteshield" : slot == GearSlot.Legs ? parts.legs : slot == GearSlot.Head ? parts.head : parts.body;
            // Ascendant armour takes the line's relic prefix, with Platebody and Hat renamed, as
            // in Kingsguard Cuirass and Oracle Crown.
            if (synth) return parts.relic + " " + (piece == "Platebody" ? "Cuirass" : piece == "Hat" ? "Crown" : piece);
            return t.name + " " + piece.ToLowerInvariant();
        }

        /// <summary>
        /// Non-weapon stats scale by slot: legs 0.8, offhand 0.7, head 0.6, body and any other slot
        /// 1.
        /// </summary>
        static float SlotWeight(GearSlot s) => s == GearSlot.Offhand ? 0.7f : s == GearSlot.Legs ? 0.8f : s == GearSlot.Head ? 0.6f : 1f;

        // A fresh roll: values scale with tier, weight by slot, level floors the reqs.
        public static Item Create(int tier, GearSlot slot, Rarity rarity, HeroClass cls)
        {
            // Out-of-range tiers clamp onto the ladder instead of indexing past it.
            tier = Mathf.Clamp(tier, 0, Tiers.Length - 1);
            // Only Melee classes carry shields; for any other class an offhand roll becomes body
            // armour.
            if (slot == GearSlot.Offhand && !HasShield(cls)) slot = GearSlot.Body;
            var t = Tiers[tier];
            var line = LineOf(cls);
            // k grows by 0.15 per step of the rarity's integer value; F is the slot weight.
            float k = 1f + (int)rarity * 0.15f, F = SlotWeight(slot);
            bool isWeapon = slot == GearSlot.Weapon;

            var it = new Item
            {
                rarity = rarity, isWeapon = isWeapon, slot = slot, tier = tier,
                reqLevel = t.lvl, itemLevel = t.lvl, bound = true,
                bindClass = cls, type = isWeapon ? Item.WeaponFor(cls) : Item.ArmorFor(cls),
            };
            if (isWeapon)
            {
                // Iron (m = 2) at rarity value 0: 3.5 × 2 × 1.4 = 9.8, times a ±8% roll, rounds to
                // 9 to 11.
                it.damage = Mathf.Round(3.5f * t.m * 1.4f * k * Random.Range(0.92f, 1.08f));
                // Accuracy has no random roll; Ranged and Magic get 4.2 per unit of the tier
                // multiplier against 4 for the close-combat lines.
                it.accuracy = Mathf.Round(((line == Line.Melee || line == Line.Assassin) ? 4f : 4.2f) * t.m * k);
            }
            else
            {
                // A Steel helm (m = 3, F = 0.6) at rarity value 0 gives 3.6 times the roll,
                // rounding to 3 or 4 armour.
                it.armor = Mathf.Round(2f * t.m * F * k * Random.Range(0.92f, 1.08f));
                it.accuracy = Mathf.Round(0.9f * t.m * F * k);
            }
            // Magic and above add HP and Rare and above also add mana, both scaled by the rarity's
            // integer value; weapons use a fixed 0.6 in place of the slot weight.
            if (rarity >= Rarity.Magic) it.bonusHp = Mathf.Round(4f * t.m * (int)rarity * (isWeapon ? 0.6f : F));
            if (rarity >= Rarity.Rare) it.bonusMana = Mathf.Round(2f * t.m * (int)rarity * (isWeapon ? 0.6f : F));

            string piece = PieceName(line, tier, slot);
            switch (rarity)
            {
                case Rarity.Magic: it.name = piece + " " + Suffixes[Random.Range(0, Suffixes.Length)]; break;
                case Rarity.Rare: it.name = "Masterwork " + piece; break;
                case Rarity.Legendary: it.name = piece + ", " + LegendTitle(cls, isWeapon); break;
                default: it.name = piece; break;
            }
            return it;
        }

        static string LegendTitle(HeroClass c, bool weapon)
        {
            if (weapon) return c == HeroClass.DuneHunter ? "the Falconer's Gaze"
                : c == HeroClass.NightViper ? "Zain's Edge"
                : c == HeroClass.SandKnight ? "the Sultan's Oath" : "the Sweet Spring";
            return c == HeroClass.DuneHunter ? "Rex-Bone"
                : c == HeroClass.NightViper ? "the Night Courier"
                : c == HeroClass.SandKnight ? "the Watchkeeper's Aegis" : "the Serpent King's";
        }

        // The highest tier whose recommended level fits a power level, a few
        // levels of reach included; never the mythic tier.
        public static int TierFor(int power)
        {
            // Reaches four combat levels past the power band's start: power 5 gives 35 + 4 = 39,
            // so Desert Glass at 30 is the best fit, index 3.
            int lvl = ToCombat(power) + 4, best = 0;
            for (int i = 0; i < Tiers.Length - 1; i++) if (Tiers[i].lvl <= lvl) best = i;
            return best;
        }

        public static bool HasShield(HeroClass c) => LineOf(c) == Line.Melee;

        public static GearSlot RandomSlot(HeroClass c)
        {
            // One uniform roll: weapon 38%, body 20%, head 16%, legs 16%, and offhand 10% for
            // shield classes; other classes get that last 10% as legs, 26% in all.
            float r = Random.value;
            if (r < 0.38f) return GearSlot.Weapon;
            if (r < 0.58f) return GearSlot.Body;
            if (r < 0.74f) return GearSlot.Head;
            if (r < 0.90f || !HasShield(c)) return GearSlot.Legs;
            return GearSlot.Offhand;
        }

        // A relic: a top-tier legendary weapon bound to its line's class, with
        // its own name, a level-85 requirement and extra damage.
        public static Item CreateRelic(Line line)
        {
            // Same line-to-class mapping as ClassOf.
            var cls = line == Line.Ranged ? HeroClass.DuneHunter
                : line == Line.Assassin ? HeroClass.NightViper
                : line == Line.Melee ? HeroClass.SandKnight : HeroClass.FalconSage;
            // Tiers.Length - 1 is the Mythic tier, so stats roll at m = 15 with Legendary rarity
            // before the overrides below, and the generated name is replaced.
            var it = Create(Tiers.Length - 1, GearSlot.Weapon, Rarity.Legendary, cls);
            it.name = line == Line.Ranged ? "Falconer's Recurve"
                : line == Line.Assassin ? "Zain's Twin Karambits"
                : line == Line.Melee ? "Sultan's Falchion" : "Oasis Scepter";
            it.relic = true;
            // Set below Mythic's own 99 requirement, while itemLevel stays at 99.
            it.reqLevel = 85;
            it.damage = Mathf.Round(it.damage * 1.12f);
            return it;
        }

        // The binding class of a relic's line.
        public static HeroClass ClassOf(Line line) => line == Line.Ranged ? HeroClass.DuneHunter
            : line == Line.Assassin ? HeroClass.NightViper
            : line == Line.Melee ? HeroClass.SandKnight : HeroClass.FalconSage;
        // Relics and weapons of tier 7 and up splash.
        public static bool Splashes(Item w) => w != null && (w.relic || w.tier >= 7);
    }
}
