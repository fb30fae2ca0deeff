/*
 * Picks the active seasonal event and runs its kill-based collectible. Current checks a
 * command-line override first, then the stored Mode, and asks Detect to classify the UAE date only
 * in auto mode. OnKill rolls a drop on each kill, adds to a per-event, per-year tally in Counts,
 * and grants the event's cosmetic once the tally reaches Needed. Load and Store move Counts to and
 * from the save as "key=value" rows. The switch lookups supply each event's greeting, subtitle,
 * colours, collectible and cosmetic, and Iftar plays a sound and fireworks near the hero.
 */
using System;
using UnityEngine;

namespace Realm
{
    /// <summary>
    /// Seasonal events by the real UAE calendar, not a game clock: Ramadan and the two Eids
    /// are worked out from the Umm al-Qura calendar, the others from the Gregorian date.
    /// Each event hangs a themed collectible off monster kills and pays a cosmetic out for
    /// thirty of them. -realmHoliday forces one for previews.
    /// </summary>
    public static class Holidays
    {
        /// <summary>
        /// OnKill compares the running tally with this threshold. A boss adds 3, so the tally can
        /// pass it: 28 + 3 gives 31, which still triggers the grant.
        /// </summary>
        public const int Needed = 30;

        /// <summary>
        /// The lunar checks run first, so Ramadan or an Eid wins over any Gregorian event that
        /// falls on the same day. Hijri month 10, days 1–3, is Eid al-Fitr; month 12, days 9–13, is
        /// Eid al-Adha; all of month 9 is Ramadan.
        /// </summary>
        public static Holiday Detect(DateTime day)
        {
            // UmAlQuraCalendar throws for dates outside its supported range. The empty catch lets
            // the Gregorian checks below decide those days.
            try
            {
                System.Globalization.UmAlQuraCalendar cal = new System.Globalization.UmAlQuraCalendar();
                int m = cal.GetMonth(day), dayOfMonth = cal.GetDayOfMonth(day);
                if (m == 10 && dayOfMonth <= 3) return Holiday.EidAlFitr;
                if (m == 12 && dayOfMonth >= 9 && dayOfMonth <= 13) return Holiday.EidAlAdha;
                if (m == 9) return Holiday.Ramadan;
            }
            catch (Exception) { }
            if (day.Month == 12 && day.Day >= 1 && day.Day <= 3) return Holiday.NationalDay;
            // && binds tighter than ||, so this means "December 15 or later, or January 1". That
            // covers December 15 through January 1 inclusive. The next line works the same way for
            // October 20 through November 1.
            if (day.Month == 12 && day.Day >= 15 || day.Month == 1 && day.Day <= 1) return Holiday.Christmas;
            if (day.Month == 10 && day.Day >= 20 || day.Month == 11 && day.Day <= 1) return Holiday.Halloween;
            return Holiday.None;
        }

        /// <summary>
        /// The command line is re-read on every access, and OnKill and the prayer reminders both
        /// read this property.
        /// </summary>
        public static Holiday Current
        {
            get
            {
                string[] a = Environment.GetCommandLineArgs();
                int i = Array.IndexOf(a, "-realmHoliday");
                // Matching ignores case, so "-realmHoliday halloween" works. If the flag is last
                // or its value names no event, the override is skipped and Mode decides.
                if (i >= 0 && i + 1 < a.Length && Enum.TryParse(a[i + 1], true, out Holiday H)) return H;
                // Mode -2 means off. Any other negative value means auto. A value of zero or more
                // is cast directly to a Holiday.
                if (Mode == -2) return Holiday.None;
                return Mode < 0 ? Detect(PrayerTimes.UaeNow) : (Holiday)Mode;   // auto by default
            }
        }

        /// <summary>The settings toggle: auto (calendar), off, or forced to a specific event.</summary>
        static int mode = int.MinValue;
        public static int Mode
        {
            get
            {
                // int.MinValue marks "not read yet". On first read, a test run without the
                // override flag gets -2 (off). Otherwise the stored setting is used, defaulting to
                // -1 (auto).
                if (mode == int.MinValue)
                    mode = Tutorial.TestRun && Array.IndexOf(Environment.GetCommandLineArgs(), "-realmHoliday") < 0 ? -2 : PlayerPrefs.GetInt("realm.holiday.mode", -1);
                return mode;
            }
            // During a test run only the in-memory value changes, and nothing is written to
            // PlayerPrefs.
            set { mode = value; if (!Tutorial.TestRun) { PlayerPrefs.SetInt("realm.holiday.mode", value); PlayerPrefs.Save(); } }
        }

        /// <summary>
        /// Greeting and Collectible return null for None or any unlisted event, while Sub returns
        /// an empty string.
        /// </summary>
        public static string Greeting(Holiday h) => h switch
        {
            Holiday.Ramadan => "Ramadan Kareem",
            Holiday.EidAlFitr => "Eid Mubarak",
            Holiday.EidAlAdha => "Eid al-Adha Mubarak",
            Holiday.Christmas => "Merry Christmas",
            Holiday.Halloween => "Happy Halloween",
            Holiday.NationalDay => "Happy UAE National Day",
            _ => null
        };

        public static string Sub(Holiday h) => h switch
        {
            Holiday.Ramadan => "Lanterns light the Realm  ·  iftar at Maghrib  ·  collect Ramadan lanterns from monsters",
            Holiday.EidAlFitr => "Lights, fireworks and Eidiya  ·  collect Eidiya coins from monsters",
            Holiday.EidAlAdha => "Lights, fireworks and Eidiya  ·  collect Eidiya coins from monsters",
            Holiday.Christmas => "Snow over the Realm  ·  collect gifts from monsters",
            Holiday.Halloween => "The Realm is haunted  ·  collect candy from monsters",
            Holiday.NationalDay => "Flags over every town  ·  collect falcon feathers from monsters",
            _ => ""
        };

