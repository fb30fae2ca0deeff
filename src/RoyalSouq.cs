/*
 * Runs the premium shop against a token wallet kept in its own JSON file, separate from the main
 * save. Ensure loads the wallet lazily the first time Balance, Ledger, Credit or Buy is used.
 * Credit and Buy change the balance, add a ledger line at the top and write the file immediately.
 * Buy checks ownership, charges unless Admin.Unlocked, grants the item according to the offer's
 * kind and then asks for a main save. Reset drops the loaded wallet so the next access reads the
 * file again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    /// <summary>
    /// Royal Souq: the in-game shop priced in CAVE Tokens (1 CVT = 0.1 AED, so the
    /// Season Pass is about 45 AED). Buying CAVE Tokens with real money is turned off
    /// for now; without enough CVT a purchase is refused with a toast.
    /// </summary>
    public static class RoyalSouq
    {
        /// <summary>
        /// The aed field on each offer is stored directly and is not computed from this rate.
        /// </summary>
        public const float CvtToAed = 0.1f;
        /// <summary>Top-up with real money; off for now.</summary>
        public const bool TopUpLive = false;

        /// <summary>
        /// kind selects the branch taken in Owned and Buy: "pass", "cos", "mount", "bundle" or
        /// "perk".
        /// </summary>
        public class Offer
        {
            public string id, name, kind, icon;
            public int cvt;
            public float aed;
        }

        public static readonly Offer[] Offers =
        {
            new Offer { id = "pass",            name = "Season Pass (premium track)",    kind = "pass",  cvt = 450, aed = 44.99f, icon = "trophy-cup" },
            new Offer { id = "wings_neon",      name = "Sandstorm wings",                  kind = "cos",   cvt = 300, aed = 29.99f, icon = "robe" },
            new Offer { id = "aura_royal",      name = "Royal aura",                       kind = "cos",   cvt = 250, aed = 24.99f, icon = "sunbeams" },
            new Offer { id = "golddragon",      name = "Golden Dragon mount",               kind = "mount", cvt = 900, aed = 89.99f, icon = "horse-head" },
            new Offer { id = "bundle_starter",  name = "Starter bundle: 3 potions, Pearl bisht, 250k gold", kind = "bundle", cvt = 200, aed = 19.99f, icon = "chest" },
            new Offer { id = "name_glow",       name = "Gold name glow (90 days)",          kind = "perk",  cvt = 150, aed = 14.99f, icon = "crown" },
        };

        static string WalletPath => System.IO.Path.Combine(RealmSave.Folder, "wallet.json");

        [Serializable]
        class WalletData
        {
            public int cvt;
            public List<string> ledger = new List<string>();
        }

        static WalletData wallet;
        /// <summary>
        /// This value lives only in this static field. The wallet file does not store it.
        /// </summary>
        public static long NameGlowUntil;        // perk expiry, in UTC ticks

        public static int Balance { get { Ensure(); return wallet.cvt; } }
        public static IReadOnlyList<string> Ledger { get { Ensure(); return wallet.ledger; } }

        static void Ensure()
        {
            if (wallet != null) return;
            // A missing file leaves wallet null. An unreadable file logs a warning and also leaves
            // it null, and the next line then starts an empty wallet.
            try { wallet = System.IO.File.Exists(WalletPath) ? JsonUtility.FromJson<WalletData>(System.IO.File.ReadAllText(WalletPath)) : null; }
            catch (Exception e) { Debug.LogWarning("[Realm] wallet unreadable: " + e.Message); }
            if (wallet == null) wallet = new WalletData();
            // JSON with no ledger field can leave the list null. This guarantees every ledger
            // insert has a list to write into.
            wallet.ledger ??= new List<string>();
        }

        public static void Reset() { wallet = null; }

        static void SaveWallet()
        {
            try
            {
                System.IO.Directory.CreateDirectory(RealmSave.Folder);
                System.IO.File.WriteAllText(WalletPath, JsonUtility.ToJson(wallet, true));
            }
            catch (Exception e) { Debug.LogWarning("[Realm] wallet not saved: " + e.Message); }
        }

        /// <summary>Adds CVT to the wallet and records it in the ledger.</summary>
        public static void Credit(int cvt, string memo)
        {
            Ensure();
            wallet.cvt += cvt;
            // Newest entries go first, and the date uses local time, not UAE time.
            wallet.ledger.Insert(0, DateTime.Now.ToString("yyyy-MM-dd") + "  +" + cvt + " CVT  ·  " + memo);
            SaveWallet();
        }

        /// <summary>
        /// Bundles and perks are never reported as owned, so they can be bought any number of
        /// times.
        /// </summary>
        public static bool Owned(Offer o) =>
            o.kind == "pass" ? Season.Premium :
            o.kind == "cos" ? Wardrobe.Owns(o.id) :
            o.kind == "mount" ? Mounts.Owns(o.id) : false;

        public static void Buy(Hero hero, Offer o)
        {
            if (hero == null || Owned(o)) return;
            Ensure();
            // When Admin.Unlocked is set, nothing is charged and nothing is written to the ledger,
            // but the item is still granted below.
            if (!Admin.Unlocked)
            {
                // The balance is checked before deducting, so Buy never takes the wallet below
                // zero.
                if (wallet.cvt < o.cvt) { RealmGame.Toast("Not enough CVT. Buying CAVE Tokens with real money is paused for now.", new Color(1f, 0.6f, 0.45f)); return; }
                wallet.cvt -= o.cvt;
                wallet.ledger.Insert(0, DateTime.Now.ToString("yyyy-MM-dd") + "  -" + o.cvt + " CVT  ·  Royal Souq: " + o.name);
                SaveWallet();
            }
            switch (o.kind)
            {
                case "pass": Season.Premium = true; break;
                case "cos": Wardrobe.Grant(o.id); break;
                case "mount": Mounts.Grant(o.id); break;
                case "bundle": hero.gold += 250000; hero.potions += 3; Wardrobe.Grant("bisht_pearl"); break;
                // The expiry is set to 90 days from now, replacing any earlier expiry rather than
                // adding to it.
                case "perk": NameGlowUntil = DateTime.UtcNow.AddDays(90).Ticks; break;
            }
            RealmAudio.Play(Sfx.RareDrop);
            RealmHUD.Banner("Royal Souq", o.name + ": yours.", new Color(1f, 0.84f, 0.4f));
            RealmGame.SaveSoon();
        }

        public static bool NameGlow => NameGlowUntil > DateTime.UtcNow.Ticks;
    }
}
