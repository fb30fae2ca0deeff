// The wardrobe (J), the season pass (P) and the Royal Souq, reached as a player does: keys
// open the royal window, clicks go to its buttons at their GUI positions (s = 1 on the stand-in's
// 1920x1080 screen, worked out from RealmHUD.DrawRoyal, DrawWardrobe, DrawSeason and DrawSouq).
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Realm.Tests
{
    public class RoyalTests
    {
        static Hero NewHero() => Game.Playing();

        static void Click(float x, float y) => Game.Click(x, y);
        static void Press(KeyCode k) => Game.Key(k);
        static bool Toasted(string text) => RealmGame.Toasts.Any(t => t.text.Contains(text));
        static bool RoyalOpen => (bool)typeof(RealmHUD).GetField("showRoyal", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>How many pieces are built on the hero's back (wings, bisht).</summary>
        static int OnTheBack(Hero h) => h.transform.Find("Body/Cosmetics (back)")?.childCount ?? -1;

        // Season tier n (1-10 on the first page): its free and premium Claim buttons.
        static void ClaimFree(int n) => Click(479.4f + (n - 1) * 106.8f, 624);
        static void ClaimPremium(int n) => Click(479.4f + (n - 1) * 106.8f, 787);
        // The Souq's offer i: its buy button.
        static void BuyOffer(int i) => Click(602 + (i % 3) * 358, 489 + (i / 3) * 164);

        [Fact]
        public void WardrobeBuysForGoldWearsAndTakesOffBySlotOnTheHero()
        {
            var h = NewHero();
            h.gold = 300000;
            Press(KeyCode.J);
            Assert.True(RoyalOpen);
            Assert.Equal(0, OnTheBack(h));
            Click(738, 354);                             // Buy the golden falcon wings: worn at once
            Assert.Equal(300000 - 250000, h.gold);
            Assert.True(Wardrobe.Owns("wings_falcon"));
            Assert.Equal("wings_falcon", Wardrobe.On[(int)CosmeticSlot.Back]);
            Assert.True(OnTheBack(h) > 0);
            Click(1105, 354);                            // Shadow wings: 250,000 more than the hero has
            Assert.False(Wardrobe.Owns("wings_shadow"));
            Assert.Equal(50000, h.gold);
            Click(738, 354);                             // Take off
            Assert.Null(Wardrobe.On[(int)CosmeticSlot.Back]);
            Assert.Equal(0, OnTheBack(h));
            Wardrobe.Grant("bisht_royal");               // a second slot: both are worn together
            Game.Steps(2);
            Click(738, 354);                             // Wear the wings again
            Click(738, 560);                             // Wear the royal bisht
            Assert.Equal("wings_falcon", Wardrobe.On[(int)CosmeticSlot.Back]);
            Assert.Equal("bisht_royal", Wardrobe.On[(int)CosmeticSlot.Cloak]);
            Assert.True(OnTheBack(h) >= 2);
            Press(KeyCode.J);
            Assert.False(RoyalOpen);
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void SeasonPassFillsFromAllXpAndPaysFreeTiersAndPremiumOnlyWithThePass()
        {
            var h = NewHero();
            h.GainXp(2000f);                             // combat: 12,000 skill XP, a quarter to the pass
            Skills.GainXp(SkillId.Fishing, 8000);        // skilling: 2,000 to the pass
            Assert.Equal(5000f, Season.Xp, 1);
            Assert.Equal(1, Season.Tier);
            Skills.GainXp(SkillId.Fishing, 40000);
            Assert.Equal(3, Season.Tier);
            Game.Steps(60);                              // the skill level's achievement pays out first
            Press(KeyCode.P);
            Assert.True(RoyalOpen);
            int gold = h.gold;
            ClaimFree(3);                                // 60,000 gold
            Assert.Equal(gold + 60000, h.gold);
            ClaimFree(3);                                // only once
            ClaimFree(4);                                // not reached
            ClaimPremium(3);                             // locked without the pass
            Assert.Equal(gold + 60000, h.gold);
            Assert.Equal(new[] { "f3" }, Season.Claimed);
            Assert.False(Season.CanClaim(2, true));
            Season.Premium = true;
            Game.Steps(2);
            ClaimPremium(3);                             // with the pass: 60,000 gold
            Assert.Equal(gold + 120000, h.gold);
            Assert.Equal(2, Season.Unclaimed);           // premium tiers 1 and 2 wait
            Press(KeyCode.P);
            Assert.False(RoyalOpen);
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void RoyalSouqSpendsCvtFromTheWalletWithALedgerAndRefusesWithoutEnough()
        {
            var h = NewHero();
            Assert.Equal(0, RoyalSouq.Balance);
            Press(KeyCode.P);
            Click(1373, 226);                            // the "Royal Souq" tab
            BuyOffer(0);                                 // the pass, with no CVT: refused
            Assert.False(Season.Premium);
            Assert.True(Toasted("Not enough CVT"));
            Assert.Empty(RoyalSouq.Ledger);

            RoyalSouq.Credit(1000, "Gift from staff");   // what a staff gift or an admin grant does
            int gold = h.gold;
            BuyOffer(0);                                 // Season Pass: 450
            BuyOffer(3);                                 // Golden Dragon mount: 900, more than the 550 left
            BuyOffer(1);                                 // Sandstorm wings: 300
            BuyOffer(4);                                 // Starter bundle: 200
            Assert.True(Season.Premium);
            Assert.False(Mounts.Owns("golddragon"));
            Assert.True(Wardrobe.Owns("wings_neon"));
            Assert.True(Wardrobe.Owns("bisht_pearl"));
            Assert.Equal(gold + 250000, h.gold);
            Assert.Equal(50, RoyalSouq.Balance);
            Assert.Equal(4, RoyalSouq.Ledger.Count);
            Assert.Contains("-200 CVT", RoyalSouq.Ledger[0]);
            Assert.Contains("+1000 CVT", RoyalSouq.Ledger[3]);
            BuyOffer(0);                                 // owned: no second charge
            Assert.Equal(50, RoyalSouq.Balance);
            // The wallet is kept on disk beside the saves, and read back.
            Assert.Contains("\"cvt\": 50", File.ReadAllText(Path.Combine(RealmSave.Folder, "wallet.json")));
            RoyalSouq.Reset();
            Assert.Equal(50, RoyalSouq.Balance);
            Assert.False(RoyalSouq.TopUpLive);
            Press(KeyCode.Escape);
            Assert.False(RoyalOpen);
            Assert.Empty(Game.Errors);
        }
    }
}
