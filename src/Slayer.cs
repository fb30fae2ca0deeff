/*
 * Holds the Slayer skill's saved progress in static fields and runs one task at a time: Assign
 * picks a hunt from a master's filtered list and sets the task fields, the kill hooks add
 * experience and count kills, and Complete pays out and clears the task. Level is not stored; it
 * is recomputed from Xp on each read, so every level check follows Xp straight away. Points earned
 * by tasks are spent through Cancel and Buy. Load and Store copy the same fields to and from a
 * SaveData, and every change ends in RealmGame.SaveSoon.
 */
using System.Collections.Generic;

namespace Realm
{
    /// <summary>
    /// Slayer - a skill, and a way to spend what combat earns. A Slayer
    /// master hands out a task: kill N of one monster and Slayer experience
    /// drips in; finish it and the master pays Slayer points, scaling with the
    /// streak, the group size and the master's regional bonus. Points buy
    /// things nothing else sells: healing supplies, rare gear, and at fifteen
    /// the relic.
    /// </summary>
    public static class Slayer
    {
        public const float EdgeMult = 1.15f;
        /// <summary>
        /// Caps the Level loop, so Xp beyond XpFor(99) still reads as level 99 and LevelProgress
        /// reads as 1.
        /// </summary>
        public const int MaxLevel = 99;

        // Persisted state (read by the save file).
        public static int Xp, Points, Streak, TasksDone;
        /// <summary>
        /// TaskCount is the kills made so far and TaskTotal the kills needed; HasTask needs
        /// TaskCount below TaskTotal, so once the count reaches the total the task is no longer
        /// active.
        /// </summary>
        public static int TaskCount, TaskTotal;
        /// <summary>
        /// Points taken by Cancel(true) so the streak survives the skip.
        /// </summary>
        public const int SkipCost = 20;

        /// Each master stretches a different tier of the world, so your own
        /// level stops deciding what you're given. Jaber keeps the novice
        /// range; the regional masters each own a combat band and offer
        /// Solo/Duo/Trio groupings - more bodies, bigger credit.
        public class Master
        {
            public string id, name, place, home; // home = route prefix to favour
            public int lo, hi;                   // combat band
            public int bonus;                    // points on every task
            /// <summary>
            /// Only the "jaber" entry is non-regional. That entry switches off combat-band
            /// filtering, group sizes and the 1.5x gold factor, and its bonus is 0.
            /// </summary>
            public bool regional => id != "jaber";
        }
        /// <summary>
        /// Masters[0] is the fallback for an unknown id in MasterById and the master used by the
        /// one-argument Assign. Its home is null, so it never biases toward a home area.
        /// </summary>
        public static readonly Master[] Masters =
        {
            new Master { id = "jaber", name = "Master Jaber", place = "Family Park", lo = 1, hi = 126 },
            new Master { id = "khalid", name = "Slayer Master Khalid", place = "the wadi outpost", home = "The Wadi road", lo = 25, hi = 60, bonus = 3 },
            new Master { id = "noura",  name = "Slayer Master Noura", place = "the Hajar highlands", home = "The Hajar Highlands", lo = 40, hi = 75, bonus = 5 },
            new Master { id = "salma",  name = "Slayer Master Salma", place = "Jebel Jais", home = "Jebel Jais", lo = 45, hi = 85, bonus = 7 },
            new Master { id = "hamad",  name = "Slayer Master Hamad", place = "the Empty Quarter", home = "The Empty Quarter", lo = 65, hi = 126, bonus = 10 },
        };
        /// <summary>
        /// Stores the id, not the Master object, so it saves as a string and is looked up again
        /// through MasterById when the task completes.
        /// </summary>
        public static string TaskMaster = "jaber";
        public static int TaskGroup = 1; // Solo / Duo / Trio
        /// <summary>
        /// Indexed by TaskGroup (1 to 3); slot 0 is blank and is only reached for a group of 1,
        /// where no group label is shown.
        /// </summary>
        public static readonly string[] GroupNames = { "", "Solo", "Duo", "Trio" };

        /// <summary>
        /// An id that matches no master, such as a stale saved value, falls back to Jaber rather
        /// than returning null.
        /// </summary>
        public static Master MasterById(string id) =>
            System.Array.Find(Masters, m => m.id == id) ?? Masters[0];

