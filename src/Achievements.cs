/*
 * Keeps a table of milestones, polls them about once a second, and pays gold with a banner for
 * each one newly met. Made counts crafts per skill index through OnMade, and each Def's done check
 * reads that counter or state held by other game systems. Tick walks the lazily built All list,
 * skips ids already in Unlocked and unlocks at most one per check. Load and Store move Made and
 * Unlocked to and from SaveData. A save without craft counts marks every already-met milestone as
 * unlocked without paying for it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Realm {
    /// <summary>Ye Achievements — every milestone worth bragging about. You
    /// earn them by being good at things.</summary>
    public static class Achievements
    {
        /// <summary>
        /// One milestone. id is the key stored in Unlocked and in saves, so changing an id makes
        /// old saves forget that unlock. done is polled repeatedly and must only read state.
        /// </summary>
        public class Def
        {
            public string id, title, desc, icon; public int gold;
            public Func<bool> done;
        }

        // per-skill crafts counter, saved as an array (index = SkillId)
        public static readonly int[] Made = new int[8];
        /// <summary>
        /// Ids of milestones already paid out. Tick never pays an id twice because it checks this
        /// set first.
        /// </summary>
        public static readonly HashSet<string> Unlocked = new HashSet<string>();

        /// <summary>
        /// Cache for All. It is built once on first access, so the gold tripling at the end also
        /// runs only once.
        /// </summary>
        static List<Def> all;
        public static List<Def> All
        {
            get
            {
                if (all != null) return all;
                all = new List<Def>();
                string[] verb = { "Catch", "Dive up", "Harvest", "Cook", "Mine", "Smelt", "Chop", "Build with" };
                string[] thing = { "fish", "pearls", "dates", "dishes", "ores", "bars", "logs", "planks" };
                // Seven gathering or crafting skills, each with a first craft, a hundred crafts
                // and five level milestones, which makes 49 entries. With the Masonry and other
                // entries below, the list holds 70 in total.
                for (int g = 0; g < 7; g++)
                {
                    // k copies the loop index so each lambda captures its own value. Capturing g
                    // itself would leave every lambda reading 7 once the loop ends.
                    int k = g; var sk = (SkillId)g;
                    string n = Skills.Names[g], ic = Skills.Icons[g];
                    // TrimEnd strips trailing 's' characters to make a singular, for example
                    // "logs" becomes "log".
                    all.Add(new Def { id = "first_" + g, title = "First " + n.ToLower(), desc = verb[g] + " your first " + thing[g].TrimEnd('s'), icon = ic, gold = 100, done = () => Made[k] >= 1 });
                    all.Add(new Def { id = "hundred_" + g, title = n + ": a hundred", desc = verb[g] + " 100 " + thing[g], icon = ic, gold = 2000, done = () => Made[k] >= 100 });
                    // Level milestones pay lv × 100 before tripling. For example, level 30 pays
                    // 3000, which becomes 9000.
                    foreach (int lv in new[] { 10, 30, 50, 70, 99 })
                        all.Add(new Def { id = "lv" + lv + "_" + g, title = n + " " + lv, desc = "Reach " + n + " level " + lv, icon = ic, gold = lv * 100, done = () => Skills.Level(sk) >= lv });
                }
                foreach (int lv in new[] { 10, 30, 50, 70, 99 })
                    all.Add(new Def { id = "lv" + lv + "_con", title = "Masonry " + lv, desc = "Reach Masonry level " + lv, icon = "castle", gold = lv * 100, done = () => Skills.Level(SkillId.Construction) >= lv });

                // Each kill check tests the instance for null first, because a kill counter can be
                // read before the game object exists.
                System.Func<RealmGame> G = () => RealmGame.Instance;
                all.Add(new Def { id = "kill1", title = "First blood", desc = "Defeat your first monster", icon = "crossed-swords", gold = 50, done = () => G() != null && G().kills >= 1 });
                all.Add(new Def { id = "kill100", title = "Hunter", desc = "Defeat 100 monsters", icon = "crossed-swords", gold = 1500, done = () => G() != null && G().kills >= 100 });
                all.Add(new Def { id = "kill1000", title = "Scourge of the Deep", desc = "Defeat 1,000 monsters", icon = "crossed-swords", gold = 15000, done = () => G() != null && G().kills >= 1000 });
                all.Add(new Def { id = "boss1", title = "Giant slayer", desc = "Defeat your first boss", icon = "crown", gold = 2500, done = () => G() != null && G().bossKills >= 1 });
                all.Add(new Def { id = "rex", title = "The Tyrant falls", desc = "Defeat the Tyrant Rex", icon = "crown", gold = 3000, done = () => G() != null && G().rexKills >= 1 });
                all.Add(new Def { id = "serpent", title = "Three heads, no crown", desc = "Defeat the Serpent King", icon = "crown", gold = 4000, done = () => G() != null && G().serpentKills >= 1 });
                // Combat milestones pay cl × 60 before tripling. For example, level 126 pays 7560,
                // which becomes 22680.
                foreach (int cl in new[] { 50, 100, 126 })
                    all.Add(new Def { id = "combat" + cl, title = "Combat " + cl, desc = "Reach combat level " + cl, icon = "eagle-emblem", gold = cl * 60, done = () => Combat.CombatLevel >= cl });
                all.Add(new Def { id = "slayer10", title = "Of the Circle", desc = "Finish 10 Slayer tasks", icon = "eagle-emblem", gold = 2000, done = () => Slayer.TasksDone >= 10 });
                all.Add(new Def { id = "slayer50", title = "Master of the hunt", desc = "Finish 50 Slayer tasks", icon = "eagle-emblem", gold = 10000, done = () => Slayer.TasksDone >= 50 });
                all.Add(new Def { id = "house", title = "Home of your own", desc = "Buy a plot from Mariam", icon = "castle", gold = 1000, done = () => House.Owned });
                all.Add(new Def { id = "palace", title = "A palace", desc = "Lay a gold-inlaid marble floor", icon = "castle", gold = 10000, done = () => House.Floor >= 5 });
                all.Add(new Def { id = "grandtour", title = "The Grand Tour", desc = "Finish Elder Rashida's tutorial quest", icon = "scroll-unfurled", gold = 500, done = () => Tutorial.QuestDone });
                all.Add(new Def { id = "lastdance", title = "The Last Dance", desc = "Lay the Tourist Club to rest", icon = "scroll-unfurled", gold = 5000, done = () => TouristClub.LastDance.Done });
                all.Add(new Def { id = "season10", title = "Khalidiyah Nights", desc = "Reach Season tier 10", icon = "trophy-cup", gold = 2000, done = () => Season.Tier >= 10 });
                // Every reward is multiplied here after the table is built, so a first craft worth
                // 100 actually pays 300.
                foreach (var d in all) d.gold *= 3;   // be worth the effort
                return all;
            }
        }

        /// <summary>
        /// Indexes outside Made are ignored. Zeroing tick makes the next Tick check at once instead
        /// of waiting up to a second.
        /// </summary>
        public static void OnMade(SkillId s) { int i = (int)s; if (i >= 0 && i < Made.Length) Made[i]++; tick = 0f; }

        static float tick;
        /// <summary>
        /// The dt values are summed down against a one-second timer. When the hero is missing, the
        /// timer has already been reset, so the next check comes a second later.
        /// </summary>
        public static void Tick(float dt)
        {
            tick -= dt; if (tick > 0f) return; tick = 1f;   // conditions are cheap but no need to run them every frame
            var h = Hero.Instance; if (h == null) return;
            foreach (var d in All)
                if (!Unlocked.Contains(d.id) && d.done())
                {
                    // The id goes into the set before the reward is paid, so a repeat call cannot
                    // pay twice.
                    Unlocked.Add(d.id);
                    h.gold += d.gold;
                    // N0 adds digit grouping, so 9000 shows as "9,000" in cultures that use
                    // commas.
                    RealmHUD.Banner("Achievement unlocked", d.title + "  ·  " + d.desc + "  ·  +" + d.gold.ToString("N0") + " gold", new Color(1f, 0.84f, 0.4f));
                    RealmHUD.Feed("Achievement: " + d.title, new Color(1f, 0.84f, 0.4f), d.icon);
                    RealmAudio.Play(Sfx.RareDrop, 1f, 0.05f);
                    RealmGame.SaveSoon();
                    // When several milestones are met together, each later one unlocks on a
                    // following one-second check.
                    return;   // one banner at a time; the rest unlock on later ticks
                }
        }

        /// <summary>
        /// Resets state entirely from the save. A null save leaves all counters at zero and nothing
        /// unlocked.
        /// </summary>
        public static void Load(SaveData s)
        {
            Unlocked.Clear();
            // A saved array shorter than Made pads the rest with zero, and a longer one is cut to
            // Made's length.
            for (int i = 0; i < Made.Length; i++) Made[i] = s?.made != null && i < s.made.Length ? s.made[i] : 0;
            if (s?.achievements != null) foreach (var id in s.achievements) Unlocked.Add(id);
            if (s != null && s.made == null)   // old save: don't retro-drown them in banners
                foreach (var d in All) if (SafeDone(d)) Unlocked.Add(d.id);
        }
        /// <summary>
        /// Any exception from a condition counts as not met, so one failing check cannot abort
        /// loading.
        /// </summary>
        static bool SafeDone(Def d) { try { return d.done(); } catch { return false; } }
        /// <summary>
        /// Made is cloned so later crafts do not change the array held by the save, and the set is
        /// copied into a fresh list.
        /// </summary>
        public static void Store(SaveData s) { s.made = (int[])Made.Clone(); s.achievements = new System.Collections.Generic.List<string>(Unlocked); }
    }
}
