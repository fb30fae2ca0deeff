/*
 * Draws the Skills window and the cooking-fire and guild-contract windows as immediate-mode GUI
 * panels on the partial RealmHUD class. DrawSkills reads skillsTab to pick a tab and hands the
 * combat, gear guide and achievements tabs to their own methods; it draws the gathering list and
 * pouch itself. The cooking and contracts windows read Skills, Gathering and Contracts state and
 * call into them from buttons. Closing either town window goes through CloseTown, while closing
 * Skills only clears showSkills. Every size is multiplied by the shared scale s, and a click is
 * handled in the same pass that draws its button.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Realm {
// Extended RealmHUD: the Skills screen, the Cooking fire, and the extra guild trades.
public partial class RealmHUD {
	/// <summary>
	/// Tab 1 is drawn inline below: a scrolled list of gathering skills on the left and the pouch
	/// on the right. Every other tab returns early after its own draw call.
	/// </summary>
	void DrawSkills(Hero hero) {
		float W = 1000f * s, H = 640f * s;
		Rect r = Window(W, H, "Skills", out bool close,
			skillsTab == 0 ? "Six combat skills, 1 to 99, as in the 2D Realm" :
			skillsTab == 1 ? "Gather the Realm's produce, cook it, and sell it on the Grand Exchange market" :
			"Every gear tier for your school, from Bronze to Ascendant");
		if (close) { showSkills = false; return; }
		// Window above was titled from the old skillsTab, so a tab change shows its new subtitle
		// on the next frame. The body below already dispatches on the new index this frame.
		skillsTab = UIKit.Segmented(new Rect(r.xMax - 560f * s, r.y + 20f * s, 480f * s, 32f * s),
			new[] { "Combat", "Gathering", "Gear guide", "Achievements" }, skillsTab);
		if (skillsTab == 0) { DrawCombatSkills(hero, r, W, H); return; }
		if (skillsTab == 3) { DrawAchievements(r, W, H); return; }
		if (skillsTab == 2) { DrawGearGuide(hero, r, W, H); return; }

		Rect listR = new Rect(r.x + 30f * s, r.y + 104f * s, 420f * s, H - 130f * s);
		// The content height is one 70*s step per skill name, the same step yy advances by, so the
		// scroll reaches the last row. The 18*s taken off the width leaves room for the vertical
		// scrollbar.
		skillListScroll = GUI.BeginScrollView(listR, skillListScroll, new Rect(0, 0, listR.width - 18f * s, Skills.Names.Length * 70f * s),
			false, false);
		float yy = 0f;
		for (int i = 0; i < Skills.Names.Length; i++) {
			// The cast assumes SkillId values line up with the indices of Skills.Names, Icons and
			// Where.
			SkillId id = (SkillId)i;
			Rect row = new Rect(0, yy, listR.width - 18f * s, 64f * s);
			UIKit.Card(row, false, false);
			Rect ic = new Rect(row.x + 12f * s, row.y + 12f * s, 40f * s, 40f * s);
			UIKit.Circle(ic, UIKit.Bg0);
			UIKit.Ring(ic, Gold);
			UIKit.DrawIcon(new Rect(ic.x + 9f * s, ic.y + 9f * s, 22f * s, 22f * s), Skills.Icons[i], GoldHi);
			L.Label(new Rect(ic.xMax + 12f * s, row.y + 6f * s, 260f * s, 22f * s), Skills.Names[i],
				St(14.5f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.DisplayBold, false));
			// This label starts at the name's left edge but is right-aligned across the rest of
			// the row, so the name and level share one line.
			L.Label(new Rect(ic.xMax + 12f * s, row.y + 6f * s, row.xMax - (ic.xMax + 12f * s) - 14f * s, 22f * s),
				"Lv " + Skills.Level(id), St(13f, GoldHi, TextAnchor.MiddleRight, UIKit.Face.Bold, false));
			UIKit.Bar(new Rect(ic.xMax + 12f * s, row.y + 31f * s, row.width - (ic.xMax - row.x) - 26f * s, 5f * s), Skills.Progress(id), Gold, GoldHi);
			L.Label(new Rect(ic.xMax + 12f * s, row.y + 40f * s, row.width - (ic.xMax - row.x) - 26f * s, 18f * s), Skills.Where[i],
				St(10.5f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
			yy += 70f * s;
		}
		GUI.EndScrollView();

		// Right: the pouch.
		Rect pouch = new Rect(r.x + 480f * s, r.y + 104f * s, W - 510f * s, H - 130f * s);
		UIKit.VLine(pouch.x - 15f * s, pouch.y, pouch.height, UIKit.Line);
		int worth = 0;
		// Worth multiplies each pouch entry's count by its current sell price. For example, 3 of
		// an item selling at 12 adds 36.
		foreach (KeyValuePair<string, int> kv in Skills.Pouch) worth += Market.SellPrice(kv.Key) * kv.Value;
		SectionTitle(pouch.x, pouch.y, pouch.width, "Pouch", "worth " + worth.ToString("N0") + " gold at today's prices");
		float py = pouch.y + 28f * s;
		float prowH = 40f * s;
		int shown = 0;
		// Rows follow the order of Skills.Materials, not the pouch, and materials with a zero
		// count are skipped.
		foreach (MaterialDef m in Skills.Materials) {
			int n = Skills.Count(m.id);
			if (n <= 0) continue;
			Rect row = new Rect(pouch.x, py, pouch.width, prowH - 4f * s);
			UIKit.Card(row, false, false);
			MaterialIcon(new Rect(row.x + 6f * s, row.y + 4f * s, 28f * s, 28f * s), m, false);
			L.Label(new Rect(row.x + 44f * s, row.y, 220f * s, row.height), m.name + "  <color=#" + UIKit.Hex(UIKit.Text3) + ">×" + n + "</color>",
				St(13f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
			// Edible rows pull the price's right edge in by 96*s to clear the Eat button; other
			// rows only keep a 12*s margin.
			L.Label(new Rect(row.x, row.y, row.width - (m.Edible ? 96f : 12f) * s, row.height), Market.SellPrice(m.id).ToString("N0") + " ea",
				St(12f, GoldHi, TextAnchor.MiddleRight, UIKit.Face.Bold, false));
			if (m.Edible && UIKit.GhostButton(new Rect(row.xMax - 86f * s, row.y + 4f * s, 78f * s, 28f * s), "Eat", true)) Skills.Eat(hero, m);
			py += prowH;
			shown++;
			// There is no scroll here, so rows stop once another would pass the bottom. With the
			// 510*s pouch height, rows start at 28*s and step 40*s, so at most 12 rows are drawn.
			if (py > pouch.yMax - prowH) break;
		}
		if (shown == 0)
			L.Label(new Rect(pouch.x, py + 10f * s, pouch.width, 60f * s), "Empty. Fish off the Corniche, dive the pearl beds by the breakwater, or harvest date palms in KLD and Family Park.",
				St(13f, UIKit.Text3, TextAnchor.UpperLeft, UIKit.Face.Body, true));
	}

	// Combat levels with the style picker, and the panel's combat level.
	// The Realm's own terms: Guard means Defence, your style picks which skills you earn on.
	void DrawCombatSkills(Hero hero, Rect r, float w, float h) {
		Rect listR = new Rect(r.x + 30f * s, r.y + 104f * s, 520f * s, h - 130f * s);
		float y = listR.y;
		// Six rows, cast from index to CombatSkill; Combat.Names, Icons and Xp are read with the
		// same index.
		for (int i = 0; i < 6; i++) {
			CombatSkill cs = (CombatSkill)i;
			Rect row = new Rect(listR.x, y, listR.width, 66f * s);
			// A skill is live when the hero's class lists it in Combat.Targets, and Hitpoints is
			// always live. Live rows get a highlighted card, a gold ring and a bright icon.
			bool live = Array.IndexOf(Combat.Targets(hero.def.id), cs) >= 0 || cs == CombatSkill.Hitpoints;
			UIKit.Card(row, live, false);
			Rect ic = new Rect(row.x + 12f * s, row.y + 11f * s, 44f * s, 44f * s);
			UIKit.Circle(ic, UIKit.Bg0);
			UIKit.Ring(ic, live ? Gold : UIKit.Line2);
			UIKit.DrawIcon(new Rect(ic.x + 10f * s, ic.y + 10f * s, 24f * s, 24f * s), Combat.Icons[i], live ? GoldHi : UIKit.Text2);
			int lv = Combat.Level(cs);
			L.Label(new Rect(ic.xMax + 14f * s, row.y + 8f * s, 200f * s, 22f * s), Combat.Names[i],
				St(15f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
			L.Label(new Rect(ic.xMax + 14f * s, row.y + 8f * s, row.xMax - ic.xMax - 30f * s, 22f * s), lv + " / 99",
				St(14f, GoldHi, TextAnchor.MiddleRight, UIKit.Face.Bold, false));
			UIKit.Bar(new Rect(ic.xMax + 14f * s, row.y + 36f * s, row.xMax - ic.xMax - 30f * s, 6f * s), Combat.Progress(cs), Gold, GoldHi);
			// The remainder is XpFor(lv + 1) minus current XP. At level 99 the text is "Mastered"
			// instead, so XpFor is never asked for level 100.
			string since = lv >= 99 ? "Mastered" : Combat.Xp[i].ToString("N0") + " xp  ·  " + (Combat.XpFor(lv + 1) - Combat.Xp[i]).ToString("N0") + " to level " + (lv + 1);
			L.Label(new Rect(ic.xMax + 14f * s, row.y + 44f * s, row.xMax - ic.xMax - 30f * s, 18f * s), since,
				St(11f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
			y += 74f * s;
		}
		// Right column: the combat level and the style picker.
		Rect pick = new Rect(r.x + 580f * s, r.y + 104f * s, w - 610f * s, h - 130f * s);
		UIKit.VLine(pick.x - 15f * s, pick.y, pick.height, UIKit.Line);
		L.Label(new Rect(pick.x, pick.y, pick.width, 18f * s), UIKit.Caps("Combat level"), St(11f, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
		Rect big = new Rect(pick.x, pick.y + 18f * s, pick.width, 50f * s);
		UIKit.Shadowed(big, hero.CombatLevel.ToString(), St(40f, GoldHi, TextAnchor.MiddleLeft, UIKit.Face.DisplayBold, false), true);
		L.Label(new Rect(pick.x, pick.y + 66f * s, pick.width, 18f * s), "Total level " + Combat.TotalLevel + "  ·  world tier " + hero.level,
			St(12f, UIKit.Text2, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
		y = pick.y + 104f * s;
		L.Label(new Rect(pick.x, y, pick.width, 18f * s), UIKit.Caps("Combat XP goes to"), St(11f, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
		y += 26f * s;
		(string key, string label, CombatSkill[] targets)[] modes = Combat.Modes(hero.def.id);
		string active = Combat.Mode;
		bool known = false; foreach (var m in modes) if (m.key == active) known = true;
		// A saved mode that this class does not offer is only shown as the first mode. Combat.Mode
		// itself stays unchanged until a button is clicked.
		if (!known) active = modes[0].key;
		foreach (var m in modes) {
			bool on = m.key == active;
			Rect btn = new Rect(pick.x, y, pick.width, 36f * s);
			// The active mode draws as a gold button and the rest as ghost buttons. Clicking any
			// of them, even the active one, sets the mode, shows a toast and asks for a save.
			if (on ? UIKit.GoldButton(btn, m.label, true) : UIKit.GhostButton(btn, m.label, true)) {
				Combat.Mode = m.key;
				RealmGame.Toast("Combat XP now goes to: " + m.label + ".", UIKit.Accent2);
				RealmGame.SaveSoon();
			}
			y += 42f * s;
		}
		L.Label(new Rect(pick.x, y + 6f * s, pick.width, 70f * s),
			"Every hit gives XP for the damage dealt: four XP per point, split across your choice, plus a third to Vitality. Your weapon's style decides which skills can learn.",
			St(11.5f, UIKit.Text3, TextAnchor.UpperLeft, UIKit.Face.Body, true));
	}

	// A chart of each gear tier: the weapon's damage, the body piece's defence,
	// and the level you need - in your school's own skill for weapons.
	void DrawGearGuide(Hero hero, Rect r, float w, float h) {
		float left = r.x + 30f * s, width = w - 60f * s;
		float y = r.y + 100f * s;
		// Weapon tiers are gated on this class-specific accuracy skill, and armour tiers on
		// Defence.
		CombatSkill acc = Combat.AccuracySkill(hero.def.id);
		L.Label(new Rect(left, y, width, 18f * s), "Weapons need " + Combat.Names[(int)acc] + " (" + Combat.Level(acc) + "), armour needs Guard (" + Combat.Level(CombatSkill.Defence) + "). Drops and shops follow your level; gear glows from Desert Glass up.",
			St(12f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
		y += 26f * s;
		// Sample items for each tier, made with a fixed seed so the chart stays steady; the random state is restored after.
		if (guideFor != hero.def.id || guideWeapons == null) {
			guideFor = hero.def.id;
			guideWeapons = new Item[Combat.Tiers.Length];
			guideBodies = new Item[Combat.Tiers.Length];
			UnityEngine.Random.State rng = UnityEngine.Random.state;
			UnityEngine.Random.InitState(7);
			for (int i = 0; i < Combat.Tiers.Length; i++) {
				guideWeapons[i] = Combat.Create(i, GearSlot.Weapon, Rarity.Common, hero.def.id);
				guideBodies[i] = Combat.Create(i, GearSlot.Body, Rarity.Common, hero.def.id);
			}
			UnityEngine.Random.state = rng;
		}
		Combat.Line line = Combat.LineOf(hero.def.id);
		float rowH = 50f * s;
		Rect area = new Rect(left, y, width, r.yMax - 24f * s - y);
		float cw = area.width - 16f * s;
		guideScroll = GUI.BeginScrollView(area, guideScroll, new Rect(0, 0, cw, Combat.Tiers.Length * rowH));
		for (int i = 0; i < Combat.Tiers.Length; i++) {
			Combat.Tier tier = Combat.Tiers[i];
			// A tier's card is highlighted and marked "ready" only when both levels meet tier.lvl.
			// Each gear column dims on its own check.
			bool strongEnough = Combat.Level(acc) >= tier.lvl, tanky = Combat.Level(CombatSkill.Defence) >= tier.lvl;
			Rect row = new Rect(0, i * rowH, cw, rowH - 6f * s);
			UIKit.Card(row, strongEnough && tanky, false);
			UIKit.Fill(new Rect(row.x + 10f * s, row.y + 9f * s, 5f * s, row.height - 18f * s), tier.col);
			// Columns sit at a fixed 24*s inset, then 20% and 53% of the content width. For
			// example, with cw = 900 the weapon column starts at 180 and the outfit column at 477.
			float a = 24f * s, b = cw * 0.20f, c = cw * 0.53f;
			L.Label(new Rect(a, row.y + 3f * s, b - a - 6f * s, 22f * s), tier.name,
				St(14.5f, tier.col, TextAnchor.MiddleLeft, UIKit.Face.DisplayBold, false));
			L.Label(new Rect(a, row.y + 22f * s, b - a - 6f * s, 18f * s), strongEnough && tanky ? "Level " + tier.lvl + "  ·  ready" : "Level " + tier.lvl,
				St(11f, strongEnough && tanky ? UIKit.Ok : UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
			Item wp = guideWeapons[i], bd = guideBodies[i];
			L.Label(new Rect(b, row.y + 3f * s, c - b - 10f * s, 22f * s), wp.name,
				St(12.5f, strongEnough ? UIKit.Text : UIKit.Text2, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
			L.Label(new Rect(b, row.y + 22f * s, c - b - 10f * s, 18f * s), "~" + Num.F(wp.damage) + " damage  ·  +" + wp.accuracy.ToString("0") + " accuracy",
				St(11f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
			string outfit = Combat.PieceName(line, i, GearSlot.Head) + "  ·  " + Combat.PieceName(line, i, GearSlot.Body) + "  ·  " + Combat.PieceName(line, i, GearSlot.Legs);
			GUIStyle fit = St(11.5f, tanky ? UIKit.Text : UIKit.Text2, TextAnchor.MiddleLeft, UIKit.Face.Bold, false);
			// Clipping keeps the three joined piece names inside the outfit column rather than
			// running past the row.
			fit.clipping = TextClipping.Clip;
			L.Label(new Rect(c, row.y + 3f * s, cw - c - 10f * s, 22f * s), outfit, fit);
			// The defence figure comes from the body sample alone. The kiteshield note depends
			// only on whether the class has a shield.
			L.Label(new Rect(c, row.y + 22f * s, cw - c - 10f * s, 18f * s), "~" + bd.armor.ToString("0") + " defence (body)" + (Combat.HasShield(hero.def.id) ? "  ·  + kiteshield" : ""),
				St(11f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
		}
		GUI.EndScrollView();
	}

	// --- Cooking fire ------------------------------------------------------------------
	void DrawCooking(Hero hero) {
		float W = 760f * s, H = 520f * s;
		Rect r = Window(W, H, "Cooking fire", out bool close, "Culinary level " + Skills.Level(SkillId.Cooking) + "  ·  \"Cook all\" keeps going until you run out or move");
		if (close) { CloseTown(); return; }
		float left = r.x + 30f * s, width = W - 60f * s;
		float y = r.y + 104f * s;
		// Only cooked recipes are listed, at 92*s per row with no scroll.
		foreach (MaterialDef d in Skills.Materials) {
			if (!d.Cooked) continue;
			// can gates on the recipe's level and controls dimming and the info text. stocked,
			// from Skills.CanCook, enables both buttons and the hover highlight.
			bool can = Skills.Level(SkillId.Cooking) >= d.level, stocked = Skills.CanCook(d);
			Rect row = new Rect(left, y, width, 82f * s);
			UIKit.Card(row, false, stocked && row.Contains(Event.current.mousePosition));
			MaterialIcon(new Rect(row.x + 14f * s, row.y + 15f * s, 52f * s, 52f * s), d, !can);
			L.Label(new Rect(row.x + 80f * s, row.y + 12f * s, 300f * s, 22f * s), d.name,
				St(15f, can ? UIKit.Text : UIKit.Text2, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
			List<string> ing = new List<string>();
			foreach (string iid in d.needs) ing.Add(Skills.Get(iid).name);
			// Below the required level, the ingredient list and description are replaced by the
			// level requirement.
			string info = can ? "Needs " + string.Join(" + ", ing) + "  ·  " + d.desc : "Needs Culinary level " + d.level;
			L.Label(new Rect(row.x + 80f * s, row.y + 36f * s, 380f * s, 36f * s), info,
				St(11.5f, UIKit.Text3, TextAnchor.UpperLeft, UIKit.Face.Body, true));
			if (UIKit.GhostButton(new Rect(row.xMax - 236f * s, row.y + 22f * s, 100f * s, 38f * s), "Cook 1", stocked)) Gathering.Cook(d, 1);
			// "Cook all" passes 999 as the count to Gathering.Cook, where "Cook 1" passes 1.
			if (UIKit.GoldButton(new Rect(row.xMax - 124f * s, row.y + 22f * s, 110f * s, 38f * s), "Cook all", stocked)) Gathering.Cook(d, 999);
			y += 92f * s;
		}
	}

	// --- Contracts ---------------------------------------------------------------------
	void DrawContracts(Hero hero) {
		// This runs each time the window draws, before Contracts.Today and Contracts.Day are read
		// below.
		Contracts.EnsureToday(hero);
		float W = 820f * s, H = 500f * s;
		Rect r = Window(W, H, "Warriors", out bool close, "The old KLD gaming café, now the Realm's guild hall  ·  three new contracts every day");
		if (close) { CloseTown(); return; }
		float left = r.x + 30f * s, width = W - 60f * s;
		float y = r.y + 104f * s;
		SectionTitle(left, y, width, "Today's contracts  ·  " + Contracts.Day, "finish all three for a bonus item");
		y += 28f * s;
		foreach (ContractSave c in Contracts.Today) {
			Rect row = new Rect(left, y, width, 88f * s);
			// done means claimable: not yet claimed and progress has reached count. It lights the
			// card and enables Claim.
			bool done = !c.claimed && c.progress >= c.count;
			UIKit.Card(row, done, false);
			// Kind 2 shows swords and kind 3 a chart. Any other kind uses the target material's
			// icon, falling back to a scroll when Skills.Get returns null.
			string icon = c.kind == 2 ? "crossed-swords" : c.kind == 3 ? "chart" : (Skills.Get(c.target)?.icon ?? "scroll-unfurled");
			Rect icBox = new Rect(row.x + 14f * s, row.y + 18f * s, 52f * s, 52f * s);
			UIKit.Pill(icBox, UIKit.Bg0, UIKit.A(Gold, 0.5f));
			UIKit.DrawIcon(new Rect(icBox.x + 11f * s, icBox.y + 11f * s, 30f * s, 30f * s), icon, c.claimed ? UIKit.Text3 : GoldHi);
			L.Label(new Rect(row.x + 80f * s, row.y + 14f * s, 400f * s, 22f * s), Contracts.Describe(c),
				St(15f, c.claimed ? UIKit.Text3 : UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
			// Max(1, count) avoids dividing by zero when count is 0. Progress 3 of 10 fills the
			// bar to 0.3.
			UIKit.Bar(new Rect(row.x + 80f * s, row.y + 44f * s, 380f * s, 7f * s), c.progress / (float)Mathf.Max(1, c.count), Gold, GoldHi);
			L.Label(new Rect(row.x + 80f * s, row.y + 56f * s, 380f * s, 18f * s), c.progress.ToString("N0") + " / " + c.count.ToString("N0") + "  ·  reward " + Contracts.RewardGold(c, hero).ToString("N0") + " gold and xp",
				St(11.5f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
			Rect btn = new Rect(row.xMax - 150f * s, row.y + 24f * s, 134f * s, 40f * s);
			if (c.claimed) L.Label(btn, "Claimed", St(13f, UIKit.Text3, TextAnchor.MiddleCenter, UIKit.Face.Bold, false));
			else if (UIKit.GoldButton(btn, "Claim", done)) Contracts.Claim(hero, c);
			y += 98f * s;
		}
	}
}
}