        /// <summary>
        /// Scales the kill count for group tasks: 2 gives 1.6x and 3 or more gives 2.2x. Any other
        /// value, including 0 or a negative, gives 1x.
        /// </summary>
        public static float CountMult(int g) => g == 2 ? 1.6f : g >= 3 ? 2.2f : 1f;
        /// <summary>
        /// Same grouping rule as CountMult but for payouts: Duo 1.8x and Trio 2.6x, applied to both
        /// points and gold in Complete.
        /// </summary>
        public static float RewardMult(int g) => g == 2 ? 1.8f : g >= 3 ? 2.6f : 1f;
        /// <summary>
        /// Converts a hunt's hero-level gate into combat-level units so it can be compared with a
        /// master's lo and hi band.
        /// </summary>
        public static int HuntCombat(Hunt h) => Combat.ToCombat(h.minHeroLevel);

        public class Hunt
        {
            public EnemyType type;
            public string where;
            public int minHeroLevel;   // hero level the hunt is meant for
            public int minSlayerLevel; // to be assigned at all
            public int min, max;       // count required
            public bool boss;
        }

        /// <summary>
        /// Order matters: options keep this order, and Assign draws from the last five, so later
        /// entries here are favoured.
        /// </summary>
        public static readonly Hunt[] Hunts =
        {
            new Hunt { type = EnemyType.Scorpion,      where = "The Dunes",                 minHeroLevel = 1,  minSlayerLevel = 1,  min = 15, max = 25 },
            new Hunt { type = EnemyType.ParkRat,       where = "Family Park  ·  Playground Ruins", minHeroLevel = 1, minSlayerLevel = 1,  min = 18, max = 28 },
            new Hunt { type = EnemyType.SandLizard,    where = "The Dunes",                 minHeroLevel = 2,  minSlayerLevel = 1,  min = 15, max = 25 },
            new Hunt { type = EnemyType.MarshToad,     where = "Family Park  ·  Duck Lake", minHeroLevel = 2,  minSlayerLevel = 1,  min = 15, max = 25 },
            new Hunt { type = EnemyType.FountainSlime, where = "Family Park  ·  Duck Lake", minHeroLevel = 3,  minSlayerLevel = 4,  min = 15, max = 22 },
            new Hunt { type = EnemyType.GardenWasp,    where = "Family Park  ·  Rose Garden",          minHeroLevel = 3,  minSlayerLevel = 5,  min = 15, max = 25 },
            new Hunt { type = EnemyType.BoneGhoul,     where = "The Wadi of Broken Caravans",          minHeroLevel = 4,  minSlayerLevel = 8,  min = 12, max = 20 },
            new Hunt { type = EnemyType.HollowShade,   where = "The Wadi of Broken Caravans",          minHeroLevel = 5,  minSlayerLevel = 10, min = 12, max = 20 },
            new Hunt { type = EnemyType.Thornback,     where = "Family Park  ·  Fossil Lawn", minHeroLevel = 5,  minSlayerLevel = 12, min = 10, max = 16 },
            new Hunt { type = EnemyType.PitViper,      where = "The Sunken Shore",          minHeroLevel = 6,  minSlayerLevel = 14, min = 12, max = 20 },
            new Hunt { type = EnemyType.Hornbrow,      where = "Family Park  ·  Fossil Lawn", minHeroLevel = 6,  minSlayerLevel = 16, min = 10, max = 16 },
            new Hunt { type = EnemyType.ReefCrab,      where = "Corniche Beach",            minHeroLevel = 7,  minSlayerLevel = 18, min = 12, max = 20 },
            new Hunt { type = EnemyType.StormGull,     where = "The Corniche",              minHeroLevel = 8,  minSlayerLevel = 20, min = 12, max = 18 },
            new Hunt { type = EnemyType.TyrantRex,     where = "The Bone Quarry",        minHeroLevel = 8,  minSlayerLevel = 20, min = 1,  max = 1, boss = true },
            new Hunt { type = EnemyType.TunnelRat,     where = "South Gate Tunnels  ·  the Rat Run", minHeroLevel = 9, minSlayerLevel = 22, min = 15, max = 22 },
            new Hunt { type = EnemyType.GardenWyrm,    where = "Family Park  ·  the Old Amphitheatre",     minHeroLevel = 8,  minSlayerLevel = 22, min = 1,  max = 1, boss = true },
            new Hunt { type = EnemyType.DrownedSailor,       where = "South Gate Tunnels",           minHeroLevel = 9,  minSlayerLevel = 24, min = 12, max = 18 },
            new Hunt { type = EnemyType.SerpentKing,   where = "The Serpent Pit",        minHeroLevel = 10, minSlayerLevel = 26, min = 1,  max = 1, boss = true },
            new Hunt { type = EnemyType.GateBat,             where = "South Gate Tunnels",           minHeroLevel = 10, minSlayerLevel = 28, min = 12, max = 18 },
            new Hunt { type = EnemyType.Gatekeeper,          where = "South Gate Tunnels  ·  the Vault", minHeroLevel = 11, minSlayerLevel = 32, min = 1, max = 1, boss = true },
            new Hunt { type = EnemyType.Hyena,         where = "The Wadi road  ·  Hyena Dens",        minHeroLevel = 4,  minSlayerLevel = 8,  min = 15, max = 24 },
            new Hunt { type = EnemyType.WadiRaider,    where = "The Wadi road  ·  Raider Camp",       minHeroLevel = 4,  minSlayerLevel = 10, min = 14, max = 22 },
            new Hunt { type = EnemyType.WadiWolf,      where = "The Wadi road  ·  Wolf Run",          minHeroLevel = 5,  minSlayerLevel = 14, min = 14, max = 22 },
            new Hunt { type = EnemyType.RockGolem,     where = "The Hajar Highlands  ·  the Scree",   minHeroLevel = 6,  minSlayerLevel = 22, min = 10, max = 16 },
            new Hunt { type = EnemyType.HajarTroll,    where = "The Hajar Highlands  ·  Troll Bridge",   minHeroLevel = 6,  minSlayerLevel = 25, min = 10, max = 16 },
            new Hunt { type = EnemyType.FrostWolf,     where = "Jebel Jais  ·  Wolf Pass",            minHeroLevel = 6,  minSlayerLevel = 28, min = 14, max = 22 },
            new Hunt { type = EnemyType.Wyvern,        where = "The Hajar Highlands  ·  Wyvern Crags", minHeroLevel = 7,  minSlayerLevel = 30, min = 10, max = 16 },
            new Hunt { type = EnemyType.Yeti,          where = "Jebel Jais  ·  Yeti Caves",           minHeroLevel = 7,  minSlayerLevel = 33, min = 10, max = 16 },
            new Hunt { type = EnemyType.Scarab,        where = "The Empty Quarter  ·  Scarab Flats",  minHeroLevel = 7,  minSlayerLevel = 36, min = 16, max = 26 },
            new Hunt { type = EnemyType.FrostGiant,    where = "Jebel Jais  ·  Giants' Shelf",      minHeroLevel = 8,  minSlayerLevel = 40, min = 8,  max = 12 },
            new Hunt { type = EnemyType.SandSpirit,    where = "The Empty Quarter  ·  Spirit Dunes",  minHeroLevel = 8,  minSlayerLevel = 44, min = 12, max = 18 },
            new Hunt { type = EnemyType.Mummy,         where = "The Empty Quarter  ·  the Sunken Souq", minHeroLevel = 9,  minSlayerLevel = 50, min = 12, max = 18 },
            new Hunt { type = EnemyType.SandDrake,     where = "The Empty Quarter  ·  Drake Nest",    minHeroLevel = 10, minSlayerLevel = 56, min = 8,  max = 12 },
        };

