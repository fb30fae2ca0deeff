/*
 * Tracks Season Pass progress. AddXp adds a quarter of the XP it receives to Xp, and Tier and
 * TierProgress are derived from Xp. A claim is recorded in Claimed as "f" or "p" followed by the
 * tier number, and CanClaim reads those entries to block repeat claims. Load throws away saved
 * progress when the saved season Id doesn't match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    /// <summary>
    /// Season Pass (Season 1, Khalidiyah Nights): thirty tiers of rewards on a free and a
    /// premium track, earned by gaining XP. Unclaimed tiers wait for the hero, so being
    /// away never costs anything.
    /// </summary>
    public static class Season
    {
        /// <summary>
        /// Load compares this with the saved seasonId, and a mismatch resets progress.
        /// </summary>
        public const string Id = "s1";
        public const string Name = "Season 1: Khalidiyah Nights";
        public const string Ends = "2026-12-31";
        public const int Tiers = 30;
        public const int XpPer = 5000;

        public static float Xp;
        public static bool Premium;
        public static readonly HashSet<string> Claimed = new HashSet<string>();

        public static readonly string[] TierNames = { "Sand", "Bronze", "Silver", "Gold", "Pearl", "Falcon" };

        /// <summary>
        /// Divides Xp by XpPer and caps the result at Tiers. For example, 12,500 XP gives tier 2.
        /// </summary>
        public static int Tier => Mathf.Min(Tiers, Mathf.FloorToInt(Xp / XpPer));
        /// <summary>
        /// The fraction of the way to the next tier; 12,500 XP gives 0.5. It stays at 1 once the
        /// top tier is reached.
        /// </summary>
        public static float TierProgress => Tier >= Tiers ? 1f : (Xp % XpPer) / XpPer;
        /// <summary>
        /// Tiers 1–5 map to Sand, 6–10 to Bronze, and so on up to 26–30 for Falcon. Values below 1
        /// are treated as 1.
        /// </summary>
        public static string TierName(int n) => TierNames[Mathf.Clamp((Mathf.Max(1, n) - 1) / 5, 0, TierNames.Length - 1)];
        public static Color TierColor(int n) => Mathf.Clamp((Mathf.Max(1, n) - 1) / 5, 0, 5) switch
        {
            0 => new Color(0.9f, 0.76f, 0.55f),
            1 => new Color(0.85f, 0.55f, 0.3f),
            2 => new Color(0.8f, 0.84f, 0.9f),
            3 => new Color(1f, 0.82f, 0.35f),
            4 => new Color(0.95f, 0.92f, 0.85f),
            _ => new Color(0.55f, 0.85f, 1f),
        };

        public class Reward
        {
            public int gold;
            public int potions;
            public string cosmetic;
        }

        /// <summary>
        /// Multiples of 3 give 20,000 × n gold, so tier 15 gives 300,000 even though 15 is also a
        /// multiple of 5. Other multiples of 5 give 5 potions, and any remaining tier has no free
        /// reward.
        /// </summary>
        public static Reward Free(int n)
        {
            if (n % 3 == 0) return new Reward { gold = 20000 * n };
            if (n % 5 == 0) return new Reward { potions = 5 };
            return null;
        }

        /// <summary>
        /// Never returns null. Tiers 10, 20, 25 and 30 give cosmetics. Other even tiers give 40,000
        /// × n gold (tier 4 gives 160,000), and odd tiers give 20,000 × n (tier 7 gives 140,000).
        /// </summary>
        public static Reward Prem(int n)
        {
            if (n == Tiers) return new Reward { cosmetic = "aura_royal" };
            if (n == 25) return new Reward { cosmetic = "wings_neon" };
            if (n == 20) return new Reward { cosmetic = "bisht_emerald" };
            if (n == 10) return new Reward { cosmetic = "crown_halo_gold" };
            return new Reward { gold = (n % 2 == 0 ? 40000 : 20000) * n };
        }

        /// <summary>
        /// A null reward (an empty free tier) is shown as a dash.
        /// </summary>
        public static string Label(Reward r) =>
            r == null ? "—" :
            r.cosmetic != null ? Wardrobe.Get(r.cosmetic).name :
            r.potions > 0 ? r.potions + " healing potions" : string.Format("{0:N0} gold", r.gold);

        public static void AddXp(float amount)
        {
            if (amount <= 0) return;
            int before = Tier;
            // Only a quarter counts: 1,000 XP earned adds 250 pass XP.
            Xp += amount * 0.25f;          // the pass runs slow: thirty tiers is the long grind
            int now = Tier;
            // Crossing several tiers at once still shows a single banner, naming the latest tier.
            if (now > before)
            {
                RealmHUD.Banner("Season tier " + now + "  ·  " + TierName(now), "New Season Pass rewards to claim  ·  P", TierColor(now));
                RealmAudio.Play(Sfx.LevelUp);
            }
        }

        /// <summary>
        /// A tier can be claimed once it is reached, if it hasn't been claimed already, and if it
        /// is premium with the pass owned or free with a reward defined.
        /// </summary>
        public static bool CanClaim(int n, bool prem) => Tier >= n && !Claimed.Contains((prem ? "p" : "f") + n) && (prem ? Premium : Free(n) != null);

        public static void Claim(Hero hero, int n, bool prem)
        {
            // Passing CanClaim guarantees r is not null, because free tiers without a reward fail
            // that check.
            if (hero == null || !CanClaim(n, prem)) return;
            Reward r = prem ? Prem(n) : Free(n);
            if (r.gold > 0) { hero.gold += r.gold; RealmHUD.Feed("+" + string.Format("{0:N0}", r.gold) + " gold", new Color(1f, 0.84f, 0.4f), "two-coins"); }
            if (r.potions > 0) { hero.potions += r.potions; RealmHUD.Feed("+" + r.potions + " healing potions", new Color(1f, 0.45f, 0.42f), "health-potion"); }
            if (r.cosmetic != null) { Wardrobe.Grant(r.cosmetic); RealmHUD.Feed(Wardrobe.Get(r.cosmetic).name, Wardrobe.Get(r.cosmetic).col, "robe"); }
            Claimed.Add((prem ? "p" : "f") + n);
            RealmAudio.Play(Sfx.Coin);
            RealmGame.SaveSoon();
        }

        public static int Unclaimed
        {
            // Counts claimable rewards on both tracks for every tier reached so far.
            get { int a = 0; for (int i = 1; i <= Tier; i++) { if (CanClaim(i, false)) a++; if (CanClaim(i, true)) a++; } return a; }
        }

        public static void Load(SaveData s)
        {
            Claimed.Clear();
            // A null save, or one from a different season, starts at zero XP with no premium and
            // no claims.
            bool same = s != null && s.seasonId == Id;
            Xp = same ? s.seasonXp : 0;
            Premium = same && s.seasonPremium;
            if (same && s.seasonClaimed != null) foreach (string c in s.seasonClaimed) Claimed.Add(c);
        }

        public static void Store(SaveData s)
        {
            s.seasonId = Id;
            s.seasonXp = Xp;
            s.seasonPremium = Premium;
            // Stores a copy of the set, so later claims don't change the stored list.
            s.seasonClaimed = new List<string>(Claimed);
        }
    }
}
