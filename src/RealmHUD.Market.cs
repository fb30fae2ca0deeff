/*
 * Draws the Grand Exchange panel: a search box, filter chips, an event banner, then a scrolled
 * table of commodities with owned count, price sparkline, trend and trade buttons. The search
 * text, filter index, focus flag and scroll position live in RealmHUD fields, so they carry
 * between frames. The row list is rebuilt every draw by passing Skills.Materials through
 * MarketMatch and the search text. Sell and Buy buttons call Market directly during the draw.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Realm {
// The Grand Exchange: a searchable, filterable ledger of every commodity with a real price chart.
public partial class RealmHUD {
	// True if a commodity belongs to the tab the market is showing.
	static bool MarketMatch(MaterialDef m, int filter) {
		// Filter 1 keeps only owned commodities. Filter 0 and any index without a case fall
		// through to showing everything.
		switch (filter) {
			case 1: return Skills.Count(m.id) > 0;
			case 2: return m.skill == SkillId.Fishing || m.skill == SkillId.PearlDiving;
			case 3: return m.skill == SkillId.Mining || m.skill == SkillId.Smithing;
			case 4: return m.skill == SkillId.Woodcutting || m.skill == SkillId.Harvesting;
			case 5: return m.Cooked;
			default: return true;
		}
	}

	void DrawMarket(Hero hero, Rect r, float w, float h) {
		float left = r.x + 30f * s, width = w - 60f * s;
		float y = r.y + 96f * s;
		Event e = Event.current;
		// Search box with a magnifier-less placeholder.
		Rect sb = new Rect(left, y, 280f * s, 30f * s);
		UIKit.Pill(sb, UIKit.Bg0, UIKit.A(Gold, SearchTyping ? 0.9f : 0.4f));
		// The name lets the next GetNameOfFocusedControl call tell whether the box has keyboard
		// focus.
		GUI.SetNextControlName("marketSearch");
		// A null search is treated as empty, and input is capped at 40 characters.
		marketSearch = GUI.TextField(new Rect(sb.x + 12f * s, sb.y + 2f * s, sb.width - 44f * s, sb.height - 4f * s),
			marketSearch ?? "", 40, St(13f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
		SearchTyping = GUI.GetNameOfFocusedControl() == "marketSearch";
		// The placeholder only shows when the box is both empty and unfocused, so it never
		// overlaps typed text or the caret.
		if (string.IsNullOrEmpty(marketSearch) && !SearchTyping)
			L.Label(new Rect(sb.x + 12f * s, sb.y, sb.width, sb.height), "Search commodities…",
				St(12.5f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
		if (!string.IsNullOrEmpty(marketSearch)) {
			if (UIKit.GhostButton(new Rect(sb.xMax - 28f * s, sb.y + 4f * s, 22f * s, 22f * s), "×", true)) {
				// Clearing also drops focus, so keys go back to the game at once.
				marketSearch = ""; GUI.FocusControl(null);
			}
		}
		// Enter or Escape puts the cursor away, so the keys go back to the game.
		if (SearchTyping && e.type == EventType.KeyDown && (e.keyCode == KeyCode.Escape || e.keyCode == KeyCode.Return)) {
			// Use() consumes the key event so the game does not also act on this Escape or Return.
			GUI.FocusControl(null); e.Use();
		}
		// Filter chips - they size themselves to their own label instead of crowding.
		float cx = sb.xMax + 12f * s;
		for (int f = 0; f < MarketFilters.Length; f++) {
			GUIStyle cst = St(12f, UIKit.Text, TextAnchor.MiddleCenter, UIKit.Face.Bold, false);
			// Each chip is its measured label width plus 22*s of padding.
			float cw2 = cst.CalcSize(new GUIContent(MarketFilters[f])).x + 22f * s;
			Rect chip = new Rect(cx, y + 2f * s, cw2, 26f * s);
			bool on = marketFilter == f, over = chip.Contains(e.mousePosition);
			UIKit.Pill(chip, on ? UIKit.A(Gold, 0.28f) : over ? UIKit.Bg3 : UIKit.Bg2, UIKit.A(Gold, on ? 0.95f : 0.3f));
			L.Label(chip, MarketFilters[f], St(12f, on ? GoldHi : UIKit.Text2, TextAnchor.MiddleCenter, UIKit.Face.Bold, false));
			// An invisible button over the chip takes the click. Changing filter resets the scroll
			// to the top, since the new list may be shorter.
			if (GUI.Button(chip, GUIContent.none, GUIStyle.none)) { marketFilter = f; marketScroll = Vector2.zero; RealmAudio.Play(Sfx.Click, 1f, 0.05f); }
			cx += cw2 + 6f * s;
		}
		y += 40f * s;
		string banner = Market.EventText != null ? Market.EventText : "Prices move every 20 seconds  ·  selling pushes a price down, buying pushes it up";
		L.Label(new Rect(left, y, width, 16f * s), banner,
			St(11.5f, Market.EventText != null ? UIKit.Ok : UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
		y += 22f * s;
		// Column header.
		float rw2 = width - 16f * s;
		float rowH = 36f * s;
		// Columns are fractions of the row width, and the price column ends 240*s short to leave
		// room for the three buttons (236*s). For example, rw2 = 800 gives 240, 296, 440 and, with
		// s = 1, 560.
		float cName = rw2 * 0.30f, cOwn = rw2 * 0.37f, cCh = rw2 * 0.55f, cPr = rw2 - 240f * s;
		GUIStyle hdr = St(10.5f, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold, false);
		L.Label(new Rect(left + rowH, y, 200f * s, 16f * s), UIKit.Caps("Commodity"), hdr);
		L.Label(new Rect(left + cName, y, 80f * s, 16f * s), UIKit.Caps("Owned"), hdr);
		L.Label(new Rect(left + cOwn, y, 120f * s, 16f * s), UIKit.Caps("Trend"), hdr);
		L.Label(new Rect(left + cCh, y, 120f * s, 16f * s), UIKit.Caps("Sells for"), hdr);
		y += 20f * s;
		UIKit.HLine(left, y, width, UIKit.Line);
		y += 4f * s;

		List<MaterialDef> shown = new List<MaterialDef>();
		string q = (marketSearch ?? "").Trim().ToLowerInvariant();
		foreach (MaterialDef m in Skills.Materials) {
			if (!MarketMatch(m, marketFilter)) continue;
			// Names are compared in lowercase, while the id is searched as-is against the
			// lowercased query.
			if (q.Length > 0 && !m.name.ToLowerInvariant().Contains(q) && !m.id.Contains(q)) continue;
			shown.Add(m);
		}
		float lineH = 34f * s;
		Rect listR = new Rect(left, y, width, r.yMax - 22f * s - y);
		if (shown.Count == 0) {
			L.Label(listR, q.Length > 0 ? "Nothing matches \"" + marketSearch + "\"." : "Nothing here yet.",
				St(13f, UIKit.Text3, TextAnchor.MiddleCenter, UIKit.Face.Body, false));
			// Returning here happens before BeginScrollView, so no EndScrollView is left
			// unmatched.
			return;
		}
		marketScroll = GUI.BeginScrollView(listR, marketScroll, new Rect(0, 0, rw2, shown.Count * lineH), false, false);
		for (int i = 0; i < shown.Count; i++) {
			MaterialDef m = shown[i];
			Rect row = new Rect(0, i * lineH, rw2, lineH - 4f * s);
			bool over = row.Contains(e.mousePosition);
			UIKit.Pill(row, over ? UIKit.A(UIKit.Bg3, 0.8f) : UIKit.A(UIKit.Bg2, i % 2 == 0 ? 0.55f : 0.3f), default);
			// Name + icon.
			MaterialIcon(new Rect(row.x + 4f * s, row.y + 2f * s, 26f * s, 26f * s), m, false);
			GUIStyle nameSt = St(12.5f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold, false);
			nameSt.clipping = TextClipping.Clip;
			L.Label(new Rect(row.x + rowH, row.y, cName - rowH - 8f * s, row.height), m.name, nameSt);
			// Owned.
			int have = Skills.Count(m.id);
			L.Label(new Rect(row.x + cName, row.y, cOwn - cName - 8f * s, row.height), have > 0 ? "×" + have.ToString("N0") : "–",
				St(12f, have > 0 ? UIKit.Text2 : UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
			// Sparkline of the real price history.
			List<float> hist = Market.History(m.id);
			Rect spark = new Rect(row.x + cOwn, row.y + 6f * s, cCh - cOwn - 16f * s, row.height - 12f * s);
			float lo = float.MaxValue, hi = float.MinValue;
			// lo and hi are the history's minimum and maximum, used to scale each bar.
			foreach (float hv in hist) { lo = Mathf.Min(lo, hv); hi = Mathf.Max(hi, hv); }
			// Bar width is a 24th of the sparkline, so up to 24 samples fit across it.
			float bw2 = spark.width / 24f;
			for (int b = 0; b < hist.Count; b++) {
				// Each bar's height is its place between lo and hi: with lo 10 and hi 20, a 15
				// fills half. A range under 0.01 is treated as flat and every bar gets half
				// height.
				float fr = hi - lo < 0.01f ? 0.5f : (hist[b] - lo) / (hi - lo);
				float bh = Mathf.Max(2f * s, fr * spark.height);
				// The newest sample is drawn brighter and more opaque than the older ones.
				UIKit.Fill(new Rect(spark.x + b * bw2, spark.yMax - bh, Mathf.Max(1f, bw2 - 1.5f * s), bh),
					UIKit.A(b == hist.Count - 1 ? GoldHi : Gold, b == hist.Count - 1 ? 0.95f : 0.4f));
			}
			// Trend figure + price.
			float tr = Market.Trend(m.id);
			// Trends within ±0.005 count as flat. For example, 0.034 shows a green ▲ 3.4%, while
			// 0.003 shows a grey dot.
			Color trc = tr > 0.005f ? UIKit.Ok : tr < -0.005f ? UIKit.Danger : UIKit.Text3;
			string arrow = tr > 0.005f ? "▲" : tr < -0.005f ? "▼" : "•";
			L.Label(new Rect(row.x + cCh, row.y, cPr - cCh - 8f * s, row.height),
				Market.SellPrice(m.id).ToString("N0") + "  <color=#" + UIKit.Hex(trc) + ">" + arrow + " " + (Mathf.Abs(tr) * 100f).ToString("0.0") + "%</color>",
				St(12.5f, GoldHi, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
			// Buttons at the right.
			bool any = have > 0;
			float bx = row.xMax;
			float by = row.y + 3f * s, bh2 = row.height - 6f * s;
			if (UIKit.GhostButton(new Rect(bx - 236f * s, by, 66f * s, bh2), "Sell 1", any)) Market.Sell(hero, m.id, 1);
			// "Sell all" passes the count read earlier in this pass.
			if (UIKit.GhostButton(new Rect(bx - 166f * s, by, 74f * s, bh2), "Sell all", any)) Market.Sell(hero, m.id, have);
			// Buy is enabled only when the hero's gold covers the current buy price.
			if (UIKit.GhostButton(new Rect(bx - 88f * s, by, 86f * s, bh2), "Buy " + Market.BuyPrice(m.id).ToString("N0"), hero.gold >= Market.BuyPrice(m.id)))
				Market.Buy(hero, m.id);
		}
		GUI.EndScrollView();
	}
}
}