        /// <summary>
        /// -1 means no task. Any other value is an EnemyType cast to int and is matched against
        /// Hunts by type.
        /// </summary>
        public static int TaskType = -1;

        /// <summary>
        /// Any type without its own arm, including SerpentKing, falls through to the default name.
        /// </summary>
        public static string MonsterName(EnemyType t) => t switch
        {
            EnemyType.Scorpion => "Dune Scorpions",
            EnemyType.SandLizard => "Sand Lizards",
            EnemyType.BoneGhoul => "Bone Ghouls",
            EnemyType.HollowShade => "Hollow Shades",
            EnemyType.PitViper => "Pit Vipers",
            EnemyType.ParkRat => "Gutter Rats",
            EnemyType.MarshToad => "Marsh Toads",
            EnemyType.GardenWasp => "Garden Hornets",
            EnemyType.FountainSlime => "Fountain Slimes",
            EnemyType.Thornback => "Thornbacks",
            EnemyType.Hornbrow => "Hornbrows",
            EnemyType.TyrantRex => "The Tyrant Rex",
            EnemyType.GardenWyrm => "The Garden Wyrm",
            EnemyType.ReefCrab => "Reef Crabs",
            EnemyType.CornicheEel => "Corniche Eels",
            EnemyType.BrineSlime => "Brine Slimes",
            EnemyType.StormGull => "Storm Gulls",
            EnemyType.TunnelRat => "Tunnel Rats",
            EnemyType.DrownedSailor => "Drowned Sailors",
            EnemyType.GateBat => "Gate Bats",
            EnemyType.Gatekeeper => "The Gatekeeper",
            EnemyType.WadiRaider => "Wadi Raiders",
            EnemyType.Hyena => "Striped Hyenas",
            EnemyType.WadiWolf => "Wadi Wolves",
            EnemyType.HajarTroll => "Hajar Trolls",
            EnemyType.RockGolem => "Rock Golems",
            EnemyType.Wyvern => "Hajar Wyverns",
            EnemyType.FrostWolf => "Frost Wolves",
            EnemyType.Yeti => "Jais Yetis",
            EnemyType.FrostGiant => "Frost Giants",
            EnemyType.Scarab => "Golden Scarabs",
            EnemyType.SandSpirit => "Sand Spirits",
            EnemyType.Mummy => "Souq Mummies",
            EnemyType.SandDrake => "Sand Drakes",
            EnemyType.SandGolem => "Sandstone Golems",
            EnemyType.CaveBat => "Cave Bats",
            _ => "The Serpent King",
        };

