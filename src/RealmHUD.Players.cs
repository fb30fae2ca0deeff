/*
 * Draws the map screen's side panel and the HUD for other online players: name plates, speech
 * bubbles, a player menu, a profile window and the trade window. DrawOnline is the per-frame entry
 * point; it calls the plate, party, prompt, boss, menu, profile and trade drawers in that order,
 * and it clears the local trade offer whenever no trade is open. Shared state links the pieces: a
 * plate click or OpenPlayerMenuAtMouse sets menuUser and menuAt for DrawPlayerMenu, and the menu's
 * profile entry sets profileUser for DrawProfile. Region counts are cached per region name. All
 * drawing is immediate-mode GUI and runs again on every GUI event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
	public partial class RealmHUD : MonoBehaviour
	{
		/// <summary>
		/// Gives each legend layer its marker colour. A layer without a case of its own falls
		/// through to the light blue default.
		/// </summary>
		static Color MapColour(MapLayer layer)
		{
			switch (layer)
			{
				case MapLayer.Friends: return new Color(0.4f, 0.95f, 0.45f);
				case MapLayer.Players: return new Color(0.96f, 0.96f, 0.96f);
				case MapLayer.Monsters: return new Color(1f, 0.28f, 0.28f);
				case MapLayer.Bosses: return new Color(1f, 0.5f, 0.12f);
				case MapLayer.Quests: return new Color(1f, 0.86f, 0.2f);
				case MapLayer.Services: return new Color(1f, 0.93f, 0.55f);
				case MapLayer.Waystones: return new Color(0.45f, 0.95f, 0.85f);
				case MapLayer.Gathering: return new Color(0.55f, 0.82f, 1f);
				case MapLayer.Drops: return new Color(0.7f, 0.55f, 1f);
				case MapLayer.Landmarks: return new Color(1f, 0.85f, 0.5f);
				default: return new Color(0.4f, 0.85f, 1f);
			}
		}

		/// <summary>
		/// The order of the checks matters: waystones are checked first, and a TownNpc goes to
		/// Quests only when its role is QuestGiver. Any other NPC, and anything that matches no
		/// check, lands in Services.
		/// </summary>
		static MapLayer MapLayerOf(IInteractable thing)
		{
			if (thing is Waystone) return MapLayer.Waystones;
			var npc = thing as TownNpc;
			if (npc != null && npc.role == NpcRole.QuestGiver) return MapLayer.Quests;
			if (thing is GatherNode || thing is Workstation) return MapLayer.Gathering;
			return MapLayer.Services;
		}

		/// <summary>
		/// Lays the panel out from top to bottom with a running y, and every size is scaled by s.
		/// After the zone name and the clickable legend comes either a region card or, when there
		/// is no region or too little room, the fixed "Coming to the Realm" list.
		/// </summary>
		void DrawMapSide(Hero hero, Rect lg)
		{
			float y = lg.y;
			L.Label(new Rect(lg.x, y, lg.width, 18f * s), UIKit.Caps("You are in", false), St(11f, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
			y += 22f * s;
			L.Label(new Rect(lg.x, y, lg.width, 26f * s), RealmGame.ZoneName(hero.transform.position), St(17f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.DisplayBold, false));
			y += 44f * s;
			L.Label(new Rect(lg.x, y, lg.width, 18f * s), UIKit.Caps("Legend", false), St(11f, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
			// Uses the same rect as the Legend heading but is right-aligned, so both labels share
			// one row.
			L.Label(new Rect(lg.x, y, lg.width, 18f * s), "click to show or hide", St(10.5f, UIKit.Text3, TextAnchor.MiddleRight, UIKit.Face.Body, false));
			y += 24f * s;
			var ev = Event.current;
			foreach (var (layer, label) in MapLegend)
			{
				bool shown = MapShows(layer);
				// A row whose layer equals default(MapLayer) gets no hover pill, no checkbox and
				// no button, so it can never be switched off.
				bool toggles = layer != default(MapLayer);   // the first row is always on
				var row = new Rect(lg.x - 6f * s, y - 2f * s, lg.width + 6f * s, 24f * s);
				// The hover pill is drawn before the icon and the label so that they sit on top of
				// it.
				if (toggles && row.Contains(ev.mousePosition))
					UIKit.Pill(row, UIKit.A(UIKit.Bg3, 0.7f), null);
				Color col = MapColour(layer);
				// Landmarks are drawn as a diamond and every other layer as a dot. A hidden layer
				// keeps its colour but fades it to alpha 0.25 for the diamond or 0.22 for the dot.
				if (layer == MapLayer.Landmarks)
					UIKit.Diamond(new Rect(lg.x + 1f * s, y + 4f * s, 12f * s, 12f * s), shown ? col : UIKit.A(col, 0.25f));
				else
				{
					// The dark 12-unit circle with a 9-unit dot inset by 1.5 units forms a ring
					// around the colour.
					UIKit.Circle(new Rect(lg.x + 1f * s, y + 4f * s, 12f * s, 12f * s), UIKit.A(UIKit.Bg0, 0.9f));
					UIKit.Circle(new Rect(lg.x + 2.5f * s, y + 5.5f * s, 9f * s, 9f * s), shown ? col : UIKit.A(col, 0.22f));
				}
				// The label is 50 units narrower than the panel, which leaves room for the
				// checkbox at the right edge.
				L.Label(new Rect(lg.x + 22f * s, y, lg.width - 50f * s, 20f * s), label, St(12.5f, shown ? UIKit.Text2 : UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
				if (toggles)
				{
					var box = new Rect(lg.xMax - 22f * s, y + 2f * s, 16f * s, 16f * s);
					UIKit.Pill(box, shown ? UIKit.A(Gold, 0.25f) : UIKit.Bg0, UIKit.A(Gold, shown ? 0.9f : 0.35f));
					if (shown) L.Label(box, "✓", St(11f, GoldHi, TextAnchor.MiddleCenter, UIKit.Face.Bold, false));
					// An invisible button covers the whole row and is drawn after the visuals, so
					// a click anywhere on the row toggles the layer.
					if (GUI.Button(row, GUIContent.none, GUIStyle.none)) MapToggle(layer);
				}
				y += 24f * s;
			}
			y += 14f * s;

			// The hovered region on the terrain tab, otherwise wherever the hero stands.
			AtlasRegion region = mapTab == 0 ? mapHover : null;
			// With no hovered region, the first Atlas region that contains the hero is used, so
			// the order of Atlas decides which of two overlapping regions wins.
			if (region == null)
				foreach (var r in Atlas)
					if (r.inside(hero.transform.position)) { region = r; break; }
			// The card is drawn only if more than 200 scaled units of height remain below the
			// legend. The return skips the fallback list.
			if (region != null && lg.yMax - y > 200f * s)
			{
				RegionCard(hero, region, new Rect(lg.x, y, lg.width, lg.yMax - y));
				return;
			}

			L.Label(new Rect(lg.x, y, lg.width, 18f * s), UIKit.Caps("Coming to the Realm", false), St(11f, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
			y += 26f * s;
			// A fixed list, drawn 42 scaled units apart.
			var coming = new[]
			{
				("Liwa", "Next skill city: dunes and date farms"),
				("Jebel Jais & Hajar", "Highland Slayer grounds"),
				("Beyond the vault door", "The tunnels go deeper"),
			};
			foreach (var (place, blurb) in coming)
			{
				MapRow(lg.x, y, lg.width, place, blurb, true);
				y += 42f * s;
			}
		}

		/// <summary>Live counts for a region, recounted at most every two seconds.</summary>
		static RegionFacts FactsOf(AtlasRegion region)
		{
			// Entries are keyed by region name, so regions that share a name also share one cache
			// entry.
			if (!facts.TryGetValue(region.name, out var f))
				facts[region.name] = f = new RegionFacts();
			// Unscaled time keeps the refresh going while the time scale is changed. For example,
			// counts taken at 10.0 are returned unchanged until 12.0, when they are recounted.
			if (Time.unscaledTime - f.at < 2f) return f;
			f.at = Time.unscaledTime;
			// All counters are zeroed before the recount, so the counts never add up across
			// refreshes.
			f.monsters = f.bosses = f.gather = f.people = f.stones = 0;
			foreach (var e in Enemy.All)
			{
				// Destroyed, healthless or dead enemies are skipped, as are those outside the
				// region. Bosses and ordinary monsters are counted apart.
				if (e == null || e.Health == null || e.Health.Dead || !region.inside(e.transform.position)) continue;
				if (e.isBoss) f.bosses++;
				else f.monsters++;
			}
			foreach (var thing in Interactables.All)
			{
				// The cast to UnityEngine.Object uses Unity's overloaded equality, so a destroyed
				// component reads as null even though the interface reference is not null.
				if (thing == null || thing as UnityEngine.Object == null || !region.inside(thing.Position)) continue;
				// The else-if chain counts each thing at most once, and types other than these
				// three are not counted.
				if (thing is GatherNode) f.gather++;
				else if (thing is TownNpc) f.people++;
				else if (thing is Waystone) f.stones++;
			}
			return f;
		}

		void RegionCard(Hero hero, AtlasRegion region, Rect r)
		{
			// A size with a positive x is taken to mean the region has a view to photograph.
			var (centre, size) = RegionView(region.name);
			// The picture is 9:16 of the width (0.5625), capped so that at least 150 scaled units
			// remain for the text and the stats. For example, at width 300, height 280 and s = 1,
			// the height is min(168.75, 130) = 130.
			float picH = Mathf.Min(r.width * 0.5625f, r.height - 150f * s);
			var pic = new Rect(r.x, r.y, r.width, picH);
			// The span passed on is 0.8 of the region's larger side, clamped to 40..160. A 300 by
			// 100 region gives 240, which is clamped to 160. A null photo falls through to the
			// placeholder label.
			Texture photo = size.x > 0f
				? MapSnapshots.Photo(region.name, centre, Mathf.Clamp(Mathf.Max(size.x, size.y) * 0.8f, 40f, 160f))
				: null;
			// The tinted backing is drawn first, and the photo is inset by 2 scaled units so that
			// the tint shows as a border.
			UIKit.Rounded(pic, UIKit.A(region.color, 0.18f), false);
			if (photo != null)
				GUI.DrawTexture(new Rect(pic.x + 2f * s, pic.y + 2f * s, pic.width - 4f * s, pic.height - 4f * s), photo, ScaleMode.ScaleAndCrop);
			else
				L.Label(pic, size.x > 0f ? "Taking the picture…" : "", St(11f, UIKit.Text3, TextAnchor.MiddleCenter, UIKit.Face.Body, false));
			// A dark strip along the bottom of the picture keeps the region name readable over the
			// photo.
			UIKit.Fill(new Rect(pic.x + 2f * s, pic.yMax - 30f * s, pic.width - 4f * s, 28f * s), new Color(0f, 0f, 0f, 0.55f));
			L.Label(new Rect(pic.x + 10f * s, pic.yMax - 30f * s, pic.width - 20f * s, 28f * s), region.name, St(14f, region.color, TextAnchor.MiddleLeft, UIKit.Face.DisplayBold, false));
			UIKit.Outline(pic, UIKit.A(region.color, 0.8f));

			float y = pic.yMax + 8f * s;
			L.Label(new Rect(r.x, y, r.width, 32f * s), region.sub, St(11f, UIKit.Text2, TextAnchor.UpperLeft, UIKit.Face.Body, true));
			y += 34f * s;

			var f = FactsOf(region);
			// Six cells fill a grid of three columns. Travel reads "Here" when the hero stands
			// inside the region, otherwise "Open" if the region has a waystone and "On foot" if
			// not.
			var stats = new (string label, string value, Color col)[]
			{
				("Monsters", f.monsters.ToString(), new Color(0.95f, 0.45f, 0.4f)),
				("Bosses", f.bosses.ToString(), new Color(1f, 0.7f, 0.3f)),
				("Gathering", f.gather.ToString(), new Color(0.5f, 0.85f, 0.5f)),
				("People", f.people.ToString(), GoldHi),
				("Waystone", region.waystone != null ? "Yes" : "No", new Color(0.4f, 0.9f, 0.85f)),
				("Travel", region.inside(hero.transform.position) ? "Here" : region.waystone != null ? "Open" : "On foot", UIKit.Text2),
			};
			// Three columns share the width, less the two 4-unit gaps between them.
			float cellW = (r.width - 8f * s) / 3f;
			float cellH = 44f * s;
			// k / 3 gives the row and k % 3 the column, so k = 4 lands in row 1, column 1. The
			// loop stops at the first cell that would pass r.yMax, which drops a whole row on a
			// short card.
			for (int k = 0; k < stats.Length && y + k / 3 * (cellH + 4f * s) + cellH <= r.yMax; k++)
			{
				var cell = new Rect(r.x + k % 3 * (cellW + 4f * s), y + k / 3 * (cellH + 4f * s), cellW, cellH);
				UIKit.Pill(cell, UIKit.A(UIKit.Bg0, 0.7f), UIKit.A(stats[k].col, 0.35f));
				L.Label(new Rect(cell.x, cell.y + 3f * s, cell.width, 22f * s), stats[k].value, St(16f, stats[k].col, TextAnchor.MiddleCenter, UIKit.Face.DisplayBold, false));
				L.Label(new Rect(cell.x, cell.y + 24f * s, cell.width, 16f * s), UIKit.Caps(stats[k].label, false), St(9f, UIKit.Text3, TextAnchor.MiddleCenter, UIKit.Face.Bold, false));
			}
		}

		/// <summary>Shows a line over your own head; longer lines stay a little longer.</summary>
		public static void SelfBubble(string text)
		{
			selfBubble = text;
			// The time is 2.5 s plus 0.06 s per character, clamped to 3..8. Ten characters give
			// 3.1 s, five give 2.8 s and so 3 s, and 100 give 8 s. Null text counts as length 0.
			// It is measured in scaled Time.time, the same clock DrawPlayerPlates checks.
			selfBubbleUntil = Time.time + Mathf.Clamp(2.5f + (text?.Length ?? 0) * 0.06f, 3f, 8f);
		}

		// ---------- OTHER PLAYERS ON THE HUD ----------

		void DrawOnline(Hero hero, Camera cam)
		{
			// Only the plates need a camera for their screen positions; the other panels draw
			// without one.
			if (cam != null) DrawPlayerPlates(hero, cam);
			DrawPartyFrames(hero);
			DrawPrompts();
			DrawBossBoard();
			if (menuUser != null) DrawPlayerMenu();
			DrawProfile();
			// While a trade is open, the local offer is kept across frames. Once no trade is open
			// it is cleared below, so the next trade starts empty.
			if (RealmOnline.Trade != null) { DrawTrade(hero); return; }
			tradeOffered.Clear();
			tradeGoldText = "0";
		}

		/// <summary>
		/// The trade window: your bag, your offer and theirs side by side. Clicking a bag item offers
		/// it and clicking an offered one takes it back; every change to the items or the gold is sent
		/// at once. A locked offer can't change. Accept opens once both sides have locked, and the swap
		/// happens when both have accepted.
		/// </summary>
		void DrawTrade(Hero hero)
		{
			// The trade object is read once per frame, and all of this frame's state checks use
			// it.
			var t = RealmOnline.Trade;
			float GW = 1080f * s, GH = 560f * s;
			var win = Window(GW, GH, "Trade", out bool close, "With " + t.withName + "  ·  both lock their offers, then both accept");
			// Closing the window cancels the trade rather than just hiding it.
			if (close) { RealmOnline.CancelTrade(); return; }

			float colW = 320f * s, gap = 40f * s;
			float x = win.x + 30f * s, y = win.y + 96f * s;
			Item hover = null; Rect hoverRect = default; string footer = null;
			// An offered item that has left the bag meanwhile drops out of the offer.
			bool changed = tradeOffered.RemoveAll(i => !hero.bag.Contains(i)) > 0;

			SectionTitle(x, y, colW, "Your bag", t.locked ? "offer locked" : "click to offer");
			// The bag grid leaves out offered items, so each item shows in only one of the two
			// grids.
			var bagLeft = hero.bag.FindAll(i => !tradeOffered.Contains(i));
			Item give = Grid(new Rect(x, y + 28f * s, colW, 0), bagLeft, 20, 5, hero, ref hover, ref hoverRect);
			// No click hint is shown while locked, since clicks then do nothing.
			if (hover != null) footer = t.locked ? null : "Click to offer it";
			if (give != null && !t.locked) { tradeOffered.Add(give); changed = true; RealmAudio.Play(Sfx.Click, 1f, 0.05f); }

			float ox = x + colW + gap;
			UIKit.VLine(ox - gap / 2f, y, GH - 220f * s, UIKit.Line);
			SectionTitle(ox, y, colW, "Your offer", t.locked ? "locked" : "click to take back");
			Item mine = null; Rect mineRect = default;
			Item back = Grid(new Rect(ox, y + 28f * s, colW, 0), tradeOffered, 20, 5, hero, ref mine, ref mineRect);
			// Hovering over the offer grid replaces any hover from the bag grid, because it is
			// checked later.
			if (mine != null) { hover = mine; hoverRect = mineRect; footer = t.locked ? null : "Click to take it back"; }
			if (back != null && !t.locked) { tradeOffered.Remove(back); changed = true; RealmAudio.Play(Sfx.Click, 1f, 0.05f); }

			// The gold to give: typed, with commas allowed, and never more than you carry.
			var goldRow = new Rect(ox, win.yMax - 150f * s, colW, 36f * s);
			UIKit.Pill(goldRow, UIKit.Bg1, t.locked ? UIKit.Line : UIKit.Line2);
			UIKit.DrawIcon(new Rect(goldRow.x + 10f * s, goldRow.y + 9f * s, 18f * s, 18f * s), "two-coins", GoldHi);
			var goldText = new Rect(goldRow.x + 36f * s, goldRow.y, goldRow.width - 46f * s, goldRow.height);
			// While locked, the amount already sent (t.myGold) is shown instead of the editable
			// field.
			if (t.locked) L.Label(goldText, t.myGold.ToString("N0"), St(14f, GoldHi, TextAnchor.MiddleLeft, UIKit.Face.Bold));
			else tradeGoldText = GUI.TextField(goldText, tradeGoldText ?? "", 12, St(14f, GoldHi, TextAnchor.MiddleLeft, UIKit.Face.Bold));
			// A failed parse leaves 0. "1,500" parses as 1500, and with 500 carried, 9999 is
			// clamped to 500. Only the value sent is clamped; the typed text is left as it is.
			int.TryParse((tradeGoldText ?? "").Replace(",", ""), out int gold);
			gold = Mathf.Clamp(gold, 0, hero.gold);
			// A trade with a new partner starts from an empty offer of ours, so the count is compared too.
			if (!t.locked && (gold != t.myGold || t.mine.Count != tradeOffered.Count)) changed = true;
			L.Label(new Rect(goldRow.x, goldRow.yMax + 4f * s, colW, 18f * s), "Gold to give  ·  you carry " + hero.gold.ToString("N0"), St(11.5f, UIKit.Text3, TextAnchor.MiddleLeft));

			// Each change is pushed to the shared offer and sent in the same frame, and never
			// while locked.
			if (changed && !t.locked)
			{
				t.mine.Clear();
				t.mine.AddRange(tradeOffered);
				t.myGold = gold;
				RealmOnline.OfferChanged();
			}

			float tx = ox + colW + gap;
			UIKit.VLine(tx - gap / 2f, y, GH - 220f * s, UIKit.Line);
			SectionTitle(tx, y, win.xMax - 30f * s - tx, t.withName + "'s offer",
				t.theyAccepted ? "accepted" : t.theyLocked ? "locked" : "still choosing");
			Item theirs = null; Rect theirsRect = default;
			// The grid's return value is ignored here, so clicking their items does nothing.
			Grid(new Rect(tx, y + 28f * s, win.xMax - 30f * s - tx, 0), t.theirs, 20, 5, hero, ref theirs, ref theirsRect);
			if (theirs != null) { hover = theirs; hoverRect = theirsRect; footer = "Theirs, if you both accept"; }
			GoldBadge(new Rect(tx, win.yMax - 150f * s, 200f * s, 36f * s), t.theirGold, "Gold");

			// Where the trade stands, then cancel, lock and accept.
			UIKit.HLine(win.x + 30f * s, win.yMax - 84f * s, GW - 60f * s, UIKit.Line);
			// The first matching case wins: accepted, then both locked, then only ours locked, and
			// otherwise still choosing.
			string state = t.accepted ? "You have accepted. Waiting for " + t.withName + "…"
				: t.locked && t.theyLocked ? "Both offers are locked. Check theirs, then accept."
				: t.locked ? "Your offer is locked. Waiting for " + t.withName + " to lock theirs."
				: "Choose what to give, then lock your offer.";
			L.Label(new Rect(win.x + 30f * s, win.yMax - 64f * s, GW - 560f * s, 42f * s), state, St(13f, UIKit.Text2, TextAnchor.MiddleLeft, UIKit.Face.Body, true));
			float bw = 150f * s, by = win.yMax - 64f * s;
			if (UIKit.GhostButton(new Rect(win.xMax - 30f * s - bw * 3f - 20f * s, by, bw, 42f * s), "Cancel"))
			{ RealmOnline.CancelTrade(); RealmAudio.Play(Sfx.Click, 1f, 0.05f); }
			// One button both locks and unlocks; it is disabled once we have accepted.
			if (UIKit.GhostButton(new Rect(win.xMax - 30f * s - bw * 2f - 10f * s, by, bw, 42f * s), t.locked ? "Unlock" : "Lock offer", !t.accepted))
			{ RealmOnline.LockTrade(!t.locked); RealmAudio.Play(Sfx.Click, 1f, 0.05f); }
			// Accept is enabled only while both sides are locked and we haven't accepted yet.
			if (UIKit.GoldButton(new Rect(win.xMax - 30f * s - bw, by, bw, 42f * s), "Accept", t.locked && t.theyLocked && !t.accepted))
				RealmOnline.AcceptTradeFinal();

			// The tooltip is drawn last so that it sits above all three grids.
			HoverTip(hero, hover, hoverRect, footer);
		}

		/// <summary>Party members and friends in green, everyone else in white.</summary>
		static Color PlayerColour(string user)
		{
			if (RealmOnline.IsPartyMember(user) || Social.IsFriend(user))
				return new Color(0.45f, 0.95f, 0.5f);
			return new Color(0.95f, 0.95f, 0.95f);
		}

		void Bubble(Vector2 at, string text)
		{
			var st = St(12.5f, UIKit.Text, TextAnchor.MiddleCenter, UIKit.Face.Body, true);
			// The width is the text width plus 24 units of padding, capped at 260. The height then
			// follows from wrapping the text at that width less 20.
			float w = Mathf.Min(260f * s, st.CalcSize(new GUIContent(text)).x + 24f * s);
			float h = st.CalcHeight(new GUIContent(text), w - 20f * s) + 14f * s;
			// The box's bottom edge sits at the anchor point, and the diamond drawn over that edge
			// forms the bubble's tail.
			var box = new Rect(at.x - w / 2f, at.y - h, w, h);
			UIKit.Pill(box, UIKit.A(UIKit.Bg0, 0.88f), UIKit.A(Gold, 0.55f));
			UIKit.Diamond(new Rect(at.x - 5f * s, box.yMax - 5f * s, 10f * s, 10f * s), UIKit.A(UIKit.Bg0, 0.88f));
			L.Label(new Rect(box.x + 10f * s, box.y + 7f * s, w - 20f * s, h - 14f * s), text, st);
		}

		void DrawPlayerPlates(Hero hero, Camera cam)
		{
			var ev = Event.current;
			foreach (var pair in RealmOnline.Others)
			{
				var rp = pair.Value;
				if (rp == null) continue;
				// Players more than 60 world units from the hero get no plate.
				if ((rp.transform.position - hero.transform.position).magnitude > 60f) continue;
				var body = rp.transform.Find("Body");
				// The plate floats 2.6 units above the player's origin, plus the local height of a
				// "Body" child when there is one.
				Vector3 sp = cam.WorldToScreenPoint(rp.transform.position + Vector3.up * (2.6f + (body != null ? body.localPosition.y : 0f)));
				// A negative z means the point lies behind the camera, so no plate is drawn.
				if (sp.z < 0f) continue;
				float x = sp.x;
				// Screen points have their origin at the bottom left and GUI rects at the top
				// left, so y is flipped.
				float y = Screen.height - sp.y;
				Color col = PlayerColour(rp.user);
				// Rich text draws the level in the secondary text colour after the name, which is
				// in the plate colour.
				string tag = string.Format("{0}  <color=#{1}>{2}</color>", rp.displayName, UIKit.Hex(UIKit.Text2), rp.lvl);
				var st = St(12.5f, col, TextAnchor.MiddleCenter, UIKit.Face.Bold, false);
				var tagRect = new Rect(x - 110f * s, y - 22f * s, 220f * s, 18f * s);
				UIKit.Shadowed(tagRect, tag, st, true);
				UIKit.HealthBar(new Rect(x - 38f * s, y - 2f * s, 76f * s, 6f * s), rp.hp, null);
				if (rp.bubble != null && Time.time < rp.bubbleUntil)
					Bubble(new Vector2(x, y - 30f * s), rp.bubble);

				// The name is the handle for their menu.
				float hitW = st.CalcSize(new GUIContent(rp.displayName)).x + 30f * s;
				// The hit box fits the display name only, not the level, with 30 units of padding
				// across.
				var hit = new Rect(x - hitW / 2f, tagRect.y - 2f * s, hitW, tagRect.height + 12f * s);
				if (hit.Contains(ev.mousePosition)) UIKit.Outline(hit, UIKit.A(col, 0.5f));
				if (GUI.Button(hit, GUIContent.none, GUIStyle.none))
				{
					menuUser = rp.user;
					// The menu opens just to the right of the clicked name.
					menuAt = new Vector2(hit.xMax + 6f * s, hit.y);
					RealmAudio.Play(Sfx.Click, 1f, 0.05f);
				}
			}
			if (selfBubble != null && Time.time < selfBubbleUntil)
			{
				// The hero's own bubble sits at a fixed 3 units above the hero and skips the Body
				// offset the other players use.
				Vector3 sp = cam.WorldToScreenPoint(hero.transform.position + Vector3.up * 3f);
				if (sp.z > 0f) Bubble(new Vector2(sp.x, Screen.height - sp.y - 8f * s), selfBubble);
			}
		}

		/// <summary>Opens the menu of whichever player is nearest the cursor on screen, if any is close enough.</summary>
		public static bool OpenPlayerMenuAtMouse()
		{
			var cam = Camera.main;
			if (cam == null || RealmOnline.Others.Count == 0) return false;
			Vector2 mouse = Input.mousePosition;
			RemotePlayer best = null;
			// Each player is sampled at three heights, so a click near the feet, the chest or the
			// head counts. The nearest sample of any player within 60 scaled pixels wins.
			float bestDist = 60f * UIKit.S;
			foreach (var pair in RealmOnline.Others)
			{
				var rp = pair.Value;
				if (rp == null) continue;
				foreach (float height in new[] { 0.5f, 1.1f, 1.7f })
				{
					Vector3 sp = cam.WorldToScreenPoint(rp.transform.position + Vector3.up * height);
					if (sp.z <= 0f) continue;
					float dist = Vector2.Distance(mouse, new Vector2(sp.x, sp.y));
					if (dist < bestDist) { bestDist = dist; best = rp; }
				}
			}
			if (best == null) return false;
			menuUser = best.user;
			// Input.mousePosition has its origin at the bottom left, so y is flipped into GUI
			// coordinates.
			menuAt = new Vector2(mouse.x + 12f * UIKit.S, Screen.height - mouse.y);
			RealmAudio.Play(Sfx.Click, 1f, 0.05f);
			return true;
		}

		void DrawProfile()
		{
			if (profileUser == null) return;
			// If the viewed player has left, the profile closes and the preview stage is hidden.
			if (!RealmOnline.Others.TryGetValue(profileUser, out var rp) || rp == null)
			{
				profileUser = null;
				PreviewStage.Hide();
				return;
			}
			float w = 640f * s, h = 470f * s;
			Rect win = Window(w, h, rp.displayName, out bool closed, string.Format("{0}  ·  combat {1}", ClassDef.Get(rp.cls).name, rp.lvl));
			if (closed)
			{
				profileUser = null;
				PreviewStage.Hide();
				return;
			}

			// The preview is requested every frame with the player's class and worn gear. Its
			// texture is drawn only when the stage and its render target exist.
			var stage = PreviewStage.Show(rp.cls, rp.Worn);
			var portrait = new Rect(win.x + 24f * s, win.y + 70f * s, 250f * s, 312f * s);
			UIKit.Panel(portrait, 1f, false);
			if (stage != null && stage.rt != null)
				GUI.DrawTexture(new Rect(portrait.x + 4f * s, portrait.y + 4f * s, portrait.width - 8f * s, portrait.height - 8f * s), stage.rt, ScaleMode.ScaleAndCrop);

			float x = portrait.xMax + 24f * s;
			float y = portrait.y;
			float colW = win.xMax - 24f * s - x;
			L.Label(new Rect(x, y, colW, 16f * s), UIKit.Caps("Gear Score", false), St(11f, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
			UIKit.Shadowed(new Rect(x, y + 14f * s, colW, 46f * s), rp.gearScore.ToString("N0"), St(34f, GoldHi, TextAnchor.MiddleLeft, UIKit.Face.DisplayBold, false), true);
			int mine = GearScore.Total(Hero.Instance);
			string compare = rp.gearScore > mine ? "  ·  stronger than you" : rp.gearScore < mine ? "  ·  weaker than you" : "  ·  even";
			L.Label(new Rect(x, y + 58f * s, colW, 18f * s), string.Format("Yours: {0:N0}", mine) + compare, St(12f, UIKit.Text2, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
			y += 92f * s;

			foreach (GearSlot slot in Enum.GetValues(typeof(GearSlot)))
			{
				Item item = rp.Worn(slot);
				// The None slot is always skipped. An empty offhand is skipped only for classes
				// that can't hold a shield, since && binds tighter than ||.
				if (slot == GearSlot.None || item == null && slot == GearSlot.Offhand && !Combat.HasShield(rp.cls)) continue;
				L.Label(new Rect(x, y, 90f * s, 22f * s), slot.ToString(), St(12f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
				string worn = "—";
				if (item != null)
				{
					// The tier is clamped into the table, so an out-of-range tier shows the
					// nearest tier's name and colour.
					var tier = Combat.Tiers[Mathf.Clamp(item.tier, 0, Combat.Tiers.Length - 1)];
					worn = string.Format("<color=#{0}>{1}</color>  {2}", UIKit.Hex(tier.col), tier.name, item.rarity);
				}
				L.Label(new Rect(x + 90f * s, y, colW - 90f * s, 22f * s), worn, St(12.5f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
				y += 26f * s;
			}

			float by = win.yMax - 64f * s;
			// Four buttons share the width, less three 10-unit gaps (30 units).
			float bw = (win.xMax - 24f * s - (win.x + 24f * s) - 30f * s) / 4f;
			float bx = win.x + 24f * s;
			if (UIKit.GoldButton(new Rect(bx, by, bw, 38f * s), "Whisper", true))
			{
				RealmNet.OpenThread(rp.user, rp.displayName);
				chatOpen = true;
				chatTab = 2;
			}
			if (UIKit.GhostButton(new Rect(bx + (bw + 10f * s), by, bw, 38f * s), "Trade", true, null))
				RealmOnline.RequestTrade(rp.displayName);
			if (UIKit.GhostButton(new Rect(bx + (bw + 10f * s) * 2f, by, bw, 38f * s), "Duel", !Duels.Active, null))
				Duels.Challenge(rp.user, rp.displayName);
			bool friend = Social.IsFriend(rp.user);
			// The button is disabled for friends. A non-null result from RequestFriend is shown in
			// place of the success toast.
			if (UIKit.GhostButton(new Rect(bx + (bw + 10f * s) * 3f, by, bw, 38f * s), friend ? "Friends" : "Add friend", !friend, null))
				RealmGame.Toast(Social.RequestFriend(rp.user, rp.displayName) ?? "Friend request sent to " + rp.displayName + ".");
		}

		void DrawPlayerMenu()
		{
			// If the chosen player has left, the menu closes at once.
			if (!RealmOnline.Others.TryGetValue(menuUser, out var rp) || rp == null)
			{
				menuUser = null;
				return;
			}
			// A null label means the entry doesn't apply right now.
			var items = new List<(string label, Action act)>
			{
				("View profile", () => { profileUser = rp.user; }),
				("Whisper", () =>
				{
					RealmNet.OpenThread(rp.user, rp.displayName);
					chatOpen = true;
					chatTab = 2;
				}),
				(RealmOnline.IsPartyMember(rp.user)
					? (RealmOnline.PartyLeader == RealmOnline.Me ? "Remove from party" : null)
					: "Invite to party", () =>
				{
					if (RealmOnline.IsPartyMember(rp.user)) RealmOnline.Kick(rp.user);
					else RealmOnline.InviteParty(rp.displayName);
				}),
				("Trade", () => { RealmOnline.RequestTrade(rp.displayName); }),
				(Duels.Active ? null : "Challenge to a duel", () => { Duels.Challenge(rp.user, rp.displayName); }),
				("Report", () =>
				{
					reportUser = rp.user;
					reportName = rp.displayName;
					reporting = true;
					reportCat = 0;
					reportText = "";
					chatOpen = true;
					chatTab = 4;
				}),
				(Social.IsFriend(rp.user) ? null : "Add friend", () =>
				{
					RealmGame.Toast(Social.RequestFriend(rp.user, rp.displayName) ?? "Friend request sent to " + rp.displayName + ".");
				}),
				("Wave", () => { RealmOnline.Emote("waves"); }),
			};
			// Entries are removed only after the list is built, so the row count and the box
			// height match what is drawn.
			items.RemoveAll(i => i.label == null);

			float w = 190f * s;
			float rowH = 32f * s;
			float h = items.Count * rowH + 46f * s;
			// The box is kept on screen. At s = 1 with a 1920-wide screen, a menuAt.x of 1900
			// becomes 1720.
			var box = new Rect(Mathf.Min(menuAt.x, Screen.width - w - 10f * s), Mathf.Min(menuAt.y, Screen.height - h), w, h);
			Block(box);
			UIKit.Panel(box, 1f, true);
			L.Label(new Rect(box.x + 14f * s, box.y + 8f * s, w - 40f * s, 22f * s),
				string.Format("{0}  <color=#{1}>{2} · {3}</color>", rp.displayName, UIKit.Hex(UIKit.Text3), ClassDef.Get(rp.cls).name, rp.lvl),
				St(13f, PlayerColour(rp.user), TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
			if (UIKit.GhostButton(new Rect(box.xMax - 30f * s, box.y + 8f * s, 22f * s, 22f * s), "×", true, null))
			{
				menuUser = null;
				return;
			}
			for (int i = 0; i < items.Count; i++)
			{
				if (UIKit.GhostButton(new Rect(box.x + 8f * s, box.y + 38f * s + i * rowH, w - 16f * s, rowH - 4f * s), items[i].label, true, null))
				{
					// The action runs, the menu closes and the method returns, so no further rows
					// are drawn on this event.
					items[i].act();
					menuUser = null;
					RealmAudio.Play(Sfx.Click, 1f, 0.05f);
					return;
				}
			}
			// A click anywhere else closes it.
			if (Event.current.type == EventType.MouseDown && !box.Contains(Event.current.mousePosition))
				menuUser = null;
		}
	}
}
