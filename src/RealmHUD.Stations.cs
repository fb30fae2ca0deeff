/*
 * Draws the town-station windows with Unity's immediate-mode GUI: crafting benches, furnace,
 * anvil, Grand Exchange and the quest board. Each Draw method runs on every GUI pass and lays rows
 * out by advancing a running y offset, with every size multiplied by the scale factor s. A click
 * acts at once by calling into Skills, Gathering, Smithing, Commerce or QuestLog. If the window's
 * close control is used, CloseTown is called and the method returns before drawing anything else.
 * Scroll positions, the selected anvil tier, the exchange tab and the quest selection and sort
 * order are kept in members, so they persist between frames.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Realm
{
    public partial class RealmHUD : MonoBehaviour
    {
        /// <summary>
        /// Lists every crafted material of the current station's skill in a scroll view. Recipes
        /// above the player's level still appear, greyed out, showing only the level they need.
        /// </summary>
        void DrawCraft(Hero hero)
        {
            // townStation is tested with Unity's object truth check, so a destroyed station also
            // closes the window before its Skill is read.
            if (!townStation) { CloseTown(); return; }
            var skill = townStation.Skill;
            // Any skill other than Artisanry or Kindling gets the bowyer title.
            string title = skill == SkillId.Artisanry ? "Loom and jeweller's bench" : skill == SkillId.Kindling ? "The braziers" : "Bowyer's bench";
            // The height is capped at 86% of the screen, so on short screens the list scrolls
            // rather than overflowing.
            float W = 800 * s, H = Mathf.Min(620 * s, Screen.height * 0.86f);
            var card = Window(W, H, title, out bool closed, $"{Skills.Names[(int)skill]} level {Skills.Level(skill)}  ·  \"Make all\" keeps going until you run out or move");
            if (closed) { CloseTown(); return; }
            float x = card.x + 30 * s, cw = W - 60 * s, y = card.y + 100 * s;
            var recipes = new List<MaterialDef>();
            foreach (var m in Skills.Materials) if (m.skill == skill && m.Crafted) recipes.Add(m);
            var viewR = new Rect(x, y, cw, card.yMax - y - 20 * s);
            float rowH = 92 * s, innerW = cw - 18 * s;
            // Content height is one rowH per recipe: five recipes at s = 1 give 460 px. Each row
            // is 82 px tall, which leaves a 10 px gap.
            craftScroll = GUI.BeginScrollView(viewR, craftScroll, new Rect(0, 0, innerW, recipes.Count * rowH));
            float ry = 0;
            foreach (var m in recipes)
            {
                // eligible only compares levels and controls the text and greying. can comes from
                // CanCook and decides whether the buttons are enabled.
                bool eligible = Skills.Level(skill) >= m.level;
                bool can = Skills.CanCook(m);
                var row = new Rect(0, ry, innerW, 82 * s);
                // Rows highlight on hover only when they can be made right now.
                UIKit.Card(row, false, can && row.Contains(Event.current.mousePosition));
                MaterialIcon(new Rect(row.x + 14 * s, row.y + 15 * s, 52 * s, 52 * s), m, !eligible);
                L.Label(new Rect(row.x + 80 * s, row.y + 12 * s, 300 * s, 22 * s), m.name, St(15, eligible ? UIKit.Text : UIKit.Text2, anchor: TextAnchor.MiddleLeft, f: UIKit.Face.Bold));
                // Eligible rows list the ingredient names joined with " + ", plus xp and
                // description. Ineligible rows show just the required level.
                string need = eligible
                    ? $"Needs {string.Join(" + ", m.needs.Select(n => Skills.Get(n).name).ToList())}  ·  {m.xp} xp  ·  {m.desc}"
                    : $"Needs {Skills.Names[(int)skill]} level {m.level}";
                L.Label(new Rect(row.x + 80 * s, row.y + 36 * s, innerW - 330 * s, 36 * s), need, St(11.5f, UIKit.Text3, wrap: true));
                if (UIKit.GhostButton(new Rect(row.xMax - 236 * s, row.y + 22 * s, 100 * s, 38 * s), "Make 1", can)) Gathering.Cook(m);
                // "Make all" asks Gathering.Cook for a count of 999, used as a run that stops
                // early as the subtitle describes.
                if (UIKit.GoldButton(new Rect(row.xMax - 124 * s, row.y + 22 * s, 110 * s, 38 * s), "Make all", can)) Gathering.Cook(m, 999);
                ry += rowH;
            }
            GUI.EndScrollView();
        }

        /// <summary>
        /// Stacks one row per crafted Smithing material straight into the window at 92 px steps,
        /// without a scroll view.
        /// </summary>
        void DrawFurnace(Hero hero)
        {
            float W = 760 * s, H = 520 * s;
            var card = Window(W, H, "Furnace", out bool closed, $"Forging level {Skills.Level(SkillId.Smithing)}  ·  \"Smelt all\" keeps going until your ore runs out");
            if (closed) { CloseTown(); return; }
            float x = card.x + 30 * s, cw = W - 60 * s, y = card.y + 104 * s;
            foreach (var m in Skills.Materials)
            {
                // Only crafted Smithing materials are listed here; the anvil window handles gear
                // instead.
                if (m.skill != SkillId.Smithing || !m.Crafted) continue;
                bool eligible = Skills.Level(SkillId.Smithing) >= m.level;
                bool can = Skills.CanCook(m);
                var row = new Rect(x, y, cw, 82 * s);
                UIKit.Card(row, false, can && row.Contains(Event.current.mousePosition));
                MaterialIcon(new Rect(row.x + 14 * s, row.y + 15 * s, 52 * s, 52 * s), m, !eligible);
                L.Label(new Rect(row.x + 80 * s, row.y + 12 * s, 300 * s, 22 * s), m.name, St(15, eligible ? UIKit.Text : UIKit.Text2, anchor: TextAnchor.MiddleLeft, f: UIKit.Face.Bold));
                // Treats the first entry of needs as the ore, so every crafted Smithing material
                // must list at least one need.
                string ore = Skills.Get(m.needs[0]).name;
                // Eligible rows show how many of that ore the player holds. Otherwise the row
                // shows the Forging level required.
                L.Label(new Rect(row.x + 80 * s, row.y + 36 * s, 380 * s, 36 * s), eligible ? $"1 {ore.ToLowerInvariant()} each  ·  you have {Skills.Count(m.needs[0])}" : $"Needs Forging {m.level}", St(11.5f, UIKit.Text3, wrap: true));
                if (UIKit.GhostButton(new Rect(row.xMax - 236 * s, row.y + 22 * s, 100 * s, 38 * s), "Smelt 1", can)) Gathering.Cook(m);
                // As at the benches, the bulk button passes 999 as the count.
                if (UIKit.GoldButton(new Rect(row.xMax - 124 * s, row.y + 22 * s, 110 * s, 38 * s), "Smelt all", can)) Gathering.Cook(m, 999);
                y += 92 * s;
            }
        }

        // ---------------- Anvil ----------------
        void DrawAnvil(Hero hero)
        {
            // Shows one tier of gear at a time. A segmented tier picker sits on top, with a row
            // below it for each gear slot the hero's school can wear.
            float W = 960 * s, H = 600 * s;
            var card = Window(W, H, "Anvil", out bool closed, $"Forging level {Skills.Level(SkillId.Smithing)}  ·  forge {hero.def.name} gear from bars; weapons need a log for the handle");
            if (closed) { CloseTown(); return; }
            float x = card.x + 30 * s, cw = W - 60 * s, y = card.y + 100 * s;
            var tierNames = new string[Smithing.Recipes.Length];
            // One tab label per smithing recipe, taken from the combat tier that the recipe
            // produces.
            for (int i = 0; i < tierNames.Length; i++) tierNames[i] = Combat.Tiers[Smithing.Recipes[i].tier].name;
            // The stored index is clamped before use, so an out-of-range value cannot index past
            // Recipes. For example, 7 with five recipes becomes 4.
            anvilRecipe = UIKit.Segmented(new Rect(x, y, cw, 36 * s), tierNames, Mathf.Clamp(anvilRecipe, 0, tierNames.Length - 1));
            var recipe = Smithing.Recipes[anvilRecipe];
            var tier = Combat.Tiers[recipe.tier];
            y += 50 * s;
            // Turns red when Forging is below the recipe level. It also states the accuracy skill
            // and Guard level needed to wear the tier.
            L.Label(new Rect(x, y, cw, 20 * s), $"{tier.name}: needs Forging {recipe.level} to forge  ·  {Combat.Names[(int)Combat.AccuracySkill(hero.def.id)]} / Guard {tier.lvl} to wear", St(12.5f, Skills.Level(SkillId.Smithing) >= recipe.level ? UIKit.Text2 : UIKit.Danger, anchor: TextAnchor.MiddleLeft, f: UIKit.Face.Bold));
            y += 30 * s;
            var slots = new System.Collections.Generic.List<GearSlot> { GearSlot.Weapon, GearSlot.Head, GearSlot.Body, GearSlot.Legs };
            // Only schools with a shield get an Offhand row, which makes five rows instead of
            // four.
            if (Combat.HasShield(hero.def.id)) slots.Add(GearSlot.Offhand);
            foreach (var slot in slots)
            {
                var row = new Rect(x, y, cw, 70 * s);
                // CanForge reports the reason for a refusal in why. That reason is shown only
                // while the disabled row is hovered.
                bool can = Smithing.CanForge(hero, recipe, slot, out string why);
                UIKit.Card(row, false, can && row.Contains(Event.current.mousePosition));
                // Builds a Common-rarity item of this tier and slot purely to show its icon, name
                // and stats in the row.
                var made = Combat.Create(recipe.tier, slot, Rarity.Common, hero.def.id);
                var icon = new Rect(row.x + 12 * s, row.y + 10 * s, 50 * s, 50 * s);
                ItemTile(icon, made, hero);
                L.Label(new Rect(icon.xMax + 14 * s, row.y + 10 * s, 330 * s, 22 * s), made.name, St(14.5f, UIKit.Text, anchor: TextAnchor.MiddleLeft, f: UIKit.Face.Bold));
                L.Label(new Rect(icon.xMax + 14 * s, row.y + 34 * s, 330 * s, 18 * s), slot == GearSlot.Weapon ? $"~{Num.F(made.damage)} damage  ·  +{made.accuracy:0} accuracy" : $"~{made.armor:0} defence  ·  +{made.accuracy:0} accuracy", St(11.5f, UIKit.Text3, anchor: TextAnchor.MiddleLeft));
                var costs = new System.Collections.Generic.List<string>();
                // Each cost line shows the amount needed and the amount held. The held amount is
                // green when there is enough and red otherwise.
                foreach (var (mat, n) in Smithing.Cost(recipe, slot))
                    costs.Add($"{n} {Skills.Get(mat).name.ToLowerInvariant()} <color=#{UIKit.Hex(Skills.Count(mat) >= n ? UIKit.Ok : UIKit.Danger)}>({Skills.Count(mat)})</color>");
                L.Label(new Rect(row.x + 440 * s, row.y + 10 * s, 330 * s, 50 * s), string.Join("\n", costs), St(12, UIKit.Text2, wrap: true));
                if (UIKit.GoldButton(new Rect(row.xMax - 124 * s, row.y + 16 * s, 110 * s, 38 * s), "Forge", can))
                    Smithing.Forge(hero, recipe, slot, townStation ? townStation.Position : hero.transform.position);
                if (!can && why != null && row.Contains(Event.current.mousePosition))
                    L.Label(new Rect(row.xMax - 300 * s, row.yMax - 16 * s, 290 * s, 14 * s), why, St(10.5f, UIKit.Danger, anchor: TextAnchor.MiddleRight, f: UIKit.Face.Body));
                y += 78 * s;
            }
        }

        // ---------------- Exchange ----------------
        void DrawExchange(Hero hero)
        {
            // The commodities tab is narrower and taller, up to 560 px but kept 120 px short of
            // the screen height. The arms tab is 1080 wide and 500 tall.
            float W = (exchangeTab == 1 ? 960 : 1080) * s, H = 500 * s;
            if (exchangeTab == 1) H = Mathf.Min(560 * s, Screen.height - 120 * s);
            SearchTyping = false;
            var card = Window(W, H, "Grand Exchange", out bool closed, $"Rare and legendary arms of the Realm  ·  the best price in KLD for your finds");
            if (closed) { CloseTown(); return; }
            GoldBadge(new Rect(card.xMax - 230 * s, card.y + 22 * s, 150 * s, 32 * s), hero.gold);
            exchangeTab = UIKit.Segmented(new Rect(card.xMax - 610 * s, card.y + 18 * s, 360 * s, 32 * s), new[] { "Arms and armour", "Commodities market" }, exchangeTab);
            // The market tab is drawn entirely by DrawMarket. Returning here skips both arms
            // grids.
            if (exchangeTab == 1) { DrawMarket(hero, card, W, H); return; }
            // Hover state is collected from both grids, with a hovered bag item taking precedence.
            // A single tooltip is then drawn at the end, on top of everything else.
            Item hoverItem = null; Rect hoverRect = default; string hoverNote = null;
            float x = card.x + 30 * s, y = card.y + 104 * s;
            var listR = new Rect(x, y, 600 * s, 0);
            SectionTitle(listR.x, listR.y, listR.width, "Listings", $"for the {hero.def.name} school  ·  refreshed each level");
            var stock = Commerce.Stock("exchange", hero);
            // Grid returns the item clicked this frame, or null. Listings show eight per row
            // across four rows, each labelled with its buy price.
            var bought = Grid(new Rect(listR.x, listR.y + 28 * s, listR.width, 0), stock, 8, 4, hero, ref hoverItem, ref hoverRect, it => Commerce.BuyPrice(it).ToString("N0"));
            if (hoverItem != null) hoverNote = $"Click to buy for {Commerce.BuyPrice(hoverItem):N0} gold";
            if (bought != null) Commerce.Buy(hero, "exchange", bought);
            // An empty stock list still draws the empty grid, with this notice placed over it.
            if (stock.Count == 0) L.Label(new Rect(listR.x, listR.y + 60 * s, listR.width, 24 * s), "Sold out. Level up and new listings will arrive.", St(13, UIKit.Text3, anchor: TextAnchor.MiddleLeft));
            var sellR = new Rect(card.x + 670 * s, y, W - 700 * s, 0);
            UIKit.VLine(sellR.x - 20 * s, sellR.y, H - 130 * s, UIKit.Line);
            SectionTitle(sellR.x, sellR.y, sellR.width, "Sell to the Exchange", "+50% over the stalls");
            Item h2 = null; Rect hr2 = default;
            // The sell side shows the hero's bag, BagSize slots laid out five per row. Prices
            // appear only in the hover note.
            var sold = Grid(new Rect(sellR.x, sellR.y + 28 * s, sellR.width, 0), hero.bag, Hero.BagSize, 5, hero, ref h2, ref hr2);
            if (h2 != null) { hoverItem = h2; hoverRect = hr2; hoverNote = $"Click to sell for {Commerce.ExchangeSellPrice(h2):N0} gold"; }
            if (sold != null) Commerce.SellToExchange(hero, sold);
            // Drawn last so the tooltip sits above both grids.
            HoverTip(hero, hoverItem, hoverRect, hoverNote);
        }

        // ---------------- Quests ----------------
        void DrawQuests(Hero hero, string giver)
        {
            // An NPC who gives a story quest shows that quest's own window in place of the board.
            var board = townNpc ? StoryQuest.All.Find(q => q.giver == townNpc.displayName) : null;
            if (board != null) { DrawStoryQuest(board); return; }
            // A null giver means the general board. A giver id without an entry in Givers also
            // falls back to "Quest board".
            string who = giver != null && QuestLog.Givers.TryGetValue(giver, out var gw) ? gw : "Quest board";
            float W = 960 * s, H = 620 * s;
            var card = Window(W, H, who, out bool closed, giver != null ? (townNpc ? townNpc.title : "") : "Notices from every captain of the Watch");
            if (closed) { CloseTown(); return; }
            var all = new List<QuestDef>();
            // With no giver every quest is listed; otherwise only that giver's quests are.
            foreach (var q in QuestLog.All) if (giver == null || q.giver == giver) all.Add(q);
            // If nothing is selected, or the selection is not in this list, select the first quest
            // that is Ready or Available. If there is none, select the first quest, or null when
            // the list is empty. This uses list order before sorting.
            if (questSel == null || all.Find(q => q.id == questSel) == null)
            {
                questSel = all.Count > 0 ? all[0].id : null;
                foreach (var q in all) { var st2 = QuestLog.StateOf(q, hero.level); if (st2 == QuestState.Ready || st2 == QuestState.Available) { questSel = q.id; break; } }
            }
            var listR = new Rect(card.x + 30 * s, card.y + 104 * s, 330 * s, H - 130 * s);
            questSort = UIKit.Segmented(new Rect(listR.x, listR.y, listR.width, 28 * s), new[] { "Status", "Level", "Reward", "Kind" }, questSort);
            // Sort modes are minimum level ascending, gold descending, kind name ordinal, and by
            // default the order of the QuestState enum values.
            all.Sort((a, b) => {
                if (questSort == 1) return a.minLevel.CompareTo(b.minLevel);
                if (questSort == 2) return b.gold.CompareTo(a.gold);
                if (questSort == 3) return string.Compare(a.kind.ToString(), b.kind.ToString(), StringComparison.Ordinal);
                return QuestLog.StateOf(a, hero.level).CompareTo(QuestLog.StateOf(b, hero.level));
            });
            // The extra 18 px is unscaled and leaves room for the vertical scrollbar.
            var viewR = new Rect(listR.x, listR.y + 38 * s, listR.width + 18, listR.height - 38 * s);
            // The content rect starts at the view's own position, so rows are placed at viewR.y
            // onward rather than at zero.
            questScroll = GUI.BeginScrollView(viewR, questScroll, new Rect(viewR.x, viewR.y, listR.width, all.Count * 66 * s));
            float ry = viewR.y;
            foreach (var q in all)
            {
                var st = QuestLog.StateOf(q, hero.level);
                var row = new Rect(listR.x, ry, listR.width, 58 * s);
                bool selR = q.id == questSel, hovR = row.Contains(Event.current.mousePosition);
                UIKit.Card(row, selR, hovR);
                if (selR) UIKit.Fill(new Rect(row.x, row.y + 12 * s, 3 * s, row.height - 24 * s), Gold);
                // "?" marks quests ready to hand in and "!" marks new ones. Locked quests get a
                // padlock, and the rest get a diamond that is dimmed once done.
                string mark = st == QuestState.Ready ? "?" : st == QuestState.Available ? "!" : "";
                if (mark.Length > 0) L.Label(new Rect(row.x + 10 * s, row.y, 22 * s, row.height), mark, St(22, GoldHi, anchor: TextAnchor.MiddleCenter, f: UIKit.Face.DisplayBold));
                else if (st == QuestState.Locked) UIKit.DrawIcon(new Rect(row.x + 14 * s, row.y + 21 * s, 15 * s, 15 * s), "padlock", UIKit.Text3);
                else UIKit.Diamond(new Rect(row.x + 16 * s, row.y + 24 * s, 10 * s, 10 * s), st == QuestState.Done ? UIKit.Text3 : Gold);
                L.Label(new Rect(row.x + 40 * s, row.y + 8 * s, row.width - 50 * s, 22 * s), q.title, St(14, st == QuestState.Locked || st == QuestState.Done ? UIKit.Text3 : UIKit.Text, anchor: TextAnchor.MiddleLeft, f: UIKit.Face.Bold));
                L.Label(new Rect(row.x + 40 * s, row.y + 30 * s, row.width - 50 * s, 18 * s), StateLine(q, st), St(11.5f, UIKit.Text3, anchor: TextAnchor.MiddleLeft));
                // An invisible button covering the whole row makes the entire card clickable.
                if (GUI.Button(row, GUIContent.none, GUIStyle.none)) { questSel = q.id; RealmAudio.Play(Sfx.Click, 1, 0.05f); }
                ry += 66 * s;
            }
            GUI.EndScrollView();
            // questSel can be null when the list is empty, and then no detail pane is drawn.
            var sq = QuestLog.Get(questSel);
            if (sq == null) return;
            var state = QuestLog.StateOf(sq, hero.level);
            var p = QuestLog.Progress(sq.id);
            var detR = new Rect(card.x + 390 * s, card.y + 104 * s, W - 420 * s, H - 130 * s);
            UIKit.VLine(detR.x - 15 * s, detR.y, detR.height, UIKit.Line);
            float dx = detR.x + 10 * s, dw = detR.width - 10 * s, dy = detR.y;
            L.Label(new Rect(dx, dy, dw, 18 * s), UIKit.Caps(sq.kind == QuestKind.Boss ? "Boss hunt" : sq.kind == QuestKind.Visit ? "Journey" : sq.kind == QuestKind.Gather ? "Trade work" : "Bounty", false) + $"   <color=#{UIKit.Hex(UIKit.Text3)}>from {QuestLog.Givers[sq.giver]}</color>", St(11, Gold, anchor: TextAnchor.MiddleLeft, f: UIKit.Face.Bold));
            UIKit.Shadowed(new Rect(dx, dy + 20 * s, dw, 38 * s), sq.title, St(26, UIKit.Text, anchor: TextAnchor.MiddleLeft, f: UIKit.Face.DisplayBold));
            dy += 68 * s;
            var loreStyle = St(14, UIKit.Text2, wrap: true);
            // Measures the wrapped lore at the pane width so that everything below it starts just
            // under the last line.
            float loreH = loreStyle.CalcHeight(new GUIContent("“" + sq.lore + "”"), dw);
            L.Label(new Rect(dx, dy, dw, loreH), "“" + sq.lore + "”", loreStyle);
            dy += loreH + 22 * s;
            UIKit.HLine(dx, dy, dw, UIKit.Line);
            dy += 16 * s;
            L.Label(new Rect(dx, dy, dw, 18 * s), UIKit.Caps("Objective", false), St(11, Gold, anchor: TextAnchor.MiddleLeft, f: UIKit.Face.Bold));
            dy += 24 * s;
            L.Label(new Rect(dx, dy, dw, 22 * s), sq.objective, St(14, UIKit.Text, anchor: TextAnchor.MiddleLeft, f: UIKit.Face.Bold));
            // Shows a count and progress bar only for non-journey quests that are active or ready.
            // The count sits right-aligned on the objective's line.
            if (sq.kind != QuestKind.Visit && (state == QuestState.Active || state == QuestState.Ready))
            {
                L.Label(new Rect(dx, dy, dw, 22 * s), $"{Mathf.Min(p.count, sq.count)} / {sq.count}", St(13, GoldHi, anchor: TextAnchor.MiddleRight, f: UIKit.Face.Bold));
                // The fill is clamped to 0–1: 7 of 10 gives 0.7, and 14 of 10 still gives 1.
                UIKit.Bar(new Rect(dx, dy + 28 * s, dw, 8 * s), Mathf.Clamp01((float)p.count / sq.count), Gold, GoldHi);
                dy += 14 * s;
            }
            dy += 34 * s;
            int diff = Difficulty(sq);
            // The location hint depends on the quest kind. Kill and boss quests look up the
            // target's location, gather quests use the Where table for their material, and
            // journeys use their place. Any other case shows nothing.
            string where = sq.kind == QuestKind.Kill || sq.kind == QuestKind.Boss ? RealmGame.WhereIs(sq.target) : sq.kind == QuestKind.Gather && sq.material != null && Where.TryGetValue(sq.material, out var cw) ? cw : sq.kind == QuestKind.Visit ? sq.place : null;
            // Green means easy, amber medium and red hard. The medium label says a path puzzle is
            // needed to hand the quest in.
            L.Label(new Rect(dx, dy, dw, 20 * s), $"<color=#{UIKit.Hex(diff == 0 ? UIKit.Ok : diff == 1 ? new Color(1f, 0.8f, 0.4f) : UIKit.Danger)}>{(diff == 0 ? "Easy" : diff == 1 ? "Medium  ·  a path puzzle to hand in" : "Hard")}</color>   ·   recommended combat {Combat.ToCombat(sq.minLevel)}+" + (where != null ? "   ·   where: " + where : ""), St(12, UIKit.Text2, anchor: TextAnchor.MiddleLeft, f: UIKit.Face.Bold));
            dy += 30 * s;
            L.Label(new Rect(dx, dy, dw, 18 * s), UIKit.Caps("Reward", false), St(11, Gold, anchor: TextAnchor.MiddleLeft, f: UIKit.Face.Bold));
            dy += 26 * s;
            GoldBadge(new Rect(dx, dy, 140 * s, 24 * s), sq.gold);
            L.Label(new Rect(dx + 150 * s, dy, 160 * s, 24 * s), $"+{sq.xp:N0} xp", St(15, UIKit.Text, anchor: TextAnchor.MiddleLeft, f: UIKit.Face.Bold));
            if (sq.legendaryReward) L.Label(new Rect(dx + 270 * s, dy, dw - 270 * s, 24 * s), $"<color=#{UIKit.Hex(new Color(1f, 0.55f, 0.15f))}>+ a legendary for your school</color>", St(13.5f, UIKit.Text, anchor: TextAnchor.MiddleLeft, f: UIKit.Face.Bold));
            // The action button is pinned to the bottom of the detail pane.
            var btn = new Rect(dx, detR.yMax - 52 * s, dw, 50 * s);
            if (state == QuestState.Locked) UIKit.GhostButton(btn, $"Reach combat {Combat.ToCombat(sq.minLevel)} to take this quest", false, "padlock");
            else if (state == QuestState.Available) { if (UIKit.GoldButton(btn, "Accept quest")) QuestLog.Accept(sq.id); }
            else if (state == QuestState.Active) UIKit.GhostButton(btn, "In progress  ·  tracked on your HUD", false);
            else if (state == QuestState.Ready)
            {
                // A quest can be claimed only at the giver who offered it. Medium quests first
                // open PathPuzzle, passing TurnIn as the callback to run once it is solved.
                if (giver == sq.giver) { if (UIKit.GoldButton(btn, Difficulty(sq) == 1 ? "Solve the path  ·  then claim" : "Hand in  ·  claim reward")) { if (Difficulty(sq) == 1) PathPuzzle.Open(() => QuestLog.TurnIn(sq.id, hero)); else QuestLog.TurnIn(sq.id, hero); } }
                else UIKit.GhostButton(btn, $"Return to {QuestLog.Givers[sq.giver]} for your reward", false);
            }
            else if (state == QuestState.Done) UIKit.GhostButton(btn, "Completed", false);
        }

        /// <summary>
        /// Rates quest difficulty as 0 easy, 1 medium or 2 hard. A boss quest, or one with minLevel
        /// 12 or more, is hard. A quest with minLevel 3 and count 10 is easy, while minLevel 3 with
        /// count 12 is medium.
        /// </summary>
        static int Difficulty(QuestDef q)
        {
            if (q.kind == QuestKind.Boss || q.minLevel >= 12) return 2;
            if (q.minLevel < 4 && q.count < 12) return 0;
            return 1;
        }

        /// <summary>
        /// Builds the one-line status shown under each quest title in the list.
        /// </summary>
        static string StateLine(QuestDef q, QuestState st)
        {
            switch (st)
            {
                case QuestState.Locked: return $"Combat {Combat.ToCombat(q.minLevel)}";
                case QuestState.Available: return "New  ·  " + (q.kind == QuestKind.Boss ? "boss" : q.kind == QuestKind.Visit ? "journey" : q.kind == QuestKind.Gather ? "trade work" : "bounty");
                case QuestState.Active:
                    // The shown count is capped at the target, so 14 kills toward 12 reads "12 /
                    // 12".
                    if (q.kind != QuestKind.Visit) { var p = QuestLog.Progress(q.id); return $"In progress  ·  {Mathf.Min(p.count, q.count)} / {q.count}"; }
                    return "In progress";
                case QuestState.Ready: return "Complete  ·  hand in";
                default: return "Completed";
            }
        }
    }
}