        /// <summary>
        /// Quadratic curve: level 2 needs 30 Xp, level 3 needs 120, and level 10 needs 30*81 =
        /// 2430.
        /// </summary>
        public static int XpFor(int level) => 30 * (level - 1) * (level - 1);
        public static int Level
        {
            // Walks up from level 1 while the next threshold is met. With Xp = 100, XpFor(2) = 30
            // passes and XpFor(3) = 120 fails, so the result is 2.
            get { int l = 1; while (l < MaxLevel && Xp >= XpFor(l + 1)) l++; return l; }
        }
        public static float LevelProgress
        {
            // Fraction of the way through the current level. With Xp = 100 at level 2, that is
            // (100-30)/(120-30), about 0.78.
            get { int l = Level; return l >= MaxLevel ? 1f : (float)(Xp - XpFor(l)) / (XpFor(l + 1) - XpFor(l)); }
        }

        /// <summary>
        /// Both gates must pass, the hero level for the hunt and the current Slayer level, and the
        /// result keeps the Hunts order.
        /// </summary>
        public static List<Hunt> Available(int heroLevel)
        {
            int sl = Level;
            var list = new List<Hunt>();
            foreach (var h in Hunts)
                if (heroLevel >= h.minHeroLevel && sl >= h.minSlayerLevel) list.Add(h);
            return list;
        }

        /// Assign a solo task from the first master.
        public static void Assign(Hero hero)
        {
            // Jaber, solo.
            Assign(hero, Masters[0], 1);
        }

        /// What a master will hand out to this hero, by their own terms.
        /// Jaber hands out novice work keyed on your level; every other
        /// master stretches a fixed world tier keyed on their combat band,
        /// capped at six combat levels above the hero.
        public static List<Hunt> AvailableFrom(Master m, Hero hero)
        {
            // Jaber ignores combat bands and uses the plain hero-level and Slayer-level filter.
            if (!m.regional) return Available(hero.level);
            int sl = Level;
            // Caps the band at six combat levels above the hero. For Noura (40 to 75) and a hero
            // at combat 50, the ceiling is 56.
            int ceiling = UnityEngine.Mathf.Min(m.hi, hero.CombatLevel + 6);
            var list = new List<Hunt>();
            foreach (var h in Hunts)
            {
                int c = HuntCombat(h);
                // A hunt passes only when its combat value falls inside lo to ceiling; when the
                // hero's combat plus 6 is below lo, nothing passes.
                if (c >= m.lo && c <= ceiling && sl >= h.minSlayerLevel) list.Add(h);
            }
            return list;
        }

