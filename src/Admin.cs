/*
 * Gates owner tools either behind a key or behind the server granting the "admin" role. TryUnlock
 * derives a PBKDF2-SHA256 digest from the trimmed, upper-cased key and compares it with the stored
 * digest, locking further tries for 30 seconds after three misses in a row. On success it stores
 * that digest in PlayerPrefs, where LoadRemembered checks it on a later run and Lock removes it.
 * SetRole maps server role names onto "admin", "mod" or none, and the God, OneHit and NoCooldowns
 * flags are cleared whenever neither path leaves the tools unlocked. Tick applies the cheat flags
 * each time it is called, and Places, AddCombat, SetLevel and Teleport act on the hero directly.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Realm {
    /// <summary>Owner tools. There is no account system — the game is one set
    /// of files — so the gate is a shared key that only the owner has. We store
    /// its PBKDF2 hash, never the key.
    ///
    /// It keeps a curious player's hand off the shortcut, which is all it ever tried to do.</summary>
    public static class Admin
    {
        /// <summary>
        /// PBKDF2 iteration count. Changing it changes every derived digest, so both Hash and any
        /// remembered tokens stop matching.
        /// </summary>
        const int Iterations = 20000;
        // Deployment values: set the real salt and key digest here.
        static readonly byte[] Salt = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        static readonly byte[] Hash = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        /// PlayerPrefs key under which the base64 digest of an accepted key is kept between runs.
        /// </summary>
        const string PrefKey = "realm.admin.token";

        static bool keyUnlocked;
        /// <summary>
        /// Either path opens the owner tools. A key-unlocked player keeps them whatever role the
        /// server reports.
        /// </summary>
        public static bool Unlocked => keyUnlocked || Role == "admin";

        // The server's word for what you are.
        public static string Role { get; private set; }
        public static bool IsStaff => Role == "admin" || Role == "mod";

        // The server's role decides staff status; a remembered key keeps owner tools either way.
        public static void SetRole(string role)
        {
            // Maps "super" to "admin" and "seniormod" to "mod". Any other value, including null,
            // becomes "", which means no role.
            role = role == "super" || role == "admin" ? "admin" : role == "seniormod" || role == "mod" ? "mod" : "";
            // An unchanged role returns early, so repeated server reports do not re-grant the
            // mount or repeat the banner.
            if (role == Role) return;
            // Unlocked is captured before Role changes, so the banner mentions owner tools only
            // when admin access is newly gained, not when a key holder also signs in as admin.
            bool asAdmin = Unlocked;
            Role = role;
            // On a demotion with no key, the cheat flags are switched off so they do not outlive
            // the access.
            if (!Unlocked) { God = OneHit = NoCooldowns = false; }
            if (role == "") return;
            Mounts.Grant("warden");
            RealmHUD.Banner(role == "admin" ? "Signed in as admin" : "Signed in as moderator", (role == "admin" && !asAdmin ? "Owner tools unlocked  ·  " : "") + "staff tools are in the Admin tab of chat", UIKit.Accent2);
        }
        /// <summary>
        /// God and NoCooldowns are read only in Tick, which ignores them unless Unlocked is true.
        /// </summary>
        public static bool God, OneHit, NoCooldowns;

        /// <summary>
        /// The local accounts' folder under the data folder (Accounts keeps a home per user in it),
        /// and whether this PC has one. A server ban does not reach it.
        /// </summary>
        public const string HomeInstanceFile = "accounts";
        /// <summary>
        /// Only checks whether the folder exists and never creates it, and it looks again on every
        /// read.
        /// </summary>
        public static bool HomeIsInstantiated => System.IO.Directory.Exists(System.IO.Path.Combine(Application.persistentDataPath, HomeInstanceFile));

        // Three wrong keys in a row lock the tab for 30s.
        static int fails;
        /// <summary>
        /// Uses unscaled time, so pausing or a changed time scale does not stretch or shorten the
        /// lockout.
        /// </summary>
        static float lockedUntil;
        public static float LockoutLeft => Mathf.Max(0, lockedUntil - Time.unscaledTime);

        /// <summary>
        /// A null key is derived as empty. The output is 32 bytes to match Hash, because Same
        /// rejects arrays of different lengths.
        /// </summary>
        static byte[] Derive(string key)
        {
            using var pbkdf2 = new Rfc2898DeriveBytes(key ?? "", Salt, Iterations, HashAlgorithmName.SHA256);
            return pbkdf2.GetBytes(32);
        }

        // Constant-time comparison, so the answer doesn't leak one byte at a time.
        static bool Same(byte[] a, byte[] b) { if (a.Length != b.Length) return false; int d = 0; for (int i = 0; i < a.Length; i++) d |= a[i] ^ b[i]; return d == 0; }

        /// <summary>
        /// An empty preference gives false. A value that is not valid base64 throws, and the catch
        /// also turns that into false.
        /// </summary>
        public static void LoadRemembered()
        {
            try
            {
                string saved = PlayerPrefs.GetString(PrefKey, "");
                // The cached digest is compared straight against the hard-coded one.
                keyUnlocked = saved.Length > 0 && Same(Convert.FromBase64String(saved), Hash);
            }
            catch { keyUnlocked = false; }
        }

        /// <summary>
        /// During a lockout, a guess returns false without being counted.
        /// </summary>
        public static bool TryUnlock(string key)
        {
            if (LockoutLeft > 0) return false;
            // Trimming and upper-casing make " abc " and "ABC" derive the same digest.
            var d = Derive((key ?? "").Trim().ToUpperInvariant());
            if (!Same(d, Hash)) {
                // The third consecutive miss sets a 30-second lockout and resets the count, so
                // three more tries are allowed after it ends.
                if (++fails >= 3) { lockedUntil = Time.unscaledTime + 30f; fails = 0; }
                return false;
            }
            // A right key clears the count.
            keyUnlocked = true; fails = 0;
            // The derived digest, not the key, is what LoadRemembered compares on a later run.
            PlayerPrefs.SetString(PrefKey, Convert.ToBase64String(d));
            PlayerPrefs.Save();
            Mounts.Grant("warden");
            RealmHUD.Banner("Admin access", "Owner tools unlocked  ·  the Azure Warden Drake is yours", UIKit.Accent2);
            RealmAudio.Play(Sfx.LevelUp, 1f, 0.05f);
            return true;
        }

        /// <summary>
        /// If the server role is still "admin", Unlocked stays true and the cheat flags are kept.
        /// </summary>
        public static void Lock()
        {
            keyUnlocked = false;
            if (!Unlocked) { God = OneHit = NoCooldowns = false; }
            PlayerPrefs.DeleteKey(PrefKey);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Positions are lambdas, so each one is worked out when it is picked and reflects the
        /// world as it stands then.
        /// </summary>
        public static readonly (string name, Func<Vector3> at)[] Places =
        {
            ("Town Square", () => new Vector3(0, 0, -4)),
            ("Al Qasr palace", () => Regions.CastleSpawn),
            ("Khalidiyah Park", () => Regions.ParkCenter + new Vector3(0, 0, -50)),
            ("Central Mall", () => Regions.MallPlaza + new Vector3(0, 0, 10)),
            ("Old Town tunnels", () => Regions.TunnelsCenter + new Vector3(0, 0, -3)),
            ("Old Quarry", () => RealmGame.QuarryCenter + new Vector3(0, 0, -21)),
            ("The Arena", () => Regions.AmphitheatreCenter + new Vector3(0, 0, -16)),
            ("The Vault", () => Regions.VaultCenter + new Vector3(0, 0, -11)),
            ("Maze heart", () => ParkBuilder.MazeHeart + new Vector3(0, 0, -3)),
            ("Mushroom Woods", () => RealmGame.WarriorsPoint + new Vector3(7, 0, 0)),
            ("Al Ain oasis", () => Regions.AlAinCenter + new Vector3(0, 0, -38)),
            ("Al Ain hollow", () => Regions.HollowCaveCenter + new Vector3(0, 0, -2)),
            ("Al Ain ruins", () => Regions.CastleCenter + new Vector3(-16, 0, 11)),
            ("my house", () => House.Arrival),
            ("Al Fakhoot", () => TouristClub.Camp),
            ("Entertainment City", () => Regions.CastleCenter + new Vector3(18, 0, -22)),
            ("Frontier: The Wadi road", () => Frontier.All[0].StonePos + new Vector3(3, 0, 0)),
            ("Frontier: The Hajar Highlands", () => Frontier.All[1].StonePos + new Vector3(3, 0, 0)),
            ("Frontier: Jebel Jais", () => Frontier.All[2].StonePos + new Vector3(3, 0, 0)),
            ("Frontier: The Empty Quarter", () => Frontier.All[3].StonePos + new Vector3(3, 0, 0)),
            ("District: Airport Road", () => DistrictBuilder.All[0].center + new Vector3(0, 0, -24)),
            ("District: Al Bateen", () => DistrictBuilder.All[1].center + new Vector3(50, 0, 0)),
            ("District: Al Manaseer", () => DistrictBuilder.All[2].center + new Vector3(0, 0, -24)),
            ("District: Mushrif", () => DistrictBuilder.All[3].center + new Vector3(0, 0, 20)),
            ("District: Al Raha Gardens", () => DistrictBuilder.All[4].center + new Vector3(0, 0, 40)),
            ("District: Shakhbout City", () => DistrictBuilder.All[5].center + new Vector3(0, 0, -44)),
            ("Quest: Bu Rashid", () => { var n = Array.Find(UnityEngine.Object.FindObjectsByType<TownNpc>(), x => x.displayName == "Bu Rashid"); return n != null ? n.Position + new Vector3(0, 0, -4) : Regions.AlAinCenter; }),
            ("Quest: Umm Salim", () => { var h = Hero.Instance; MealShop cafe = null; foreach (var m in MealShop.All) if (m.kind == "cafeteria" && (cafe == null || (m.Position - h.transform.position).sqrMagnitude < (cafe.Position - h.transform.position).sqrMagnitude)) cafe = m; return cafe != null ? cafe.Position + cafe.transform.forward * 2f : h.transform.position; }),
        };

        /// <summary>
        /// Intended to run repeatedly. God refills health and mana on every call, and NoCooldowns
        /// zeroes every cooldown and refills mana. A dead hero is skipped, so neither flag revives
        /// anyone.
        /// </summary>
        public static void Tick(Hero hero)
        {
            if (!Unlocked || hero == null || hero.Health.Dead) return;
            if (God) { hero.Health.current = hero.Health.max; hero.mana = hero.MaxMana; }
            if (NoCooldowns) { for (int i = 0; i < hero.Cooldowns.Length; i++) hero.Cooldowns[i] = 0; hero.mana = hero.MaxMana; }
        }

        /// <summary>
        /// Raises each of the six combat skills by levels, capped at 99, by adding only the missing
        /// XP. For example, a skill at level 40 with levels 10 receives XpFor(50) minus its current
        /// XP. A skill already at or above the target is left unchanged, so this never lowers a
        /// level.
        /// </summary>
        public static void AddCombat(Hero hero, int levels)
        {
            if (hero == null) return;
            for (int i = 0; i < 6; i++)
            {
                var c = (CombatSkill)i;
                int lv = Mathf.Min(99, Combat.Level(c) + levels);
                if (Combat.Xp[i] < Combat.XpFor(lv)) Combat.Add(c, Combat.XpFor(lv) - Combat.Xp[i]);
            }
            // Recalc runs before the heal so that current is set to the newly raised max.
            hero.Recalc(); hero.Health.current = hero.Health.max;
        }

        // Reseeds combat from a class level between 1 and 15.
        public static void SetLevel(Hero hero, int level)
        {
            if (hero == null) return;
            // The level is clamped, so a request for 20 seeds as 15 and 0 seeds as 1. The seed
            // follows the hero's class id.
            Combat.SeedFromLevel(hero.def.id, Mathf.Clamp(level, 1, 15));
            hero.Recalc();
            RealmGame.SaveSoon();
        }

        public static void Teleport(Hero hero, Vector3 to, string name)
        {
            // The travel coroutine needs the game instance to host it, so nothing happens without
            // one.
            if (hero == null || RealmGame.Instance == null) return;
            RealmGame.Instance.StartCoroutine(Waystone.TravelTo(hero, to, name, "Admin teleport", ""));
        }
    }
}
