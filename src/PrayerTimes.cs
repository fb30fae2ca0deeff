/*
 * Computes the day's prayer times locally from a city's coordinates and drives in-game reminders.
 * For turns a date into a Julian day, Sun gives the declination and equation of time, and inner
 * helpers convert sun-altitude angles into hours over two refining passes before shifting them to
 * UTC+4 and adding OffsetMin. Today caches For's result per UAE day, Next finds the upcoming
 * prayer, and Tick, called repeatedly, shows each reminder and a ten-minute warning once. Settings
 * are stored in PlayerPrefs.
 */
using System;
using UnityEngine;

namespace Realm
{
    /// <summary>
    /// Today's five prayer times, computed from the chosen city's coordinates with the
    /// standard solar-position formulas (Meeus). No network and no fetching, and pure
    /// functions; each time carries a small precautionary offset in minutes.
    /// </summary>
    public static class PrayerTimes
    {
        /// <summary>
        /// Names, Arabic and OffsetMin line up index by index with For's output: 0 Fajr, 1 Sunrise,
        /// 2 Dhuhr, 3 Asr, 4 Maghrib, 5 Isha. Index 1 is skipped by Next and Tick.
        /// </summary>
        public static readonly string[] Names = { "Fajr", "Sunrise", "Dhuhr", "Asr", "Maghrib", "Isha" };
        public static readonly string[] Arabic = { "الفجر", "الشروق", "الظهر", "العصر", "المغرب", "العشاء" };

        public static readonly (string name, double lat, double lon)[] Cities =
        {
            ("Abu Dhabi", 24.4539, 54.3773), ("Al Ain", 24.2075, 55.7447), ("Dubai", 25.2048, 55.2708),
            ("Sharjah", 25.3463, 55.4209), ("Ras Al Khaimah", 25.7895, 55.9432), ("Fujairah", 25.1288, 56.3265)
        };

        // minutes added to each computed time as a precaution
        static readonly double[] OffsetMin = { 1, 0, 3, 2, 3, 2 };

        public static int City
        {
            // The stored index is clamped on read, so an out-of-range value maps to the first or
            // last city.
            get => Mathf.Clamp(PlayerPrefs.GetInt("realm.prayer.city", 0), 0, Cities.Length - 1);
            // Resetting cacheDay makes the next read of Today recompute for the new city.
            set { PlayerPrefs.SetInt("realm.prayer.city", value); PlayerPrefs.Save(); cacheDay = DateTime.MinValue; }
        }
        public static bool Reminders
        {
            get => PlayerPrefs.GetInt("realm.prayer.on", 1) == 1;
            set { PlayerPrefs.SetInt("realm.prayer.on", value ? 1 : 0); PlayerPrefs.Save(); }
        }
        public static bool Early
        {
            get => PlayerPrefs.GetInt("realm.prayer.early", 1) == 1;
            set { PlayerPrefs.SetInt("realm.prayer.early", value ? 1 : 0); PlayerPrefs.Save(); }
        }
        public static bool Chip
        {
            get => PlayerPrefs.GetInt("realm.prayer.chip", 1) == 1;
            set { PlayerPrefs.SetInt("realm.prayer.chip", value ? 1 : 0); PlayerPrefs.Save(); }
        }

        /// <summary>
        /// The offset is a fixed four hours from UTC, because the UAE has no daylight saving. The
        /// device's own time zone is ignored.
        /// </summary>
        public static DateTime UaeNow => DateTime.UtcNow.AddHours(4);

        static DateTime[] cache;
        static DateTime cacheDay = DateTime.MinValue;

        public static DateTime[] Today
        {
            get
            {
                DateTime day = UaeNow.Date;
                // Recomputes only when the UAE date changes or nothing is cached yet. City changes
                // reach here through the cacheDay reset in City's setter.
                if (day != cacheDay || cache == null) { cache = For(day, Cities[City].lat, Cities[City].lon); cacheDay = day; }
                return cache;
            }
        }

