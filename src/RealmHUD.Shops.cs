/*
 * Draws the town windows (the meal stall, the general shops, the bank and its materials ledger)
 * with IMGUI, and decides each frame which of them is open and when it closes. A set of static
 * fields records the open window: townWin, plus the townNpc, townStone, townFire, townStation,
 * townThing and townMeals references that opened it. OpenStation fills them in for workstations,
 * UpdateTown closes the window by distance or the E key, DrawTown sends townWin to its drawer, and
 * CloseTown clears every one of them. The drawers share helpers: Grid lays out item tiles and
 * reports hover and click back through ref parameters, and HoverTip draws one tip for whichever
 * grid was hovered last. Buying, selling and moving things is handed to Meals, Commerce, Bank and
 * Hero; the GUI only decides when those calls fire.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    /// <summary>
    /// Everything the player sees and clicks, drawn with IMGUI.
    /// </summary>
    public partial class RealmHUD : MonoBehaviour
    {
        /// <summary>Food and drink from a meal stall, buying and eating in one place.</summary>
        void DrawMeals(Hero hero)
        {
            // The window takes its kind and title from townMeals, so if that reference has been
            // cleared the window is closed instead of drawn empty.
            if (townMeals == null) { CloseTown(); return; }
            // Only the subtitle depends on this; a "cafeteria" stall gets the longer hint about
            // food and drink boosts.
            bool canteen = townMeals.kind == "cafeteria";
            float GW = 1000f * s, GH = 640f * s;
            // Window gives back the frame's rectangle and sets closeGone when its close control
            // was used; drawing stops right after CloseTown in that case.
            var win = Window(GW, GH, townMeals.displayName, out var closeGone, canteen
                ? "Sandwiches for strength, attack and defence  ·  drinks for mana and magic  ·  one food and one drink boost at a time"
                : "Crisps and snacks for a quick boost  ·  drinks for mana and magic");
            if (closeGone) { CloseTown(); return; }
            GoldBadge(new Rect(win.xMax - 230f * s, win.y + TagRange * s, 150f * s, 32f * s), hero.gold);

            float x = win.x + 30f * s, y = win.y + 96f * s;
            // The remaining time is divided by 60 and printed with no decimals, so it is rounded
            // rather than cut off: a FoodLeft of 170 becomes 2.83 and shows as "(3 min)".
            string now = (Meals.Food != null ? Meals.Food.name + $" ({Meals.FoodLeft / 60f:0} min)" : "no food boost")
                + "   ·   " + (Meals.Drink != null ? Meals.Drink.name + $" ({Meals.DrinkLeft / 60f:0} min)" : "no drink boost");
            L.Label(new Rect(x, y, GW - 60f * s, TagRange * s), "Now: " + now, St(12.5f, UIKit.Text2, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            y += 32f * s;

            // The menu is copied into a new list, so sorting it below leaves the collection from
            // Meals.For in its own order.
            var menu = new List<Meals.Snack>(Meals.For(townMeals.kind));
            // Foods come before drinks, and each group runs from cheapest up. For a drink at 5 and
            // foods at 20 and 8, the order is food 8, food 20, drink 5.
            menu.Sort((a, b) => a.drink == b.drink ? a.price.CompareTo(b.price) : (a.drink ? 1 : -1));
            int cols = 2;
            // cw is the inner width less a further 20 for the scrollbar. cellW splits that into
            // two columns with one gap between them.
            float gap = 12f * s, rowH = 92f * s, cw = GW - 60f * s - 20f, cellW = (cw - gap) / cols;
            Rect view = new Rect(x, y, GW - 60f * s, win.yMax - 24f * s - y);
            // The content height covers whole rows of two. With 5 snacks, CeilToInt(2.5) gives 3
            // rows of rowH + gap.
            mealsScroll = GUI.BeginScrollView(view, mealsScroll,
                new Rect(view.x, view.y, cw, Mathf.CeilToInt(menu.Count / (float)cols) * (rowH + gap)));
            for (int i = 0; i < menu.Count; i++)
            {
                Meals.Snack m = menu[i];
                // Index to cell: i = 3 lands in column 3 % 2 = 1 and row 3 / 2 = 1, the right-hand
                // cell of the second row.
                Rect row = new Rect(view.x + i % cols * (cellW + gap), view.y + i / cols * (rowH + gap), cellW, rowH);
                // A snack is highlighted when it is the current food boost or the current drink
                // boost.
                bool active = Meals.Food == m || Meals.Drink == m;
                // Inside the scroll view the mouse position is in content space, the same space as
                // row, so the hover test follows the scrolling.
                UIKit.Card(row, selected: active, row.Contains(Event.current.mousePosition));
                Rect ic = new Rect(row.x + 12f * s, row.y + 14f * s, 50f * s, 50f * s);
                UIKit.Circle(ic, UIKit.Bg0); UIKit.Ring(ic, m.drink ? new Color(0.45f, 0.65f, 0.95f) : new Color(0.95f, 0.7f, 0.35f));
                UIKit.DrawIcon(new Rect(ic.x + 12f * s, ic.y + 12f * s, 26f * s, 26f * s), m.drink ? "health-potion" : "cooking-pot",
                    m.drink ? new Color(0.6f, 0.8f, 1f) : new Color(1f, 0.8f, 0.45f));
                float tx = ic.xMax + 12f * s, tw = row.xMax - 210f * s - tx;
                L.Label(new Rect(tx, row.y + 8f * s, tw, TagRange * s), $"{m.name}  <color=#{UIKit.Hex(UIKit.Text3)}>×{Meals.Count(m.id)}</color>",
                    St(14f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold));
                L.Label(new Rect(tx, row.y + 30f * s, tw, 18f * s), m.Boosts, St(11.5f, m.drink ? new Color(0.6f, 0.8f, 1f) : new Color(1f, 0.82f, 0.5f), TextAnchor.MiddleLeft, UIKit.Face.Bold));
                L.Label(new Rect(tx, row.y + 50f * s, tw, 36f * s), m.desc, St(11f, UIKit.Text3, TextAnchor.UpperLeft, wrap: true));

                Rect buy = new Rect(row.xMax - 196f * s, row.y + 14f * s, 92f * s, 30f * s);
                Rect goods = new Rect(row.xMax - 98f * s, row.y + 14f * s, 86f * s, 30f * s);
                // Buying is allowed when gold covers this hero's price or Admin.Unlocked is set.
                // PriceFor is asked again for the label and for the check, so both show the same
                // hero-specific price.
                if (UIKit.GoldButton(buy, $"{Meals.PriceFor(hero, m):N0}", hero.gold >= Meals.PriceFor(hero, m) || Admin.Unlocked)) Meals.Buy(hero, m);
                // Eating or drinking needs at least one of this snack already owned.
                if (UIKit.GhostButton(goods, m.drink ? "Drink" : "Eat", Meals.Count(m.id) > 0)) Meals.Use(hero, m);
                // One-click: buy and consume in a single step, for the impatient.
                if (UIKit.GhostButton(new Rect(row.xMax - 196f * s, row.y + 50f * s, 184f * s, 28f * s),
                    $"Buy and {(m.drink ? "drink" : "eat")}  ·  {Meals.PriceFor(hero, m):N0}", hero.gold >= Meals.PriceFor(hero, m) || Admin.Unlocked))
                {
                    // Buy runs before Use, so the snack just paid for is there for Use to consume
                    // in the same click.
                    Meals.Buy(hero, m);
                    Meals.Use(hero, m);
                }
            }
            // This closes the BeginScrollView above. The early returns at the top happen before
            // the scroll view opens, so the two always pair up.
            GUI.EndScrollView();
        }

        /// <summary>Closes whatever window is open, and releases the thing that opened it.</summary>
        public static void CloseTown()
        {
            // Clearing townWin stops DrawTown from drawing anything, and clearing every opener
            // leaves UpdateTown nothing to measure against.
            townWin = TownWin.None; townMeals = null;
            townNpc = null; townStone = null; townFire = null; townStation = null; townThing = null; townSpot = null;
        }

        /// <summary>
        /// Closes the open window once the hero walks away from what opened it. E closes an open window, or
        /// interacts with the nearest thing to the hero.
        /// </summary>
        void UpdateTown(Hero hero)
        {
            if (hero == null) return;
            if (townWin != TownWin.None)
            {
                // The anchor is the first opener that is set, in the fixed order NPC, stone, fire,
                // station, thing. With none set it falls back to the hero's own position.
                Vector3 anchor = townNpc != null ? townNpc.Position
                              : townStone != null ? townStone.Position
                              : townFire != null ? townFire.Position
                              : townStation != null ? townStation.Position
                              : townThing != null ? townThing.transform.position : hero.transform.position;
                // Whether the hero stands inside a house decides below whether the Bank and Travel
                // windows may stay open.
                bool inHouse = Regions.InHouse(hero.transform.position);
                // The Dungeons window never closes by distance. Bank and Travel stay while the
                // hero is in a house, and any minimised window keeps the current one open too.
                bool stay = townWin == TownWin.Dungeons || ((inHouse && (townWin == TownWin.Bank || townWin == TownWin.Travel)) || SomeWindowMinimised);
                // Because && binds tighter than ||, the window closes when none of the five
                // openers is set, or when the hero is more than 6.5 units from the anchor.
                if (!stay && (townNpc == null && townStone == null && townFire == null && townStation == null && townThing == null || (anchor - hero.transform.position).magnitude > 6.5f)) CloseTown();
            }

            // GetKeyDown is true only on the frame E goes down, so holding the key does not
            // repeat.
            if (!Input.GetKeyDown(KeyCode.E)) return;
            // With a window open, E only closes it. The return stops the same press from also
            // starting an interaction.
            if (townWin != TownWin.None) { CloseTown(); return; }
            // This uses the same 3.4 radius as DrawInteractPrompt, so the thing the prompt names
            // is the thing E acts on.
            IInteractable it = Interactables.Nearest(hero.transform.position, 3.4f);
            if (it != null) it.Interact();
        }

        void DrawTown(Hero hero)
        {
            // One drawer for each window kind; None, and any value not listed, draws nothing.
            switch (townWin)
            {
                case TownWin.Shop: DrawStall(hero); break;
                case TownWin.Meals: DrawMeals(hero); break;
                case TownWin.Bank: DrawBank(hero); break;
                case TownWin.Exchange: DrawExchange(hero); break;
                // The Quest window gets the opening NPC's giverId, or null when no NPC opened it;
                // the Board always passes null.
                case TownWin.Quest: DrawQuests(hero, townNpc != null ? townNpc.giverId : null); break;
                case TownWin.Board: DrawQuests(hero, null); break;
                case TownWin.Travel: DrawTravel(hero); break;
                case TownWin.Slayer: DrawSlayer(hero); break;
                case TownWin.Cooking: DrawCooking(hero); break;
                case TownWin.Contracts: DrawContracts(hero); break;
                case TownWin.Stable: DrawStable(hero); break;
                case TownWin.Furnace: DrawFurnace(hero); break;
                case TownWin.Anvil: DrawAnvil(hero); break;
                case TownWin.Craft: DrawCraft(hero); break;
                case TownWin.Dungeons: DrawDungeons(hero); break;
                case TownWin.Agent: DrawAgent(hero); break;
                case TownWin.Sawmill: DrawSawmill(hero); break;
                case TownWin.HouseLedger: DrawLedger(hero); break;
                case TownWin.HouseSpot: DrawHouseSpot(hero); break;
            }
        }

        // ------------------------------------------------------------------ a little shared chrome

        /// <summary>The prompt near the bottom of the screen: the key in a pill, then what it does.</summary>
        void DrawInteractPrompt(Hero hero)
        {
            // The prompt is hidden while any town window is open, since E would close that window
            // instead.
            if (townWin != TownWin.None) return;
            IInteractable it = Interactables.Nearest(hero.transform.position, 3.4f);
            if (it == null) return;
            var f = St(14f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold);
            // The text is measured with the same style it is drawn with. pw then adds room for the
            // key pill and padding, so the bubble fits the prompt exactly.
            float w = f.CalcSize(new GUIContent(it.Prompt)).x;
            float pw = w + 74f * s, ph = 42f * s;
            // The bubble is centred across the screen and placed a fixed distance up from the
            // bottom edge.
            Rect bubble = new Rect(Screen.width / 2f - pw / 2f, Screen.height - M - 96f * s - 64f * s, pw, ph);
            UIKit.Pill(bubble, UIKit.A(UIKit.Bg0, 0.86f), UIKit.A(Gold, 0.7f));
            Rect key = new Rect(bubble.x + 9f * s, bubble.y + 8f * s, 26f * s, 26f * s);
            UIKit.Pill(key, Gold, GoldHi);
            L.Label(key, "E", St(13f, UIKit.OnGold, TextAnchor.MiddleCenter, UIKit.Face.Bold));
            L.Label(new Rect(key.xMax + 12f * s, bubble.y, w + 10f * s, ph), it.Prompt, f);
        }

        /// <summary>
        /// Draws a coin icon centred vertically in r, then the amount with group separators. An
        /// optional label goes before the amount in a dimmer colour.
        /// </summary>
        void GoldBadge(Rect r, int amount, string label = null)
        {
            UIKit.DrawIcon(new Rect(r.x, r.y + (r.height - 18f * s) / 2f, 18f * s, 18f * s), "two-coins", GoldHi);
            L.Label(new Rect(r.x + 24f * s, r.y, r.width - 24f * s, r.height),
                (label != null ? $"<color=#{UIKit.Hex(UIKit.Text2)}>{label}</color>  " : "") + amount.ToString("N0"),
                St(15f, GoldHi, TextAnchor.MiddleLeft, UIKit.Face.Bold));
        }

        /// <summary>A grid of item cells. Returns the item that was clicked.</summary>
        Item Grid(Rect area, IList<Item> items, int slots, int cols, Hero hero, ref Item hover, ref Rect hoverRect, System.Func<Item, string> caption = null)
        {
            // Gaps go only between columns. For an area 560 wide with 6 columns and a gap of 8,
            // each cell is (560 - 40) / 6 ≈ 86.7 wide.
            float gap = 8f * s;
            float cell = (area.width - (cols - 1) * gap) / cols;
            // A caption adds a band under every row for the price line, so rows are spaced by that
            // much more.
            float extra = caption != null ? 20f * s : 0f;
            Item clicked = null;
            // Exactly slots cells are drawn. Cells past the end of items are drawn empty, and
            // items past slots are not drawn at all.
            for (int i = 0; i < slots; i++)
            {
                int col = i % cols, row = i / cols;
                Rect r = new Rect(area.x + col * (cell + gap), area.y + row * (cell + gap + extra), cell, cell);
                // The mouse test below only counts for a filled cell.
                Item it = i < items.Count ? items[i] : null;
                bool inside = it != null && r.Contains(Event.current.mousePosition);
                ItemTile(r, it, hero, inside);
                if (it != null && caption != null)
                {
                    UIKit.DrawIcon(new Rect(r.x + 2f * s, r.yMax + 4f * s, 12f * s, 12f * s), "two-coins", GoldHi);
                    L.Label(new Rect(r.x + 17f * s, r.yMax + 1f * s, r.width, 18f * s), caption(it),
                        St(11.5f, GoldHi, TextAnchor.MiddleLeft, UIKit.Face.Bold));
                }
                // hover and hoverRect are written only when a tile is hovered, so a caller's
                // earlier value survives a grid that was not hovered.
                if (inside) { hover = it; hoverRect = r; }
                // An invisible button over each filled tile catches the click; empty tiles can't
                // be clicked. When nothing is clicked the result stays null.
                if (it != null && GUI.Button(r, GUIContent.none, GUIStyle.none)) clicked = it;
            }
            return clicked;
        }

        /// <summary>Draws the item tip beside a hovered tile, and right-click opens a preview of it.</summary>
        void HoverTip(Hero hero, Item it, Rect at, string footer)
        {
            if (it == null) return;
            // The tip sits above the tile, shifted 60 to the left and clamped to stay on screen
            // across the width.
            Rect tip = new Rect(Mathf.Clamp(at.x - 60f * s, 10f * s, Screen.width - 340f * s), at.y - 222f * s, 330f * s, 214f * s);
            // If the tip would run off the top of the screen, it flips to just below the tile.
            if (tip.y < 10f * s) tip.y = at.yMax + 8f * s;
            UIKit.Tooltip(tip, ItemTip(hero, it, footer), ItemColor(it));
            // A right mouse press opens a preview, passing whether the item is outside the hero's
            // bag. Use() consumes the event so no other control answers it.
            if (Event.current.type == EventType.MouseDown && Event.current.button == 1)
            {
                OpenPreview(it, !hero.bag.Contains(it));
                Event.current.Use();
            }
        }

        /// <summary>An ALL-CAPS gold section heading with an optional hint on the right.</summary>
        void SectionTitle(float x, float y, float w, string title, string right = null)
        {
            // Title and hint share one rectangle; the title is left-aligned and the hint
            // right-aligned, so they sit at opposite ends.
            L.Label(new Rect(x, y, w, 18f * s), UIKit.Caps(title), St(11f, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            if (right != null)
                L.Label(new Rect(x, y, w, 18f * s), right, St(11.5f, UIKit.Text3, TextAnchor.MiddleRight));
        }

        // ------------------------------------------------------------------ shops

        void PotionRow(Rect card, Hero hero)
        {
            UIKit.Card(card);
            Rect ic = new Rect(card.x + 14f * s, card.y + (card.height - 48f * s) / 2f, 48f * s, 48f * s);
            UIKit.Pill(ic, UIKit.Bg0, new Color(1f, 0.4f, 0.4f, 0.6f));
            UIKit.DrawIcon(new Rect(ic.x + 9f * s, ic.y + 9f * s, 30f * s, 30f * s), "health-potion", new Color(1f, 0.45f, 0.42f));
            L.Label(new Rect(ic.xMax + 14f * s, card.y + 12f * s, 260f * s, TagRange * s), "Healing potion",
                St(15f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            L.Label(new Rect(ic.xMax + 14f * s, card.y + 34f * s, 260f * s, 20f * s), $"40% life, cures poison  ·  you carry {hero.potions}",
                St(12f, UIKit.Text2, TextAnchor.MiddleLeft));

            float btnW = 112f * s;
            float by = card.y + (card.height - 38f * s) / 2f;
            // One potion needs the gold and a free potion slot. The bundle needs room for all of
            // it: with 6 carried, a cap of 10 and a bundle of 5, 11 exceeds 10, so only single
            // buys are allowed.
            bool canOne = hero.gold >= Commerce.PotionPrice(hero) && hero.potions < hero.MaxPotions;
            // The two buttons sit side by side at the card's right edge: single potion on the
            // left, bundle on the right.
            if (UIKit.GhostButton(new Rect(card.xMax - btnW * 2 - TagRange * s, by, btnW, 38f * s), $"1  ·  {Commerce.PotionPrice(hero)}", canOne))
                Commerce.BuyPotions(hero, 1, Commerce.PotionPrice(hero));
            bool canFive = hero.gold >= Commerce.PotionBundlePrice(hero) && hero.potions + Commerce.PotionBundle <= hero.MaxPotions;
            if (UIKit.GoldButton(new Rect(card.xMax - btnW - 12f * s, by, btnW, 38f * s), $"5  ·  {Commerce.PotionBundlePrice(hero)}", canFive))
                Commerce.BuyPotions(hero, Commerce.PotionBundle, Commerce.PotionBundlePrice(hero));
        }

        void DrawStall(Hero hero)
        {
            // The NPC's shopId picks the shop; without an NPC, the "general" shop is used.
            Commerce.ShopDef shop = Commerce.Shop(townNpc != null ? townNpc.shopId : "general");
            // The window is 560 tall when a potion row and a wares grid both have to fit,
            // otherwise 500. GW stays unscaled and is scaled where it is used.
            const float GW = 1040f; float GH = (shop.sellsPotions && (shop.sellsWeapons || shop.sellsArmour) ? 560f : 500f) * s;
            var win = Window(GW * s, GH, shop.name, out bool closeGone, shop.subtitle);
            if (closeGone) { CloseTown(); return; }
            GoldBadge(new Rect(win.xMax - 230f * s, win.y + TagRange * s, 150f * s, 32f * s), hero.gold);

            // Hover is handed over and back again, because two grids can both be drawn this frame.
            Item hover = null; Rect hoverRect = default; string footer = null;

            // ---- the wares, on the left
            Rect stockArea = new Rect(win.x + 30f * s, win.y + 104f * s, 560f * s, GH - 130 * s);
            // y is a cursor that moves down the left column as each block is laid out.
            float y = stockArea.y;
            SectionTitle(stockArea.x, y, stockArea.width, "For sale");
            y += 28f * s;

            if (shop.sellsPotions)
            {
                PotionRow(new Rect(stockArea.x, y, stockArea.width, 72f * s), hero);
                y += 88f * s;
            }

            if (shop.sellsWeapons || shop.sellsArmour)
            {
                var wares = Commerce.Stock(shop.id, hero);
                // Six slots in six columns is a single row, so at most six wares are shown. The
                // caption prints each item's buy price under its tile.
                Item buy = Grid(new Rect(stockArea.x, y, stockArea.width, 300f * s), wares, 6, 6, hero, ref hover, ref hoverRect,
                    it => Commerce.BuyPrice(it).ToString("N0"));
                // The stock footer is set first; a hovered bag tile replaces it below.
                if (hover != null) footer = $"Click to buy for {Commerce.BuyPrice(hover):N0} gold";
                // The purchase happens in the same GUI event as the click, once the grid has
                // returned the item.
                if (buy != null) Commerce.Buy(hero, shop.id, buy);
                y += 130f * s;
                L.Label(new Rect(stockArea.x, y, stockArea.width, 40f * s),
                    $"Forged for the {hero.def.name} school. New stock arrives each time you level up.",
                    St(12.5f, UIKit.Text3, TextAnchor.UpperLeft, wrap: true));
            }
            else if (!shop.sellsPotions)
            {
                // This message shows only when the shop sells neither potions nor gear.
                L.Label(new Rect(stockArea.x, y, stockArea.width, 24f * s), "Nothing for sale today.",
                    St(13f, UIKit.Text3, TextAnchor.MiddleLeft));
            }

            // ---- your bag, on the right
            Rect bagArea = new Rect(win.x + 630f * s, win.y + 104f * s, GW * s - 660f * s, GH - 130 * s);
            UIKit.VLine(bagArea.x - 20f * s, bagArea.y, bagArea.height, UIKit.Line);

            if (shop.buysItems)
            {
                SectionTitle(bagArea.x, bagArea.y, bagArea.width, "Sell from your bag", $"{hero.bag.Count} / 20");
                // The bag grid gets its own hover locals, so it can replace the stock hover only
                // when a bag tile is actually under the mouse.
                Item bagHover = null; Rect bagRect = default;
                Item sell = Grid(new Rect(bagArea.x, bagArea.y + 28f * s, bagArea.width, 400f * s), hero.bag, Hero.BagSize, 5, hero, ref bagHover, ref bagRect);
                if (bagHover != null) { hover = bagHover; hoverRect = bagRect; footer = $"Click to sell for {Commerce.SellPrice(bagHover):N0} gold  ·  the Exchange pays more"; }
                // After hero.Sell, SaveSoon is called so the sale gets saved.
                if (sell != null) { hero.Sell(sell); RealmGame.SaveSoon(); }
            }
            else
            {
                SectionTitle(bagArea.x, bagArea.y, bagArea.width, "Selling");
                L.Label(new Rect(bagArea.x, bagArea.y + 28f * s, bagArea.width, 60f * s),
                    $"{shop.keeper} only deals in remedies. Sell your finds at the market stalls or the Grand Exchange.",
                    St(13f, UIKit.Text2, TextAnchor.UpperLeft, wrap: true));
            }

            // One tip is drawn last, above both grids, for whichever one was hovered.
            HoverTip(hero, hover, hoverRect, footer);
        }

        // ------------------------------------------------------------------ bank

        void DrawBank(Hero hero)
        {
            const float GW = 1080f;
            float GH = 680f * s;
            var win = Window(GW * s, GH, "Bank of the Watch", out bool closeGone, "Your vault is safe here, whatever the Deep takes from you out there.");
            if (closeGone) { CloseTown(); return; }
            GoldBadge(new Rect(win.xMax - 230f * s, win.y + TagRange * s, 150f * s, 32f * s), hero.gold);

            float x = win.x + 30f * s;
            float y = win.y + 96f * s;
            // bankTab is kept between frames: 0 all gear, 1 weapons, 2 armour, 3 materials.
            bankTab = UIKit.Segmented(new Rect(x, y, 520f * s, 34f * s), new[] { "All gear", "Weapons", "Armour", "Materials" }, bankTab);
            // Sort and direction controls apply only to the gear tabs.
            if (bankTab < 3)
            {
                int sort = UIKit.Segmented(new Rect(x + 540f * s, y, 300f * s, 34f * s), new[] { "Name", "Value", "Level" }, bankSort);
                if (sort != bankSort) bankSort = sort;
                if (UIKit.GhostButton(new Rect(x + 850f * s, y, 170f * s, 34f * s), bankDesc ? "High to low  ↓" : "Low to high  ↑", true))
                    bankDesc = !bankDesc;
            }
            Item hover = null; Rect hoverRect = default; string footer = null;
            // Both areas have zero height; Grid only uses width and position, and heights are
            // worked out where they are needed.
            Rect vaultArea = new Rect(x, y + 52f * s, 600f * s, 0f);
            Rect bagArea = new Rect(win.x + 670f * s, y + 52f * s, GW * s - 700f * s, 0f);
            UIKit.VLine(bagArea.x - 20f * s, bagArea.y, GH - 170f * s, UIKit.Line);

            // Materials keep their own two-sided list.
            if (bankTab == 3) { DrawBankMaterials(hero, vaultArea, bagArea, GH); return; }

            // Tab 0 keeps everything. Tab 1 keeps only Weapon-slot items. On tab 2, (bankTab == 1)
            // is false, so it keeps every item whose slot is not Weapon.
            var list = new List<Item>();
            foreach (Item it in Bank.Items)
                if (bankTab == 0 || (bankTab == 1) == (it.Slot == GearSlot.Weapon)) list.Add(it);
            // The three orders are name (ignoring case), sell price and item level. Each one is
            // ascending.
            System.Comparison<Item> order = bankSort == 0 ? (a, b) => string.Compare(a.name, b.name, System.StringComparison.OrdinalIgnoreCase)
                                          : bankSort == 1 ? (a, b) => SellPrice(a).CompareTo(SellPrice(b))
                                          : new System.Comparison<Item>((a, b) => a.itemLevel.CompareTo(b.itemLevel));
            list.Sort(order);
            // Descending is the ascending result reversed.
            if (bankDesc) list.Reverse();

            SectionTitle(vaultArea.x, vaultArea.y, vaultArea.width, "Vault", $"{Bank.Items.Count} stored  ·  no limit  ·  click to withdraw");
            // The grid shows at least Bank.Slots cells, otherwise enough rows of 8 for the list
            // plus one spare cell. 15 items need ceil(16 / 8) = 2 rows, or 16 cells; 16 items need
            // ceil(17 / 8) = 3 rows, or 24 cells.
            int count = Mathf.Max(Bank.Slots, Mathf.CeilToInt((list.Count + 1) / 8f) * 8);
            // The grid fills the whole card, and scrolls, so the window only ever has one size regardless of
            // how much has been stored in it.
            float cellEst = (vaultArea.width - 16f * s - 7 * 8f * s) / 8f + 8f * s;
            // The scroll area runs from under the vault heading down to just above the gold card.
            Rect scrollArea = new Rect(vaultArea.x, vaultArea.y + 28f * s, vaultArea.width, win.yMax - 112f * s - (vaultArea.y + 28f * s));
            // The content height is rows times cellEst. cellEst repeats Grid's cell width for 8
            // columns over the width left after 16 for the scrollbar, plus one gap.
            bankScroll = GUI.BeginScrollView(scrollArea, bankScroll, new Rect(0, 0, vaultArea.width - 16f * s, Mathf.Ceil(count / 8f) * cellEst));
            // The grid starts at (0, 0) because the scroll view's content space begins there.
            Item take = Grid(new Rect(0, 0, vaultArea.width - 16f * s, 0), list, count, 8, hero, ref hover, ref hoverRect);
            GUI.EndScrollView();
            // The tip was measured in the scrolled area's space; put it back where the content actually is.
            if (hover != null) hoverRect.position += scrollArea.position - bankScroll;
            // The footer is set only after hoverRect has been moved back to screen space.
            if (hover != null) footer = "Click to take into your bag";
            // The withdrawal runs once the scroll view has been closed.
            if (take != null) Bank.Withdraw(hero, take);

            // Gold the vault is safe with, and the way to move it.
            Rect goldCard = new Rect(vaultArea.x, win.yMax - 100f * s, vaultArea.width, 72f * s);
            UIKit.Card(goldCard);
            // The vault's own gold, shown with a label, apart from the hero's gold in the header.
            GoldBadge(new Rect(goldCard.x + 18f * s, goldCard.y + 8f * s, 260f * s, 26f * s), Bank.Gold, "In the vault");
            L.Label(new Rect(goldCard.x + 18f * s, goldCard.y + 36f * s, 260f * s, 24f * s), "Gold in the vault is never lost.", St(12f, UIKit.Text3, TextAnchor.MiddleLeft));
            float bw = 70f * s;
            // Four buttons of equal width are packed against the card's right edge, 8 apart.
            float bx = goldCard.xMax - 4 * (bw + 8f * s) - 10f * s;
            float byT = goldCard.y + 17f * s;
            // Each button is enabled only when the side it takes from holds enough: 100 for the
            // fixed steps, anything at all for "All", which passes that side's whole total.
            if (UIKit.GhostButton(new Rect(bx, byT, bw, 38f * s), "+100", hero.gold >= 100)) Bank.DepositGold(hero, 100);
            if (UIKit.GoldButton(new Rect(bx + (bw + 8f * s), byT, bw, 38f * s), "+ All", hero.gold > 0)) Bank.DepositGold(hero, hero.gold);
            if (UIKit.GhostButton(new Rect(bx + 2 * (bw + 8f * s), byT, bw, 38f * s), "-100", Bank.Gold >= 100)) Bank.WithdrawGold(hero, 100);
            if (UIKit.GhostButton(new Rect(bx + 3 * (bw + 8f * s), byT, bw, 38f * s), "- All", Bank.Gold > 0)) Bank.WithdrawGold(hero, Bank.Gold);

            SectionTitle(bagArea.x, bagArea.y, bagArea.width, "Your bag", "click to deposit");
            Item dep = null; Rect depRect = default;
            // The bag grid has Hero.BagSize slots in 5 columns and its own hover locals.
            Item put = Grid(new Rect(bagArea.x, bagArea.y + 28f * s, bagArea.width, 0), hero.bag, Hero.BagSize, 5, hero, ref dep, ref depRect);
            // A hovered bag tile wins over a hovered vault tile for the single tip.
            if (dep != null) { hover = dep; hoverRect = depRect; footer = "Click to store in the vault"; }
            if (put != null) Bank.Deposit(hero, put);

            float by = win.yMax - 116f * s;
            // The loop walks a copy of the bag, so it stays valid if depositing removes items from
            // hero.bag.
            if (UIKit.GhostButton(new Rect(bagArea.x, by, bagArea.width, 38f * s), "Deposit your whole bag", hero.bag.Count > 0))
                foreach (Item it in new List<Item>(hero.bag))
                    Bank.Deposit(hero, it);

            // Enabled while the pouch holds any material at all.
            if (UIKit.GhostButton(new Rect(bagArea.x, by + 46f * s, bagArea.width, 38f * s), "Deposit every material in your pouch", Skills.Pouch.Count > 0))
                Bank.DepositAllMats();

            HoverTip(hero, hover, hoverRect, footer);
        }

        /// <summary>
        /// The two-sided materials ledger: the vault's haul on the left, the pouch on the right, each row with its
        /// own amount buttons.
        /// </summary>
        void DrawBankMaterials(Hero hero, Rect vault, Rect right, float h)
        {
            // Both lists get the window height less the fixed chrome; the pouch side is 50 shorter
            // still.
            float list = h - 230f * s;
            SectionTitle(vault.x, vault.y, vault.width, "Vault materials", "withdraw to your pouch  ·  no limit");
            // The vault side counts with Bank.MatCount and shows withdraw buttons.
            MatList(new Rect(vault.x, vault.y + 28f * s, vault.width, list), ref matVaultScroll, deposit: false, Bank.MatCount, "Nothing stored yet. Deposit materials from your pouch on the right.");

            SectionTitle(right.x, right.y, right.width, "Your pouch", "deposit 1 · 5 · 10 · all");
            // The pouch side counts with Skills.Count and shows deposit buttons.
            MatList(new Rect(right.x, right.y + 28f * s, right.width, list - 50f * s), ref matPouchScroll, deposit: true, Skills.Count, "Your pouch is empty.");
        }

        void MatList(Rect area, ref Vector2 scroll, bool deposit, System.Func<string, int> count, string empty)
        {
            float rowH = 34f * s;
            var held = new List<(MaterialDef m, int n)>();
            // Only materials with a positive count are kept, in the order Skills.Materials lists
            // them.
            foreach (MaterialDef m in Skills.Materials) { int n = count(m.id); if (n > 0) held.Add((m, n)); }
            // With nothing held, the message is drawn and the method returns before the scroll
            // view opens, so there is no unmatched Begin.
            if (held.Count == 0) { L.Label(new Rect(area.x, area.y, area.width, 24f * s), empty, St(13f, UIKit.Text3, TextAnchor.MiddleLeft)); return; }
            // Unlike the vault grid, this content rectangle uses the area's own coordinates, so
            // rows are placed starting at area.y.
            scroll = GUI.BeginScrollView(area, scroll, new Rect(area.x, area.y, area.width - 16f * s, held.Count * rowH));
            float ty = area.y;
            foreach (var (m, n) in held)
            { MatRow(new Rect(area.x, ty, area.width - 16f * s, rowH - 4f * s), m, n, deposit); ty += rowH; }
            GUI.EndScrollView();
        }

        void MatRow(Rect row, MaterialDef m, int n, bool deposit)
        {
            UIKit.Card(row);
            MaterialIcon(new Rect(row.x + 4f * s, row.y + 2f * s, row.height - 4f * s, row.height - 4f * s), m);
            L.Label(new Rect(row.x + row.height + 6f * s, row.y, 200f * s, row.height), $"{m.name}  <color=#{UIKit.Hex(UIKit.Text3)}>×{n}</color>",
                St(12.5f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            // Depositing offers 1, 5, 10 or all; withdrawing offers 1, 10 or all.
            int[] opts = deposit ? new[] { 1, 5, 10, n } : new[] { 1, 10, n };
            // The captions line up with opts; the last entry is the full count n, shown as "All".
            string[] cap = deposit ? new[] { "1", "5", "10", "All" } : new[] { "1", "10", "All" };
            float bw = 46f * s;
            for (int k = 0; k < opts.Length; k++)
            {
                // Buttons are right-aligned, and button k sits (opts.Length - k) slots from the
                // right edge. When depositing, button 0 is four slots in. Every option is enabled
                // whenever n is above zero.
                if (!UIKit.GhostButton(new Rect(row.xMax - (opts.Length - k) * (bw + 4f * s), row.y + 3f * s, bw, row.height - 6f * s), cap[k], n > 0)) continue;
                // The side the list was built for decides whether the amount moves into the vault
                // or out of it.
                if (deposit) Bank.DepositMat(m.id, opts[k]); else Bank.WithdrawMat(m.id, opts[k]);
            }
        }

        /// <summary>Starts keeping a workstation's window open; it stays there until you walk away.</summary>
        public static void OpenStation(Workstation st)
        {
            // A null station is ignored, and the current window stays as it is.
            if (st == null) return;
            townStation = st;
            // The openers that come before the station in UpdateTown's order are cleared, so its
            // distance check measures from this station.
            townNpc = null; townStone = null; townFire = null;
            // A Furnace opens Furnace, an Anvil opens Anvil, and every other kind opens Craft.
            townWin = st.kind == StationKind.Furnace ? TownWin.Furnace
                    : st.kind == StationKind.Anvil ? TownWin.Anvil : TownWin.Craft;
            // Plays the click sound as the window opens.
            RealmAudio.Play(Sfx.Click, 1f, 0.05f);
        }
    }
}
