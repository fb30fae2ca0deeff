/*
 * Draws the lower and world-anchored layers of the HUD with Unity's immediate-mode GUI: the
 * objective list, the ability dock with its cast bar and flight buttons, the event feed, toasts,
 * the banner, the portal and save indicators, loot labels, enemy nameplates and floating combat
 * numbers, plus a shared window frame and loot colours. Each method runs every GUI pass, reads
 * live state from the hero, RealmGame, Fx, LootDrop and Enemy, and lays out rects from the screen
 * edges using the scale s and margin M. Several methods also change shared state. DrawObjectives
 * writes trackedGoal and nextResolve, DrawFeed and DrawNotifications remove expired entries from
 * feed and RealmGame.Toasts, and Window sets windowOpen and lastWindow.
 */
using UnityEngine;

namespace Realm
{
    public partial class RealmHUD : MonoBehaviour
    {
        // ---- Core objective stack ---------------------------------------------

        void DrawObjectives(Hero hero)
        {
            var g = RealmGame.Instance;
            var goals = new System.Collections.Generic.List<(string text, string sub, bool done)>();

            // QuestGoals fills the list first, so quest goals come before the fixed core chain
            // both in list order and on screen.
            QuestGoals(goals);
            // The core chain is checked against live counters on every pass. The kill count is
            // capped with Mathf.Min, so 30 kills reads "25 / 25 slain" rather than "30 / 25".
            goals.AddRange(new[]
            {
                ("Clear the Dunes", $"{Mathf.Min(g.kills, 25)} / 25 slain", g.kills >= 25),
                ("Reach combat 59", $"Combat {hero.CombatLevel} / 59", hero.CombatLevel >= 59),
                ("Slay the Tyrant Rex", g.rexKills > 0 ? "Defeated" : "Bone Quarry  ·  north", g.rexKills > 0),
                ("Reach combat 75", $"Combat {hero.CombatLevel} / 75", hero.CombatLevel >= 75),
                ("Break the Serpent King", g.serpentKills > 0 ? "Defeated" : "Serpent Pit  ·  south-east", g.serpentKills > 0),
            });
            // Only unfinished goals are kept, in their original order. When every goal is done, a
            // placeholder row keeps n at least 1, so active[0] always exists for the loop below.
            var active = goals.FindAll(x => !x.done);
            if (active.Count == 0) active.Add(("The Deep sleeps, for now", "New regions are coming", false));

            // UpdateTracking gets the whole unfinished list before the panel trims it to three
            // rows.
            UpdateTracking(hero, active);

            // Core + up to two side quests, choosable, and the map follows.
            int n = Mathf.Min(3, active.Count);
            // If the list shrinks below the tracked index, for example from three rows to two
            // while trackedGoal is 2, tracking falls back to the first row.
            if (trackedGoal >= n) trackedGoal = 0;

            // Height is a 50-unit header plus 46 per row. With n = 3 that is (50 + 138) * s. The
            // panel sits 254 * s below the top margin, right-aligned.
            float w = 300 * s, h = (50 + n * 46) * s;
            var panel = Block(new Rect(Screen.width - w - M, M + 214f * s + 40f * s, w, h));
            UIKit.Panel(panel);
            L.Label(new Rect(panel.x + 18f * s, panel.y + 14f * s, w, 18f * s),
                UIKit.Caps("Objectives"), St(11, Gold, anchor: TextAnchor.MiddleLeft, UIKit.Face.Bold));
            UIKit.HLine(panel.x + 18f * s, panel.y + 38f * s, w - 36f * s, UIKit.Line);

            for (int i = 0; i < n; i++)
            {
                // Row tops use the same 46 * s stride as the height formula, starting 48 * s into
                // the panel, just below the divider at 38 * s.
                float y = panel.y + (48 + i * 46) * s;
                bool on = i == trackedGoal;
                var row = new Rect(panel.x + 8f * s, y - 4f * s, w - 16f * s, 44f * s);
                // The tracked row always gets the gold pill. Other rows get a faint pill only
                // while the mouse is over them.
                if (on) UIKit.Pill(row, UIKit.A(Gold, 0.10f), UIKit.A(Gold, 0.45f));
                else if (row.Contains(Event.current.mousePosition)) UIKit.Pill(row, UIKit.A(UIKit.Bg3, 0.6f));

                UIKit.Diamond(new Rect(panel.x + 18f * s, y + 5f * s, 9f * s, 9f * s), on ? Gold : UIKit.Text3);
                L.Label(new Rect(panel.x + 36f * s, y, w - 54f * s, 20f * s), active[i].text,
                    St(14, on ? UIKit.Text : UIKit.Text2, anchor: TextAnchor.MiddleLeft, UIKit.Face.Bold));
                L.Label(new Rect(panel.x + 36f * s, y + 20f * s, w - 54f * s, 18f * s), active[i].sub,
                    St(12, UIKit.Text3, anchor: TextAnchor.MiddleLeft, f: UIKit.Face.Body));
                // The distance appears only on the tracked row, and only when TrackedPointer holds
                // a position. It is measured on the XZ plane and ignores height. A pointer at (10,
                // 5, 0) and a hero at (4, 0, 8) give dx 6 and dz -8, so it shows "10 m",
                // right-aligned in the title's rect.
                if (on && TrackedPointer is Vector3 w3)
                    L.Label(new Rect(panel.x + 36f * s, y, w - 54f * s, 20f * s),
                        $"{new Vector2(w3.x - hero.transform.position.x, w3.z - hero.transform.position.z).magnitude:0} m",
                        St(11, GoldHi, anchor: TextAnchor.MiddleRight, UIKit.Face.Bold));

                // The button has no content or style and spans the whole row, so the visuals come
                // only from what was drawn above and the button just catches the click. Clicking
                // also zeroes nextResolve.
                if (GUI.Button(row, GUIContent.none, GUIStyle.none))
                { trackedGoal = i; nextResolve = 0f; RealmAudio.Play(Sfx.Click, 1, 0.05f); }
            }
        }

