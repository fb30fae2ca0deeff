/*
 * Draws HUD overlays with Unity's immediate-mode GUI: a connection bar and party frames with a
 * damage board, a world-boss damage board, invite prompts, an equipment comparison window, the
 * riddle window and the royal palace window. Every rect is built in unscaled units and multiplied
 * by s, and text goes through L.Label with St styles and UIKit drawing helpers. Layout, input and
 * actions all happen in the same draw call, so a button click takes effect during the pass that
 * drew it. The static Open/Close methods only set fields such as previewItem, showRiddle and
 * royalTab, and the matching draw methods read them. ClosePreview, CloseRoyal and the non-wardrobe
 * tabs call PreviewStage.Hide; the preview and wardrobe draw its render texture in a pane.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Realm {
public partial class RealmHUD {
    // ============================================================
    // Party frames: the connection status, then a card for each member
    // with their school, level, health and distance.
    // ============================================================
    private void DrawPartyFrames(Hero hero) {
        // Party frames are hidden whenever a window is up, so they never draw over it.
        if (WindowUp) return;
        float left = M;
        // y starts 12 units below PlateBottom and each block adds its own height plus a gap, so
        // sections stack down the left edge in drawing order.
        float y    = PlateBottom + 12f * s;
        float wdt  = 250f * s;

        // Connection status: the player count when live, otherwise the reason.
        if (RealmOnline.Token != null) {
            // When live the bar shows the player count, otherwise it shows RealmOnline.Status as
            // the reason.
            string pop = RealmOnline.Live
                ? $"Online  ·  {RealmOnline.Players} in the world"
                : RealmOnline.Status;
            var bar = new Rect(left, y, wdt, 22f * s);
            // The dot and the pill border use the Ok colour when live and the dim Text3 colour
            // otherwise.
            UIKit.Pill(bar, UIKit.A(UIKit.Bg0, 0.75f), UIKit.A(RealmOnline.Live ? UIKit.Ok : UIKit.Text3, 0.5f));
            UIKit.Circle(new Rect(bar.x + 9f * s, bar.y + 7f * s, 8f * s, 8f * s), RealmOnline.Live ? UIKit.Ok : UIKit.Text3);
            L.Label(new Rect(bar.x + 24f * s, bar.y, wdt - 30f * s, bar.height), pop,
                St(11f, UIKit.Text2, TextAnchor.MiddleLeft));
            // 22 units of bar plus a 6-unit gap.
            y += 28f * s;
        }

        // Without a party nothing more is drawn, and that includes the Qowm board, which is only
        // reached at the end of this method.
        if (!RealmOnline.InParty) return;

        L.Label(new Rect(left, y, wdt, 20f * s), UIKit.Caps("Party", false),
            St(10.5f, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold));
        // GhostButton returns true on the pass that receives the click, so LeaveParty runs at
        // once.
        if (UIKit.GhostButton(new Rect(left + wdt - 64f * s, y, 64f * s, 20f * s), "Leave", true))
            RealmOnline.LeaveParty();
        y += 24f * s;

        // Your own entry in Party is skipped, so the cards show only the other members.
        foreach (var m in RealmOnline.Party) {
            if (m.user == RealmOnline.Me) continue;
            var card = Block(new Rect(left, y, wdt, 46f * s));
            UIKit.Panel(card, 1f, false);
            var orb = new Rect(card.x + 8f * s, card.y + 7f * s, 32f * s, 32f * s);
            UIKit.Circle(orb, UIKit.Bg0);
            // A gold ring marks an online member and the plain line colour marks an offline one.
            UIKit.Ring(orb, m.on ? Gold : UIKit.Line2);
            // if we can read their school, show it
            if (Enum.TryParse(m.cls ?? "", out HeroClass hc))
                UIKit.DrawIcon(new Rect(orb.x + 7f * s, orb.y + 7f * s, 18f * s, 18f * s),
                               RealmIcons.School(hc), m.on ? GoldHi : UIKit.Text3);

            // Adds a crown after the name of the party leader.
            string mark = m.user == RealmOnline.PartyLeader ? "  ♛" : "";
            // The rich-text colour tag dims the level, or the word "offline" that replaces it; the
            // name turns green when the member is online.
            L.Label(new Rect(orb.xMax + 8f * s, card.y + 4f * s, wdt - 60f * s, 18f * s),
                    $"{m.name}{mark}  <color=#{UIKit.Hex(UIKit.Text3)}>{(m.on ? m.lvl.ToString() : "offline")}</color>",
                    St(12f, m.on ? new Color(0.45f, 0.95f, 0.5f) : UIKit.Text3,
                       TextAnchor.MiddleLeft, UIKit.Face.Bold));
            // An offline member's health bar is drawn empty, whatever hp was last received.
            UIKit.HealthBar(new Rect(orb.xMax + 8f * s, card.y + 25f * s, wdt - 60f * s, 7f * s),
                            m.on ? m.hp : 0f);

            // here is true only for an online member whose region equals the region
            // RealmOnline.Region computes from the hero's own position.
            bool here = m.on && m.region == RealmOnline.Region(hero.transform.position);
            string dist = "";
            if (m.on) {
                if (here) {
                    // The distance is horizontal only, because both y values are zeroed. A member
                    // at (10, 5, 0) and a hero at (4, 0, 8) give d = (6, 0, -8), so the label
                    // reads "10 m".
                    var d = new Vector3(m.pos.x, 0, m.pos.z)
                          - new Vector3(hero.transform.position.x, 0, hero.transform.position.z);
                    dist = $"{d.magnitude:0} m";
                } else dist = "far away";
            }
            // The label spans the whole card and is right-aligned, so it sits at the far end of
            // the name row.
            L.Label(new Rect(card.x, card.y + 4f * s, card.width - 8f * s, 18f * s), dist,
                    St(10f, UIKit.Text3, TextAnchor.MiddleRight));

            // Join appears for an online member in another region, or for one in the same region
            // farther than 40 units from the hero's position taken at y = 0.
            if (m.on && (!here || (m.pos - new Vector3(hero.transform.position.x, 0,
                hero.transform.position.z)).magnitude > 40f)) {
                if (UIKit.GhostButton(new Rect(card.xMax - 52f * s, card.y + 24f * s, 46f * s, 18f * s),
                                      "Join", true)) {
                    // Teleporting is refused during an active duel or while the hero is dead, and
                    // only a toast is shown.
                    if (Duels.Active || hero.Health.Dead) RealmGame.Toast("Not now.");
                    else {
                        // Implode reads the position before Teleport and Appear reads it after, so
                        // the two effects mark the start and the landing point. Moving the
                        // teleport would put both effects in the same place.
                        FxParticles.Implode(hero.transform.position, UIKit.Accent2);
                        // The hero lands 1.5 units off on x and z instead of on top of the member.
                        hero.Teleport(m.pos + new Vector3(1.5f, 0, 1.5f));
                        FxParticles.Appear(hero.transform.position, UIKit.Accent2);
                        RealmAudio.Play(Sfx.Blink, 1f, 0.05f);
                    }
                }
            }
            // 46 units of card plus a 4-unit gap.
            y += 50f * s;
        }

        // The board is placed just under the last member card.
        DrawQowmBoard(left, y + 4f * s, wdt);
    }

    private void DrawQowmBoard(float x, float y, float w) {
        // An empty board draws nothing, not even its header.
        if (Qowm.Board.Count == 0) return;

        // Damage bars are fractions of the team total.
        L.Label(new Rect(x, y, w, 20f * s), UIKit.Caps("Qowm board", false),
            St(10.5f, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold));
        // The Hide/Show button toggles boardOpen, which persists across passes.
        if (UIKit.GhostButton(new Rect(x + w - 50f * s, y, 50f * s, 20f * s),
                              boardOpen ? "Hide" : "Show", true)) boardOpen = !boardOpen;
        // Because && short-circuits, the Reset button is drawn only for the party leader and only
        // while the board is open.
        if (RealmOnline.PartyLeader == RealmOnline.Me && boardOpen &&
            UIKit.GhostButton(new Rect(x + w - 108f * s, y, 54f * s, 20f * s), "Reset", true))
            RealmOnline.ResetQowmBoard();
        // A collapsed board keeps only its header row.
        if (!boardOpen) return;
        y += 24f * s;

        // Height in unscaled units is a 26-unit header plus 30 per row, so three rows give 116 *
        // s.
        float rows = Qowm.Board.Count * 30f + 26f;
        var card = Block(new Rect(x, y, w, rows * s));
        UIKit.Panel(card, 1f, false);

        L.Label(new Rect(card.x + 10f * s, card.y + 4f * s, w, 16f * s), "Damage",
            St(9.5f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Bold));
        L.Label(new Rect(card.x, card.y + 4f * s, w - 10f * s, 16f * s), "Kills · Bosses",
            St(9.5f, UIKit.Text3, TextAnchor.MiddleRight, UIKit.Face.Bold));

        float yy = card.y + 22f * s;
        for (int i = 0; i < Qowm.Board.Count; i++) {
            var r = Qowm.Board[i];
            // Each bar is r.dmg as a share of BoardTotal. A total of zero or less gives 0 and
            // avoids dividing by it.
            float part = Qowm.BoardTotal > 0 ? r.dmg / Qowm.BoardTotal : 0f;
            UIKit.Bar(new Rect(card.x + 10f * s, yy + 18f * s, w - 20f * s, 4f * s),
                      part, UIKit.A(Gold, 0.55f), Gold, -1f);
            // Your own row is highlighted in the brighter gold.
            bool you = r.user == RealmOnline.Me;
            // Index 0 gets the crown whatever its numbers, so the crown follows the order
            // Qowm.Board already has.
            L.Label(new Rect(card.x + 10f * s, yy, w - 20f * s, 18f * s),
                    $"{(i == 0 ? "♛ " : "")}{r.name}  <color=#{UIKit.Hex(UIKit.Text3)}>{r.dmg:N0} · {part:P0}</color>",
                    St(11.5f, you ? GoldHi : UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            L.Label(new Rect(card.x, yy, w - 10f * s, 18f * s), $"{r.kills} · {r.bosses}",
                    St(11.5f, UIKit.Text2, TextAnchor.MiddleRight, UIKit.Face.Bold));
            yy += 30f * s;
        }
    }

    // ============================================================
    // The damage board for a world boss fight: up to eight rows of damage
    // dealt and taken.
    // ============================================================
    private void DrawBossBoard() {
        // Shown only while BossBoard.Showing is set, and hidden under any open window.
        if (!BossBoard.Showing || WindowUp) return;

        // At most eight rows are drawn, and any further entries in Rows are left out.
        int n = Mathf.Min(BossBoard.Rows.Count, 8);
        float w = 290f * s;
        // Right-aligned with a 14-unit margin from the screen edge.
        float x = Screen.width - w - 14f * s;
        float y = 300f * s;

        // Height is a 46-unit header (title plus column captions) plus 30 per row; eight rows give
        // 286 * s.
        var card = Block(new Rect(x, y, w, (n * 30f + 46f) * s));
        UIKit.Panel(card, 1f, false);

        // Once the fight is Final, the boss name gets a "Fallen:" prefix.
        L.Label(new Rect(card.x + 10f * s, card.y + 4f * s, w - 20f * s, 18f * s),
                UIKit.Caps((BossBoard.Final ? "Fallen: " : "") + BossBoard.Boss, false),
                St(10.5f, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold));
        L.Label(new Rect(card.x + 10f * s, card.y + 22f * s, w, 16f * s), "Damage dealt",
                St(9.5f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Bold));
        L.Label(new Rect(card.x, card.y + 22f * s, w - 10f * s, 16f * s), "Taken",
                St(9.5f, UIKit.Text3, TextAnchor.MiddleRight, UIKit.Face.Bold));

        float yy = card.y + 40f * s;
        for (int i = 0; i < n; i++) {
            var r = BossBoard.Rows[i];
            // Each bar is the share of TotalDealt, and a zero total gives 0 as on the Qowm board.
            float part = BossBoard.TotalDealt > 0 ? r.dealt / BossBoard.TotalDealt : 0f;
            UIKit.Bar(new Rect(card.x + 10f * s, yy + 18f * s, w - 20f * s, 4f * s),
                      part, UIKit.A(Gold, 0.55f), Gold, -1f);
            bool you = r.user == RealmOnline.Me;
            // The first row gets a crown, and the others are numbered from "2. " upward.
            L.Label(new Rect(card.x + 10f * s, yy, w - 20f * s, 18f * s),
                    $"{(i == 0 ? "♛ " : (i + 1) + ". ")}{r.name}  <color=#{UIKit.Hex(UIKit.Text3)}>{Num.F(r.dealt)} · {part:P0}</color>",
                    St(11.5f, you ? GoldHi : UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            L.Label(new Rect(card.x, yy, w - 10f * s, 18f * s), Num.F(r.taken),
                    St(11.5f, UIKit.Text2, TextAnchor.MiddleRight, UIKit.Face.Bold));
            yy += 30f * s;
        }
    }

    // ============================================================
    // Invites and challenges, with a button rather than an accident.
    // ============================================================
    private void DrawPrompts() {
        float bw = 420f * s;
        float py = 118f * s;
        // The loop runs over a copy of Prompts, so the Remove calls inside it do not change the
        // collection being enumerated.
        foreach (var pr0 in RealmOnline.Prompts.ToArray()) {
            // Each prompt is a 420-unit card centred horizontally, starting 118 units from the
            // top.
            var card = Block(new Rect(Screen.width / 2f - bw / 2f, py, bw, 50f * s));
            UIKit.Panel(card, 1f, true);
            // Any kind other than "party" or "duel" is treated as a trade, for both the text and
            // the accept action.
            string what = pr0.kind == "party" ? $"<b>{pr0.name}</b> invites you to a party"
                        : pr0.kind == "duel"  ? $"<b>{pr0.name}</b> challenges you to a duel"
                                              : $"<b>{pr0.name}</b> wants to trade";
            L.Label(new Rect(card.x + 16f * s, card.y, bw - 200f * s, card.height), what,
                    St(13f, UIKit.Text));
            // Accepting dispatches on kind with the sender's id, then removes the prompt so it
            // disappears on the next pass.
            if (UIKit.GoldButton(new Rect(card.xMax - 176f * s, card.y + 10f * s, 84f * s, 30f * s),
                                 pr0.kind == "party" ? "Join" : pr0.kind == "duel" ? "Fight" : "Trade")) {
                if (pr0.kind == "party") RealmOnline.AcceptParty(pr0.from);
                else if (pr0.kind == "duel") Duels.Accept(pr0.from);
                else RealmOnline.AcceptTrade(pr0.from);
                RealmOnline.Prompts.Remove(pr0);
            }
            // "No" only removes the prompt from the local list; no accept method is called.
            if (UIKit.GhostButton(new Rect(card.xMax - 86f * s, card.y + 10f * s, 74f * s, 30f * s),
                                  "No", true))
                RealmOnline.Prompts.Remove(pr0);
            // 50 units of card plus an 8-unit gap between stacked prompts.
            py += 58f * s;
        }
    }

    // ============================================================
    // The equipment preview and the riddle of the hour.
    // ============================================================
    public static void OpenPreview(Item it, bool buying) {
        // Only sets the static state that DrawPreview reads; buying decides whether the window
        // offers Equip or points to the shop.
        previewItem = it; previewBuying = buying;
        RealmAudio.Play(Sfx.Click, 1f, 0.05f);
    }
    /// <summary>
    /// Clearing previewItem and hiding the stage together stops the preview from being drawn and
    /// stops the stage render.
    /// </summary>
    private static void ClosePreview() { previewItem = null; PreviewStage.Hide(); }

    private void DrawPreview(Hero hero) {
        // it is used without a null check, so this method relies on previewItem having been set by
        // OpenPreview.
        var it = previewItem;
        float w = 980f * s, h = 640f * s;
        var r = Window(w, h, "Equipment preview", out bool close,
                       "Nothing changes until you choose to equip it");
        // The close button and the Escape key both close the preview.
        if (close || (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Escape)) {
            ClosePreview(); return;
        }

        // The hero wearing the item, on a stage you can turn.
        var stage = PreviewStage.Show(hero.def.id,
            sl => sl == it.Slot ? it : hero.Equipped(sl));
        // The stage pane is 380 units wide and runs from 96 below the window top to 30 above its
        // bottom.
        var pane = new Rect(r.x + 30f * s, r.y + 96f * s, 380f * s, h - 126f * s);
        UIKit.Pill(pane, UIKit.Bg0, UIKit.A(Gold, 0.5f));
        // The render texture is inset 6 units on every side, and ScaleAndCrop fills the pane
        // without stretching.
        GUI.DrawTexture(new Rect(pane.x + 6f * s, pane.y + 6f * s, pane.width - 12f * s, pane.height - 12f * s),
                        stage.rt, ScaleMode.ScaleAndCrop);
        // A drag inside the pane turns the stage by 0.6 degrees-units per pixel in the opposite
        // direction of the mouse. Use() consumes the event so nothing else reacts to the drag.
        if (Event.current.type == EventType.MouseDrag && pane.Contains(Event.current.mousePosition)) {
            PreviewStage.Turn(-Event.current.delta.x * 0.6f);
            Event.current.Use();
        }
        L.Label(new Rect(pane.x, pane.yMax - 26f * s, pane.width, 18f * s), "Drag to turn",
                St(11f, UIKit.Text3, TextAnchor.MiddleCenter));

        // What it is, and what you wear in that slot
        var worn = hero.Equipped(it.Slot);
        // The info column starts 30 units right of the pane and ends 30 units inside the window's
        // right edge.
        float x = pane.xMax + 30f * s, cw = r.xMax - 30f * s - x;
        float yy = pane.y;
        L.Label(new Rect(x, yy, cw, 28f * s), it.name, St(19f, ItemColor(it), TextAnchor.MiddleLeft, UIKit.Face.DisplayBold));
        yy += 30f * s;
        L.Label(new Rect(x, yy, cw, 18f * s),
                $"{Item.RarityName(it.rarity)} {RealmIcons.TypeName(it).ToLower()}" +
                (it.TierName != null ? $"  ·  {it.TierName} tier" : ""), St(12.5f, UIKit.Text2));
        yy += 22f * s;
        // CanWear decides the colour of the requirement line and whether Equip is enabled; why
        // holds the reason shown when it fails.
        bool can = hero.CanWear(it, out var why);
        // A level requirement is listed only for tiered items with reqLevel above 0. The skill
        // name comes from Combat.Names indexed by the skill ReqSkill returns.
        string req = it.TierName != null && it.reqLevel > 0
            ? $"Needs {Combat.Names[(int)Combat.ReqSkill(it)]} {it.reqLevel}" : "No level requirement";
        // A bound item names the one school it is bound to, and an unbound one reads "Any school".
        string bind = it.bound ? $"{ClassDef.Get(it.bindClass).name} only" : "Any school";
        L.Label(new Rect(x, yy, cw, 18f * s), $"{bind}  ·  {req}", St(12.5f, can ? UIKit.Ok : UIKit.Danger, TextAnchor.MiddleLeft, UIKit.Face.Bold));
        yy += 20f * s;
        // The reason line appears only when the item can't be worn, and it pushes the rest down by
        // 20 units.
        if (!can) { L.Label(new Rect(x, yy, cw, 18f * s), why, St(12f, UIKit.Danger)); yy += 20f * s; }

        yy += 10f * s;
        SectionTitle(x, yy, cw, "Compared with what you wear", worn != null ? worn.name : "Empty slot");

        // Side by side. One column each, with the difference down the right.
        yy += 28f * s;
        // The three numeric columns start at 42%, 62% and 82% of the column width, right-aligned.
        float colG = x + cw * 0.42f, colC = x + cw * 0.62f, colD = x + cw * 0.82f;
        L.Label(new Rect(colG, yy, cw * 0.2f, 18f * s), "Wearing", St(11f, UIKit.Text3, TextAnchor.MiddleRight, UIKit.Face.Bold));
        L.Label(new Rect(colC, yy, cw * 0.2f, 18f * s), "This item", St(11f, UIKit.Text3, TextAnchor.MiddleRight, UIKit.Face.Bold));
        L.Label(new Rect(colD, yy, cw * 0.18f, 18f * s), "Change", St(11f, UIKit.Text3, TextAnchor.MiddleRight, UIKit.Face.Bold));
        yy += 22f * s;
        // An empty slot counts as 0 for every stat, and GearScore.Item is passed worn even when it
        // is null.
        var rows = new (string name, float a, float b)[] {
            ("Damage", worn != null ? worn.damage : 0, it.damage),
            ("Accuracy", worn != null ? worn.accuracy : 0, it.accuracy),
            ("Guard", worn != null ? worn.armor : 0, it.armor),
            ("Life", worn != null ? worn.bonusHp : 0, it.bonusHp),
            ("Mana", worn != null ? worn.bonusMana : 0, it.bonusMana),
            ("Item Score", GearScore.Item(worn, hero.def.id), GearScore.Item(it, hero.def.id)),
        };
        foreach (var (name, a, b) in rows) {
            // A stat that is zero or less on both items is skipped, so a row such as Mana is left
            // out when neither item has it.
            if (a <= 0 && b <= 0) continue;
            float d = b - a;
            L.Label(new Rect(x, yy, cw * 0.4f, 22f * s), name, St(13f, name == "Item Score" ? GoldHi : UIKit.Text2, TextAnchor.MiddleLeft, name == "Item Score" ? UIKit.Face.Bold : UIKit.Face.Body));
            L.Label(new Rect(colG, yy, cw * 0.2f, 22f * s), $"{a:0}", St(13f, UIKit.Text2, TextAnchor.MiddleRight));
            L.Label(new Rect(colC, yy, cw * 0.2f, 22f * s), $"{b:0}", St(13f, UIKit.Text, TextAnchor.MiddleRight, UIKit.Face.Bold));
            // A change under 0.5 in size shows a dash, otherwise a signed whole number. For a = 12
            // and b = 15.4, d = 3.4 shows "+3" in green; for d = -0.3 it shows "—".
            L.Label(new Rect(colD, yy, cw * 0.18f, 22f * s),
                    Mathf.Abs(d) < 0.5f ? "—" : d > 0 ? $"+{d:0}" : $"{d:0}", St(13f, Mathf.Abs(d) < 0.5f ? UIKit.Text3 : d > 0 ? UIKit.Ok : UIKit.Danger, TextAnchor.MiddleRight, UIKit.Face.Bold));
            UIKit.HLine(x, yy + 24f * s, cw, UIKit.Line);
            yy += 28f * s;
        }

        yy += 8f * s;
        // If the item can't be worn, after equals total, so the score card reads "no change".
        int total = GearScore.Total(hero), after = can ? GearScore.With(hero, it) : total;
        var sc = new Rect(x, yy, cw, 58f * s);
        // The card is drawn as selected only when equipping would raise the total.
        UIKit.Card(sc, selected: after > total);
        L.Label(new Rect(sc.x + 16f * s, sc.y + 8f * s, cw, 18f * s), UIKit.Caps("Gear Score", false),
                St(10.5f, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold));
        L.Label(new Rect(sc.x + 16f * s, sc.y + 26f * s, cw - 32f * s, 26f * s),
                $"{total:N0}  →  {after:N0}", St(19f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.DisplayBold));
        int dd = after - total;
        // Uses the same rect as the totals label but right-aligned, so the difference sits on the
        // same line.
        L.Label(new Rect(sc.x + 16f * s, sc.y + 26f * s, cw - 32f * s, 26f * s),
                dd == 0 ? "no change" : dd > 0 ? $"+{dd:N0}" : $"{dd:N0}",
                St(15f, dd > 0 ? UIKit.Ok : dd < 0 ? UIKit.Danger : UIKit.Text3, TextAnchor.MiddleRight, UIKit.Face.Bold));
        yy = sc.yMax + 10f * s;
        L.Label(new Rect(x, yy, cw, 18f * s), "Set bonuses: none in the Realm yet.",
                St(11.5f, UIKit.Text3));

        // Buy or equip, and say why if it can't be either
        var go = new Rect(r.xMax - 30f * s - 180f * s, r.yMax - 66f * s, 180f * s, 42f * s);
        // haveIt checks whether this exact item is in the hero's bag.
        bool haveIt = hero.bag.Contains(it);
        // Equip is offered only outside buying mode and only for an owned item, and it is disabled
        // when CanWear failed. After equipping, the method returns at once because the preview is
        // closed.
        if (!previewBuying && haveIt) {
            if (UIKit.GoldButton(go, "Equip", can)) { hero.Equip(it); ClosePreview(); return; }
        } else {
            // In buying mode the hint points to the shop window. Outside it, an item not in the
            // bag gets an empty label and no Equip button.
            L.Label(new Rect(x, r.yMax - 92f * s, cw, 18f * s),
                    previewBuying ? "Buy it from the shop window to wear it." : "",
                    St(12f, UIKit.Text3));
        }
        if (UIKit.GhostButton(new Rect(go.x - 150f * s, go.y, 136f * s, 42f * s), "Close", true)) ClosePreview();
    }

    /// <summary>
    /// Sets showRiddle, asks Riddle for the current question, and plays a click.
    /// </summary>
    public static void OpenRiddle() { showRiddle = true; Riddle.Ask(); RealmAudio.Play(Sfx.Click, 1f, 0.05f); }

    private void DrawRiddle(Hero hero) {
        float w = 640f * s, h = 470f * s;
        var r = Window(w, h, "The riddle of the hour", out bool close,
                       "From Bu Rashid of the Al Ain majlis  ·  the first three to answer win gold");
        // Closing also clears SearchTyping, which would otherwise stay set from the answer field's
        // focus.
        if (close) { showRiddle = false; SearchTyping = false; return; }
        float x = r.x + 30f * s, cw = w - 60f * s, y = r.y + 100f * s;

        // Offline players get a sign-in message and nothing else.
        if (!RealmOnline.Live) {
            L.Label(new Rect(x, y, cw, 40f * s), "Sign in online to see the riddle and answer it.",
                    St(14f, UIKit.Text2, TextAnchor.UpperLeft, wrap: true));
            return;
        }
        // Question stays null until the answer to the ask arrives, and a waiting line is shown
        // until then.
        if (Riddle.Question == null) {
            L.Label(new Rect(x, y, cw, 24f * s), "Asking Bu Rashid...", St(14f, UIKit.Text3));
            return;
        }
        // The riddle itself, big, then the answer box under it.
        var qs = St(19f, UIKit.Text, TextAnchor.UpperLeft, UIKit.Face.Display, wrap: true);
        // The quoted question is measured at full width, so a wrapped question pushes everything
        // under it down.
        float qh = qs.CalcHeight(new GUIContent("“" + Riddle.Question + "”"), cw);
        L.Label(new Rect(x, y, cw, qh), "“" + Riddle.Question + "”", qs);
        y += qh + 18f * s;
        // Seconds split into hours and minutes: 5430 s gives 1h and 1830 s left over, so the line
        // reads "1h 30m".
        float left = Riddle.SecondsLeft;
        L.Label(new Rect(x, y, cw, 20f * s),
                $"{(int)(left / 3600f)}h {(int)(left % 3600 / 60f)}m until the next riddle" +
                $"  ·  prizes {Riddle.Prizes[0]:N0} · {Riddle.Prizes[1]:N0} · {Riddle.Prizes[2]:N0} gold",
                St(12f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Bold));
        y += 34f * s;

        if (!Riddle.Solved) {
            // The control name lets the focus check below tell when this field has keyboard focus.
            GUI.SetNextControlName("riddle");
            // Input is capped at 60 characters, and the null background removes the default field
            // texture so the gold outline drawn next frames it instead.
            riddleGuess = GUI.TextField(new Rect(x, y, cw - 160f * s, 40f * s), riddleGuess ?? "", 60,
                                        new GUIStyle(St(15f, UIKit.Text)) { normal = { background = null } });
            UIKit.Outline(new Rect(x, y, cw - 160f * s, 40f * s), UIKit.A(Gold, 0.5f));
            // SearchTyping is true while the answer field has focus.
            SearchTyping = GUI.GetNameOfFocusedControl() == "riddle";
            // Return or keypad Enter submits, but only while the field is focused.
            bool enter = Event.current.type == EventType.KeyDown &&
                         (Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter) && SearchTyping;
            // The Answer button is disabled for a blank or whitespace-only guess.
            if (UIKit.GoldButton(new Rect(x + cw - 150f * s, y, 150f * s, 40f * s), "Answer",
                                 riddleGuess.Trim().Length > 0) || enter) {
                // The guess is sent and the field cleared. An Enter event is consumed so nothing
                // else reacts to the same key.
                Riddle.Answer(riddleGuess);
                riddleGuess = "";
                if (enter) Event.current.Use();
            }
        } else {
            L.Label(new Rect(x, y, cw, 40f * s), "You've solved this one. Come back for the next.",
                    St(15f, UIKit.Ok, TextAnchor.MiddleLeft, UIKit.Face.Bold));
        }

        y += 52f * s;
        // The note line appears only when Riddle.Note has text.
        if (!string.IsNullOrEmpty(Riddle.Note)) {
            L.Label(new Rect(x, y, cw, 22f * s), Riddle.Note, St(13f, GoldHi, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            y += 30f * s;
        }
        L.Label(new Rect(x, y, cw, 18f * s), UIKit.Caps("Solved so far", false),
                St(11f, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold));
        y += 24f * s;
        // With no winners, a placeholder invites the first answer.
        if (Riddle.Winners.Count == 0)
            L.Label(new Rect(x, y, cw, 22f * s), "Nobody yet. Be the first.",
                    St(13f, UIKit.Text3));
        // Winners are listed 24 units apart, and the first three get their prize from
        // Riddle.Prizes.
        for (int i = 0; i < Riddle.Winners.Count; i++)
            L.Label(new Rect(x, y + i * 24 * s, cw, 22f * s),
                    $"{i + 1}.  {Riddle.Winners[i]}" + (i < 3 ? $"   <color=#{UIKit.Hex(UIKit.Text3)}>+{Riddle.Prizes[i]:N0} gold</color>" : ""),
                    St(13.5f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold));
    }

    // ============================================================
    // The royal palace: wardrobe, the season pass, and the souq.
    // ============================================================
    public static void OpenRoyal(int tab) {
        // Opening picks the tab and resets seasonPage to -1.
        showRoyal = true; royalTab = tab; seasonPage = -1;
        RealmAudio.Play(Sfx.Click, 1f, 0.05f);
    }
    /// <summary>
    /// Closing hides the stage too, since the wardrobe tab may have been showing it.
    /// </summary>
    public static void CloseRoyal() { showRoyal = false; PreviewStage.Hide(); }

    private void DrawRoyal(Hero hero) {
        float w = 1120f * s, h = 680f * s;
        // The title and subtitle are chosen by royalTab: 0 is the wardrobe, 1 the season pass, and
        // anything else the souq.
        string title = royalTab == 0 ? "Wardrobe" : royalTab == 1 ? "Season 1: Khalidiyah Nights" : "Royal Souq";
        string sub = royalTab == 0 ? "Cosmetics are just for showing off: they change your look, never your stats"
                   : royalTab == 1 ? "Every XP you earn fills the pass  ·  30 tiers  ·  ends 31 Dec 2026"
                   : "Premium looks and the Season Pass  ·  cosmetic or convenience only, never stronger in a fight";
        var r = Window(w, h, title, out bool close, sub);
        if (close) { CloseRoyal(); return; }

        // Segmented tabs
        royalTab = UIKit.Segmented(new Rect(r.xMax - 470f * s, r.y + 20f * s, 390f * s, 32f * s),
                                   new[] { "Wardrobe", "Season Pass", "Royal Souq" }, royalTab);

        // The body is inset 30 units on the sides, with 100 units at the top to leave room for the
        // title and tabs.
        var body = new Rect(r.x + 30f * s, r.y + 100f * s, w - 60f * s, h - 126f * s);
        // On the wardrobe tab the hero is shown on a turnable stage next to the list.
        if (royalTab == 0) {
            // The list on the left, and the hero on a stage you can turn on
            // the right, so a cosmetic is never a guess.
            var stageBox = new Rect(body.xMax - 300f * s, body.y, 300f * s, body.height);
            UIKit.Panel(stageBox);
            var st = PreviewStage.ShowWardrobe(hero);
            // ShowWardrobe may return null or a stage without a texture, and then only the empty
            // panel and the hint are drawn.
            if (st != null && st.rt != null)
                GUI.DrawTexture(new Rect(stageBox.x + 6f * s, stageBox.y + 6f * s, stageBox.width - 12f * s, stageBox.height - 44f * s),
                                st.rt, ScaleMode.ScaleAndCrop);
            L.Label(new Rect(stageBox.x, stageBox.yMax - 34f * s, stageBox.width, 24f * s),
                    "Drag to turn", St(11.5f, UIKit.Text3, TextAnchor.MiddleCenter));
            // Dragging inside the stage box turns it the same way as in the equipment preview, and
            // the event is consumed.
            if (Event.current.type == EventType.MouseDrag && stageBox.Contains(Event.current.mousePosition)) {
                PreviewStage.Turn(-Event.current.delta.x * 0.6f); Event.current.Use();
            }
            // The list is 316 units narrower than the body: 300 for the stage and 16 for the gap.
            DrawWardrobe(hero, new Rect(body.x, body.y, body.width - 316f * s, body.height));
            return;
        }
        // Any other tab hides the stage so it isn't left rendering off-screen.
        PreviewStage.Hide();
        if (royalTab == 1) DrawSeason(hero, body);
        else               DrawSouq(hero, body);
    }
}
}