        /// <summary>
        /// Returns the index into Names together with the time of the next prayer.
        /// </summary>
        public static (int index, DateTime at) Next
        {
            get
            {
                DateTime now = UaeNow;
                DateTime[] t = Today;
                for (int i = 0; i < t.Length; i++)
                    if (i != 1 && t[i] > now) return (i, t[i]);
                // After Isha, tomorrow's Fajr is computed directly and not cached, since Today
                // holds only the current day.
                return (0, For(now.Date.AddDays(1), Cities[City].lat, Cities[City].lon)[0]);
            }
        }

        // Meeus solar position
        static double D2R(double d) => d * Math.PI / 180;
        static double R2D(double r) => r * 180 / Math.PI;
        /// <summary>
        /// Floor division wraps negatives as well: FixAngle(-30) gives 330, and FixHour(-1) gives
        /// 23.
        /// </summary>
        static double FixAngle(double a) => a - 360 * Math.Floor(a / 360);
        static double FixHour(double h) => h - 24 * Math.Floor(h / 24);

        /// <summary>
        /// Converts a Gregorian date at 0h to a Julian day. January and February are treated as
        /// months 13 and 14 of the previous year, so that the leap day falls at the end of the
        /// counted year.
        /// </summary>
        static double Julian(int y, int m, int d)
        {
            if (m <= 2) { y -= 1; m += 12; }
            double a = Math.Floor(y / 100.0);
            double b = 2 - a + Math.Floor(a / 4);
            return Math.Floor(365.25 * (y + 4716)) + Math.Floor(30.6001 * (m + 1)) + d + b - 1524.5;
        }

        // sun declination (degrees) and equation of time (hours) for a julian day
        static (double decl, double eqt) Sun(double jd)
        {
            // d counts days from the J2000 epoch. g is the sun's mean anomaly, q its mean
            // longitude, l its ecliptic longitude and e the obliquity, all in degrees.
            double d = jd - 2451545.0;
            double g = FixAngle(357.529 + 0.98560028 * d);
            double q = FixAngle(280.459 + 0.98564736 * d);
            double l = FixAngle(q + 1.915 * Math.Sin(D2R(g)) + 0.020 * Math.Sin(D2R(2 * g)));
            double e = 23.439 - 0.00000036 * d;
            // Right ascension is converted from degrees to hours by dividing by 15.
            double ra = R2D(Math.Atan2(Math.Cos(D2R(e)) * Math.Sin(D2R(l)), Math.Cos(D2R(l)))) / 15.0;
            // The equation of time is the mean longitude in hours minus the right ascension in
            // hours. Only the right ascension is wrapped into [0, 24).
            return (R2D(Math.Asin(Math.Sin(D2R(e)) * Math.Sin(D2R(l)))), (q / 15.0) - FixHour(ra));
        }