        // ---- Bottom dock -------------------------------------------------------

        void DrawDock(Hero hero)
        {
            // The dock holds seven slots, six gaps and 20 * s of padding on each side. At s = 1
            // that is 462 + 60 + 40 = 562 wide, centred horizontally with its bottom 30 * s below
            // the slot row.
            float slot = 66 * s, gap = 10 * s;
            int n = 7; // 1-6 set, then the heal
            float w = slot * n + gap * (n - 1) + 40 * s;
            float y = Screen.height - M - slot - 30 * s;
            var dock = Block(new Rect(Screen.width / 2f - w / 2f, y, w, slot + 30 * s));

            // Casting sits just above the dock, centred, so the bar reads as cast time.
            if (hero.Casting)
            {
                // CastingAbility is used directly as an index into the hero's skill definitions.
                var def = hero.def.skills[hero.CastingAbility];
                // The cast bar is lifted by slot * 0.62, which is the height of the weapon-power
                // row, plus 52 * s, so it clears that row.
                var cb = new Rect(Screen.width / 2f - 150 * s, dock.y - slot * 0.62f - 52 * s, 300 * s, 22 * s);
                UIKit.Panel(new Rect(cb.x - 8 * s, cb.y - 6 * s, cb.width + 16 * s, cb.height + 12 * s),
                    0.95f, true);
                // The divisor is floored at 0.01, so a zero CastTotal cannot divide by zero.
                UIKit.Bar(cb, hero.CastT / Mathf.Max(0.01f, hero.CastTotal), def.color, Color.Lerp(def.color, UIKit.Ember, .5f));
                // The remaining time is clamped at 0, so an overrun cast never shows a negative
                // value.
                L.Label(cb, $"{def.name}  ·  {Mathf.Max(0, hero.CastTotal - hero.CastT):0.0}s",
                    St(11.5f, UIKit.Text, anchor: TextAnchor.MiddleCenter, UIKit.Face.Bold));
            }

            UIKit.Panel(dock);

            // Mount controls sit just beside the dock while airborne, so you can
            // rise and land without releasing the mouse to press a key.
            if (Mounts.Flying)
            {
                // Both flight buttons sit to the right of the dock and are passed through Block
                // like the other interactive rects.
                var up = Block(new Rect(dock.xMax + 14 * s, dock.y + 4 * s, 120 * s, 32 * s));
                var dn = Block(new Rect(dock.xMax + 14 * s, dock.y + 42 * s, 120 * s, 32 * s));
                UIKit.GhostButton(up, "Fly up  ·  Space");
                UIKit.GhostButton(dn, Mounts.Landed ? "Landed" : "Fly down  ·  X", !Mounts.Landed);
                // GetMouseButton reports whether the button is held, so FlyInput is set on every
                // pass while it stays down, not once per click. The GhostButton return values are
                // not used here.
                if (Input.GetMouseButton(0))
                {
                    var m = Event.current.mousePosition;
                    if (up.Contains(m)) Mounts.FlyInput = 1f;
                    else if (dn.Contains(m)) Mounts.FlyInput = -1f;
                }
            }

            // Six ability slots (1-6), then the healing potion, then four weapon
            // powers in a smaller row above the dock.
            for (int i = 0; i <= 10; i++)
            {
                // i runs from 0 to 10. Values below MainSlots are ability slots, MainSlots itself
                // is the potion, and values above it are weapon powers. This mapping relies on
                // MainSlots being 6, since 6 + 1 + 4 = 11. For example, i = 6 is the heal and i =
                // 7 is the first weapon power.
                bool isHeal = i == Spellbook.MainSlots;
                // The heal position is skipped, so i = 7 to 10 map to loadout indices 6 to 9.
                int slotIdx = i < Spellbook.MainSlots ? i : i - 1; // ability slots run 0-5
                Rect r;
                if (i <= Spellbook.MainSlots)
                {
                    // The main row steps by slot + gap from a 20 * s inset, which puts the heal in
                    // the seventh position.
                    r = new Rect(dock.x + 20 * s + i * (slot + gap), dock.y + 10 * s, slot, slot);
                }
                else
                {
                    // Weapon powers, set above the dock.
                    float ws = slot * 0.62f, wg = gap * 0.6f;
                    // wi runs 0 to 3 across the four weapon powers.
                    int wi = slotIdx - Spellbook.MainSlots;
                    float totalW = 4 * ws + 3 * wg;
                    // The four smaller slots are centred over the dock, and the row's bottom sits
                    // 8 * s above the dock's top edge.
                    r = Block(new Rect(
                        dock.center.x - totalW / 2f + wi * (ws + wg),
                        dock.y - ws - 8 * s, ws, ws));
                    if (wi == 0)
                    {
                        // The backing panel is drawn only once, at the first weapon slot, and
                        // spans all four. It comes before that slot's pill, so every slot draws on
                        // top of it.
                        UIKit.Panel(Block(new Rect(r.x - 8 * s, r.y - 6 * s, totalW + 16 * s, ws + 12 * s)), 0.85f);
                    }
                }
                float size = r.width;
                // The heal uses -1 and no definition. An ability slot whose loadout entry is
                // negative also gets no definition, which marks it empty.
                int skill = isHeal ? -1 : Spellbook.Loadout[slotIdx];
                var def = skill >= 0 ? hero.def.skills[skill] : null;
                bool empty = !isHeal && def == null;
                // For the heal, "has mana" means at least one potion, and readiness means the same
                // thing. An ability is ready only when it is affordable and its cooldown has
                // reached 0.
                bool hasMana = isHeal ? hero.potions > 0 : !empty && hero.mana >= hero.ManaCost(def);
                bool ready = isHeal ? hasMana : hasMana && hero.Cooldowns[skill] <= 0;

                bool hover = r.Contains(Event.current.mousePosition);
                // The border turns gold only when the slot is ready, and goes fully opaque on
                // hover.
                UIKit.Pill(r, hover ? UIKit.Bg3 : UIKit.Bg2,
                    ready ? UIKit.A(Gold, hover ? 1 : 0.55f) : UIKit.Line2);

                // Slots shrink with the smaller weapon row, so everything inside
                // is laid out against the actual size, not a fixed pixel count.
                float pad = size * 0.20f;
                if (empty)
                {
                    // The smaller glyph is used when size < slot, which only happens in the weapon
                    // row.
                    L.Label(r, "+", St(size < slot ? 15 : 22, UIKit.A(UIKit.Text3, .6f), anchor: TextAnchor.MiddleCenter, UIKit.Face.Bold));
                }
                else
                {
                    var icon = isHeal ? "health-potion" : RealmIcons.Skill(hero.def.id, skill);
                    // The tint is chosen in this order. The heal is always reddish. An
                    // unaffordable ability is blue-grey. A ready ability is gold, blended toward
                    // its own colour when its skill index is 4 or above. Anything else is dim
                    // text.
                    Color tint = isHeal ? new Color(1f, .42f, .40f)
                               : !hasMana ? new Color(.45f, .55f, .85f, .7f)
                               : ready ? (skill >= 4 ? Color.Lerp(GoldHi, def.color, .45f) : GoldHi) : UIKit.Text2;
                    UIKit.DrawIcon(new Rect(r.x + pad, r.y + pad, size - pad * 2, size - pad * 2), icon, tint);
                }

                if (isHeal)
                {
                    // The potion count badge sits in the slot's top-right corner.
                    var badge = new Rect(r.xMax - 24 * s, r.y + 4 * s, 20 * s, 18 * s);
                    UIKit.Pill(badge, UIKit.Bg0, UIKit.A(Gold, .6f));
                    L.Label(badge, hero.potions.ToString(), St(11, GoldHi, anchor: TextAnchor.MiddleCenter, UIKit.Face.Bold));
                }
                else if (!empty)
                {
                    // The overlay fraction is the remaining cooldown over the full cooldown,
                    // clamped to 0..1. The label shows whole seconds at 1 or more and one decimal
                    // below that, so 3.4 reads "3" and 0.46 reads "0.5".
                    float left = hero.Cooldowns[skill];
                    if (left > 0)
                    {
                        UIKit.Cooldown(r, Mathf.Clamp01(left / def.cooldown));
                        L.Label(r, left >= 1 ? $"{left:0}" : $"{left:0.0}",
                            St(size < slot ? 12 : 17, UIKit.Text, anchor: TextAnchor.MiddleCenter, UIKit.Face.Bold));
                    }
                }

                // The heal's key is fixed as Q. Other slots ask Spellbook for the key bound to
                // their loadout index.
                string key = isHeal ? "Q" : Spellbook.KeyName(slotIdx);
                // The tag grows 7 units per key character. A one-character key hits the minimum 20
                // wide and sits 22 from the right edge. A five-character key is 41 wide and sits
                // 43 from the edge.
                var tag = new Rect(r.xMax - Mathf.Max(22, 8 + key.Length * 7) * s, r.yMax - 18 * s, Mathf.Max(20, 6 + key.Length * 7) * s, 16 * s);
                UIKit.Pill(tag, UIKit.A(UIKit.Bg0, .9f));
                L.Label(tag, key, St(10.5f, Gold, anchor: TextAnchor.MiddleCenter, UIKit.Face.Bold));

                if (hover)
                {
                    // The tooltip text uses rich-text colour tags built from Hex. Slot 0 also
                    // mentions right click.
                    string tipBody = isHeal
                        ? $"<b>Healing potion</b>   <color=#{UIKit.Hex(UIKit.Text3)}>Q</color>\nRestores 40% life and cures poison."
                        : empty ? $"<b>Empty slot</b>   <color=#{UIKit.Hex(UIKit.Text3)}>{key}</color>\nOpen the Spellbook (N) to place an ability here."
                        : $"<b>{def.name}</b>   <color=#{UIKit.Hex(UIKit.Text3)}>{(slotIdx == 0 ? key + " · right click" : key)}</color>\n"
                        + $"<color=#{UIKit.Hex(new Color(.55f, .75f, 1))}>{Num.F(hero.ManaCost(def))} mana</color>   ·   {def.cooldown:0.#}s cooldown\n"
                        + $"<color=#{UIKit.Hex(UIKit.Text2)}>{def.description}</color>";
                    // The tooltip is centred on the slot and raised 104 * s, so it sits fully
                    // above the slot.
                    UIKit.Tooltip(new Rect(r.center.x - 150 * s, r.y - 104 * s, 300 * s, 94 * s), tipBody);
                }
                // Weapon powers pass loadout indices 6 to 9 to UseSkill. An empty slot opens the
                // Spellbook instead of casting.
                if (GUI.Button(r, GUIContent.none, GUIStyle.none))
                {
                    if (isHeal) hero.DrinkPotion();
                    else if (empty) { showSpellbook = true; RealmAudio.Play(Sfx.Click, 1, 0.05f); }
                    else hero.UseSkill(slotIdx);
                }
            }

            // Class progress along the bottom edge of the dock.
            float f = Combat.Progress(Combat.Targets(hero.def.id)[0]);
            // This thin bar runs along the dock's bottom padding, below the slot row.
            UIKit.Bar(new Rect(dock.x + 20 * s, dock.yMax - 11 * s, dock.width - 40 * s, 4 * s), f, Gold, GoldHi);
        }