        /// Assign a task. Preference for the assigning master's home ground,
        /// then the hardest work on their band that the player can take. Group
        /// tasks from regional masters multiply the count and the credit.
        public static void Assign(Hero hero, Master m, int group)
        {
            // Refuses to overwrite an active task; an unfinished task must be cancelled first.
            if (hero == null || HasTask) return;
            var options = AvailableFrom(m, hero);
            if (options.Count == 0)
            {
                // For a regional master, combat lo-6 is the first hero combat level whose ceiling
                // reaches the master's lower bound.
                RealmGame.Toast(m.regional
                    ? $"{m.name}: \"Come back at combat {m.lo - 6}, and with a little more Slayer behind you.\""
                    : "No hunts fit you yet");
                return;
            }
            // Local masters bias to their patch half of the time.
            if (m.home != null && UnityEngine.Random.value < 0.5f)
            {
                // Matches by prefix, so every sub-area entry ("The Wadi road  ·  Hyena Dens")
                // counts as home ground. If the filter is empty, the full list is kept.
                var local = options.FindAll(x => x.where.StartsWith(m.home));
                if (local.Count > 0) options = local;
            }
            // Favour the hardest work they'll give, with a little variety.
            int floor = UnityEngine.Mathf.Max(0, options.Count - 5);
            // Random.Range with ints excludes the upper bound. With 8 options the floor is 3, so
            // indices 3 to 7 are possible.
            var h = options[UnityEngine.Random.Range(floor, options.Count)];
            // Jaber tasks are always solo whatever group is asked for; regional groups are forced
            // into 1 to 3 so GroupNames and the multipliers stay in range.
            group = m.regional ? UnityEngine.Mathf.Clamp(group, 1, 3) : 1;
            TaskType = (int)h.type;
            TaskMaster = m.id;
            TaskGroup = group;
            // The int Range includes h.max by adding 1. Boss hunts ignore the group count
            // multiplier. For a Duo with 12 to 18 kills, the total runs from 19 (12*1.6 = 19.2) to
            // 29 (18*1.6 = 28.8).
            TaskTotal = UnityEngine.Mathf.Max(1, UnityEngine.Mathf.RoundToInt(
                UnityEngine.Random.Range(h.min, h.max + 1) * (h.boss ? 1f : CountMult(group))));
            TaskCount = 0;
            RealmAudio.Play(Sfx.Pickup, 1f);
            RealmGame.Toast($"{(group > 1 ? GroupNames[group] + " " : "")}Slayer task: {TaskTotal} {MonsterName(h.type)}  ·  {h.where}",
                UIKit.Accent2);
            RealmGame.SaveSoon();
        }

        /// Give up the current task. `spendPoints` pays SkipCost points to
        /// keep the streak instead of breaking it.
        public static void Cancel(bool spendPoints)
        {
            // Also true after completion, since Complete has already cleared the task.
            if (!HasTask) return;
            if (spendPoints)
            {
                // A paid skip the player can't afford leaves the task and streak untouched instead
                // of falling back to a free skip.
                if (Points < SkipCost) { RealmGame.Toast("Not enough Slayer points"); return; }
                Points -= SkipCost;
            }
            else Streak = 0;
            // Clearing all three fields matches the state that Complete and Load leave when there
            // is no task.
            TaskType = -1;
            TaskCount = TaskTotal = 0;
            RealmAudio.Play(Sfx.Click, 1f);
            RealmGame.SaveSoon();
        }

        /// <summary>
        /// TaskType alone is not enough; a task whose count has reached its total reads as
        /// finished.
        /// </summary>
        public static bool HasTask => TaskType >= 0 && TaskCount < TaskTotal;
        /// <summary>
        /// Returns the first hunt of that type, or null when there is no task or the type matches
        /// no hunt.
        /// </summary>
        public static Hunt Current => TaskType < 0 ? null
            : System.Array.Find(Hunts, h => (int)h.type == TaskType);
        /// <summary>
        /// Every kill hook goes through this, so kills of other types and kills made with no active
        /// task earn nothing.
        /// </summary>
        public static bool IsTask(EnemyType t) => HasTask && (int)t == TaskType;

