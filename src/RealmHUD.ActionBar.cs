/*
 * Draws several immediate-mode GUI pieces of the hero's screen and opens the town windows, all
 * scaled by the shared factor s. The pieces are a gathering progress bar, the spellbook window
 * with its hotbar rebinding, the strip of active buff pills, a corner FPS and ping readout, the
 * statistics window, and the tutorial tour panel. MeasureFrame keeps fpsSmooth and fpsMin current,
 * and both DrawPerf and DrawStats read them. The spellbook holds bindingSlot across GUI events, so
 * a slot chosen on one click is waiting for the key pressed on a later event. The static Open
 * methods set townWin and the town fields, which choose the town window that is shown.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Realm {
    public partial class RealmHUD : MonoBehaviour {
        /// <summary>The chop-it-out bar at the foot of the screen while the hero
        /// is at it. There is no monster to start a timer, so the chopping itself
        /// shows the swing: a sweep you can feel arriving the way the next hit does.
        /// Moving cancels, and the bar goes with it, so the screen is bare the
        /// moment a step is taken rather than holding yesterday's tree.</summary>
        void DrawGatherBar(Hero hero) {
            // Nothing is drawn unless a gather is in progress, so the bar disappears on the same
            // frame the gather stops.
            if (!Gathering.Busy) return;
            float bw = 340f * s, bh = 46f * s;
            // The bar is centred horizontally and sits a fixed 166 scaled units plus the margin M
            // above the bottom edge.
            Rect r = new Rect(Screen.width / 2f - bw / 2f, Screen.height - M - 96f * s - 70f * s, bw, bh);
            UIKit.Pill(r, UIKit.A(UIKit.Bg0, 0.88f), UIKit.A(Gold, 0.6f));
            L.Label(new Rect(r.x + 16f * s, r.y + 4f * s, bw - 32f * s, 20f * s), Gathering.Label, St(12.5f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            L.Label(new Rect(r.x + 16f * s, r.y + 4f * s, bw - 32f * s, 20f * s), "move to stop", St(11f, UIKit.Text3, TextAnchor.MiddleRight, UIKit.Face.Body));
            // Gathering.Fraction fills the bar from empty to full as the current gather
            // progresses.
            UIKit.Bar(new Rect(r.x + 16f * s, r.y + 29f * s, bw - 32f * s, 7f * s), Gathering.Fraction, Gold, GoldHi);
        }

        /// <summary>The ten-slot hotbar plus the rest of the kit: every ability this class
        /// knows, what it does, and a key to put it on. Class abilities are granted by
        /// combat level, so watching that number climb here is the reward for having fought.</summary>
        void DrawSpellbook(Hero hero) {
            ClassDef c = hero.def;
            float w = 1000f * s, h = 660f * s;
            // The four unlock levels in the subtitle are written here as literals.
            Rect r = Window(w, h, "Spellbook",
                out bool closed, string.Format("{0}  ·  combat level {1}  ·  new abilities are learned at combat {2}, {3}, {4} and {5}", c.name, Combat.CombatLevel, 20, 40, 65, 90));
            // Closing the window also drops a pending rebind, so the spellbook never reopens still
            // waiting for a key.
            if (closed) { showSpellbook = false; bindingSlot = -1; return; }
            Event e = Event.current;

            // While a slot is waiting, the next key pressed becomes that slot's key.
            if (bindingSlot >= 0) {
                KeyCode pressed = KeyCode.None;
                // A key press is captured only on KeyDown events with a real key code; other
                // events leave pressed at None.
                if (e.type == EventType.KeyDown && e.keyCode != KeyCode.None) pressed = e.keyCode;
                else if (e.type == EventType.MouseDown && e.button >= 2) pressed = KeyCode.Mouse0 + e.button;
                // Escape cancels the wait and is never bound.
                if (pressed == KeyCode.Escape) { bindingSlot = -1; e.Use(); }
                else if (pressed != KeyCode.None) {
                    // A reserved key leaves bindingSlot unchanged, so the slot keeps waiting for
                    // another key after the toast.
                    if (Spellbook.IsReserved(pressed)) RealmGame.Toast(pressed + " is already used by the game: choose another key");
                    else { Spellbook.Bind(bindingSlot, pressed); RealmAudio.Play(Sfx.Click); bindingSlot = -1; }
                    // The event is consumed in both branches so the key or click does not also
                    // reach buttons drawn later this frame.
                    e.Use();
                }
            }

            float x = r.x + 30f * s, y = r.y + 96f * s;
            L.Label(new Rect(x, y, 300f * s, 18f * s), UIKit.Caps("Your hotbar", false), St(11f, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            L.Label(new Rect(x, y, w - 60f * s, 18f * s), "Click a key to change it  ·  slot 1 is also the right mouse button", St(11.5f, UIKit.Text3, TextAnchor.MiddleRight, UIKit.Face.Body));
            y += 26f * s;

            // Ten slots have nine 8-unit gaps between them, which is where the 72 comes from. The
            // width left after margins and gaps is split evenly across the slots.
            float slotW = (w - 60f * s - 72f * s) / Spellbook.Slots;
            float slotH = 76f * s;
            for (int i = 0; i < Spellbook.Slots; i++) {
                Rect sr = new Rect(x + i * (slotW + 8f * s), y, slotW, slotH);
                // Loadout holds an index into the class's skills, or a negative value for an empty
                // slot. That value is what turns ss into null below.
                int si = Spellbook.Loadout[i];
                SkillDef ss = si >= 0 ? c.skills[si] : null;
                UIKit.Card(sr, selected: ss != null);

                Rect icon = new Rect(sr.x + (slotW - 40f * s) / 2f, sr.y + 6f * s, 40f * s, 40f * s);
                UIKit.Pill(icon, UIKit.Bg0, UIKit.A(Gold, ss != null ? 0.6f : 0.2f));
                if (ss != null) {
                    // Skills from index 4 onward take a tint blended toward their own colour.
                    // Earlier skills use plain gold.
                    UIKit.DrawIcon(new Rect(icon.x + 8f * s, icon.y + 8f * s, 24f * s, 24f * s),
                        RealmIcons.Skill(c.id, si), si >= 4 ? Color.Lerp(GoldHi, ss.color, 0.45f) : GoldHi);
                } else {
                    L.Label(icon, "+", St(18f, UIKit.Text3, TextAnchor.MiddleCenter, UIKit.Face.Bold));
                }
                if (sr.Contains(e.mousePosition)) {
                    // Slots from index 6 are described as the small slots above the bar.
                    UIKit.Tooltip(new Rect(sr.center.x - 110f * s, sr.yMax + 4f * s, 220f * s, 36f * s),
                        ss != null ? "<b>" + ss.name + "</b>" : (i >= 6 ? "Empty  ·  small slot above the bar" : "Empty"));
                }

                // The key this slot answers to, which is also the button that rebinds it.
                bool waiting = bindingSlot == i;
                // The key pill along the bottom of the slot is both the key readout and the rebind
                // control.
                Rect keyBtn = new Rect(sr.x + 6f * s, sr.yMax - 26f * s, sr.width - 12f * s, 20f * s);
                bool keyHover = keyBtn.Contains(e.mousePosition);
                UIKit.Pill(keyBtn, waiting ? UIKit.A(Gold, 0.3f) : keyHover ? UIKit.Bg3 : UIKit.Bg0,
                    UIKit.A(Gold, waiting ? 1f : keyHover ? 0.8f : 0.45f));
                L.Label(keyBtn, waiting ? "press a key" : Spellbook.KeyName(i), St(waiting ? 10.5f : 12f, waiting ? GoldHi : Gold, TextAnchor.MiddleCenter, UIKit.Face.Bold));
                // An invisible button over the drawn pill catches the click. Clicking the slot
                // that is already waiting cancels the wait instead of restarting it.
                if (GUI.Button(keyBtn, GUIContent.none, GUIStyle.none)) {
                    bindingSlot = waiting ? -1 : i;
                    RealmAudio.Play(Sfx.Click);
                }
                // The × button appears only on filled slots and empties the slot without touching
                // its key.
                if (ss != null && UIKit.GhostButton(new Rect(sr.xMax - 22f * s, sr.y + 4f * s, 18f * s, 18f * s), "×", true))
                    Spellbook.Clear(i);
            }
            y += slotH + 8f * s;

            // Default keys restores the key bindings only. Which skills sit in which slot is left
            // as it is.
            if (UIKit.GhostButton(new Rect(r.xMax - 30f * s - 150f * s, y, 150f * s, 26f * s), "Default keys", true))
                Spellbook.ResetKeys();
            y += 36f * s;

            UIKit.HLine(x, y, w - 60f * s, UIKit.Line);
            y += 12f * s;

            // Everything the class knows. Unlocked ones can be reached from the owned
            // key now by reassigning a slot, so that is said plainly on each card.
            Rect list = new Rect(x, y, w - 60f * s, r.yMax - 24f * s - y);
            // The list below shows every skill of the class, whether it is unlocked or locked.
            int n = c.skills.Length;
            const int cols = 2;
            float gap = 12f * s;
            // The 18 units are kept back for the vertical scrollbar, and the rest is split into
            // two columns with one gap between them.
            float cardW = (list.width - 18f * s - gap) / cols;
            float cardH = 150f * s;
            // The row count rounds up, so an odd number of skills still gets a last row. For
            // example, 7 skills give 4 rows.
            int rows = Mathf.CeilToInt(n / (float)cols);
            // The scroll content is exactly as tall as the rows of cards, so scrolling stops just
            // after the last card.
            bookScroll = GUI.BeginScrollView(list, bookScroll, new Rect(0, 0, list.width - 18f * s, rows * (cardH + gap)));
            for (int i = 0; i < n; i++) {
                SkillDef sk = c.skills[i];
                bool owned = Spellbook.Unlocked(c, i);
                // Cards fill left to right and then down. For example, i = 3 lands in column 1 of
                // row 1.
                Rect cr = new Rect((i % cols) * (cardW + gap), (i / cols) * (cardH + gap), cardW, cardH);
                // SlotOf gives the hotbar slot that holds this skill, or a negative value when the
                // skill is on no slot.
                int onKey = Spellbook.SlotOf(i);
                UIKit.Card(cr, selected: owned && onKey >= 0);
                Rect ico = new Rect(cr.x + 14f * s, cr.y + 14f * s, 60f * s, 60f * s);
                UIKit.Pill(ico, UIKit.Bg0, owned ? UIKit.A(sk.color, 0.8f) : UIKit.Line2);
                if (owned) UIKit.DrawIcon(new Rect(ico.x + 12f * s, ico.y + 12f * s, 36f * s, 36f * s), RealmIcons.Skill(c.id, i), i >= 4 ? Color.Lerp(GoldHi, sk.color, 0.45f) : GoldHi);
                else { UIKit.DrawIcon(new Rect(ico.x + 14f * s, ico.y + 14f * s, 32f * s, 32f * s), RealmIcons.Skill(c.id, i), UIKit.A(UIKit.Text3, 0.35f)); UIKit.DrawIcon(new Rect(ico.xMax - 22f * s, ico.yMax - 22f * s, 18f * s, 18f * s), "padlock", UIKit.Text2); }
                float tx = ico.xMax + 14f * s;
                float tw = cr.xMax - tx - 14f * s;
                L.Label(new Rect(tx, cr.y + 10f * s, tw, 22f * s), sk.name, St(15f, owned ? UIKit.Text : UIKit.Text2, TextAnchor.MiddleLeft, UIKit.Face.Bold));
                // The status reads "On key X" for a bound skill, "Learned" for an unlocked skill
                // with no slot, and the unlock level for a locked one.
                string status = owned ? (onKey >= 0 ? "On key " + Spellbook.KeyName(onKey) : "Learned") : "Combat level " + sk.unlock;
                L.Label(new Rect(tx, cr.y + 10f * s, tw, 22f * s), status, St(11.5f, owned ? (onKey >= 0 ? GoldHi : UIKit.Ok) : UIKit.Text3, TextAnchor.MiddleRight, UIKit.Face.Bold));
                string cost = string.Format("{0}  ·  <color=#{1}>{2} mana</color>  ·  {3:0.#}s cooldown",
                    sk.KindName, UIKit.Hex(new Color(0.55f, 0.75f, 1f)), Num.F(hero.ManaCost(sk)), sk.cooldown);
                // Range is shown in preference to radius, and a skill with neither is described as
                // self-cast. Heal skills show their multiplier as healing; other skills show it as
                // damage, and only when it is positive.
                string where = (sk.range > 0 ? string.Format("{0:0} m range", sk.range) : sk.radius > 0 ? string.Format("{0:0.#} m radius", sk.radius) : "On yourself")
                    + (sk.damageMult > 0 && sk.kind != SkillKind.Heal ? string.Format("  ·  {0:0}% damage", sk.damageMult * 100f) : sk.kind == SkillKind.Heal ? string.Format("  ·  heals {0:0}%", sk.damageMult * 100f) : "");
                L.Label(new Rect(tx, cr.y + 33f * s, tw, 17f * s), cost, St(11.5f, UIKit.Text2, TextAnchor.MiddleLeft, UIKit.Face.Body));
                L.Label(new Rect(tx, cr.y + 50f * s, tw, 17f * s), where, St(11.5f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Body));
                L.Label(new Rect(tx, cr.y + 70f * s, tw, 38f * s), sk.description, St(12.5f, owned ? UIKit.Text2 : UIKit.Text3, TextAnchor.UpperLeft, UIKit.Face.Body, true));
                Rect km = new Rect(tx, cr.yMax - 34f * s, tw, 24f * s);
                if (owned) {
                    L.Label(new Rect(km.x, km.y, 70f * s, km.height), "Place on", St(11.5f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Body));
                    // Each key button is at most 40 units wide. It shrinks when the card is too
                    // narrow to fit every slot with 4-unit gaps.
                    float mw = Mathf.Min(40f * s, (km.width - 74f * s) / Spellbook.Slots - 4f * s);
                    for (int k = 0; k < Spellbook.Slots; k++) {
                        Rect kr = new Rect(km.x + 74f * s + k * (mw + 4f * s), km.y, mw, km.height);
                        bool here = onKey == k;
                        bool hov = kr.Contains(e.mousePosition);
                        UIKit.Pill(kr, here ? UIKit.A(Gold, 0.3f) : hov ? UIKit.Bg3 : UIKit.Bg0, UIKit.A(Gold, here ? 1f : hov ? 0.7f : 0.3f));
                        L.Label(kr, Spellbook.KeyName(k), St(11f, here ? GoldHi : UIKit.Text2, TextAnchor.MiddleCenter, UIKit.Face.Bold));
                        if (GUI.Button(kr, GUIContent.none, GUIStyle.none)) {
                            // Clicking the slot a skill is already on takes it off. Any other slot
                            // assigns the skill to that slot.
                            if (here) Spellbook.Clear(k); else Spellbook.Assign(k, i);
                            RealmAudio.Play(Sfx.Click);
                        }
                    }
                } else {
                    // A bar showing progress to its unlock, the way skill cards show XP.
                    const int CombatFloor = 3;
                    // Progress is measured from combat level 3 up to the skill's unlock level. For
                    // example, at combat 20 with unlock 40, the bar shows (20 − 3) / 37 ≈ 0.46.
                    // The Max(1) guards an unlock at or below the floor, and Clamp01 keeps the
                    // result in range.
                    float frac = Mathf.Clamp01((Combat.CombatLevel - (float)CombatFloor) / Mathf.Max(1f, sk.unlock - (float)CombatFloor));
                    UIKit.Bar(new Rect(km.x, km.y + 8f * s, km.width, 8f * s), frac, UIKit.A(Gold, 0.5f), Gold);
                }
            }
            GUI.EndScrollView();
        }

        void MeasureFrame() {
            // OnGUI runs once per input and layout event, so sampling only on Repaint counts each
            // rendered frame once.
            if (Event.current.type != EventType.Repaint) return;
            // The floor on the delta keeps the division finite when a frame reports zero time.
            float dt = Mathf.Max(0.0001f, Time.unscaledDeltaTime);
            float fps = 1f / dt;
            // Each frame moves the smoothed value 8% of the way toward the instant value, which
            // damps the readout's jitter.
            fpsSmooth = Mathf.Lerp(fpsSmooth, fps, 0.08f);
            // The floor is remembered for five seconds and then starts again, so one
            // dropped frame at a zone change does not haunt the readout all session.
            if (Time.unscaledTime > fpsMinReset) { fpsMin = fps; fpsMinReset = Time.unscaledTime + 5f; }
            else fpsMin = Mathf.Min(fpsMin, fps);
        }

        /// <summary>
        /// Times of 60 s and over show as whole minutes rounded up, and shorter times as seconds
        /// rounded up. For example, 90 s gives "2m" and 59.2 s gives "60s".
        /// </summary>
        static string Left(float seconds) {
            return seconds >= 60f ? Mathf.CeilToInt(seconds / 60f) + "m" : Mathf.CeilToInt(seconds) + "s";
        }

        /// <summary>Everything currently acting on the hero, drawn as a strip of small
        /// icon pills under the HP and mana bars. Each one carries its own timer and a
        /// hover card, so what is active and for how long is never a guess.</summary>
        void DrawBuffs(Hero hero) {
            // The same list is refilled on every call. Entries therefore exist only while their
            // condition holds this frame.
            buffs.Clear();

            if (Meals.Food != null)
                buffs.Add(("donut", Meals.Food.name, Left(Meals.FoodLeft),
                    "<b>" + Meals.Food.name + "</b>  ·  food\n" + Meals.Food.Boosts + "\nStrength raises damage, attack raises accuracy and damage, defence cuts damage taken.",
                    new Color(1f, 0.8f, 0.45f)));
            if (Meals.Drink != null)
                buffs.Add(("health-potion", Meals.Drink.name, Left(Meals.DrinkLeft),
                    "<b>" + Meals.Drink.name + "</b>  ·  drink\n" + Meals.Drink.Boosts + "\nMana is a bigger pool, mana regen refills it faster, magic raises ability damage.",
                    new Color(0.55f, 0.75f, 1f)));
            MaterialDef cooked = Skills.Boosted;
            // A cooked-dish boost counts only until BoostUntil. After that it vanishes from the
            // strip even if Skills.Boosted is still set.
            if (cooked != null && Time.time < Skills.BoostUntil) {
                // The boost enum value is used directly as an index into the skill names.
                string which = cooked.boostAll ? "every skill" : Skills.Names[(int)cooked.boost];
                buffs.Add(("cooking-pot", cooked.name, Left(Skills.BoostUntil - Time.time),
                    string.Format("<b>{0}</b>  ·  cooked dish\n+{1} {2}: counts as {1} levels higher, so fewer misses, burns and slips.",
                        cooked.name, cooked.boostLv, which), new Color(0.55f, 1f, 0.65f)));
            }
            // PotionReady holds the seconds left on the potion cooldown, so any positive value
            // means a potion is not yet usable.
            if (hero.PotionReady > 0f)
                buffs.Add(("health-potion", "Potion", Left(hero.PotionReady),
                    string.Format("<b>Potion cooling down</b>\nA potion heals {0:0}% of your life, one every {1:0} s.\nYour pouch holds {2} (more as you level).",
                        30f, 12f, hero.MaxPotions), new Color(1f, 0.45f, 0.42f)));
            // Buffs without a duration pass an empty time string, and the timer label is skipped
            // for them below.
            if (Slayer.HasTask)
                buffs.Add(("bird-claw", "Slayer edge", "", string.Format("<b>Slayer edge</b>\nOn task: +{0:0}% damage to {1}.",
                    15f, Slayer.MonsterName(Slayer.Current.type)), new Color(0.95f, 0.55f, 0.4f)));
            // The safe-haven and resting entries exclude each other. Resting shows only outside a
            // safe zone, more than 6 s after the last hit, and while health is below max.
            if (hero.InSafeZone)
                buffs.Add(("castle", "Safe haven", "", "<b>Safe haven</b>\nNo combat here. Life returns at 4% a second and mana three times as fast.", new Color(0.55f, 0.9f, 0.75f)));
            else if (Time.time - LastHurt(hero) > 6f && hero.Health.current < hero.Health.max)
                buffs.Add(("healing", "Resting", "", "<b>Out of combat</b>\nLife returns slowly (0.6% a second) once nothing has hit you for 6 seconds.", new Color(0.6f, 0.95f, 0.6f)));

            if (buffs.Count == 0) return;
            // The strip starts just right of a 440-unit-wide area at the margin, and each pill
            // moves the next one along by 42 scaled units.
            float x = M + 440f * s + 12f * s, y = M + 40f * s, size = 34f * s;
            foreach (var b in buffs) {
                Rect r = Block(new Rect(x, y, size, size));
                UIKit.Pill(r, UIKit.A(UIKit.Bg0, 0.85f), UIKit.A(b.c, 0.7f));
                UIKit.DrawIcon(new Rect(r.x + 7f * s, r.y + 5f * s, 20f * s, 20f * s), b.icon, b.c);
                if (b.time.Length > 0) L.Label(new Rect(r.x, r.yMax - 2f * s, r.width, 14f * s), b.time, St(9.5f, UIKit.Text2, TextAnchor.MiddleCenter, UIKit.Face.Bold));
                // The hover card is placed below the pill, clearing the timer label drawn under
                // it.
                if (r.Contains(Event.current.mousePosition)) UIKit.Tooltip(new Rect(r.x, r.yMax + 18f * s, 300f * s, 92f * s), b.tip);
                x += size + 8f * s;
            }
        }

        static float LastHurt(Hero hero) { return hero.LastHurtAt; }

        /// <summary>Frames per second and ping in the corner, so a player whose machine or
        /// connection is what makes things feel slow can find out why, and the readout stays
        /// quiet until it is wanted.</summary>
        void DrawPerf() {
            // The readout is off until showPerf is set.
            if (!showPerf) return;
            // A negative ping is treated as having no connection and shown as "offline".
            string ms = NetStats.PingMs >= 0 ? string.Format("{0:0} ms", NetStats.PingMs) : "offline";
            // The FPS colour is green at 55 and above, amber from 30, and red below 30.
            Color fpsCol = fpsSmooth >= 55f ? new Color(0.45f, 0.9f, 0.5f) : fpsSmooth >= 30f ? new Color(1f, 0.78f, 0.35f) : new Color(1f, 0.4f, 0.35f);
            string txt = string.Format("<color=#{0}>{1:0} FPS</color>  ·  {2:0.0} ms  ·  <color=#{3}>{4}</color>",
                UIKit.Hex(fpsCol), fpsSmooth, 1000f / Mathf.Max(1f, fpsSmooth), UIKit.Hex(NetStats.Grade(NetStats.PingMs)), ms);
            GUIStyle st = St(10.5f, UIKit.Text2, TextAnchor.MiddleCenter, UIKit.Face.Bold);
            // The pill is sized to the measured text plus padding, then anchored to the
            // bottom-right corner.
            float w = st.CalcSize(new GUIContent(txt)).x + 20f * s;
            Rect r = new Rect(Screen.width - w - 8f * s, Screen.height - 26f * s, w, 20f * s);
            UIKit.Pill(r, UIKit.A(UIKit.Bg0, 0.7f));
            L.Label(r, txt, st);
        }

        /// <summary>The whole record in one window: combat, skilling, the economy, time
        /// played and this session's frame and network figures. Everything shown is kept,
        /// not recomputed, so opening it is free.</summary>
        void DrawStats(Hero hero) {
            // The window shrinks to fit small screens, at most the screen width less margins and
            // 88% of the height.
            float w = Mathf.Min(980f * s, Screen.width - 40f * s), h = Mathf.Min(620f * s, Screen.height * 0.88f);
            Rect r = Window(w, h, "Statistics",
                out bool closed, "Your hero's record, this session, and how the game and the connection are running  ·  F2");
            if (closed) { showStats = false; return; }
            // All holds the lifetime totals and Session holds the figures since this session
            // started. Most rows show both side by side.
            GameStats.Data all = GameStats.All, ses = GameStats.Session;

            // Below 1 MiB the size is shown as whole KB, and above that as MB to one decimal. For
            // example, 2,097,152 bytes reads "2.0 MB".
            string Kb(long b) { return b < 1024 * 1024 ? string.Format("{0:0} KB", b / 1024f) : string.Format("{0:0.0} MB", b / 1048576f); }
            float cw = (w - 60f * s - 40f * s) / 3f;
            float y = r.y + 100f * s;

            // The total level is the sum over every skill, and relies on the SkillId values
            // matching the positions in Skills.Names.
            int Total() { int t = 0; for (int i = 0; i < Skills.Names.Length; i++) t += Skills.Level((SkillId)i); return t; }
            // Column reads y, r and cw from the enclosing method, so every column starts at the
            // same height. Columns are spaced by cw plus a 20-unit gutter.
            void Column(int col, string heading, params (string name, string a, string b)[] rows) {
                float cx = r.x + 30f * s + col * (cw + 20f * s);
                L.Label(new Rect(cx, y, cw, 18f * s), heading.ToUpper(), St(11f, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold));
                float cy = y + 24f * s;
                for (int i = 0; i < rows.Length; i++) {
                    // Rows alternate between two dark bands, which keeps long columns readable.
                    Color band = (i % 2 == 0) ? new Color(0.05f, 0.04f, 0.03f, 0.5f) : new Color(0.09f, 0.07f, 0.05f, 0.5f);
                    Rect br = new Rect(cx, cy, cw, 22f * s);
                    UIKit.Pill(br, band, new Color(0, 0, 0, 0));
                    L.Label(new Rect(cx, cy, cw * 0.55f, 22f * s), rows[i].name, St(12f, UIKit.Text));
                    // When a row has a session value, the lifetime value is drawn right-aligned in
                    // the left part. The session value then takes the dim right-hand column.
                    if (rows[i].b != null) L.Label(new Rect(cx, cy, cw * 0.45f, 22f * s), rows[i].a, St(12.5f, UIKit.Text, TextAnchor.MiddleRight));
                    // A row with no second value shows its single value in the right-hand column
                    // instead.
                    L.Label(new Rect(cx + cw * 0.55f, cy, cw * 0.45f, 22f * s), rows[i].b ?? rows[i].a, St(12.5f, UIKit.Text3, TextAnchor.MiddleRight));
                    cy += 24f * s;
                }
            }

            Column(0, "Combat",
                ("Combat level", Combat.CombatLevel.ToString(), null),
                ("Monsters slain", all.kills.ToString("N0"), ses.kills.ToString("N0")),
                ("Bosses slain", all.bosses.ToString("N0"), ses.bosses.ToString("N0")),
                ("Damage dealt", Num.F(all.dealt), Num.F(ses.dealt)),
                ("Damage taken", Num.F(all.taken), Num.F(ses.taken)),
                ("Biggest hit", Num.F(all.biggestHit), null),
                ("Deaths", all.deaths.ToString("N0"), ses.deaths.ToString("N0")),
                ("Potions drunk", all.potions.ToString("N0"), ses.potions.ToString("N0")),
                ("Items looted", all.looted.ToString("N0"), ses.looted.ToString("N0")));
            Column(1, "Skilling, economy, travel",
                ("Total skill level", Total().ToString("N0"), null),
                ("Gathered", all.gathered.ToString("N0"), ses.gathered.ToString("N0")),
                ("Crafted and cooked", all.crafted.ToString("N0"), ses.crafted.ToString("N0")),
                ("Misses, burns, slips", all.failed.ToString("N0"), ses.failed.ToString("N0")),
                ("Gold earned", all.goldEarned.ToString("N0"), ses.goldEarned.ToString("N0")),
                ("Gold spent", all.goldSpent.ToString("N0"), ses.goldSpent.ToString("N0")),
                ("Gold now", hero.gold.ToString("N0"), null),
                ("Distance on foot", string.Format("{0:0.0} km", all.metres / 1000f), string.Format("{0:0.0} km", ses.metres / 1000f)),
                ("Time played", GameStats.Duration(all.seconds), GameStats.Duration(ses.seconds)));
            Column(2, "Performance and network",
                ("Frames per second", string.Format("{0:0}", fpsSmooth), null),
                ("Lowest (5 s)", string.Format("{0:0}", fpsMin), null),
                ("Frame time", string.Format("{0:0.0} ms", 1000f / Mathf.Max(1f, fpsSmooth)), null),
                ("Ping", NetStats.PingMs >= 0 ? string.Format("{0:0} ms", NetStats.PingMs) : "offline",
                    NetStats.PingBest >= 0 ? string.Format("{0:0}-{1:0}", NetStats.PingBest, NetStats.PingWorst) : null),
                ("Players online", RealmOnline.Live ? RealmOnline.Players.ToString() : "-", null),
                ("Messages in / out", string.Format("{0:0} / {1:0} /s", NetStats.InPerSec, NetStats.OutPerSec), null),
                ("Traffic in / out", string.Format("{0:0.0} / {1:0.0} KB/s", NetStats.KbInPerSec, NetStats.KbOutPerSec), null),
                ("Received", Kb(NetStats.BytesIn), NetStats.TotalIn.ToString("N0")),
                ("Sent", Kb(NetStats.BytesOut), NetStats.TotalOut.ToString("N0")));
            L.Label(new Rect(r.x + 30f * s, r.yMax - 34f * s, w - 60f * s, 18f * s),
                "F3 shows or hides the FPS and ping readout in the corner.",
                St(11f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Body));
        }

        /// <summary>The first ride: a short spoken trail that starts when the hero
        /// steps out of the keep, so the first minutes are someone walking you
        /// through the game rather than a game you have to work out. It holds still
        /// while anything else is open, so it cannot be fought off its own marks.</summary>
        void DrawTour() {
            // The panel shows only while a tour is running, and the tour's current step chooses
            // the text.
            if (!Tutorial.Touring) return;
            var stop = Tutorial.Tour[Tutorial.TourStep];
            float w = 560f * s, h = 190f * s;
            Rect r = Block(new Rect(Screen.width / 2f - w / 2f, Screen.height - 330f * s, w, h));
            UIKit.Panel(r, 1f, true);

            L.Label(new Rect(r.x + 24f * s, r.y + 16f * s, 120f * s, 18f * s),
                (Tutorial.TourStep + 1) + " / " + Tutorial.Tour.Length, St(11f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            L.Label(new Rect(r.x + 24f * s, r.y + 36f * s, w - 48f * s, 28f * s),
                stop.title, St(19f, GoldHi, TextAnchor.MiddleLeft, UIKit.Face.DisplayBold));
            L.Label(new Rect(r.x + 24f * s, r.y + 68f * s, w - 48f * s, 64f * s),
                stop.body, St(13.5f, UIKit.Text2, TextAnchor.UpperLeft, UIKit.Face.Body, true));

            float by = r.yMax - 50f * s;
            if (UIKit.GhostButton(new Rect(r.x + 24f * s, by, 100f * s, 34f * s), "Skip", true))
                Tutorial.EndTour();
            // Back is hidden on the first stop, where there is nothing to return to.
            if (Tutorial.TourStep > 0 &&
                UIKit.GhostButton(new Rect(r.xMax - 254f * s, by, 100f * s, 34f * s), "Back", true)) Tutorial.Back();
            // On the last stop the button reads "Let's go", but it still calls the same Next.
            bool last = Tutorial.TourStep == Tutorial.Tour.Length - 1;
            if (UIKit.GoldButton(new Rect(r.xMax - 144f * s, by, 120f * s, 34f * s), last ? "Let's go" : "Next", true))
                Tutorial.Next();
        }

        /// <summary>
        /// Any window other than None counts as the town being open.
        /// </summary>
        public static bool TownOpen => townWin != TownWin.None;
        /// <summary>
        /// Opening an NPC clears the waystone, fire and quest selection so that only this NPC's
        /// window has state. A role with no case here leaves townWin unchanged.
        /// </summary>
        public static void OpenNpc(TownNpc npc) {
            if (npc == null) return;
            townNpc = npc;
            townStone = null;
            townFire = null;
            questSel = null;
            // Both the tutorial and the story quests are told the NPC's name, whatever window
            // opens.
            Tutorial.OnTalk(npc.displayName);
            StoryQuest.Talk(npc.displayName);
            switch (npc.role) {
                case NpcRole.Merchant: townWin = TownWin.Shop; break;
                case NpcRole.Banker: townWin = TownWin.Bank; break;
                case NpcRole.Exchange: townWin = TownWin.Exchange; break;
                case NpcRole.QuestGiver: townWin = TownWin.Quest; break;
                case NpcRole.QuestBoard: townWin = TownWin.Board; break;
                case NpcRole.SlayerMaster: townWin = TownWin.Slayer; break;
                case NpcRole.Contracts: townWin = TownWin.Contracts; break;
                case NpcRole.Stable: townWin = TownWin.Stable; break;
                // The agent's note belongs to one visit, not to the game:
                // it is about the house he was just talked to, and saying
                // where a cellar will dig is only true for that plot.
                case NpcRole.EstateAgent: townWin = TownWin.Agent; houseNote = null; break;
                case NpcRole.Sawmill: townWin = TownWin.Sawmill; houseNote = null; break;
                // The riddle NPC opens no town window. It clears townNpc and hands off to
                // OpenRiddle.
                case NpcRole.Riddle: { townNpc = null; OpenRiddle(); break; }
            }
            // The click sound plays for every NPC, including roles that opened nothing.
            RealmAudio.Play(Sfx.Click);
        }

        /// <summary>
        /// Travel needs a waystone. A null one returns before any state changes and before the
        /// sound.
        /// </summary>
        public static void OpenTravel(Waystone w) {
            if (w == null) return;
            townStone = w;
            townNpc = null;
            townFire = null;
            // The NPC and fire fields are cleared just above, so the travel window is not left
            // pointing at a previous source.
            townWin = TownWin.Travel;
            RealmAudio.Play(Sfx.Click);
        }

        /// <summary>
        /// Unlike the other Open methods, this one first calls CloseTown and then sets both
        /// townMeals and townThing to the shop.
        /// </summary>
        public static void OpenMeals(MealShop shop) {
            CloseTown();
            townMeals = shop;
            townThing = shop;
            townWin = TownWin.Meals;
            RealmAudio.Play(Sfx.Click);
        }
    }
}