        // ---- Event feed & banners ---------------------------------------------

        void DrawFeed()
        {
            // By default the feed's newest line sits 150 * s above the bottom edge.
            float y = Screen.height - 150 * s;
            // Don't stack the feed up over the docked chat box: start above it.
            if (chatOpen && chatRect.width > 0 && chatRect.x < 380 * s
                && chatRect.yMax > Screen.height * 0.5f)
            {
                // Mathf.Min means the chat box can only push the feed upward, never down.
                y = Mathf.Min(y, chatRect.y - 40 * s);
            }
            // Walking backwards puts the newest entry at the bottom with older ones above it. It
            // also lets RemoveAt drop expired entries without skipping any.
            for (int i = feed.Count - 1; i >= 0; i--)
            {
                var it = feed[i];
                float age = Time.time - it.time;
                // Entries live for 6 seconds.
                if (age > 6f) { feed.RemoveAt(i); continue; }
                // Entries fade in over the first 1/6 s and fade out over the last second. Age 0.05
                // gives 0.3, age 5.5 gives 0.5.
                float fade = Mathf.Clamp01(6 - age) * Mathf.Clamp01(age * 6);
                Rect r = new Rect(M, y, 340 * s, 32 * s);
                UIKit.Pill(r, UIKit.A(UIKit.Bg1, .82f * fade), UIKit.A(it.color, .5f * fade));
                if (it.icon != null)
                    UIKit.DrawIcon(new Rect(r.x + 10 * s, r.y + 7 * s, 18 * s, 18 * s), it.icon, UIKit.A(it.color, fade));
                else UIKit.Diamond(new Rect(r.x + 14 * s, r.y + 11 * s, 10 * s, 10 * s), UIKit.A(it.color, fade));
                L.Label(new Rect(r.x + 36 * s, r.y, r.width - 42 * s, r.height), it.text,
                    St(13, UIKit.A(it.color, fade), anchor: TextAnchor.MiddleLeft, UIKit.Face.Bold));
                // Each older entry sits 38 * s higher.
                y -= 38 * s;
            }
        }

