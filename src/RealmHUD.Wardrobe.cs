/*
 * Draws several screens of the HUD with Unity's immediate-mode GUI: a cosmetic wardrobe grid, a
 * season track shown as three pages of ten tiers with free and premium rewards, the Royal Souq
 * token shop with its recent history, on-screen prayer-time and holiday chips and their settings
 * rows, the cooking window opener, and an achievements grid. Each Draw method lays everything out
 * again from the rect it is given on every call. It reads state from the static Wardrobe, Season,
 * RoyalSouq, PrayerTimes, Holidays and Achievements members and calls them in the same pass when a
 * button is clicked. Scroll offsets, the chosen season page and the Souq tab live in fields of the
 * partial class, so they survive between calls. The grids place an item by index modulo the column
 * count for its column and by integer division for its row.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Realm
{
    public partial class RealmHUD : MonoBehaviour
    {
        // ── Wardrobe ──────────────────────────────────────────────────────
        void DrawWardrobe(Hero hero, Rect body)
        {
            float gap = 10 * s, h = 76 * s;
            float avail = body.width - Mathf.Max(20f, 16f * s);
            // Fits as many columns of at least 250*s as the width allows, and never fewer than
            // one. With s = 1 and a body 1040 wide, avail is 1020 and (1020 + 10) / 260 = 3.96, so
            // there are 3 columns of (1020 - 20) / 3 ≈ 333.
            int per = Mathf.Max(1, Mathf.FloorToInt((avail + gap) / (250 * s + gap)));
            float w = (avail - gap * (per - 1)) / per;
            var slots = (CosmeticSlot[])Enum.GetValues(typeof(CosmeticSlot));
            float total = 0;
            foreach (var slot in slots)
            {
                int n = 0;
                foreach (var c in Wardrobe.All) if (c.slot == slot) n++;
                // Adds up the scroll content height before anything is drawn: a 26*s title, a
                // number of rows rounded up, and 8*s of spacing for each slot. A slot with no
                // cosmetics still reserves one row. For example, 7 items in 3 columns give 3 rows.
                // This must match the advance at the end of the drawing loop, or the last rows
                // fall outside the scroll area.
                total += 26 * s + Mathf.Max(1, Mathf.CeilToInt(n / (float)per)) * (h + gap) + 8 * s;
            }
            // The content width equals avail, so the grid never needs horizontal scrolling.
            wardScroll = GUI.BeginScrollView(body, wardScroll,
                new Rect(0, 0, body.width - Mathf.Max(20f, 16f * s), total));
            float y = 0;
            foreach (var slot in slots)
            {
                SectionTitle(0, y, w * per + gap * (per - 1), Wardrobe.SlotName(slot),
                    Wardrobe.On[(int)slot] != null ? "Wearing: " + Wardrobe.Get(Wardrobe.On[(int)slot]).name
                                                   : "Nothing worn");
                y += 26 * s;
                int n = 0;
                foreach (var c in Wardrobe.All)
                {
                    if (c.slot != slot) continue;
                    // n counts only the cosmetics in this slot, so each slot's grid starts again
                    // at the top left. With per = 3, the fifth item (n = 4) goes to column 1 of
                    // row 1.
                    var cell = new Rect((n % per) * (w + gap), y + (n / per) * (h + gap), w, h);
                    bool owned = Wardrobe.Owns(c.id), on = Wardrobe.Wearing(c.id);
                    UIKit.Card(cell, on, cell.Contains(Event.current.mousePosition));
                    var swatch = new Rect(cell.x + 12 * s, cell.y + 14 * s, 48 * s, 48 * s);
                    UIKit.Circle(swatch, UIKit.Bg0);
                    UIKit.Circle(new Rect(swatch.x + 7 * s, swatch.y + 7 * s, swatch.width - 14 * s, swatch.height - 14 * s), c.col);
                    // The ring is gold for the cosmetic being worn. Otherwise it uses the trim
                    // colour at 80% opacity, or the body colour when the trim's alpha is zero.
                    UIKit.Ring(swatch, on ? GoldHi : UIKit.A(c.trim.a > 0 ? c.trim : c.col, .8f));
                    if (c.glow) UIKit.Ring(new Rect(swatch.x - 3 * s, swatch.y - 3 * s, swatch.width + 6 * s, swatch.height + 6 * s), UIKit.A(c.trim, .5f));
                    var btn = new Rect(cell.xMax - 86 * s, cell.y + 22 * s, 74 * s, 32 * s);
                    float tx = swatch.xMax + 10 * s, tw = btn.x - 8 * s - tx;
                    L.Label(new Rect(tx, cell.y + 12 * s, tw, 36 * s), c.name,
                        St(13.5f, UIKit.Text, TextAnchor.UpperLeft, UIKit.Face.Bold, true));
                    var where = new Rect(tx, cell.y + 50 * s, tw, 16 * s);
                    // Unowned items show their gold price when it is nonzero. Free unowned items
                    // show their source, or the fallback text when source is null. Owned items
                    // show whether they are worn.
                    L.Label(where, !owned ? (c.price != 0 ? $"{c.price:N0} gold" : c.source ?? "From The Last Dance")
                                          : on ? "Wearing" : "In your wardrobe",
                        St(11.5f, on ? GoldHi : owned ? UIKit.Ok : UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Body));
                    // Owned items toggle on and off. Unowned items with price 0 cannot be bought
                    // here and get only a "Holiday" or "Quest" tag, depending on whether they have
                    // a source. Priced items pass admin mode or enough gold as GoldButton's flag.
                    if (owned)
                    {
                        if (UIKit.GhostButton(btn, on ? "Take off" : "Wear")) Wardrobe.Toggle(hero, c);
                    }
                    else if (c.price == 0)
                        L.Label(btn, c.source != null ? "Holiday" : "Quest",
                            St(11, UIKit.Text3, TextAnchor.MiddleCenter, UIKit.Face.Bold));
                    else if (UIKit.GoldButton(btn, "Buy", Admin.Unlocked || hero.gold >= c.price)) Wardrobe.Buy(hero, c);
                    n++;
                }
                // Moves down by the same row count used for the total above, including the one
                // empty row for a slot without items.
                y += Mathf.Max(1, Mathf.CeilToInt(n / (float)per)) * (h + gap) + 8 * s;
            }
            GUI.EndScrollView();
        }

        // ── Season ────────────────────────────────────────────────────────
        void DrawSeason(Hero hero, Rect body)
        {
            int tier = Season.Tier;
            var prog = new Rect(body.x, body.y, body.width, 88 * s);
            UIKit.Card(prog);
            // Clamps to 1 so tier 0 still has a colour for the badge and the bar.
            var tierCol = Season.TierColor(Mathf.Max(1, tier));
            var badge = new Rect(prog.x + 16 * s, prog.y + 12 * s, 64 * s, 64 * s);
            UIKit.Circle(badge, UIKit.Bg0);
            UIKit.Ring(badge, tierCol);
            L.Label(badge, tier.ToString(), St(24, tierCol, TextAnchor.MiddleCenter, UIKit.Face.DisplayBold));
            L.Label(new Rect(badge.xMax + 16 * s, prog.y + 14 * s, 400 * s, 26 * s),
                tier > 0 ? $"{Season.TierName(tier)} tier  ·  {tier} / 30" : "Tier 0 / 30",
                St(19, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.DisplayBold));
            // Xp modulo XpPer gives the XP inside the current tier. With XpPer 1000 and Xp 2350,
            // the text reads "350 / 1,000". The line switches to the finished message once tier
            // reaches Season.Tiers.
            string progressText = tier >= Season.Tiers ? "Season complete" :
                string.Format("{0:N0} / {1:N0} to tier {2}", Season.Xp % Season.XpPer, Season.XpPer, tier + 1);
            L.Label(new Rect(badge.xMax + 16 * s, prog.y + 42 * s, 400 * s, 18 * s), progressText,
                St(12, UIKit.Text2, TextAnchor.MiddleLeft, UIKit.Face.Body));
            UIKit.Bar(new Rect(badge.xMax + 16 * s, prog.y + 64 * s, 420 * s, 8 * s), Season.TierProgress, UIKit.A(tierCol, .6f), tierCol);

            var premiumRect = new Rect(prog.xMax - 300 * s, prog.y + 22 * s, 280 * s, 44 * s);
            if (Season.Premium) L.Label(premiumRect, "Premium track unlocked", St(14, GoldHi, TextAnchor.MiddleRight, UIKit.Face.Bold));
            else if (UIKit.GoldButton(premiumRect, "Unlock premium  ·  Royal Souq", true)) royalTab = 2;

            // A negative seasonPage means the page follows the tier: tiers 0–10 map to page 0,
            // 11–20 to page 1, and 21 or more to page 2, for example (14 - 1) / 10 = 1. The clamp
            // keeps the page between 0 and 2.
            int page = seasonPage >= 0 ? seasonPage : Mathf.Clamp((Mathf.Max(1, tier) - 1) / 10, 0, 2);
            int np = UIKit.Segmented(new Rect(body.x, prog.yMax + 14 * s, 480 * s, 30 * s),
                new[] { "Sand · Bronze", "Silver · Gold", "Pearl · Falcon" }, page);
            // seasonPage is stored only when the player picks another segment. Until then the page
            // keeps following the tier, and afterwards it stays where it was put.
            if (np != page) seasonPage = np;
            page = np;

            float rowTop = prog.yMax + 56 * s, gap = 8 * s;
            // Ten columns share the width with nine gaps between them.
            float w = (body.width - gap * 9) / 10;
            L.Label(new Rect(body.xMax - 360 * s, prog.yMax + 14 * s, 360 * s, 30 * s),
                string.Format("{0} reward{1} to claim", Season.Unclaimed, Season.Unclaimed == 1 ? "" : "s"),
                St(12.5f, Season.Unclaimed > 0 ? GoldHi : UIKit.Text3, TextAnchor.MiddleRight, UIKit.Face.Bold));

            for (int i = 0; i < 10; i++)
            {
                // Tier numbers start at 1, so page 1 shows tiers 11 to 20.
                int n = page * 10 + i + 1;
                bool reached = tier >= n;
                var cell = new Rect(body.x + i * (w + gap), rowTop, w, body.yMax - rowTop - 34 * s);
                var tc = Season.TierColor(n);
                UIKit.Pill(new Rect(cell.x, cell.y, w, 46 * s), reached ? UIKit.A(tc, .22f) : UIKit.A(UIKit.Bg0, .7f),
                    reached ? tc : UIKit.Line);
                L.Label(new Rect(cell.x, cell.y + 4 * s, w, 22 * s), n.ToString(),
                    St(17f, reached ? tc : UIKit.Text3, TextAnchor.MiddleCenter, UIKit.Face.DisplayBold));
                L.Label(new Rect(cell.x, cell.y + 24 * s, w, 16 * s), UIKit.Caps(Season.TierName(n)),
                    St(9.5f, reached ? tc : UIKit.Text3, TextAnchor.MiddleCenter, UIKit.Face.Bold));
                // Splits what is left below the 56*s tier header into two equal reward cards, free
                // above and premium below, with one gap between them.
                float each = (cell.height - 58 * s - gap) / 2;
                RewardCell(hero, new Rect(cell.x, cell.y + 56 * s, w, each), n, false, "Free");
                RewardCell(hero, new Rect(cell.x, cell.y + 56 * s + each + gap, w, each), n, true, "Premium");
            }
            L.Label(new Rect(body.x, body.yMax - 22 * s, body.width, 20 * s),
                "Free track for everyone. The premium track unlocks with the Season Pass in the Royal Souq.",
                St(12, UIKit.Text3, TextAnchor.MiddleCenter, UIKit.Face.Body));
        }
        void RewardCell(Hero hero, Rect cell, int n, bool prem, string track)
        {
            var rw = prem ? Season.Prem(n) : Season.Free(n);
            // Claimed rewards are stored as a track letter plus the tier number, for example "p12"
            // for the premium reward at tier 12.
            bool got = Season.Claimed.Contains((prem ? "p" : "f") + n), can = Season.CanClaim(n, prem);
            bool cosm = rw?.cosmetic != null;
            UIKit.Card(cell, can, cell.Contains(Event.current.mousePosition) && can);
            L.Label(new Rect(cell.x, cell.y + 8 * s, cell.width, 14 * s), UIKit.Caps(track), St(9, prem ? GoldHi : UIKit.Text3, TextAnchor.MiddleCenter, UIKit.Face.Bold));
            // Tiers without a reward on this track draw a dash and return before any icon or
            // button.
            if (rw == null) { L.Label(new Rect(cell.x, cell.y, cell.width, cell.height), "—", St(16, UIKit.Text3, TextAnchor.MiddleCenter)); return; }
            var ico = new Rect(cell.center.x - 17 * s, cell.y + 28 * s, 34 * s, 34 * s);
            // Cosmetic rewards show the cosmetic's colour. Other rewards show a potion icon if
            // potions > 0 and a coin icon otherwise.
            if (cosm)
            {
                var c = Wardrobe.Get(rw.cosmetic); UIKit.Circle(ico, c.col); UIKit.Ring(ico, GoldHi);
            }
            else UIKit.DrawIcon(ico, rw.potions > 0 ? "health-potion" : "two-coins", prem ? GoldHi : UIKit.Text2);
            L.Label(new Rect(cell.x + 4 * s, ico.yMax + 4 * s, cell.width - 8 * s, 34 * s), Season.Label(rw),
                St(10.5f, cosm ? GoldHi : UIKit.Text2, TextAnchor.UpperCenter, UIKit.Face.Bold, true));
            var btn = new Rect(cell.x + 8 * s, cell.yMax - 34 * s, cell.width - 16 * s, 26 * s);
            // The checks run in order: already claimed, then a padlock on premium rewards while
            // the premium track is locked, then a Claim button that uses CanClaim as its flag.
            if (got) L.Label(btn, "Claimed", St(11, UIKit.Ok, TextAnchor.MiddleCenter, UIKit.Face.Bold));
            else if (prem && !Season.Premium) UIKit.DrawIcon(new Rect(btn.center.x - 9 * s, btn.y + 4 * s, 18 * s, 18 * s), "padlock", UIKit.Text3);
            else if (UIKit.GoldButton(btn, "Claim", can)) Season.Claim(hero, n, prem);
        }

        // ── The Souq ──────────────────────────────────────────────────────
        void DrawSouq(Hero hero, Rect body)
        {
            float S = s;
            int bal = RoyalSouq.Balance;
            var bar = new Rect(body.x, body.y, body.width, 64 * S);
            UIKit.Card(bar);
            UIKit.DrawIcon(new Rect(bar.x + 18 * S, bar.y + 14 * S, 36 * S, 36 * S), "crystal-cluster", GoldHi);
            L.Label(new Rect(bar.x + 66 * S, bar.y + 10 * S, 400 * S, 24 * S), $"{bal:N0} CVT",
                St(20, GoldHi, TextAnchor.MiddleLeft, UIKit.Face.DisplayBold));
            // The AED figure is the balance multiplied by CvtToAed and formatted to two decimals.
            L.Label(new Rect(bar.x + 66 * S, bar.y + 34 * S, 500 * S, 18 * S), string.Format("Your CAVE Token balance  ·  about AED {0:0.00}", bal * RoyalSouq.CvtToAed),
                St(12, UIKit.Text2, TextAnchor.MiddleLeft, UIKit.Face.Body));
            L.Label(new Rect(bar.xMax - 520 * S, bar.y + 10 * S, 500 * S, 44 * S), Admin.Unlocked
                    ? "Admin: Souq items are free for you." : "Buy CVT and Souq items on the Realm website: Apple Pay, Google Pay, Botim Pay or card.",
                St(11.5f, Admin.Unlocked ? UIKit.Ok : UIKit.Text3, TextAnchor.MiddleRight, UIKit.Face.Body, true));

            const int cols = 3;
            float gap = 14 * S;
            float w = (body.width - gap * (cols - 1)) / cols, h = 150 * S;
            float y0 = bar.yMax + 18 * S;
            for (int i = 0; i < RoyalSouq.Offers.Length; i++)
            {
                var o = RoyalSouq.Offers[i];
                // Lays the offers out three to a row. Offer 4 lands in column 1 of row 1.
                var cell = new Rect(body.x + (i % cols) * (w + gap), y0 + (i / cols) * (h + gap), w, h);
                bool owned = RoyalSouq.Owned(o);
                UIKit.Card(cell, owned, cell.Contains(Event.current.mousePosition));
                var ico = new Rect(cell.x + 18 * S, cell.y + 18 * S, 56 * S, 56 * S);
                UIKit.Pill(ico, UIKit.Bg0, UIKit.A(Gold, .6f));
                // Offers of kind "cos" show their cosmetic's colour. Everything else, or a lookup
                // that gives null, falls back to the offer's icon.
                var cos = o.kind == "cos" ? Wardrobe.Get(o.id) : null;
                if (cos != null) UIKit.Circle(new Rect(ico.x + 12 * S, ico.y + 12 * S, 32 * S, 32 * S), cos.col);
                else UIKit.DrawIcon(new Rect(ico.x + 12 * S, ico.y + 12 * S, 32 * S, 32 * S), o.icon, GoldHi);
                L.Label(new Rect(ico.xMax + 14 * S, cell.y + 16 * S, w - 110 * S, 44 * S), o.name,
                    St(14.5f, UIKit.Text, TextAnchor.UpperLeft, UIKit.Face.Bold, true));
                L.Label(new Rect(ico.xMax + 14 * S, cell.y + 62 * S, w - 110 * S, 18 * S),
                    $"{o.cvt} CVT  ·  AED {o.aed:0.00}",
                    St(12.5f, GoldHi, TextAnchor.MiddleLeft, UIKit.Face.Bold));
                var btn = new Rect(cell.x + 18 * S, cell.yMax - 52 * S, w - 36 * S, 38 * S);
                if (owned) L.Label(btn, "Owned", St(13, UIKit.Ok, TextAnchor.MiddleCenter, UIKit.Face.Bold));
                else if (Admin.Unlocked || !RoyalSouq.TopUpLive)
                {
                    // Items are bought in game with CVT (free in admin mode) while real-money
                    // top-up is off; once it is live, everyone else gets a browser checkout instead.
                    if (UIKit.GoldButton(btn, "Buy with CVT", true)) RoyalSouq.Buy(hero, o);
                }
                else if (UIKit.GoldButton(btn, $"Buy  ·  AED {o.aed:0.00}  ↗", true))
                    Application.OpenURL(string.Format("{0}/checkout?item={1}&aed={2:0.00}&cvt={3}&user={4}",
                        RealmNet.Url, UnityWebRequest.EscapeURL(o.name), o.aed, o.cvt,
                        UnityWebRequest.EscapeURL(RealmOnline.Me ?? Accounts.Display ?? "")));
            }
            // The history starts below two rows of offer cards, counted from y0.
            float ly = y0 + 2 * (h + gap) + 4 * S;
            SectionTitle(body.x, ly, body.width, "Token history");
            var led = RoyalSouq.Ledger;
            if (led.Count == 0) L.Label(new Rect(body.x, ly + 26 * S, body.width, 18 * S), "No CVT movements yet.",
                St(12, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Body));
            // Shows at most the first three ledger entries.
            for (int i = 0; i < Mathf.Min(3, led.Count); i++)
                L.Label(new Rect(body.x, ly + 26 * S + i * 20 * S, body.width, 18 * S), led[i],
                    St(12, UIKit.Text2, TextAnchor.MiddleLeft, UIKit.Face.Body));
        }

        // ── Prayer times and holidays ─────────────────────────────────────
        void DrawSeasonChips(Hero hero)
        {
            // Both chips share one column. y moves down after the prayer chip so the holiday chip
            // stacks beneath it.
            float x = M + 440 * s + 12 * s, y = M + 4 * s;
            if (PrayerTimes.Chip)
            {
                var (next, at) = PrayerTimes.Next;
                TimeSpan left = at - PrayerTimes.UaeNow;
                // Under an hour, the chip shows minutes rounded up, at least 1, so 14.2 minutes
                // reads "in 15 min". Otherwise it shows the prayer's clock time.
                string when = left.TotalMinutes < 60
                    ? $"in {Mathf.Max(1, (int)Math.Ceiling(left.TotalMinutes))} min" : at.ToString("HH:mm");
                string text = (Lang.Arabic ? PrayerTimes.Arabic[next] : PrayerTimes.Names[next]) + "  ·  " + when;
                var st = St(12, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold);
                // The chip is as wide as the measured text plus 46*s, which leaves room for the
                // moon icon and the margins.
                float cw = st.CalcSize(new GUIContent(text)).x + 46 * s;
                var chip = Block(new Rect(x, y, cw, 30 * s));
                // Inside 15 minutes the border switches from faint gold to a stronger green.
                bool soon = left.TotalMinutes < 15;
                UIKit.Pill(chip, UIKit.A(UIKit.Bg0, .82f),
                    UIKit.A(soon ? new Color(.55f, .9f, .75f) : Gold, soon ? .9f : .45f));
                var moon = new Rect(chip.x + 10 * s, chip.y + 8 * s, 14 * s, 14 * s);
                UIKit.Circle(moon, new Color(.55f, .9f, .75f));
                // Draws the crescent by covering part of the green circle with an offset circle in
                // the background colour.
                UIKit.Circle(new Rect(moon.x + 4 * s, moon.y - 2 * s, 13 * s, 13 * s), UIKit.A(UIKit.Bg0, 1f));
                L.Label(new Rect(chip.x + 32 * s, chip.y, cw - 36 * s, chip.height), text, st);
                if (chip.Contains(Event.current.mousePosition))
                {
                    var today = PrayerTimes.Today;
                    // The tooltip uses rich-text bold and colour tags. City entries are tuples
                    // whose Item1 is the display name.
                    string tip = "<b>Prayer times  ·  " + PrayerTimes.Cities[PrayerTimes.City].Item1 + "</b>";
                    for (int i = 0; i < today.Length; i++)
                        tip += string.Format("\n{0}   <color=#{1}>{2:HH:mm}</color>",
                            Lang.Arabic ? PrayerTimes.Arabic[i] : PrayerTimes.Names[i], UIKit.Hex(GoldHi), today[i]);
                    UIKit.Tooltip(new Rect(chip.x, chip.yMax + 6 * s, 230 * s, 150 * s), tip);
                }
                // Advances by the 30*s chip height plus 6*s of spacing.
                y += 36 * s;
            }
            var day = Holidays.Current;
            if (day != Holiday.None)
            {
                var (col, trim) = Holidays.Colours(day);
                int count = Holidays.Count(day);
                string reward = Holidays.RewardCosmetic(day);
                // Once the holiday's reward cosmetic is owned, progress reads as earned. Before
                // that, the count is capped at Holidays.Needed.
                string progress = reward != null && Wardrobe.Owns(reward) ? "reward earned"
                    : $"{Holidays.Collectible(day)} {Mathf.Min(count, Holidays.Needed)} / 30";
                string text = Holidays.Greeting(day) + "  ·  " + progress;
                var st = St(12, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold);
                float cw = st.CalcSize(new GUIContent(text)).x + 40 * s;
                var chip = Block(new Rect(x, y, cw, 30 * s));
                UIKit.Pill(chip, UIKit.A(UIKit.Bg0, .82f), UIKit.A(col, .8f));
                UIKit.Circle(new Rect(chip.x + 10 * s, chip.y + 9 * s, 12 * s, 12 * s), col);
                UIKit.Ring(new Rect(chip.x + 8 * s, chip.y + 7 * s, 16 * s, 16 * s), trim);
                L.Label(new Rect(chip.x + 30 * s, chip.y, cw - 34 * s, chip.height), text, st);
                if (chip.Contains(Event.current.mousePosition))
                    UIKit.Tooltip(new Rect(chip.x, chip.yMax + 6 * s, 340 * s, 70 * s),
                        "<b>" + Holidays.Greeting(day) + "</b>\n" + Holidays.Sub(day));
            }
        }
        bool DrawSeasonSettings(Func<string, string, Rect> next)
        {
            // Reads the current values, draws the toggles and writes each setting back only when
            // it changed, so the setters run only when the player actually flipped something.
            bool remind = PrayerTimes.Reminders, early = PrayerTimes.Early, chip = PrayerTimes.Chip;
            remind = UIKit.Toggle(next("Prayer reminders", "A soft chime and a banner at each prayer time"), remind);
            early = UIKit.Toggle(next("10-minute reminder", "A note ten minutes before each prayer"), early);
            chip = UIKit.Toggle(next("Next prayer on screen", "Beside your hero plate; hover it for today's times"), chip);
            if (remind != PrayerTimes.Reminders) PrayerTimes.Reminders = remind;
            if (early != PrayerTimes.Early) PrayerTimes.Early = early;
            if (chip != PrayerTimes.Chip) PrayerTimes.Chip = chip;

            var city = next("Prayer times for", "UAE time, GAIAE method");
            if (Cycler(city, PrayerTimes.Cities[PrayerTimes.City].Item1, out int dir))
                PrayerTimes.City = (PrayerTimes.City + dir + PrayerTimes.Cities.Length) % PrayerTimes.Cities.Length;

            var theme = next("Holiday theme", "Decorations, sky, monsters and rewards for Ramadan, Eid, Christmas, Halloween and National Day");
            int mode = Holidays.Mode;
            // Mode -1 is automatic, and its label shows what Detect finds for the current UAE
            // time. Mode -2 is off. Any other value is cast to Holiday and shown as a preview.
            string label = mode == -1
                ? "Automatic  (" + (Holidays.Detect(PrayerTimes.UaeNow) == Holiday.None ? "none today" : Holidays.Greeting(Holidays.Detect(PrayerTimes.UaeNow))) + ")"
                : mode == -2 ? "Off" : "Preview: " + Holidays.Greeting((Holiday)mode);
            if (Cycler(theme, label, out int step))
            {
                // Fixes the cycling order of the modes. A mode not in the list makes IndexOf
                // return -1, which is reset to the first entry, automatic. From mode 5 (index 3),
                // one step forward gives 6.
                int[] modes = { -1, -2, 4, 5, 6, 2, 1, 3 };
                int at = Array.IndexOf(modes, mode);
                if (at < 0) at = 0;
                Holidays.Mode = modes[(at + step + modes.Length) % modes.Length];
            }
            // Returns false on every path.
            return false;
        }
        bool Cycler(Rect area, string label, out int dir)
        {
            // dir stays 0 unless one of the arrow buttons is clicked this call. The caller gets -1
            // or +1 and applies its own wraparound.
            dir = 0;
            var pill = new Rect(area.x, area.center.y - 16 * s, area.width, 32 * s);
            UIKit.Pill(pill, UIKit.Bg2, UIKit.Line2);
            L.Label(new Rect(pill.x + 34 * s, pill.y, pill.width - 68 * s, pill.height), label,
                St(12, UIKit.Text, TextAnchor.MiddleCenter, UIKit.Face.Bold));
            if (UIKit.GhostButton(new Rect(pill.x + 3 * s, pill.y + 3 * s, 26 * s, 26 * s), "‹")) dir = -1;
            if (UIKit.GhostButton(new Rect(pill.xMax - 29 * s, pill.y + 3 * s, 26 * s, 26 * s), "›")) dir = 1;
            // Plays the click sound only when a step actually happens.
            if (dir != 0) RealmAudio.Play(Sfx.Click, 1f, .05f);
            return dir != 0;
        }

        // ── Cooking ───────────────────────────────────────────────────────
        public static void OpenCooking(CookingFire fire)
        {
            // A null fire is ignored. Otherwise the fire becomes the town target, and the NPC and
            // stone targets are cleared so the cooking window is the only one open.
            if (fire == null) return;
            townFire = fire;
            townNpc = null;
            townStone = null;
            townWin = TownWin.Cooking;
            RealmAudio.Play(Sfx.Click, 1f, .05f);
        }
        void MaterialIcon(Rect r, MaterialDef m, bool dim = false)
        {
            UIKit.Pill(r, UIKit.Bg0, UIKit.A(Gold, dim ? .2f : .5f));
            // Insets the icon by 20% on each side, so it fills the middle 60% of the pill.
            float pad = r.width * .2f;
            // When dim is set, it overrides the warm tint for cooked materials and the cool tint
            // for raw ones.
            UIKit.DrawIcon(new Rect(r.x + pad, r.y + pad, r.width - pad * 2, r.height - pad * 2), m.icon,
                dim ? UIKit.Text3 : m.Cooked ? new Color(1f, .75f, .45f) : new Color(.65f, .9f, 1f));
        }

        void DrawAchievements(Rect r, float w, float h)
        {
            var all = Achievements.All;
            // Counts unlocked achievements by checking each definition's id against the unlocked
            // set.
            int got = 0; foreach (var d in all) if (Achievements.Unlocked.Contains(d.id)) got++;
            var list = new Rect(r.x + 30 * s, r.y + 100 * s, w - 60 * s, h - 130 * s);
            L.Label(new Rect(list.x, list.y - 12 * s, list.width, 18 * s), $"{got} / {all.Count} unlocked",
                St(12.5f, GoldHi, TextAnchor.MiddleRight, UIKit.Face.Bold));
            // Takes 18*s off the width for both the cell widths and the scroll content, so three
            // columns and two gaps fit exactly inside the content rect.
            const int cols = 3; float gap = 10 * s, cw = (list.width - 18 * s - gap * (cols - 1)) / cols, ch = 62 * s;
            // Rows round up, so 10 achievements need 4 rows and the content height covers a partly
            // filled last row.
            int rows = Mathf.CeilToInt(all.Count / (float)cols);
            achScroll = GUI.BeginScrollView(new Rect(list.x, list.y + 10 * s, list.width, list.height - 10 * s), achScroll,
                new Rect(0, 0, list.width - 18 * s, rows * (ch + gap)));
            for (int i = 0; i < all.Count; i++)
            {
                var d = all[i]; bool have = Achievements.Unlocked.Contains(d.id);
                var cell = new Rect((i % cols) * (cw + gap), (i / cols) * (ch + gap), cw, ch);
                UIKit.Card(cell, have);
                UIKit.DrawIcon(new Rect(cell.x + 12 * s, cell.y + 15 * s, 30 * s, 30 * s), have ? d.icon : "padlock",
                    have ? GoldHi : UIKit.Text3);
                L.Label(new Rect(cell.x + 52 * s, cell.y + 8 * s, cw - 60 * s, 22 * s), d.title,
                    St(13.5f, have ? UIKit.Text : UIKit.Text2, TextAnchor.MiddleLeft, UIKit.Face.Bold));
                // Unlocked achievements add their gold reward to the description.
                L.Label(new Rect(cell.x + 52 * s, cell.y + 30 * s, cw - 60 * s, 26 * s),
                    have ? string.Format("{0}  ·  +{1:N0} gold", d.desc, d.gold) : d.desc,
                    St(11, have ? UIKit.Text3 : UIKit.Text3, TextAnchor.UpperLeft, UIKit.Face.Body, true));
            }
            GUI.EndScrollView();
        }
    }
}