        /// <summary>
        /// OnKill uses the first colour for the floating text, the sparkles and the reward banner.
        /// </summary>
        public static (Color a, Color b) Colours(Holiday h) => h switch
        {
            Holiday.Halloween => (new Color(1f, 0.5f, 0.1f), new Color(0.55f, 0.25f, 0.85f)),
            Holiday.Christmas => (new Color(0.85f, 0.12f, 0.15f), new Color(0.15f, 0.65f, 0.3f)),
            Holiday.Ramadan => (new Color(1f, 0.8f, 0.35f), new Color(0.2f, 0.7f, 0.75f)),
            Holiday.EidAlFitr or Holiday.EidAlAdha => (new Color(1f, 0.82f, 0.3f), new Color(0.15f, 0.7f, 0.45f)),
            Holiday.NationalDay => (new Color(0.85f, 0.1f, 0.15f), new Color(0.1f, 0.6f, 0.3f)),
            _ => (Color.white, Color.white)
        };

        public static string Collectible(Holiday h) => h switch
        {
            Holiday.Halloween => "Candy",
            Holiday.Christmas => "Gift",
            Holiday.Ramadan => "Ramadan lantern",
            Holiday.EidAlFitr or Holiday.EidAlAdha => "Eidiya coin",
            Holiday.NationalDay => "Falcon feather",
            _ => null
        };

        public static string RewardCosmetic(Holiday h) => h switch
        {
            Holiday.Halloween => "aura_pumpkin",
            Holiday.Christmas => "crown_star",
            Holiday.Ramadan => "crown_crescent",
            Holiday.EidAlFitr or Holiday.EidAlAdha => "aura_eid",
            Holiday.NationalDay => "wings_union",
            _ => null
        };

        /// <summary>
        /// The year comes from UAE time, so each event keeps a separate tally per calendar year and
        /// restarts at zero the next year.
        /// </summary>
        static string Key(Holiday h) => h + "-" + PrayerTimes.UaeNow.Year;

        /// <summary>
        /// An event or year with no entry counts as 0.
        /// </summary>
        public static int Count(Holiday h) => Counts.TryGetValue(Key(h), out int c) ? c : 0;

        public static void OnKill(Enemy e)
        {
            Holiday h = Current;
            if (h == Holiday.None || e == null) return;
            // Random.value lies in [0, 1], so bosses always drop, elites drop 60% of the time and
            // other enemies 22%.
            if (UnityEngine.Random.value > (e.isBoss ? 1f : e.isElite ? 0.6f : 0.22f)) return;
            int c = Count(h) + (e.isBoss ? 3 : 1);
            Counts[Key(h)] = c;
            Color col = Colours(h).a;
            Fx.DamageNumber(e.transform.position + Vector3.up * 2.4f, "+" + (e.isBoss ? 3 : 1) + " " + Collectible(h), col, 1f, Fx.Kind.Text);
            FxParticles.Sparkle(e.transform.position + Vector3.up, col);
            string cos = RewardCosmetic(h);
            // The Owns check makes the grant happen once. Later kills past the threshold keep
            // counting but grant nothing, and events with no cosmetic never grant.
            if (c >= Needed && cos != null && !Wardrobe.Owns(cos))
            {
                Wardrobe.Grant(cos);
                // If Wardrobe.Get finds nothing, the ?. yields null and the banner just leaves the
                // name blank.
                RealmHUD.Banner(Greeting(h), Needed + " " + Collectible(h) + "s collected: " + Wardrobe.Get(cos)?.name + " is yours  ·  wardrobe (J)", col);
                RealmAudio.Play(Sfx.Legendary);
            }
            // A save is requested after every drop that is counted, whether or not it unlocked the
            // cosmetic.
            RealmGame.SaveSoon();
        }

        /// <summary>
        /// Keys take the form "&lt;event&gt;-&lt;year&gt;", for example "Halloween-&lt;year&gt;",
        /// and are built by Key.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<string, int> Counts = new System.Collections.Generic.Dictionary<string, int>();

        public static void Load(SaveData s)
        {
            // Clearing first keeps a save without holiday rows from inheriting tallies from an
            // earlier load.
            Counts.Clear();
            if (s?.holidayCounts != null) foreach (string row in s.holidayCounts)
            {
                // Rows that don't split into exactly two parts, or whose count isn't an integer,
                // are skipped silently.
                string[] p = row.Split('=');
                if (p.Length == 2 && int.TryParse(p[1], out int c)) Counts[p[0]] = c;
            }
        }

        public static void Store(SaveData s)
        {
            // The list is replaced rather than appended to, so it always mirrors Counts exactly.
            s.holidayCounts = new System.Collections.Generic.List<string>();
            foreach (var kv in Counts) s.holidayCounts.Add(kv.Key + "=" + kv.Value);
        }

        /// <summary>
        /// PrayerTimes.Tick calls this at Maghrib during Ramadan. With no hero present it does
        /// nothing.
        /// </summary>
        public static void Iftar()
        {
            Hero h = Hero.Instance;
            if (h == null) return;
            RealmAudio.Play(Sfx.Explosion, h.transform.position, 0.5f);
            HolidayDecor.Fireworks(h.transform.position + new Vector3(0, 0, 20), 6);
        }
    }
}