        // Transient messages (level-ups loot toasts) that the feed doesn't cover.
        void DrawNotifications()
        {
            // Toasts stack downward from here, newest at the top, because the list is walked from
            // its end.
            float y = M + 100 * s;
            for (int i = RealmGame.Toasts.Count - 1; i >= 0; i--)
            {
                var t = RealmGame.Toasts[i];
                float age = Time.time - t.time;
                // Toasts expire after 5 seconds, and expired ones are removed here.
                if (age > 5f) { RealmGame.Toasts.RemoveAt(i); continue; }
                // Pickups, sales and equips go to the event feed instead.
                if (t.text.StartsWith("Picked up") || t.text.StartsWith("Sold") || t.text.StartsWith("Equipped"))
                {
                    // The "Picked up " prefix is stripped, and sales get the coin icon. The toast
                    // is then removed, so it reaches the feed only once.
                    Feed(t.text.Replace("Picked up ", ""), t.color,
                        t.text.StartsWith("Sold") ? "two-coins" : "swap-bag");
                    RealmGame.Toasts.RemoveAt(i);
                    continue;
                }
                // Toasts fade in over 0.2 s and out over their final second.
                float fade = Mathf.Clamp01(5 - age) * Mathf.Clamp01(age * 5);
                var st = St(14, UIKit.A(t.color, fade), anchor: TextAnchor.MiddleCenter, UIKit.Face.Bold);
                // The width fits the text plus 56 * s of padding but never exceeds the screen
                // width minus 40 * s.
                float w = Mathf.Min(Screen.width - 40 * s, st.CalcSize(new GUIContent(t.text)).x + 56 * s);
                var r = new Rect(Screen.width / 2f - w / 2f, y, w, 36 * s);
                UIKit.Panel(r, fade);
                L.Label(r, t.text, st);
                // Each following toast goes 42 * s lower.
                y += 42 * s;
            }
        }

