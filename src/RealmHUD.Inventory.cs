/*
 * Draws the hero's inventory window, item tiles, item tooltips, a right-click bag menu and the
 * world map, using Unity's immediate-mode GUI, so each method repaints from the current hero state
 * on every GUI pass. DrawInventory lays out the worn slots and the bag grid through ItemTile.
 * While drawing, it records the hovered item and any clicked item, then builds the tooltip with
 * ItemTip and acts on clicks only after everything is drawn. The fields bagMenu, bagMenuAt and
 * priceCheck carry the open right-click menu, its position and the last price sentence from one
 * pass to the next, and DrawBagMenu reads and clears them. DrawWorldMap projects world x/z
 * positions onto a panel and lists places through MapRow.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Realm {
    public partial class RealmHUD : MonoBehaviour {
        /// <summary>
        /// Draws one item cell in r: a glow for Rare and above, a border, then either a faint
        /// placeholder for an empty cell or the item's icon, tier badge, stat tag and padlock. hero
        /// may be null, which skips the class-specific icon and the wear check; a null emptyIcon
        /// leaves an empty cell blank.
        /// </summary>
        void ItemTile(Rect r, Item it, Hero hero, bool hover = false, string emptyIcon = null) {
            // Empty cells take the neutral Text3 colour, so only real items are tinted by rarity.
            Color col = it != null ? ItemColor(it) : UIKit.Text3;
            // Rares halo with the rarity's colour.
            if (it != null && it.rarity >= Rarity.Rare)
                UIKit.GlowRect(r, UIKit.A(col, 0.22f), 6f);
            // The border of a filled cell is the item colour at 55% alpha, rising to full on
            // hover; an empty cell gets the plain Line colour.
            UIKit.Pill(r, hover ? UIKit.Bg3 : UIKit.Bg2, it != null ? UIKit.A(col, hover ? 1f : 0.55f) : UIKit.Line);

            // The placeholder is centred in the middle 44% of the cell, because 0.28 + 0.44 + 0.28
            // = 1 on each axis.
            if (it == null) {
                if (emptyIcon != null)
                    UIKit.DrawIcon(new Rect(r.x + r.width * 0.28f, r.y + r.height * 0.28f, r.width * 0.44f, r.height * 0.44f),
                        emptyIcon, UIKit.A(UIKit.Text3, 0.5f));
                // Returning here lets every line below dereference it without a null check.
                return;
            }
            // A rarity-coloured underline 2 units tall, sitting 4 units above the bottom and inset
            // 6 units on each side.
            UIKit.Fill(new Rect(r.x + 6 * s, r.yMax - 4 * s, r.width - 12 * s, 2 * s), UIKit.A(col, 0.85f));

            // A matching icon wins over the generic pictogram.
            Texture ico = hero != null ? ItemIcons.Get(it, hero.def.id) : null;
            // The generic pictogram fills the middle 60% of the width and sits a little high. For
            // example, with r.width 74 the inset is 14.8, the icon is 44.4 wide, and its top is
            // 11.84 below r.y.
            float insetX = r.width * 0.2f;
            // A custom texture gets a larger box (84% of the cell, offset 8% across and 6% down),
            // and ScaleToFit keeps non-square art in proportion.
            if (ico != null) GUI.DrawTexture(new Rect(r.x + r.width * 0.08f, r.y + r.height * 0.06f,
                r.width * 0.84f, r.height * 0.84f), ico, ScaleMode.ScaleToFit, true);
            else UIKit.DrawIcon(new Rect(r.x + insetX, r.y + insetX * 0.8f, r.width - insetX * 2f, r.height - insetX * 2f),
                RealmIcons.ForItem(it), col);

            // One tier badge, as a small pill.
            if (it.TierName != null) {
                // A relic shows the word Relic in place of its tier name, but the badge colour
                // still comes from its tier.
                string tierWord = it.relic ? "Relic" : it.TierName;
                // The badge is as wide as the measured bold 9-point text plus 10 units of padding.
                float tw = St(9, UIKit.Text, TextAnchor.MiddleCenter, UIKit.Face.Bold).CalcSize(new GUIContent(tierWord)).x + 10 * s;
                Rect badge = new Rect(r.x + 5 * s, r.y + 5 * s, tw, 15 * s);
                // The clamp keeps the lookup inside Combat.Tiers, so a tier of -1 uses entry 0 and
                // a tier past the end uses the last entry.
                Color tc = Combat.Tiers[Mathf.Clamp(it.tier, 0, Combat.Tiers.Length - 1)].col;
                UIKit.Pill(badge, UIKit.A(UIKit.Bg0, 0.85f), UIKit.A(tc, 0.9f));
                // The badge text is the tier colour blended 35% toward white, so it stays readable
                // on the dark pill.
                L.Label(badge, tierWord, St(9, Color.Lerp(tc, Color.white, 0.35f), TextAnchor.MiddleCenter, UIKit.Face.Bold));
            }

            // Damage outranks defence, then life, then the item level.
            string tag = it.damage > 0 ? "+" + Num.F(it.damage) + " dmg"
                : it.armor > 0 ? $"+{it.armor:0} def"
                : it.bonusHp > 0 ? "+" + Num.F(it.bonusHp) + " life"
                : it.itemLevel.ToString();
            // The tag reads, for example, +12 dmg for a weapon, falls through to defence and life,
            // and shows only the bare item level when all three are zero.
            UIKit.Shadowed(new Rect(r.x + 7 * s, r.yMax - TagRange * s, r.width - 10 * s, 16 * s),
                tag, St(10, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold), true);

            // An item this hero can't wear shows a small padlock - you can still
            // look at it, your character just can't put it on.
            if (hero != null && !hero.CanWear(it, out string _))
                UIKit.DrawIcon(new Rect(r.xMax - TagRange * s, r.y + 6 * s, 15 * s, 15 * s), "padlock", UIKit.Danger);
        }

        // ---------------------------------------------------------------- tooltips

        /// <summary>An item's stats: name, level, score, then the real numbers
        /// compared against what it replaces.</summary>
        string ItemTip(Hero hero, Item it, string footer) {
            // Requires non-null hero and it. worn is whatever the hero has in this item's slot and
            // may be null; each stat line below then compares against 0.
            Item worn = hero.Equipped(it.Slot);
            var lines = new List<string>();

            // Quality colours the name.
            lines.Add($"<size={Mathf.RoundToInt(15 * s)}><color=#{UIKit.Hex(ItemColor(it))}><b>{it.name}</b></color></size>");
            // A grey subtitle line gives the rarity name, the lower-cased type name and the item
            // level.
            lines.Add($"<color=#{UIKit.Hex(UIKit.Text2)}>{Item.RarityName(it.rarity)} {RealmIcons.TypeName(it).ToLower()}  ·  item level {it.itemLevel}</color>");
            // Bound items say whether this hero's class may use them: accent colour when CanEquip
            // passes for hero.def.id, danger colour with a warning when it fails.
            if (it.bound) {
                bool ok = it.CanEquip(hero.def.id);
                lines.Add(ok
                    ? "<color=#" + UIKit.Hex(UIKit.Accent2) + ">Bound to the " + ClassDef.Get(it.bindClass).name + " school</color>"
                    : "<color=#" + UIKit.Hex(UIKit.Danger) + ">" + ClassDef.Get(it.bindClass).name + " only  ·  you cannot wear this</color>");
            }
            // An empty entry becomes a blank line between the header and the stats once the list
            // is joined.
            lines.Add("");

            // Each stat line appears only when the item has that stat, and it appends Diff of the
            // item's value against the worn item's same stat, or 0 when nothing is worn.
            if (it.damage > 0) lines.Add($"+{Num.F(it.damage)} damage{Diff(it.damage, worn != null ? worn.damage : 0, 100f)}");
            if (it.armor > 0) lines.Add($"+{it.armor:0} defence{Diff(it.armor, worn != null ? worn.armor : 0, 1f)}");
            if (it.accuracy > 0) lines.Add($"+{it.accuracy:0} accuracy{Diff(it.accuracy, worn != null ? worn.accuracy : 0, 1f)}");
            // The requirement line appears only for tiered items with a positive reqLevel. It
            // turns red when the hero's level in the required skill is lower; for example,
            // reqLevel 20 against skill level 15 is shown in Danger.
            if (it.TierName != null && it.reqLevel > 0) {
                CombatSkill skill = Combat.ReqSkill(it);
                bool met = Combat.Level(skill) >= it.reqLevel;
                lines.Add($"<color=#{UIKit.Hex(met ? UIKit.Text3 : UIKit.Danger)}>{it.TierName} tier  ·  needs {Combat.Names[(int)skill]} {it.reqLevel}</color>");
            }
            if (it.bonusHp > 0) lines.Add($"+{Num.F(it.bonusHp)} life{Diff(it.bonusHp, worn != null ? worn.bonusHp : 0, 100f)}");
            // Item Score is the item's own; Gear Score is the hero's total with it worn.
            int score = GearScore.Item(it, hero.def.id);
            // Score lines appear only when the item scores above zero for this hero's class.
            if (score > 0) {
                // When the hovered item is the worn one, the comparison and the before-and-after
                // Gear Score are left out, and after simply equals before.
                bool self = worn == it;
                // before is the hero's current Gear Score total; after comes from GearScore.With
                // for the same hero wearing this item.
                int before = GearScore.Total(hero), after = self ? before : GearScore.With(hero, it);
                lines.Add($"<color=#{UIKit.Hex(GoldHi)}>Item Score {score:N0}</color>{(self ? "" : Diff(score, GearScore.Item(worn, hero.def.id), 1f))}"
                    + (self ? "" : $"   <color=#{UIKit.Hex(UIKit.Text3)}>Gear Score {before:N0} → {after:N0}</color>"));
            } else if (it.bound && !it.CanEquip(hero.def.id)) {
                // Scores zero for your school; say why.
                lines.Add($"<color=#{UIKit.Hex(UIKit.Text3)}>Item Score 0 for your school</color>");
            }
            // The mana line is added after the score lines, so the tooltip shows it below them.
            if (it.bonusMana > 0) lines.Add($"+{Num.F(it.bonusMana)} mana{Diff(it.bonusMana, worn != null ? worn.bonusMana : 0, 100f)}");
            // The caller's footer, such as the click hint, is set off by a blank line and greyed.
            if (footer != null) { lines.Add(""); lines.Add($"<color=#{UIKit.Hex(UIKit.Text3)}>{footer}</color>"); }

            // The lines are joined with newlines into one rich-text string, which is what the
            // size, colour and bold tags above rely on.
            return string.Join("\n", lines);
        }

        /// <summary>What an item sells for: its score scaled by rarity.</summary>
        static int SellPrice(Item it) => Mathf.RoundToInt(it.Score * (1 + (int)it.rarity)) + 1;

        /// <summary>
        /// Each pass lays out the worn slots, stat rows, bag grid, snack row, price card and
        /// tooltip, then applies at most one deferred unequip and one equip.
        /// </summary>
        void DrawInventory(Hero hero) {
            float w = 980 * s, h = 760 * s;
            // When the window reports it was closed, both inventory flags are cleared and nothing
            // else is drawn this pass.
            Rect r = Window(w, h, "Inventory", out bool closed);
            if (closed) { showInventory = false; showInventoryShot = false; return; }

            // The gold total sits in the window's top-right corner, beside a coin icon.
            UIKit.DrawIcon(new Rect(r.xMax - 210 * s, r.y + 29 * s, 18 * s, 18 * s), "two-coins", GoldHi);
            L.Label(new Rect(r.xMax - 186 * s, r.y + 22 * s, 110 * s, 32 * s), $"{hero.gold:N0}", St(15, GoldHi, TextAnchor.MiddleLeft, UIKit.Face.Bold));

            // Left: worn gear, drawn as slots around the figure.
            Rect equip = new Rect(r.x + 30 * s, r.y + 84 * s, 300 * s, h - 110 * s);
            L.Label(new Rect(equip.x, equip.y, equip.width, 18 * s), UIKit.Caps("Equipped"), St(11, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            // cx centres one column of cells. Weapon and shield sit one cell plus two gaps to
            // either side of Body, and each row steps down by cell + gap.
            float cell = 74 * s, gap = 10 * s;
            float cx = equip.x + equip.width / 2 - cell / 2;
            // hover is shared by the worn slots and the bag grid below, so whichever hovered cell
            // is drawn last supplies the tooltip.
            Item hover = null; Rect hoverAt = new Rect();
            (GearSlot slot, Rect at, string label)[] slots = {
                (GearSlot.Head, new Rect(cx, equip.y + 26 * s, cell, cell), "Head"),
                (GearSlot.Weapon, new Rect(cx - cell - gap * 2, equip.y + 26 * s + cell + gap, cell, cell), "Weapon"),
                (GearSlot.Body, new Rect(cx, equip.y + 26 * s + cell + gap, cell, cell), "Body"),
                (GearSlot.Offhand, new Rect(cx + cell + gap * 2, equip.y + 26 * s + cell + gap, cell, cell), "Shield"),
                (GearSlot.Legs, new Rect(cx, equip.y + 26 * s + (cell + gap) * 2, cell, cell), "Legs"),
            };
            // The unequip is held until after the loop, so the hero's gear is not changed while
            // the slots are still being drawn.
            Item unequip = null;
            foreach (var sl in slots) {
                // The offhand slot is skipped entirely for classes where Combat.HasShield is
                // false.
                if (sl.slot == GearSlot.Offhand && !Combat.HasShield(hero.def.id)) continue;
                Item it = hero.Equipped(sl.slot);
                bool hov = sl.at.Contains(Event.current.mousePosition);
                // Plain cells, with the worn icon - the tier colour and the glow are saved
                // for items, as they are in the bag, not painted on every empty slot.
                var worn = new Item { bound = true, isWeapon = sl.slot == GearSlot.Weapon,
                    slot = sl.slot, type = (int)sl.slot == 0 ? Item.WeaponFor(hero.def.id) : Item.ArmorFor(hero.def.id) };
                // A throwaway Item is built above only to pick the placeholder icon: slot index 0
                // gets the class weapon type, and every other slot gets the class armour type.
                ItemTile(sl.at, it, hero, hov, RealmIcons.ForItem(worn));
                // Empty slots keep a small caption; the drawn icons already say what belongs there.
                if (it == null)
                    L.Label(new Rect(sl.at.x, sl.at.yMax - 16 * s, sl.at.width, 14 * s), sl.label,
                        St(9.5f, UIKit.Text3, TextAnchor.MiddleCenter, UIKit.Face.Bold));
                // Only filled slots can become the hover target, so empty slots never show a
                // tooltip.
                if (it != null && hov) { hover = it; hoverAt = sl.at; }
                // An invisible button over the whole cell turns a click on a worn item into a
                // pending unequip.
                if (it != null && GUI.Button(sl.at, GUIContent.none, GUIStyle.none))
                    unequip = it;
            }
            // Taking an item off needs a free bag cell. With the bag at Hero.BagSize, the click
            // does nothing.
            if (unequip != null && hero.bag.Count < Hero.BagSize) hero.Unequip(unequip);

            // Base damage, the level bonus, then the worn weapon's own number.
            float wMax = hero.def.baseDamage + (Combat.Level(Combat.PowerSkill(hero.def.id)) - 1) * 0.32f + (hero.weapon?.damage ?? 0);
            (string, string)[] stats = {
                ("Gear Score", $"{GearScore.Total(hero):N0}"),
                ("Combat level", $"{hero.CombatLevel}  ·  total {Combat.TotalLevel}"),
                ("Max hit", $"{wMax * 1.15f:0}"),
                ("Accuracy bonus", $"+{hero.Accuracy:0}"),
                ("Guard", $"{hero.Armor:0}  ·  takes {hero.DamageTakenMult * 100:0}%"),
                ("Life", Num.F(hero.Health.max)),
                ("Mana", Num.F(hero.MaxMana)),
                ("Potions", hero.potions.ToString()),
                ("Slayer", $"Level {Slayer.Level}  ·  {Slayer.Points:N0} pts"),
            };
            // The combat rows sit below the worn slots.
            float sy = equip.y + 26 * s + (cell + gap) * 3 + 8 * s;
            // Each stat row draws its label left-aligned and its value right-aligned in the same
            // rect, then a divider, then steps 30 units down.
            foreach (var (k, v) in stats) {
                L.Label(new Rect(equip.x, sy, equip.width, 26 * s), k, St(13, UIKit.Text2, TextAnchor.MiddleLeft));
                L.Label(new Rect(equip.x, sy, equip.width, 26 * s), v, St(13, UIKit.Text, TextAnchor.MiddleRight, UIKit.Face.Bold));
                UIKit.HLine(equip.x, sy + 27 * s, equip.width, UIKit.Line);
                sy += 30 * s;
            }

            // Right: the bag.
            Rect bag = new Rect(r.x + 360 * s, r.y + 84 * s, w - 390 * s, h - 110 * s);
            // The bag header shows the filled count against Hero.BagSize.
            L.Label(new Rect(bag.x, bag.y, bag.width, 18 * s), UIKit.Caps("Bag") + $"   <color=#{UIKit.Hex(UIKit.Text3)}>{hero.bag.Count} / {Hero.BagSize}</color>",
                St(11, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            L.Label(new Rect(bag.x, bag.y, bag.width, 18 * s), "Click to equip",
                St(11.5f, UIKit.Text3, TextAnchor.MiddleRight));
            // The five columns share the bag width after four 10-unit gaps. With s at 1 the bag is
            // 590 wide, so each cell is (590 - 40) / 5 = 110.
            int cols = 5;
            float slot = (bag.width - (cols - 1) * 10 * s) / cols;
            Item clicked = null;
            // Every one of the BagSize cells is drawn, and indexes at or past bag.Count come out
            // as empty tiles.
            for (int i = 0; i < Hero.BagSize; i++) {
                // Index to grid: column is i % 5 and row is i / 5, so i = 7 lands in column 2, row
                // 1.
                Rect at = new Rect(bag.x + (i % cols) * (slot + 10 * s), bag.y + 28 * s + (i / cols) * (slot + 10 * s), slot, slot);
                Item it = i < hero.bag.Count ? hero.bag[i] : null;
                // Only filled cells count as hovered.
                bool hov = it != null && at.Contains(Event.current.mousePosition);
                ItemTile(at, it, hero, hov);
                if (hov) { hover = it; hoverAt = at; }
                // The clicked item is only remembered here; it is equipped at the end of the pass,
                // and only if no bag menu is open.
                if (it != null && GUI.Button(at, GUIContent.none, GUIStyle.none)) clicked = it;
            }
            // The snack bag: click a snack to eat or drink it.
            Rect snackBag = new Rect(r.x + 30 * s, r.yMax - 92 * s, w - 60 * s, 66 * s);
            // The snack row spans the window's bottom edge, below both columns.
            L.Label(new Rect(snackBag.x, snackBag.y - 4 * s, snackBag.width, 18 * s),
                UIKit.Caps("Snack bag") + $"   <color=#{UIKit.Hex(UIKit.Text3)}>click to eat or drink</color>",
                St(11, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            // Snack cards run left to right, and each one is sized to its measured label plus 30
            // units.
            float snackX = snackBag.x;
            bool snackAny = false;
            foreach (var snack in Meals.Menu) {
                int n = Meals.Count(snack.id);
                // Snacks the hero holds none of are skipped.
                if (n <= 0) continue;
                string snackLabel = $"{snack.name}  ×{n}";
                float cardW = St(12, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold).CalcSize(new GUIContent(snackLabel)).x + 30 * s;
                // The loop stops at the first card that would overflow, so any later snacks are
                // not shown, even shorter ones.
                if (snackX + cardW > snackBag.xMax) break;              // no more fit across the bag's width
                // Clicking a card calls Meals.Use during the draw, so the count shown updates on
                // the next pass.
                if (UIKit.GhostButton(new Rect(snackX, snackBag.y + 20 * s, cardW, 34 * s), snackLabel)) Meals.Use(hero, snack);
                snackX += cardW + 8 * s;
                snackAny = true;
            }
            // The hint text shows when no card was drawn.
            if (!snackAny)
                L.Label(new Rect(snackBag.x, snackBag.y + 20 * s, snackBag.width, 34 * s),
                    "Empty. Karak House cafeterias and baqalas are in every city.",
                    St(12, UIKit.Text3, TextAnchor.MiddleLeft));
            // A check-price answer is a sentence of what an item is worth at each of the
            // places that buy one.
            if (priceCheck != null) {
                // The price card sits above the snack row, across the bag column, and stays until
                // its × button clears priceCheck.
                Rect check = new Rect(bag.x, r.yMax - 160 * s, bag.width, 50 * s);
                UIKit.Card(check, true, false);
                UIKit.DrawIcon(new Rect(check.x + 12 * s, check.y + 16 * s, 18 * s, 18 * s), "two-coins", GoldHi);
                L.Label(new Rect(check.x + 38 * s, check.y + 4 * s, check.width - 90 * s, check.height - 8 * s),
                    priceCheck, St(12, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Body, true));
                if (UIKit.GhostButton(new Rect(check.xMax - 42 * s, check.y + 10 * s, 30 * s, 30 * s), "×")) priceCheck = null;
            }
            // Builds the footer and the tooltip for whichever item was hovered last.
            if (hover != null) {
                // Bag membership decides the footer. A bag item the hero can't wear shows
                // CanWear's reason and its sell price; for example, Score 10 at rarity index 2
                // gives 10 × 3 + 1 = 31 gold.
                bool inBag = hero.bag.Contains(hover);
                // A bag item offers its right-click menu below the tip; a worn one just comes off.
                string foot = inBag
                    ? (hero.CanWear(hover, out string again) ? "Click to equip" : $"{again}  ·  sells for {SellPrice(hover)} gold")
                    : "Equipped  ·  click to take off";
                if (inBag) foot += "  ·  right-click for more";
                // The tip is placed 222 units above the hovered cell. Its x is capped so the
                // 330-wide box stays 20 units clear of the screen's right edge.
                Rect tipAt = new Rect(Mathf.Min(hoverAt.x, Screen.width - 350 * s), hoverAt.y - 222 * s, 330 * s, 214 * s);
                // If the tip would start within 10 units of the top, it flips to just below the
                // cell.
                if (tipAt.y < 10 * s) tipAt.y = hoverAt.yMax + 8 * s;
                UIKit.Tooltip(tipAt, ItemTip(hero, hover, foot), ItemColor(hover));

                // Right-click a bag item to equip, preview, price or drop it.
                if (inBag && Event.current.type == EventType.MouseDown && Event.current.button == 1) {
                    // A right-click stores the item and the cursor position for DrawBagMenu.
                    // Event.Use marks the event as used, so the menu's own outside-click test does
                    // not close it on the same pass.
                    bagMenu = hover;
                    bagMenuAt = Event.current.mousePosition;
                    Event.current.Use();
                }
            }
            // The menu is dropped once its item has left the bag, for example after being equipped
            // or dropped. An open menu then takes priority over a plain bag click.
            if (bagMenu != null && !hero.bag.Contains(bagMenu)) bagMenu = null;
            // An open menu takes the click instead of the bag.
            if (bagMenu != null) DrawBagMenu(hero);
            else if (clicked != null) hero.Equip(clicked);
        }

        /// <summary>
        /// Draws the right-click menu for bagMenu at bagMenuAt and runs the chosen action.
        /// </summary>
        void DrawBagMenu(Hero hero) {
            Item it = bagMenu;
            // Equip is listed only when CanWear passes, and a null entry marks it as absent.
            string[] ops = { hero.CanWear(it, out _) ? "Equip" : null, "Preview", "Check price", "Drop" };
            // rows counts the non-null entries, which sets the menu height.
            int rows = 0; foreach (var o in ops) { if (o != null) rows++; }

            float w = 210 * s, row = 32 * s;
            // The box is kept 10 units inside the screen's right and bottom edges. Its height is
            // rows × row plus 46 for the title; with four rows and s at 1, that is 128 + 46 = 174.
            Rect at = Block(new Rect(Mathf.Min(bagMenuAt.x, Screen.width - w - 10 * s),
                               Mathf.Min(bagMenuAt.y, Screen.height - (rows * row + 46 * s) - 10 * s),
                               w, rows * row + 46 * s));
            UIKit.Panel(at, 1f, true);
            L.Label(new Rect(at.x + 12 * s, at.y + 6 * s, w - 24 * s, 24 * s), it.name,
                    St(12.5f, ItemColor(it), TextAnchor.MiddleLeft, UIKit.Face.Bold));

            float y = at.y + 36 * s;
            foreach (var op in ops) {
                if (op == null) continue;
                // Any button press runs its action and then closes the menu.
                if (UIKit.GhostButton(new Rect(at.x + 8 * s, y, w - 16 * s, row - 4 * s), op)) {
                    if (op == "Equip") hero.Equip(it);
                    else if (op == "Preview") OpenPreview(it, false);
                    // "Check price" offers what the Grand Exchange pays and asks, beside a stall's price.
                    else if (op == "Check price")
                        priceCheck = $"{it.name}: the Grand Exchange pays {Commerce.ExchangeSellPrice(it):N0} gold, " +
                                     $"sells one like it for about {Commerce.BuyPrice(it):N0}; a stall pays {Commerce.SellPrice(it):N0}.";
                    else if (op == "Drop") {
                        // Dropping removes the item from the bag, spawns it 1.4 units in front of
                        // the hero, shows a toast and requests a save.
                        hero.bag.Remove(it);
                        LootDrop.SpawnItem(hero.transform.position + hero.transform.forward * 1.4f, it);
                        RealmGame.Toast($"You drop the {it.name}."); RealmGame.SaveSoon();
                    }
                    bagMenu = null;
                }
                y += row;
            }

            // A click outside the menu closes it.
            if (Event.current.type == EventType.MouseDown
                && !at.Contains(Event.current.mousePosition)) {
                // A mouse press outside the menu closes it and consumes the event, so the bag
                // below does not also react.
                bagMenu = null; Event.current.Use();
            }
        }

        /// <summary>
        /// Draws the map window with a projected area map on the left and a list of places on the
        /// right.
        /// </summary>
        void DrawWorldMap(Hero hero) {
            float w = 1200 * s, h = 720 * s;
            Rect r = Window(w, h, "The Realm", out bool closed, "Abu Dhabi, seen through an older story");
            // Closing the window clears showMap and skips the rest of the drawing.
            if (closed) { showMap = false; return; }

            // North is up.
            Rect map = new Rect(r.x + 30 * s, r.y + 100 * s, 760 * s, h - 130 * s);
            UIKit.Pill(map, UIKit.A(UIKit.Bg0, 0.85f), UIKit.Line2);
            // Seven faint lines each way split the map into an 8 × 8 grid.
            for (int i = 1; i < 8; i++) {
                UIKit.HLine(map.x + 8 * s, map.y + map.height * i / 8, map.width - 16 * s, new Color(1, 1, 1, 0.03f));
                UIKit.VLine(map.x + map.width * i / 8, map.y + 8 * s, map.height - 16 * s, new Color(1, 1, 1, 0.03f));
            }
            // 440 world units span the map's shorter side. With s at 1, the map is 760 by 590, so
            // the scale is about 1.34 per unit.
            float scale = Mathf.Min(map.width, map.height) / 440f;
            // W puts world origin at the map centre and negates z, because GUI y grows downward;
            // this keeps +z pointing up.
            Vector2 W(Vector3 v) => map.center + new Vector2(v.x, -v.z) * scale;

            // Zone draws a tinted disc and ring with a diameter of radius × 2 × scale, and it adds
            // labels only when name is non-empty.
            void Zone(Vector3 pos, float radius, Color col, string name, string sub) {
                Vector2 c = W(pos); float d = radius * 2 * scale;
                UIKit.Circle(new Rect(c.x - d / 2, c.y - d / 2, d, d), UIKit.A(col, 0.12f));
                UIKit.Ring(new Rect(c.x - d / 2, c.y - d / 2, d, d), UIKit.A(col, 0.7f));
                if (name.Length > 0) {
                    UIKit.Shadowed(new Rect(c.x - 100 * s, c.y - 10 * s, 200 * s, 20 * s), name, St(13, col, TextAnchor.MiddleCenter, UIKit.Face.DisplayBold), true);
                    L.Label(new Rect(c.x - 100 * s, c.y + 9 * s, 200 * s, 16 * s), sub, St(10.5f, UIKit.Text2, TextAnchor.MiddleCenter, UIKit.Face.Bold));
                }
            }
            // A large unlabelled disc of radius 200 around the origin.
            Zone(Vector3.zero, 200f, new Color(.85f, .68f, .45f), "", "");
            // The town box's top-left corner is the world point (-57.6, 172.8), that is (-36, 108)
            // × 1.6, and its size is 115.2 by 96 world units times scale.
            Vector2 dc = W(new Vector3(-36f, 0f, 108f) * 1.6f);
            Rect town = new Rect(dc.x, dc.y, 180 * 0.64f * scale, 150 * 0.64f * scale);
            UIKit.Pill(town, UIKit.A(new Color(.55f, .4f, .3f), 0.25f), UIKit.A(new Color(.75f, .55f, .4f), 0.6f));
            L.Label(new Rect(town.x, town.yMax - 34 * s, town.width, 18 * s), "The Wadi",
                St(12, new Color(.9f, .72f, .55f), TextAnchor.MiddleCenter, UIKit.Face.DisplayBold));
            Zone(RealmGame.QuarryCenter, 21f, new Color(1f, .6f, .32f), "Bone Quarry", "Tyrant Rex  ·  Lv 8");
            Zone(RealmGame.PitCenter, 20f, new Color(.5f, .85f, 1f), "Serpent Pit", "Serpent King  ·  Lv 10");
            // Drawn last of the zones, so the centre's labels sit on top of the discs beneath.
            Zone(Vector3.zero, 16f, GoldHi, "GALNOTEC", "Safe  ·  Salem, Elders");
            L.Label(new Rect(map.x, map.y + map.height * 0.68f, map.width, 18 * s), "The Dunes",
                St(15, new Color(.9f, .76f, .55f), TextAnchor.MiddleCenter, UIKit.Face.DisplayBold));

            // The hero marker is a white dot inside a ring whose size swings between 12 and 20
            // units with sin(time × 4).
            Vector2 cp = W(hero.transform.position);
            float pulse = 16f + 4f * Mathf.Sin(Time.time * 4);
            UIKit.Ring(new Rect(cp.x - pulse * s / 2, cp.y - pulse * s / 2, pulse * s, pulse * s), GoldHi);
            UIKit.Circle(new Rect(cp.x - 5 * s, cp.y - 5 * s, 10 * s, 10 * s), Color.white);
            L.Label(new Rect(map.x + 14 * s, map.y + 10 * s, 120 * s, 18 * s), "N", St(12, GoldHi, TextAnchor.MiddleLeft, UIKit.Face.Bold));

            // The right column fills the space between the map and the window edge, minus margins.
            Rect right = new Rect(map.xMax + 26 * s, map.y, r.xMax - map.xMax - 56 * s, map.height);
            float yy = right.y;
            L.Label(new Rect(right.x, yy, right.width, 18 * s), UIKit.Caps("Open now"), St(11, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            yy += 26 * s;
            // Open places step 38 units apart and are drawn unlocked.
            foreach (var (name, sub) in new[] {
                ("Castle of GALNOTEC", "Home  ·  market, bank, exchange, quests"),
                ("Family Park", "Slayer grounds  ·  Lv 2 - 9"),
                ("Al Ain", "Skill city  ·  safe"),
                ("Marina & Corniche", "Coast  ·  Lv 8 - 10"),
                ("South Gate Tunnels", "Dungeon  ·  Lv 10 - 12"),
                ("GALNOTEC Plaza", "Safe  ·  waystone"),
                ("The Dunes", "Lv 1 - 4"),
                ("The Wadi", "Lv 4 - 6"),
                ("Bone Quarry", "Boss  ·  Lv 8"),
                ("Serpent Pit", "Boss  ·  Lv 10"),
            }) { MapRow(right.x, yy, right.width, name, sub, false); yy += 38 * s; }
            yy += 12 * s;
            L.Label(new Rect(right.x, yy, right.width, 18 * s), UIKit.Caps("Coming to the Realm"), St(11, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            yy += 26 * s;
            // Upcoming places step 42 units apart and are drawn locked.
            foreach (var (name, sub) in new[] { ("Liwa", "Next skill city"), ("Beyond the vault door", "The tunnels go deeper") }) { MapRow(right.x, yy, right.width, name, sub, true); yy += 42 * s; }
        }

        /// <summary>
        /// Locked rows show a padlock and a dimmer name, while open rows show an accent diamond;
        /// both put the subtitle 18 units below the name.
        /// </summary>
        void MapRow(float x, float y, float w, string name, string sub, bool locked) {
            if (locked) UIKit.DrawIcon(new Rect(x, y + 3 * s, 14 * s, 14 * s), "padlock", UIKit.Text3);
            else UIKit.Diamond(new Rect(x + 2 * s, y + 5 * s, 10 * s, 10 * s), UIKit.Accent);
            L.Label(new Rect(x + 24 * s, y, w - 24 * s, 20 * s), name, St(13.5f, locked ? UIKit.Text2 : UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            L.Label(new Rect(x + 24 * s, y + 18 * s, w - 24 * s, 16 * s), sub, St(11.5f, UIKit.Text3, TextAnchor.MiddleLeft));
        }
    }
}
