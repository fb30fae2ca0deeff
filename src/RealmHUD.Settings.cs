/*
 * Draws three immediate-mode overlays for the HUD: a how-to-play sheet, a death screen and a
 * tabbed settings window. Each is redrawn on every GUI pass, with every pixel size multiplied by
 * the scale field s. In the settings window the left column sets settingsTab, and the chosen page
 * edits RealmSettings, RealmAudio or Lang values in place. A single SettingsRows cursor stacks the
 * page rows, and changed display settings raise a dirty flag so Apply and Save run once at the end
 * of the pass. The page height measured on a Repaint pass sizes the next pass's scroll area.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    public partial class RealmHUD : MonoBehaviour
    {
        readonly List<Rect> panelRects = new();
        readonly List<Rect> nextPanelRects = new();
        readonly Dictionary<int, SaveData> saves = new Dictionary<int, SaveData>();
        int confirmDelete = -1;

        /// <summary>
        /// Every size below is multiplied by this; at s = 1.25 the 820-wide help window becomes
        /// 1025 pixels wide.
        /// </summary>
        float s = 1f;            // layout scale
        float hpGhost = 1f;

        /// <summary>
        /// Window draws the frame and reports its close control through x; when x is true, showHelp
        /// is cleared and the method returns before any row is drawn.
        /// </summary>
        void DrawHelp()
        {
            var r = Window(820 * s, 560 * s, "How to play", out bool x);
            if (x) { showHelp = false; return; }

            (string key, string what)[] rows =
            {
                ("Left click", "Move, or attack a monster (hold to keep going)"),
                ("Shift + click", "Attack where you stand"),
                ("Right click / 1", "First skill"), ("2  3  4", "Other skills"),
                ("Q", "Healing potion (cures poison)"), ("T", "Portal back to KLD"),
                ("I", "Inventory"), ("K", "Skills"), ("R", "Ride / dismount"), ("M", "World map"),
                ("E", "Talk, trade, travel, gather"), ("Alt", "Show all loot"), ("Esc", "Settings"),
                ("Wheel", "Zoom"), ("Arrows / right-drag", "Turn and tilt the camera (Home resets)"),
                ("Space / X", "Flying mount: climb / come down"), ("J", "Wardrobe"),
                ("P", "Season Pass and Royal Souq"),
            };
            // Two columns share the width after 90*s of gaps (30*s left, between and right); at s
            // = 1 and width 820 each column is (820 - 90) / 2 = 365.
            float colW = (r.width - 90 * s) / 2;
            for (int i = 0; i < rows.Length; i++)
            {
                // Even indices go in the left column and odd ones in the right, while i / 2 picks
                // the line; i = 5 lands in the right column at 88 + 2 * 40 = 168 below the top.
                float x2 = r.x + 30 * s + (i % 2) * (colW + 30 * s);
                float y2 = r.y + 88 * s + (i / 2) * 40 * s;
                // The key pill is 128*s wide and the description starts 140*s in, leaving a 12*s
                // gap, so the description gets colW - 140*s.
                var key = new Rect(x2, y2 + 4 * s, 128 * s, 28 * s);
                UIKit.Pill(key, UIKit.Bg2, UIKit.A(UIKit.Accent, .4f));
                L.Label(key, rows[i].key, St(12, GoldHi, TextAnchor.MiddleCenter, UIKit.Face.Bold));
                L.Label(new Rect(x2 + 140 * s, y2, colW - 140 * s, 36 * s), rows[i].what, St(13, UIKit.Text));
            }

            // showHelp is cleared before the tour starts so the sheet stops drawing over it.
            if (UIKit.GhostButton(new Rect(r.xMax - 210 * s, r.y + 24 * s, 150 * s, 32 * s), "Replay the tour"))
            { showHelp = false; Tutorial.StartTour(); }
            // The boss tips are anchored to the bottom of r, not placed after the last key row.
            L.Label(new Rect(r.x + 30 * s, r.yMax - 110 * s, r.width - 60 * s, 90 * s),
                "<b>Tyrant Rex</b>  dodge the red charge line, step out of the stomp ring, stand still when it roars.\n" +
                "<b>Serpent King</b>  each head breathes down a coloured line: fire burns, frost slows, venom poisons.",
                St(13, UIKit.Text2, TextAnchor.UpperLeft, UIKit.Face.Body, true));
        }

        /// <summary>
        /// Tints the whole screen dark red, then shows a centred card whose only action calls
        /// Respawn.
        /// </summary>
        void DrawDeath()
        {
            UIKit.Fill(new Rect(0, 0, Screen.width, Screen.height), new Color(0.12f, 0f, 0f, 0.55f));
            // Centred horizontally: the left edge is half the screen minus half the 520*s width;
            // the top sits at 32% of the screen height.
            var r = Block(new Rect(Screen.width / 2f - 260 * s, Screen.height * 0.32f, 520 * s, 230 * s));
            UIKit.Panel(r, 1f, true);
            UIKit.Shadowed(new Rect(r.x, r.y + 30 * s, r.width, 50 * s), UIKit.Caps("You have fallen", true), St(30, new Color(1f, 0.42f, 0.36f), TextAnchor.MiddleCenter, UIKit.Face.DisplayBold), true);
            L.Label(new Rect(r.x + 30 * s, r.y + 84 * s, r.width - 60 * s, 40 * s), "The Elders will carry you back to KLD. The Deep keeps a tithe of your gold.", St(13.5f, UIKit.Text2, TextAnchor.MiddleCenter, UIKit.Face.Body, true));
            if (UIKit.GoldButton(new Rect(r.x + 40 * s, r.yMax - 76 * s, r.width - 80 * s, 48 * s), "Return to KLD  ·  lose 10% gold"))
                RealmGame.Instance.Respawn();
        }

        // ---------------- Settings ----------------
        void DrawSettings()
        {
            // A 45% black veil over the whole screen sits behind the window.
            UIKit.Fill(new Rect(0, 0, Screen.width, Screen.height), new Color(0f, 0f, 0f, 0.45f));
            float w = 1000 * s;
            // The Admin tab is longer, so it gets a taller panel.
            float h = ((settingsTab == 6 && Admin.Unlocked) ? 820 : 660) * s;
            // Centred on screen, using the height chosen just above.
            var rect = Block(new Rect(Screen.width / 2f - w / 2, Screen.height / 2f - h / 2, w, h));
            UIKit.Panel(rect, 1f, true);

            // Tabs down the left.
            var side = new Rect(rect.x, rect.y, 250 * s, rect.height);
            // A one-pixel divider between tabs and page, inset 24*s at top and bottom.
            UIKit.Fill(new Rect(side.xMax, side.y + 24 * s, 1, side.height - 48 * s), UIKit.Line);
            L.Label(new Rect(side.x + 30 * s, side.y + 26 * s, side.width, 30 * s), UIKit.Caps("Settings", true), St(18, GoldHi, TextAnchor.MiddleLeft, UIKit.Face.DisplayBold));
            for (int i = 0; i < Tabs.Length; i++)
            {
                // Tabs are spaced 48*s apart, starting 84*s below the window top.
                var tr = new Rect(side.x + 18 * s, side.y + 84 * s + i * 48 * s, side.width - 36 * s, 40 * s);
                // Hover is read from Event.current, so the highlight follows the mouse on every
                // pass.
                bool on = i == settingsTab, over = tr.Contains(Event.current.mousePosition);
                if (on || over) UIKit.Pill(tr, on ? UIKit.Bg3 : UIKit.Bg2);
                if (on) UIKit.Fill(new Rect(tr.x, tr.y + 10 * s, 3 * s, tr.height - 20 * s), Gold);
                L.Label(new Rect(tr.x + 18 * s, tr.y, tr.width, tr.height), Tabs[i], St(14, on ? UIKit.Text : UIKit.Text2, TextAnchor.MiddleLeft, on ? UIKit.Face.Bold : UIKit.Face.Body));
                // The invisible button covers the whole tab and is evaluated even for the active
                // tab, so that click is taken up without changing the tab or playing a sound.
                if (GUI.Button(tr, GUIContent.none, GUIStyle.none) && !on)
                { settingsTab = i; RealmAudio.Play(Sfx.Click, 1f, 0.05f); }
            }

            // Pages keep the same shape: a heading and a column of rows.
            var px = new Rect(side.xMax + 36 * s, rect.y + 26 * s, rect.xMax - side.xMax - 72 * s, rect.height - 110 * s);
            // The heading reuses the tab's own label.
            L.Label(new Rect(px.x, px.y, px.width, 30 * s), Tabs[settingsTab], St(22, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.DisplayBold));
            float y = px.y + 50 * s;
            float rowH = 58f * s;
            bool dirty = false;
            // rows carries the layout cursor; its y is read back after the page, so every Row and
            // Switch stacks below the previous one.
            var rows = new SettingsRows { c = px, y = y, rowH = rowH, hud = this };
            Rect Row(string label, string desc) => rows.Row(label, desc);
            // Its result is ORed into dirty, so a changed toggle triggers the shared Apply and
            // Save.
            bool Switch(string label, string desc, ref bool v) => rows.Toggle(label, desc, ref v);

            // The view is 20*s wider than the page, and the content rect 20*s narrower than the
            // view, which leaves a gutter for the scrollbar.
            var pageView = new Rect(px.x, y, px.width + 20 * s, px.yMax - y);
            // Content height is the larger of the view height and the height measured on the last
            // Repaint, so a short page does not scroll.
            settingsScroll = GUI.BeginScrollView(pageView, settingsScroll, new Rect(pageView.x, pageView.y, pageView.width - 20 * s, Mathf.Max(pageView.height, settingsPageH)));

            // Tabs 0 to 4 and 6 have their own cases; any other index draws the Gameplay page.
            switch (settingsTab)
            {
                case 0: // Display
                    var r2 = Row("Quality", "Shadows, anti-aliasing and effect density");
                    // Segmented returns the picked index; comparing it with the stored value
                    // detects a change.
                    int q2 = UIKit.Segmented(new Rect(r2.x, r2.center.y - 17 * s, r2.width, 34 * s), new[] { "Low", "Medium", "High" }, RealmSettings.Quality);
                    bool quality = q2 != RealmSettings.Quality;
                    dirty |= quality;
                    RealmSettings.Quality = q2;
                    var rt = Row("Textures", "High: stone, sand and plaster grain on every surface, sharper ground (after a restart). Low: flat colours, faster.");
                    // This control fills only the right half of the row.
                    int tq = UIKit.Segmented(new Rect(rt.x + rt.width * .5f, rt.center.y - 17 * s, rt.width * .5f, 34 * s), new[] { "Low", "High" }, RealmSettings.DetailTextures ? 1 : 0);
                    // == binds tighter than !=, so this is (tq == 1) != DetailTextures: true only
                    // when the pick differs from the stored flag.
                    bool textures = tq == 1 != RealmSettings.DetailTextures;
                    if (textures) { RealmSettings.DetailTextures = tq == 1; dirty = true; }
                    // Surface detail is rebuilt only on the pass where quality or texture choice
                    // changed, not every frame.
                    if (quality || textures) SurfaceDetail.ApplyAll();
                    dirty |= Switch("Bloom", "Soft glow on fire, magic and lights", ref RealmSettings.Bloom);
                    dirty |= Switch("Colour grading", "Cinematic colour and vignette", ref RealmSettings.ColourGrading);
                    dirty |= Switch("Shadows", "Real-time shadows from the sun and lights", ref RealmSettings.Shadows);
                    dirty |= Switch("Particles & weather", "Dust, embers, sandstorms", ref RealmSettings.Particles);
                    dirty |= Switch("Screen shake", "Camera shake on big impacts", ref RealmSettings.ScreenShake);
                    dirty |= Switch("Damage numbers", "Numbers over hits and heals", ref RealmSettings.DamageNumbers);
                    dirty |= Switch("Profanity filter", "Show swear words in chat as asterisks", ref RealmSettings.ProfanityFilter);
                    break;
                case 1: // Window
                    dirty |= Switch("Fullscreen", "Borderless full screen", ref RealmSettings.Fullscreen);
                    dirty |= Switch("V-sync", "Match the monitor's refresh rate", ref RealmSettings.VSync);
                    dirty |= Switch("Comfort mode", "Up to 60 fps, 15 in the background, lowers graphics if your PC struggles", ref RealmSettings.Comfort);
                    int[] fpsOpts = { 0, 30, 60, 120, 144 };
                    // IndexOf gives -1 for a limit outside the list, say 75; Max shows it as Off,
                    // and the stored 75 stays until the player picks.
                    int fpsIdx = Mathf.Max(0, System.Array.IndexOf(fpsOpts, RealmSettings.FpsLimit));
                    // The hint changes with V-sync.
                    var rf = Row("Frame limit", RealmSettings.VSync ? "Applies when V-sync is off" : "Cap the frame rate");
                    int fpsPick = UIKit.Segmented(new Rect(rf.x, rf.center.y - 17 * s, rf.width, 34 * s), new[] { "Off", "30", "60", "120", "144" }, fpsIdx);
                    // The picked index maps back through fpsOpts, so choosing "120" (index 3)
                    // stores 120.
                    if (fpsPick != fpsIdx) { RealmSettings.FpsLimit = fpsOpts[fpsPick]; dirty = true; }
                    var rtod = Row("Time of day", "Day matches the bright 2D Realm; golden hour and dusk are moodier");
                    int tod = UIKit.Segmented(new Rect(rtod.x, rtod.center.y - 17 * s, rtod.width, 34 * s), Lighting.Names, RealmSettings.TimeOfDay);
                    // Lighting is reapplied right away so the new time of day shows while the
                    // window is open.
                    if (tod != RealmSettings.TimeOfDay) { RealmSettings.TimeOfDay = tod; Lighting.Apply(); dirty = true; }
                    // The last argument scales the shown number, so 1.05 reads as 105%.
                    float br = UIKit.Slider(Row("Brightness", "Overall exposure"), RealmSettings.Brightness, .7f, 1.4f, "{0:0}%", 100);
                    float co = UIKit.Slider(Row("Contrast", "Difference between light and shade"), RealmSettings.Contrast, .8f, 1.3f, "{0:0}%", 100);
                    float sa = UIKit.Slider(Row("Colour", "Saturation: from muted to vivid"), RealmSettings.Saturation, .6f, 1.5f, "{0:0}%", 100);
                    // Exact comparison works because an untouched slider hands back the value it
                    // was given.
                    dirty |= br != RealmSettings.Brightness || co != RealmSettings.Contrast || sa != RealmSettings.Saturation;
                    RealmSettings.Brightness = br; RealmSettings.Contrast = co; RealmSettings.Saturation = sa;
                    break;
                case 2: // Sound
                    // Volumes are checked by comparing their sum before and after; they save
                    // through RealmAudio.SaveSettings and never set dirty.
                    float before = RealmAudio.MasterVolume + RealmAudio.MusicVolume + RealmAudio.SfxVolume + RealmAudio.AmbienceVolume;
                    RealmAudio.MasterVolume = UIKit.Slider(Row("Master", "Everything"), RealmAudio.MasterVolume, 0, 1, "{0:0}%", 100);
                    RealmAudio.MusicVolume = UIKit.Slider(Row("Music", "Oud, ney and darbuka soundtrack"), RealmAudio.MusicVolume, 0, 1, "{0:0}%", 100);
                    RealmAudio.SfxVolume = UIKit.Slider(Row("Effects", "Combat, loot and interface sounds"), RealmAudio.SfxVolume, 0, 1, "{0:0}%", 100);
                    RealmAudio.AmbienceVolume = UIKit.Slider(Row("Ambience", "Desert breeze and sandstorms"), RealmAudio.AmbienceVolume, 0, 1, "{0:0}%", 100);
                    // Approximately absorbs float noise in the summed totals.
                    if (!Mathf.Approximately(before, RealmAudio.MasterVolume + RealmAudio.MusicVolume + RealmAudio.SfxVolume + RealmAudio.AmbienceVolume))
                        RealmAudio.SaveSettings();
                    break;
                case 3: // Language & UI
                    var rl = Row("Language", "English or Arabic for menus, quests and everything else on screen");
                    // The language choice sits at the right end of the row, 260*s wide.
                    int lang = UIKit.Segmented(new Rect(rl.xMax - 260 * s, rl.center.y - 16 * s, 260 * s, 32 * s), new[] { "English", "العربية" }, Lang.Arabic ? 1 : 0);
                    // Same precedence as the textures check; Lang.Set applies at once and does not
                    // mark the page dirty.
                    if (lang == 1 != Lang.Arabic) { Lang.Set(lang == 1); RealmAudio.Play(Sfx.Click, 1f, 0.05f); }
                    var rth = Row("Theme", "Accent colour for every panel");
                    var presets = RealmSettings.Presets;
                    // Presets share the row width evenly; six presets in a 600-wide row give
                    // 100-wide cells, each pill 94 wide after a 3-pixel inset on both sides.
                    float cell = rth.width / presets.Length;
                    for (int i = 0; i < presets.Length; i++)
                    {
                        var cr = new Rect(rth.x + i * cell + 3 * s, rth.center.y - 16 * s, cell - 6 * s, 32 * s);
                        // A preset counts as selected only when both accent colours match exactly,
                        // so after a custom hue no pill is outlined.
                        bool on = presets[i].accent == RealmSettings.Accent && presets[i].accent2 == RealmSettings.Accent2;
                        UIKit.Pill(cr, UIKit.Bg2, on ? presets[i].accent : UIKit.Line2);
                        UIKit.Circle(new Rect(cr.center.x - 9 * s, cr.center.y - 9 * s, 18 * s, 18 * s), presets[i].accent);
                        // The preset name appears under the pill only while hovered.
                        if (cr.Contains(Event.current.mousePosition))
                            L.Label(new Rect(cr.x - 30 * s, cr.yMax + 2 * s, cr.width + 60 * s, 14 * s), presets[i].name, St(10.5f, UIKit.Text2, TextAnchor.MiddleCenter, UIKit.Face.Bold));
                        if (GUI.Button(cr, GUIContent.none, GUIStyle.none)) { RealmSettings.ApplyPreset(presets[i]); dirty = true; RealmAudio.Play(Sfx.Click, 1f, 0.05f); }
                    }
                    // The hue slider moves the accent; saturation and brightness keep floors so it stays legible.
                    Color.RGBToHSV(RealmSettings.Accent, out float ah, out float as2, out float av);
                    // Hue runs 0 to 1 but is shown in degrees, so 0.5 reads as 180°.
                    float nh = UIKit.Slider(Row("Custom accent", "Fine-tune the hue"), ah, 0f, 1f, "{0:0}°", 360);
                    // The small threshold keeps RGB-to-HSV round-trip drift from rewriting the
                    // accent on every pass.
                    if (Mathf.Abs(nh - ah) > .0005f)
                    {
                        // With saturation .3 and value .6 the accent becomes saturation .45, value
                        // .8.
                        RealmSettings.Accent = Color.HSVToRGB(nh, Mathf.Max(.45f, as2), Mathf.Max(.8f, av));
                        // The second accent is paler: with saturation .8 it gets .36, and its
                        // value is fixed at .95.
                        RealmSettings.Accent2 = Color.HSVToRGB(nh, Mathf.Max(.2f, as2 * .45f), .95f);
                        dirty = true;
                    }
                    float op = UIKit.Slider(Row("Panel opacity", "How solid panels look"), RealmSettings.PanelOpacity, .4f, .95f, "{0:0}%", 100);
                    float ui = UIKit.Slider(Row("Interface size", "Scale every panel and text"), RealmSettings.UiScale, .8f, 1.3f, "{0:0}%", 100);
                    dirty |= op != RealmSettings.PanelOpacity || ui != RealmSettings.UiScale;
                    RealmSettings.PanelOpacity = op; RealmSettings.UiScale = ui;
                    dirty |= Switch("Minimap", "Radar in the top right", ref RealmSettings.ShowMinimap);
                    dirty |= Switch("Objectives", "Goal tracker under the minimap", ref RealmSettings.ShowQuestTracker);
                    break;
                case 4: // Accessibility
                    dirty |= Switch("Reduce motion", "No camera shake, steadier lights", ref RealmSettings.ReduceMotion);
                    dirty |= Switch("Larger text", "Bigger text everywhere", ref RealmSettings.LargeText);
                    dirty |= Switch("High-contrast loot", "Stronger rarity colours", ref RealmSettings.HighContrastLoot);
                    dirty |= Switch("Monster nameplates", "Names and health over monsters", ref RealmSettings.ShowNameplates);
                    break;
                case 6: // Admin tools
                    // The admin page gets px and y rather than rows, so rows.y stays at the page
                    // top and the content height falls back to the view height.
                    DrawAdminTab(px, y);
                    break;
                default: // Gameplay
                    dirty |= Switch("Item labels", "Always show item names on the ground", ref RealmSettings.AlwaysShowLoot);
                    // Season rows go through the same Row cursor; whatever they change does not
                    // feed dirty.
                    DrawSeasonSettings(Row);
                    dirty |= Switch("Auto-pickup gold", "Collect gold by walking over it", ref RealmSettings.AutoPickupGold);
                    break;
            }

            y = rows.y;
            // Measured only on Repaint: the bottom of the last row, minus the page top, plus 12*s
            // padding. The next pass uses it at the BeginScrollView call.
            if (Event.current.type == EventType.Repaint) settingsPageH = (y - pageView.y) + 12 * s;
            GUI.EndScrollView();

            // Apply and Save run at most once per pass, however many controls changed.
            if (dirty) { RealmSettings.Apply(); RealmSettings.Save(); }

            UIKit.HLine(side.xMax + 36 * s, rect.yMax - 84 * s, px.width, UIKit.Line);
            if (UIKit.GhostButton(new Rect(side.xMax + 36 * s, rect.yMax - 64 * s, 190 * s, 42 * s), "Reset to defaults"))
            {
                // Starts from the first preset, then resets the listed values; window,
                // frame-limit, texture, language, volume and Gameplay settings keep their values.
                RealmSettings.ApplyPreset(RealmSettings.Presets[0]);
                RealmSettings.PanelOpacity = 0.74f; RealmSettings.UiScale = 1f;
                RealmSettings.Particles = RealmSettings.Shadows = RealmSettings.ColourGrading = RealmSettings.Bloom = true;
                RealmSettings.ShowNameplates = RealmSettings.ShowQuestTracker = RealmSettings.ShowMinimap = RealmSettings.DamageNumbers = RealmSettings.ScreenShake = true;
                RealmSettings.HighContrastLoot = RealmSettings.LargeText = RealmSettings.ReduceMotion = false;
                RealmSettings.Quality = 2; RealmSettings.TimeOfDay = 0; RealmSettings.Saturation = RealmSettings.Contrast = RealmSettings.Brightness = 1;
                // Lighting is reapplied because TimeOfDay was just reset.
                Lighting.Apply(); RealmSettings.Apply(); RealmSettings.Save();
            }

            // Done hides the window and saves through SaveAll.
            if (UIKit.GoldButton(new Rect(rect.xMax - 36 * s - 170 * s, rect.yMax - 64 * s, 170 * s, 42 * s), "Done"))
            { showSettings = false; SaveAll(); }

            // Mid-game only — these two tear the current run down, so they have no meaning
            // on the opening screens.
            if (RealmGame.Current == RealmGame.State.Playing || RealmGame.Current == RealmGame.State.Dead)
            {
                // Laid out right to left: Done starts 206*s from the edge, Log out ends 10*s
                // before it at 346*s, and Switch hero ends 10*s before Log out at 496*s.
                if (UIKit.GhostButton(new Rect(rect.xMax - 36 * s - 170 * s - 290 * s, rect.yMax - 64 * s, 140 * s, 42 * s), "Switch hero"))
                { showSettings = false; SaveAll(); RealmGame.Instance.LeaveGame(false); }
                if (UIKit.GhostButton(new Rect(rect.xMax - 36 * s - 170 * s - 140 * s, rect.yMax - 64 * s, 130 * s, 42 * s), "Log out"))
                { showSettings = false; SaveAll(); RealmGame.Instance.LeaveGame(true); }
            }
        }
    }
}