        /// <summary>Fajr, Sunrise, Dhuhr, Asr, Maghrib, Isha for a UAE calendar day, in UAE time.</summary>
        public static DateTime[] For(DateTime day, double lat, double lon)
        {
            // The longitude is expressed as a fraction of a day, so Sun is sampled at the
            // location's local time rather than at Greenwich.
            double jd = Julian(day.Year, day.Month, day.Day) - lon / 360;

            // momentary mid-day (Dhuhr) for a given fraction of the day
            double Mid(double t) => FixHour(12 - Sun(jd + t).eqt);
            // time the sun crosses altitude angle a, ccw=true for before noon
            double AngleTime(double a, double t, bool ccw)
            {
                var (decl, _) = Sun(jd + t);
                double mid = Mid(t);
                // x is the cosine of the hour angle at which the sun reaches altitude -a. Passing
                // a positive a therefore means a depression below the horizon, as with 18.2 for
                // Fajr and Isha.
                double x = (-Math.Sin(D2R(a)) - Math.Sin(D2R(decl)) * Math.Sin(D2R(lat))) / (Math.Cos(D2R(decl)) * Math.Cos(D2R(lat)));
                // Clamping to [-1, 1] keeps Acos defined when the sun never reaches the angle that
                // day. The result then falls back to 0 or 12 hours from noon instead of NaN.
                // Dividing by 15 turns degrees into hours.
                double dt = R2D(Math.Acos(Math.Max(-1, Math.Min(1, x)))) / 15;
                return mid + (ccw ? -dt : dt);
            }
            // Asr: an object's shadow equals its own length plus the noon shadow
            double Asr(double t)
            {
                var (decl, _) = Sun(jd + t);
                // The sun's altitude for a shadow factor of 1 is arccot(1 + tan|lat − decl|). It
                // is negated here because AngleTime negates the angle it receives.
                return AngleTime(-R2D(Math.Atan(1 / (1 + Math.Tan(D2R(Math.Abs(lat - decl))))) ), t, false);
            }

            // Starting guesses in hours, used to sample the sun's position on the first pass.
            double[] raw = { 5, 6, 12, 13, 18, 18 };
            // two passes: the second one uses the first answers as its day fractions
            for (int pass = 0; pass < 2; pass++)
            {
                double[] t = new double[6];
                // Converts hours to fractions of a day, which is the unit Sun expects.
                for (int i = 0; i < 6; i++) t[i] = raw[i] / 24.0;
                // The second pass samples the sun at the first pass's answers, which moves each
                // result closer to its true time.
                raw = new double[]
                {
                    AngleTime(18.2, t[0], true),    // Fajr
                    AngleTime(0.833, t[1], true),    // Sunrise
                    Mid(t[2]),                       // Dhuhr
                    Asr(t[3]),                       // Asr
                    AngleTime(0.833, t[4], false),   // Maghrib
                    AngleTime(18.2, t[5], false),    // Isha
                };
            }
            DateTime[] outT = new DateTime[6];
            for (int i = 0; i < 6; i++)
                outT[i] = day.Date.AddHours(FixHour(raw[i] + 4 - lon / 15)).AddMinutes(OffsetMin[i]);
            return outT;
        }

        /// <summary>The reminder itself: once at each time, from the hero's position.</summary>
        static int announcedKey = -1, earlyKey = -1;
        /// <summary>
        /// Each prayer is keyed as day-of-year × 10 + index; on day 100, Asr gives 1003.
        /// Remembering the last key stops repeated calls within the same window from announcing
        /// twice.
        /// </summary>
        public static void Tick()
        {
            if (!Reminders || Tutorial.TestRun || Hero.Instance == null) return;
            DateTime now = UaeNow;
            DateTime[] t = Today;
            for (int i = 0; i < t.Length; i++)
            {
                if (i == 1) continue;   // sunrise is not a prayer
                int key = now.DayOfYear * 10 + i;
                double late = (now - t[i]).TotalSeconds;
                // The reminder fires only within the first 90 seconds after the time. If Tick
                // doesn't run during that window, that reminder is skipped.
                if (late >= 0 && late < 90 && announcedKey != key)
                {
                    announcedKey = key;
                    // Maghrib during Ramadan swaps the normal text for an iftar message and
                    // triggers the fireworks.
                    bool iftar = i == 4 && Holidays.Current == Holiday.Ramadan;
                    RealmHUD.ShowPrayer(iftar ? "Iftar time" : "Time for " + Names[i], Arabic[i],
                        iftar ? "Maghrib has come  ·  Ramadan Kareem" : string.Format("{0:HH:mm}  ·  {1}", t[i], Cities[City].name));
                    RealmAudio.Play(Sfx.Heal, Hero.Instance.transform.position, 0.6f);
                    if (iftar) Holidays.Iftar();
                }
                double early = (now - t[i]).TotalSeconds;
                // A 90-second window running from 600 to 510 seconds before the time produces the
                // ten-minute warning. It has its own key, so the warning and the reminder each
                // fire once.
                if (Early && early >= -600 && early < -510 && earlyKey != key)
                {
                    earlyKey = key;
                    RealmGame.Toast(Names[i] + " in 10 minutes  ·  " + string.Format("{0:HH:mm}", t[i]), new Color(0.55f, 0.9f, 0.75f));
                }
            }
        }
    }
}