        /// Slayer credit for a kill made by the party: flat experience and
        /// one step toward the task.
        public static void OnPartyKill(EnemyType type, bool boss)
        {
            // Party kills use flat experience and show no level-up banner, unlike OnKill.
            if (!IsTask(type)) return;
            Xp += boss ? 40 : 6;
            TaskCount++;
            if (TaskCount >= TaskTotal) Complete(boss);
        }

        public static void OnKill(Enemy e)
        {
            if (e == null || !IsTask(e.type)) return;
            int before = Level;
            // Half the enemy's xpReward with a floor of 4, times 4 for bosses. An xpReward of 30
            // gives 15, or 60 on a boss.
            Xp += UnityEngine.Mathf.Max(4, e.xpReward / 2) * (e.isBoss ? 4 : 1);
            TaskCount++;
            // Level is recomputed from Xp, so comparing it with the value taken before the gain
            // detects a level-up, including several levels in one kill.
            if (Level > before)
            {
                RealmHUD.Banner($"Slayer level {Level}", "The Circle trusts you with harder hunts", UIKit.Accent2);
                RealmAudio.Play(Sfx.LevelUp, 1f);
            }
            // The boss flag passed on is the final kill's, which decides the boss bonus in
            // Complete.
            if (TaskCount >= TaskTotal) Complete(e.isBoss);
        }

        /// Pays out a finished task: Slayer points, gold and hero experience.
        static void Complete(bool boss)
        {
            // The streak rises on every completion and is reset only by a free Cancel.
            TasksDone++;
            Streak++;
            var master = MasterById(TaskMaster);
            float mult = RewardMult(TaskGroup);
            // Base 10, plus 15 for a boss kill, plus the master's bonus, times RewardMult. The
            // ten-check runs first, so streak 10 gives x5 and not x3. A Noura Duo non-boss gives
            // (10+5)*1.8 = 27, which becomes 81 at streak 5 and 135 at streak 10.
            int pay = UnityEngine.Mathf.RoundToInt((10 + (boss ? 15 : 0) + master.bonus) * mult);
            // Streak dividend: 5 in a row triples, 10 quintuples.
            if (Streak % 10 == 0) pay *= 5;
            else if (Streak % 5 == 0) pay *= 3;
            Points += pay;
            var hero = Hero.Instance;
            // Uses the Slayer level, not the hero level. At Slayer level 20, a regional Duo gives
            // (40+240)*1.8*1.5 = 756 gold.
            int coin = UnityEngine.Mathf.RoundToInt((40 + Level * 12) * mult
                         * (master.regional ? 1.5f : 1f));
            // Points are paid even when no hero instance exists; gold and hero experience (60 + 25
            // per Slayer level) are skipped.
            if (hero != null) { hero.gold += coin; hero.GainXp(60 + Level * 25); }
            // Cleared after the payouts are computed, because TaskGroup is still read for the
            // banner below and TaskMaster stays set for the next load.
            TaskType = -1;
            TaskCount = TaskTotal = 0;
            RealmHUD.Banner(TaskGroup > 1 ? GroupNames[TaskGroup] + " Slayer task complete" : "Slayer task complete",
                $"+{pay} Slayer points{(master.bonus > 0 ? $" (incl. +{master.bonus} regional)" : "")}  ·  streak {Streak}  ·  return to {master.name}", UIKit.Accent2);
            RealmHUD.Feed($"+{pay} Slayer points", UIKit.Accent2, "eagle-emblem");
            RealmHUD.Feed($"+{coin:N0} gold", new UnityEngine.Color(1f, 0.84f, 0.4f), "two-coins");
            RealmAudio.Play(Sfx.RareDrop, 1f);
            RealmGame.SaveSoon();
        }

        /// ----- spending -----