        void DrawBanner()
        {
            float age = Time.time - bannerTime;
            // The banner shows for 5 seconds after bannerTime. A null title hides it entirely.
            if (age > 5f || bannerTitle == null) return;
            // The banner fades in over 0.5 s. The fade-out starts at about 4.33 s and reaches 0 at
            // 5 s.
            float fade = Mathf.Clamp01(age * 2) * Mathf.Clamp01((5 - age) * 1.5f);
            float y = Screen.height * 0.30f;
            // A dimmed strip behind the type, and two thin rules that frame it.
            UIKit.Fill(new Rect(0, y - 14 * s, Screen.width, 124 * s), new Color(0, 0, 0, .5f * fade));
            // The rules widen from 120 to 560 (times s) over the first two-thirds of a second,
            // then hold.
            float span = Mathf.Lerp(120, 560, Mathf.Clamp01(age * 1.5f)) * s;
            var rule = UIKit.A(bannerColor, fade);
            // The two rules are 96 * s apart, and each has a diamond centred on it.
            UIKit.HLine(Screen.width / 2f - span / 2f, y, span, rule);
            UIKit.HLine(Screen.width / 2f - span / 2f, y + 96 * s, span, rule);
            UIKit.Diamond(new Rect(Screen.width / 2f - 6 * s, y - 6 * s, 12 * s, 12 * s), rule);
            UIKit.Diamond(new Rect(Screen.width / 2f - 6 * s, y + 90 * s, 12 * s, 12 * s), rule);
            UIKit.Shadowed(new Rect(0, y + 8 * s, Screen.width, 54 * s), UIKit.Caps(bannerTitle, true),
                St(36, rule, anchor: TextAnchor.MiddleCenter, UIKit.Face.DisplayBold), true);
            L.Label(new Rect(0, y + 62 * s, Screen.width, 26 * s), bannerSub,
                St(15, UIKit.A(UIKit.Text, .85f * fade), anchor: TextAnchor.MiddleCenter, UIKit.Face.Body));
        }