        public class Reward
        {
            /// <summary>
            /// The id drives Buy's behaviour: "satchel" gives potions, "relic" rolls a legendary,
            /// and any other id rolls a rare.
            /// </summary>
            public string id, name, desc, icon;
            public int cost, minLevel;
        }
        /// <summary>
        /// The checks in Buy run in order: points, then level, then bag space. So a player short on
        /// both points and level sees only the points message.
        /// </summary>
        public static readonly Reward[] Rewards =
        {
            new Reward { id = "satchel", name = "Hunter's satchel", desc = "Ten healing potions", icon = "health-potion", cost = 25, minLevel = 1 },
            new Reward { id = "cache", name = "Circle cache", desc = "A rare weapon or armour for your school", icon = "crossed-swords", cost = 50, minLevel = 5 },
            new Reward { id = "relic", name = "Slayer's relic", desc = "A legendary for your school", icon = "eagle-emblem", cost = 160, minLevel = 15 },
        };

        public static void Buy(Hero hero, Reward r)
        {
            // With no hero, Buy does nothing and no points are taken.
            if (hero == null) return;
            if (Points < r.cost) { RealmGame.Toast("Not enough Slayer points"); return; }
            if (Level < r.minLevel) { RealmGame.Toast($"Needs Slayer level {r.minLevel}"); return; }
            // The satchel adds potions rather than a bag item, so only item rewards need a free
            // bag slot.
            if (r.id != "satchel" && hero.bag.Count >= Hero.BagSize) { RealmGame.Toast("Your bag is full"); return; }
            // Points are deducted before the item roll, after every refusal check has passed.
            Points -= r.cost;
            if (r.id == "satchel")
            {
                hero.AddPotions(10);
                RealmHUD.Feed("+10 healing potions", new UnityEngine.Color(1, .45f, .42f),
                              "health-potion");
            }
            else
            {
                Rarity rarity = r.id == "relic" ? Rarity.Legendary : Rarity.Rare;
                Item it = null;
                // Rerolls up to 80 times until the item has the wanted rarity and is bound to the
                // hero's class. The second argument is 9 for the relic and .6 for the cache, and
                // the level passed is one above the hero's.
                for (int i = 0; i < 80 && (it == null || it.rarity != rarity
                                           || it.bindClass != hero.def.id); i++)
                    it = ItemGen.Roll(hero.level + 1, rarity == Rarity.Legendary ? 9f : .6f, hero.def.id);
                hero.bag.Add(it);
                RealmHUD.Feed(it.name, it.Color, RealmIcons.ForItem(it));
            }
            RealmAudio.Play(Sfx.Coin, 1f);
            RealmGame.SaveSoon();
        }

        public static void Load(SaveData s)
        {
            // A null save resets every field to a fresh profile: no Xp, points, streak or task.
            Xp = s != null ? s.slayerXp : 0;
            Points = s != null ? s.slayerPoints : 0;
            Streak = s != null ? s.slayerStreak : 0;
            TasksDone = s != null ? s.slayerTasks : 0;
            // A task is restored only when the saved total is positive. This matches Store, which
            // writes a total of 0 whenever there is no active task.
            TaskType = s != null && s.slayerTotal > 0 ? s.slayerTask : -1;
            TaskCount = s != null ? s.slayerCount : 0;
            TaskTotal = s != null ? s.slayerTotal : 0;
            // Drops a saved task whose count already meets its total, so HasTask and TaskType
            // agree after loading.
            if (TaskType >= 0 && TaskCount >= TaskTotal) TaskType = -1;
            // With a null save, the null check returns "jaber" before s.slayerMaster is ever read.
            TaskMaster = string.IsNullOrEmpty(s != null ? s.slayerMaster : null) ? "jaber" : s.slayerMaster;
            // Clamped so GroupNames and the multipliers always get 1 to 3 from a save.
            TaskGroup = UnityEngine.Mathf.Clamp(s != null ? s.slayerGroup : 1, 1, 3);
        }

        public static void Store(SaveData s)
        {
            // Writes into the caller's SaveData, which must not be null.
            s.slayerXp = Xp;
            s.slayerPoints = Points;
            s.slayerStreak = Streak;
            s.slayerTasks = TasksDone;
            // Writes -1 for no task even if TaskType holds a stale value, so Load's slayerTotal >
            // 0 test is the only check it needs.
            s.slayerTask = HasTask ? TaskType : -1;
            s.slayerCount = TaskCount;
            // TaskCount is stored as is, but a total of 0 for no task makes Load discard it.
            s.slayerTotal = HasTask ? TaskTotal : 0;
            s.slayerMaster = TaskMaster;
            s.slayerGroup = TaskGroup;
        }
    }
}