        void DrawPortalAndSaved(Hero hero)
        {
            // The portal bar appears only while PortalProgress is above 0.
            if (hero.PortalProgress > 0f)
            {
                var r = new Rect(Screen.width / 2f - 160 * s, Screen.height * 0.62f, 320 * s, 8 * s);
                L.Label(new Rect(r.x, r.y - 26 * s, r.width, 22 * s), "Opening a portal to KLD",
                    St(14, UIKit.Text, anchor: TextAnchor.MiddleCenter, UIKit.Face.Bold));
                UIKit.Bar(r, hero.PortalProgress, Gold, GoldHi);
            }
            // unscaledTime keeps the "Game saved" fade moving even when Time.timeScale is 0.
            float since = Time.unscaledTime - RealmGame.LastSaveTime;
            if (since < 2.2f)
            {
                // Alpha falls linearly from 1 to 0 over 2.2 seconds.
                float a = 1f - since / 2.2f;
                var r = new Rect(Screen.width - 150 * s - M, Screen.height - 36 * s - M, 150 * s, 30 * s);
                UIKit.Pill(r, UIKit.A(UIKit.Bg1, .85f * a), UIKit.A(Gold, .6f * a));
                L.Label(r, "Game saved", St(12, UIKit.A(GoldHi, a), anchor: TextAnchor.MiddleCenter, UIKit.Face.Bold));
            }
        }

        // World-anchored HUD drawn in screen space after the 3D pass.
        void DrawLootLabels(Hero hero, Camera cam)
        {
            // Holding either Alt key shows labels for all nearby loot.
            bool forced = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
            // Loot shows on hover or while Alt is held: a plate in its rarity
            // colour with a small icon and the name.
            foreach (var l in LootDrop.All)
            {
                bool devShow = l.item != null && RealmSettings.AlwaysShowLoot;
                // Unless Alt is held, the loot is hovered, or the always-show setting applies to
                // an item drop, the label is skipped.
                if (!forced && hero.HoverLoot != l && !devShow) continue;
                // Labels for loot that is not hovered are culled beyond 22 units. The squared
                // distance is compared against 22², which avoids a square root. Hovered loot is
                // never culled by distance.
                if (hero.HoverLoot != l && (l.transform.position - hero.transform.position).sqrMagnitude > 22f * 22f) continue;
                Vector3 p = cam.WorldToScreenPoint(l.transform.position + Vector3.up * 1.1f);
                // A negative z means the point is behind the camera.
                if (p.z < 0) continue;
                var col = l.item != null ? ItemColor(l.item) : l.LabelColor;
                var st = St(12.5f, col, anchor: TextAnchor.MiddleLeft, UIKit.Face.Bold);
                // Open loot adds its countdown, rounded up and never below 0.
                string text = l.open ? $"{l.Label}  · anyone {Mathf.CeilToInt(Mathf.Max(0, l.Left))}s" : l.Label;
                float tw = st.CalcSize(new GUIContent(text)).x;
                float w = tw + 46 * s;
                // GUI y runs downward while screen y runs upward, hence Screen.height - p.y.
                var r = new Rect(p.x - w / 2f, Screen.height - p.y - 13 * s, w, 26 * s);
                bool focus = hero.HoverLoot == l;
                UIKit.Pill(r, UIKit.A(UIKit.Bg0, focus ? .95f : .80f), UIKit.A(col, focus ? 1f : .5f));
                string icon = l.item != null ? RealmIcons.ForItem(l.item)
                             : (l.potion ? "health-potion" : "two-coins");
                UIKit.DrawIcon(new Rect(r.x + 9 * s, r.y + 5 * s, 16 * s, 16 * s), icon, col);
                L.Label(new Rect(r.x + 32 * s, r.y, tw + 4, r.height), text, st);
                // An item this class can't equip gets a padlock on the label.
                if (l.item != null && !l.item.CanEquip(hero.def.id))
                    UIKit.DrawIcon(new Rect(r.xMax - 4 * s, r.y - 6 * s, 14 * s, 14 * s), "padlock", UIKit.Text2);
            }
        }

        void DrawNameplates(Hero hero, Camera cam)
        {
            if (!RealmSettings.ShowNameplates) return;
            foreach (var e in Enemy.All)
            {
                // Enemies without Health, dead enemies and bosses never get a nameplate.
                if (e.Health == null || e.Health.Dead || e.isBoss) continue;
                bool hovered = hero.HoverEnemy == e;
                // An enemy that is neither hovered nor elite shows a bar only once it has taken
                // damage.
                if (!hovered && e.Health.Fraction >= 1f && !e.isElite) continue;
                // Nameplates are culled beyond 28 units.
                if ((e.transform.position - hero.transform.position).magnitude > 28f) continue;
                var cc = e.GetComponent<CharacterController>();
                // The anchor sits 0.6 above the controller's height, or above 2 units when there
                // is no CharacterController.
                Vector3 p = cam.WorldToScreenPoint(e.transform.position + Vector3.up * ((cc != null ? cc.height : 2f) + 0.6f));
                if (p.z < 0) continue;

                float w = 76 * s;
                var r = new Rect(p.x - w / 2f, Screen.height - p.y, w, 6 * s);
                UIKit.HealthBar(r, e.Health.Fraction);
                // The name and combat level appear only for hovered or elite enemies.
                if (hovered || e.isElite)
                {
                    UIKit.Shadowed(new Rect(p.x - 130 * s, r.y - 20 * s, 260 * s, 18 * s),
                        $"{e.displayName}   <color=#{UIKit.Hex(UIKit.Text2)}>{Combat.ToCombat(e.level)}</color>",
                        St(12.5f, ThreatColor(e, hero), anchor: TextAnchor.MiddleCenter, UIKit.Face.Bold), true);
                }
            }
        }

        void DrawFloatingText(Camera cam)
        {
            foreach (var ft in Fx.Texts)
            {
                // k is the text's life fraction, clamped to 0..1.
                float k = Mathf.Clamp01(ft.age / Fx.TextLife);
                Vector3 wp = ft.worldPos;
                bool hit = ft.kind == Fx.Kind.Hit || ft.kind == Fx.Kind.Crit;
                // Hits drift along the camera's right axis with an ease-out of 1 - (1 - k)². At k
                // = 0.5 the text has moved 0.75 of drift × 0.9.
                if (hit) wp += cam.transform.right * ft.drift * (1 - (1 - k) * (1 - k)) * 0.9f;
                if (ft.kind == Fx.Kind.Hurt) wp -= Vector3.up * k * 1.2f; // incoming hurt settles downward
                Vector3 p = cam.WorldToScreenPoint(wp);
                if (p.z < 0) continue;
                // Anything that is neither a hit nor a crit counts as incoming and uses the larger
                // display face.
                bool crit = ft.kind == Fx.Kind.Crit, incoming = ft.kind != Fx.Kind.Hit && ft.kind != Fx.Kind.Crit;
                // A crit punches in, overshoots, and settles — size and glow ride the
                // same curve so the pop reads at a glance.
                float pop = 1f + (crit ? 0.9f : 0.45f) * Mathf.Clamp01(1f - ft.age * (crit ? 7f : 9f));
                // A crit at scale 1 and age 0 gets pop 1.9 and size 19 × 1.9 × 1.15 ≈ 41.5. From
                // age 1/7 s onward pop is 1.
                float size = (incoming ? 26f : 19f) * ft.scale * pop * (crit ? 1.15f : 1f);
                // Alpha stays at 1 until age 0.748, then falls linearly to 0 at 1.15.
                Color col = ft.color; col.a = 1 - Mathf.Clamp01((ft.age - 0.748f) / 0.402f);
                // Crits shake sideways for their first 0.15 s.
                float shake = crit && ft.age < 0.15f ? Mathf.Sin(ft.age * 120) * 2.5f * s : 0f;
                // This rect is a fixed 320 × 60, not scaled by s, and is centred on the projected
                // point.
                Rect r = new Rect(p.x - 160 + shake, Screen.height - p.y - 30, 320, 60);
                if (crit) // a warm glow under the number, right when it lands
                    UIKit.GlowRect(new Rect(r.center.x - 46 * s, r.center.y - 14 * s, 92 * s, 28 * s),
                        new Color(col.r, col.g * .8f, .1f, .35f * col.a), 16);
                var st = St(size, col, anchor: TextAnchor.MiddleCenter,
                    incoming ? UIKit.Face.DisplayBold : UIKit.Face.Bold);
                // A dark 8-way outline instead of the single offset drop shadow,
                // so a number stays readable over sand, trees and sky alike.
                var shadow = new GUIStyle(st);
                // The outline uses a copy of the style, so setting its colour leaves st unchanged.
                shadow.normal.textColor = new Color(0, 0, 0, col.a * .9f);
                float o = (crit ? 2.2f : 1.6f) * s;
                for (int i = 0; i < 8; i++)
                {
                    // The outline draws eight copies at 45° steps, radius o, each nudged 1.5 * s
                    // downward.
                    float a = i * Mathf.PI / 4f;
                    L.Label(new Rect(r.x + Mathf.Cos(a) * o, r.y + Mathf.Sin(a) * o + 1.5f * s, r.width, r.height), ft.text, shadow);
                }
                // The main text draws last, on top of the outline.
                L.Label(r, ft.text, st);
                if (crit) // a small label above, so you know it was a crit and not just a big hit
                    L.Label(new Rect(r.x, r.y - size * .55f, r.width, 20 * s), "CRITICAL",
                        St(11 * pop, new Color(1f, .92f, .6f, col.a), anchor: TextAnchor.MiddleCenter, UIKit.Face.Bold));
            }
        }
        static void EndWindow()
        {
            // Window may replace GUI.matrix, so callers end with this to restore identity drawing.
            GUI.matrix = Matrix4x4.identity;
        }

        /// <summary>
        /// This exposes windowWas as a static, readable without a HUD instance.
        /// </summary>
        public static bool WindowUp => windowWas;

        Rect Window(float w, float h, string title, out bool close, string subtitle = null)
        {
            // The window is centred, shifted 10 * s above the screen's midpoint.
            var rect = new Rect(Screen.width / 2f - w / 2f, Screen.height / 2f - h / 2f - 10 * s, w, h);
            TabTitle(title, title);
            // Only the first window of a frame darkens the screen.
            if (!Minimised(title) && !windowOpen)
            {
                // The matrix is reset first so the dimming fill covers the whole screen in raw
                // pixels.
                GUI.matrix = Matrix4x4.identity;
                UIKit.Fill(new Rect(0, 0, Screen.width, Screen.height), new Color(0, 0, 0, .25f));
            }
            // When Frame returns false, the rect comes back with close as Frame set it. In that
            // case windowOpen is not set and nothing more is drawn.
            if (!Frame(title, ref rect, out close, out var fullFrame)) return rect;
            // Once set, windowOpen makes later windows in the same frame skip the dimming fill.
            windowOpen = true;
            Block(fullFrame);
            UIKit.Panel(rect, 1, true);
            L.Label(new Rect(rect.x + 30 * s, rect.y + 20 * s, rect.width, 34 * s),
                UIKit.Caps(title, true), St(20, GoldHi, anchor: TextAnchor.MiddleLeft, UIKit.Face.DisplayBold));
            if (subtitle != null)
                L.Label(new Rect(rect.x + 30 * s, rect.y + 52 * s, rect.width - 60 * s, 18 * s), subtitle,
                    St(12.5f, UIKit.Text2, anchor: TextAnchor.MiddleLeft, UIKit.Face.Body));
            // The divider drops from 64 * s to 80 * s when a subtitle is present.
            UIKit.HLine(rect.x + 30 * s, rect.y + ((subtitle != null ? 80 : 64) * s), rect.width - 60 * s, UIKit.Line);
            // The × button's result replaces whatever Frame wrote to close.
            close = UIKit.GhostButton(new Rect(rect.xMax - 64 * s, rect.y + 20 * s, 36 * s, 36 * s), "×");
            Chrome(title, rect);
            // lastWindow holds the rect of the most recent window that drew fully.
            lastWindow = rect;
            return rect;
        }

        static Color ItemColor(Item it)
        {
            // High-contrast mode overrides only Magic, Rare and Legendary. Every other rarity
            // falls through to the item's own colour.
            if (RealmSettings.HighContrastLoot)
                switch (it.rarity)
                {
                    case Rarity.Magic:     return new Color(0.30f, 0.60f, 1.00f);
                    case Rarity.Rare:      return new Color(1.00f, 1.00f, 0.20f);
                    case Rarity.Legendary: return new Color(1.00f, 0.40f, 0.00f);
                }
            return it.Color;
        }
    }
}
