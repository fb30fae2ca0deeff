/*
 * Builds a small set of procedural white textures once: rounded squares, a circle, a ring, a
 * diamond and a soft glow. The rounded squares are wrapped in 9-sliced GUIStyles, and every HUD
 * element is drawn by tinting those styles through GUI.color. Init must run before any drawing
 * call, because the styles, fonts and icon table are static fields filled only there. FillFor,
 * LineFor and GradFor pick a corner radius from each rect's shorter side, and most pixel
 * measurements are multiplied by the shared scale S. Interactive widgets paint first, then take
 * input through an invisible GUI.Button or hot-control handling, and return the click or new value
 * to the caller.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    // The HUD's technical layer. One role: drawing and measuring.
    //
    // Rounded corners, 9-sliced frames, soft edge shadows, diamonds
    // and icons. Every visual decision lives here so the interface
    // reads as one application rather than a collection of windows.
    //
    // Corner and border masks are generated below as flat white
    // sprites, 9-sliced and then tinted; the glyphs come from the
    // Icons resources.
    public static class UIKit
    {
        /// <summary>
        /// The circle, ring, diamond and glow masks are white RGB with the shape held in alpha, so
        /// the colour set in GUI.color alone decides their tint.
        /// </summary>
        static Texture2D white, circle, ring, diamond, glow;
        /// <summary>
        /// Sliced styles come in three corner radii, 16, 10 and 5 texels. Fill is solid, line keeps
        /// only an edge band, and grad varies brightness top to bottom. Each border equals its
        /// radius, so corners are never stretched whatever the rect size.
        /// </summary>
        static GUIStyle fill16, fill10, fill5, line16, line10, line5, grad16, grad10, glowStyle;
        /// <summary>
        /// Icon textures keyed by asset name; filled in Init and read only through Icon.
        /// </summary>
        static readonly Dictionary<string, Texture2D> icons = new Dictionary<string, Texture2D>();

        /// <summary>
        /// Loaded in Init as a fallback chain. Style still substitutes the skin's label font if the
        /// chosen one ends up null.
        /// </summary>
        static Font body, bodyBold, display, displayBold;
        static bool ready;

        // palette
        public static readonly Color
                 Bg0 = Hex("#000000"), Bg1 = Hex("#0D0B09"), Bg2 = Hex("#16130F"),
                 Bg3 = Hex("#201B15"), Bg4 = Hex("#2A241C"),
                 Text = Hex("#F3EEE4"), Text2 = Hex("#A39B8D"), Text3 = Hex("#6F685D"),
                 OnGold = Hex("#141009"), Danger = Hex("#F08A70"), Ok = Hex("#7BD6A6"),
                 Ember = Hex("#C27B4E"), Void = Hex("#6C5F8F"),
                 Shade = new Color(0, 0, 0, 0.85f);

        public static Color Muted  { get { return Text2; } }
        /// <summary>
        /// The accent colours are read from RealmSettings on every access, so a change there shows
        /// on the next repaint without calling Init again.
        /// </summary>
        public static Color Accent { get { return Realm.RealmSettings.Accent; } }
        public static Color Accent2 { get { return Realm.RealmSettings.Accent2; } }
        /// <summary>
        /// Translucent white hairlines that lighten whatever lies beneath at 8% or 15% opacity; a
        /// new value is built on each access.
        /// </summary>
        public static Color Line  { get { return new Color(1, 1, 1, 0.08f); } }
        public static Color Line2 { get { return new Color(1, 1, 1, 0.15f); } }
        public static Color Hex(string h) { Color c; ColorUtility.TryParseHtmlString(h, out c); return c; }
        /// <summary>
        /// Produces six RGB hex digits with no leading '#' and no alpha.
        /// </summary>
        public static string Hex(Color c) { return ColorUtility.ToHtmlStringRGB(c); }
        /// <summary>
        /// Replaces alpha rather than multiplying it, so A(Accent, 0.2f) is 20% opaque whatever
        /// alpha Accent itself carries.
        /// </summary>
        public static Color A(Color c, float a) { c.a = a; return c; }
        /// <summary>
        /// Global UI scale applied to offsets, spreads, line widths and font sizes. At S = 2, a
        /// 6-pixel diamond becomes 12 pixels and a 14-point label becomes 28 points.
        /// </summary>
        public static float S = 1f;

        /// <summary>
        /// Selects one of the four loaded fonts in Style; Arabic text overrides the choice.
        /// </summary>
        public enum Face { Body, Bold, Display, DisplayBold }

        /// <summary>
        /// Later calls return at once because the flag is set before any texture is built.
        /// </summary>
        public static void Init()
        {
            if (ready) return;
            ready = true;

            white = Texture2D.whiteTexture;
            circle  = Circle(128, false);
            ring    = Circle(128, true);
            diamond = Diamond(32);
            glow = Glow(64);

            // Texture sizes leave stretchable middles of 16, 12 and 6 texels between the equal
            // borders: 48 − 2×16, 32 − 2×10 and 16 − 2×5.
            fill16 = NineSlice(RoundRect(48, 16, 0f, false), 16);
            fill10 = NineSlice(RoundRect(32, 10, 0f, false), 10);
            fill5  = NineSlice(RoundRect(16, 5, 0f, false), 5);
            // The outline band is 1.4, 1.3 or 1.2 texels wide. The sliced corners keep their texel
            // size, so the line stays that thin on large rects.
            line16 = NineSlice(RoundRect(48, 16, 1.4f, false), 16);
            line10 = NineSlice(RoundRect(32, 10, 1.3f, false), 10);
            line5  = NineSlice(RoundRect(16, 5, 1.2f, false), 5);
            grad16 = NineSlice(RoundRect(48, 16, 0f, true), 16);
            grad10 = NineSlice(RoundRect(32, 10, 0f, true), 10);
            // With a 64-texel glow sliced at 24, only the middle 16 texels stretch. The texture's
            // alpha plateau covers that span, so the fade margins keep a fixed width around any
            // rect.
            glowStyle = NineSlice(glow, 24);

            // Each later font falls back to the one before it. A missing display font therefore
            // degrades to bold body, then to body. Body itself has no fallback and may stay null.
            body        = Resources.Load<Font>("Fonts/plus-jakarta-sans-latin-500-normal");
            bodyBold    = Resources.Load<Font>("Fonts/plus-jakarta-sans-latin-700-normal") ?? body;
            display     = Resources.Load<Font>("Fonts/cinzel-latin-600-normal") ?? bodyBold;
            displayBold = Resources.Load<Font>("Fonts/cinzel-latin-700-normal") ?? display;
            Debug.Log("[Realm] UI fonts: " + (body != null ? body.name : "built-in") + ", " + (display != null ? display.name : "built-in"));

            // Assets sharing a name overwrite each other here, because the indexer replaces an
            // existing key.
            foreach (var t in Resources.LoadAll<Texture2D>("Icons"))
                icons[t.name] = t;
        }

        public static Texture2D Icon(string name)
        {
            // Null, empty and unknown names all return null, which DrawIcon treats as nothing to
            // draw.
            if (string.IsNullOrEmpty(name)) return null;
            Texture2D t;
            return icons.TryGetValue(name, out t) ? t : null;
        }

        static Font arabic;
        public static Font ArabicFont
        {
            // Created on first access from the first available OS font in the list, then cached.
            // The size given here is only the font's default, since Style sets fontSize on each
            // call.
            get { return arabic ?? (arabic = Font.CreateDynamicFontFromOSFont(new[] { "Arial", "Tahoma", "Segoe UI" }, 16)); }
        }

        public static void LanguageChanged() { }

        public static GUIStyle Style(float size, Color color, TextAnchor anchor = TextAnchor.MiddleLeft, Face face = Face.Body, bool wrap = false)
        {
            // Final size is size × S × s, rounded and never below 8. For example, size 14 at S = 1
            // with LargeText and Arabic both on gives 14 × 1.12 × 1.08 ≈ 16.93, which becomes 17.
            var s = RealmSettings.LargeText ? 1.12f : 1f;
            Font f = body;
            switch (face)
            {
                case Face.DisplayBold: f = displayBold; break;
                case Face.Display:     f = display; break;
                case Face.Bold:        f = bodyBold; break;
            }
            if (Lang.Arabic) { f = ArabicFont; s *= 1.08f; }

            // A fresh style is copied from the current skin's label on every call. Rich text lets
            // colour tags in the string apply. Zero padding and Overflow clipping make the text
            // box match the given rect, and glyphs may run past its edges.
            var st = new GUIStyle(GUI.skin.label)
            {
                font = f != null ? f : GUI.skin.label.font,
                fontSize = Mathf.Max(8, Mathf.RoundToInt(size * S * s)),
                alignment = anchor,
                richText = true,
                wordWrap = wrap,
                clipping = TextClipping.Overflow,
                padding = new RectOffset(0, 0, 0, 0),
            };
            st.normal.textColor = color;
            // The single OS font serves every face in Arabic, so non-Body faces are marked bold
            // instead.
            if (Lang.Arabic && face != Face.Body) st.fontStyle = FontStyle.Bold;
            return st;
        }

        public static GUIStyle Label(float size, Color color, TextAnchor anchor = TextAnchor.MiddleLeft,
            bool bold = false, bool numbers = false, bool wrap = false)
        {
            // The numbers flag only selects the bold face; there is no separate numeric font.
            return Style(size, color, anchor, bold || numbers ? Face.Bold : Face.Body, wrap);
        }

        public static string Caps(string s, bool spaced = false)
        {
            // Arabic has no case and its joined letters must not be pushed
            // apart by spacing.
            if (Lang.Arabic) return s;

            s = s.ToUpperInvariant();
            if (!spaced) return s;
            // Each character is followed by one space, and a space by three more. "AB C" therefore
            // becomes "A B" plus five spaces and "C": one after B, the original space, then three.
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                sb.Append(s[i]);
                if (i < s.Length - 1) sb.Append(s[i] == ' ' ? "   " : " ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// The shadow copy is drawn first so the real label lands on top. It is offset 1 and 1.5
        /// scaled pixels down and right, in black at 80% of the text's alpha. Only colour tags are
        /// removed from it, so other rich-text tags keep its layout matching the glyphs.
        /// </summary>
        public static void Shadowed(Rect r, string s, GUIStyle st, bool shadow = true)
        {
            if (shadow) {
                var o = new GUIStyle(st);
                o.normal.textColor = new Color(0, 0, 0, st.normal.textColor.a * 0.8f);
                Realm.L.Label(new Rect(r.x + 1f * S, r.y + 1.5f * S, r.width, r.height), StripColors(s), o);
            }
            Realm.L.Label(r, s, st);
        }

        static string StripColors(string s)
        {
            // Removes both opening colour tags with any value and closing colour tags.
            return System.Text.RegularExpressions.Regex.Replace(s, @"<color=[^>]*>|</color>", "");
        }

        public static void Fill(Rect r, Color c)
        {
            // GUI.color is saved and restored so the tint does not leak into later GUI calls; the
            // white texture times c yields a flat rectangle of c.
            var prev = GUI.color; GUI.color = c;
            GUI.DrawTexture(r, white); GUI.color = prev;
        }

        public static void HLine(float x, float y, float w, Color c)
        {
            // Thickness follows S but never drops below one pixel, so lines stay visible at small
            // scales.
            Fill(new Rect(x, y, w, Mathf.Max(1f, S)), c);
        }

        public static void VLine(float x, float y, float h, Color c)
        {
            Fill(new Rect(x, y, Mathf.Max(1f, S), h), c);
        }

        /// <summary>
        /// Returns early outside Repaint, since GUIStyle.Draw paints only in repaint events. The
        /// four false flags select the style's normal state, the only one given a background here.
        /// </summary>
        static void Draw(GUIStyle st, Rect r, Color c)
        {
            if (Event.current.type != EventType.Repaint) return;
            var prev = GUI.color;
            GUI.color = c;
            st.Draw(r, false, false, false, false);
            GUI.color = prev;
        }

        static float Min(Rect r) { return Mathf.Min(r.width, r.height); }
        /// <summary>
        /// Radius follows the shorter side: 34 or more uses 16, 20 up to 34 uses 10, and smaller
        /// uses 5. A 200×30 button therefore gets radius 10. The thresholds are not scaled by S.
        /// </summary>
        static GUIStyle FillFor(Rect r) { return Min(r) >= 34 ? fill16 : Min(r) >= 20 ? fill10 : fill5; }
        static GUIStyle LineFor(Rect r) { return Min(r) >= 34 ? line16 : Min(r) >= 20 ? line10 : line5; }
        /// <summary>
        /// No 5-texel gradient exists, so every rect under 34 gets the 10 radius even when it is
        /// smaller than 20.
        /// </summary>
        static GUIStyle GradFor(Rect r) { return Min(r) >= 34 ? grad16 : grad10; }

        /// <summary>
        /// These tint the size-matched style, and the colour's alpha sets the opacity.
        /// </summary>
        public static void Rounded(Rect r, Color c, bool small = false) { Draw(FillFor(r), r, c); }
        public static void Outline(Rect r, Color c) { Draw(LineFor(r), r, c); }
        public static void Gradient(Rect r, Color c) { Draw(GradFor(r), r, c); }

        /// <summary>
        /// The rect grows by spread on the left, right and top, and by 1.4 spread at the bottom,
        /// because the offset upward is only 0.6 spread. With spread 18 at S = 1, the glow starts
        /// 10.8 above the rect and ends 25.2 below it.
        /// </summary>
        public static void Shadow(Rect r, float spread = 18, float alpha = 0.55f)
        {
            spread *= S;
            Draw(glowStyle, new Rect(r.x - spread, r.y - spread * 0.6f, r.width + spread * 2, r.height + spread * 2), new Color(0, 0, 0, alpha));
        }

        /// <summary>
        /// Grows evenly on all four sides, unlike Shadow.
        /// </summary>
        public static void GlowRect(Rect r, Color c, float spread = 14)
        {
            spread *= S;
            Draw(glowStyle, new Rect(r.x - spread, r.y - spread, r.width + spread * 2, r.height + spread * 2), c);
        }

        /// <summary>
        /// These stretch the texture to the rect, so a non-square rect produces an ellipse or a
        /// flattened diamond.
        /// </summary>
        public static void Circle(Rect r, Color c)
        {
            var prev = GUI.color; GUI.color = c;
            GUI.DrawTexture(r, circle); GUI.color = prev;
        }

        public static void Ring(Rect r, Color c)
        {
            var prev = GUI.color; GUI.color = c;
            GUI.DrawTexture(r, ring); GUI.color = prev;
        }

        public static void Diamond(Rect r, Color c)
        {
            var prev = GUI.color; GUI.color = c;
            GUI.DrawTexture(r, diamond); GUI.color = prev;
        }

        /// <summary>
        /// ScaleToFit keeps the icon's aspect ratio and centres it inside r.
        /// </summary>
        public static void DrawIcon(Rect r, string icon, Color c)
        {
            var t = Icon(icon);
            if (t == null) return;
            var prev = GUI.color; GUI.color = c;
            GUI.DrawTexture(r, t, ScaleMode.ScaleToFit); GUI.color = prev;
        }

        public static void Panel(Rect r, float alphaMul = 1, bool highlight = false)
        {
            // Layers are drawn back to front: shadow, a dark rim grown by a hairline, the body
            // fill, a faint top gradient and the border. alphaMul scales the alpha of every layer,
            // including the trim, so 0.5 fades the whole panel evenly.
            Shadow(r, 22, 0.62f * alphaMul);
            var shade = Mathf.Max(1f, 1.5f * S);
            Draw(LineFor(r), new Rect(r.x - shade, r.y - shade, r.width + shade * 2, r.height + shade * 2), A(Shade, 0.9f * alphaMul));
            // Fill alpha is PanelOpacity + 0.14, capped at 1. An opacity of 0.8 gives 0.94, while
            // 0.9 is clamped to 1.
            Draw(FillFor(r), r, A(Bg1, Mathf.Clamp01(RealmSettings.PanelOpacity + 0.14f) * alphaMul));
            Draw(GradFor(r), new Rect(r.x, r.y, r.width, Mathf.Min(r.height, 46 * S)), A(Ember, 0.025f * alphaMul));
            Draw(LineFor(r), r, highlight ? A(UIKit.Ember, 0.6f * alphaMul) : A(Accent, 0.2f * alphaMul));

            // arm insets the top trim from each corner by 22 scaled pixels, or by 18% of the width
            // on narrow panels. A 100-wide panel at S = 1 uses 18. Panels 60 scaled pixels wide or
            // less get no trim.
            var arm = Mathf.Min(22f * S, r.width * 0.18f);
            if (r.width > 60 * S)
            {
                // The glow strip is inset by two arms, so it sits inside the line drawn below it,
                // which is inset by one arm.
                GlowRect(new Rect(r.x + arm * 2, r.y, r.width - arm * 4, 1), A(UIKit.Ember, (highlight ? 0.14f : 0.06f) * alphaMul), 6f);
                var brass = Color.Lerp(Accent2, UIKit.Ember, 0.35f);
                HLine(r.x + arm, r.y + 1, r.width - arm * 2, A(brass, 0.45f * alphaMul));
                HLine(r.x + arm, r.yMax - 2, r.width - arm * 2, A(Void, 0.25f * alphaMul));

                var s = 6 * S;
                // The diamonds are centred on the trim line's two ends. Their centres sit one
                // pixel down, matching the line drawn at y + 1.
                Diamond(new Rect(r.x + arm - s / 2, r.y - s / 2 + 1, s, s), A(UIKit.Ember, 0.55f * alphaMul));
                Diamond(new Rect(r.xMax - arm - s / 2, r.y - s / 2 + 1, s, s), A(UIKit.Ember, 0.55f * alphaMul));
            }
        }

        /// <summary>
        /// Same look as Panel, with glowing selecting the highlighted border.
        /// </summary>
        public static void Glass(Rect r, float alphaMul = 1, Color? tint = null, bool glowing = false) { Panel(r, alphaMul, glowing); }

        /// <summary>
        /// State priority is selected over hover over plain, and each state picks its own fill and
        /// border. Selected also adds a soft glow and, on cards wider than 30 scaled pixels, an
        /// Accent2 top line.
        /// </summary>
        public static void Card(Rect r, bool selected = false, bool hover = false)
        {
            if (selected)
                GlowRect(r, A(Ember, 0.07f), 8);
            var hair = Mathf.Max(1f, S);
            Draw(LineFor(r), new Rect(r.x - hair, r.y - hair, r.width + hair * 2, r.height + hair * 2), Shade);
            Draw(FillFor(r), r,
                selected ? Color.Lerp(Bg2, Ember, 0.08f) : (hover ? Bg3 : A(Bg2, 0.92f)));
            Draw(LineFor(r), r, selected ? A(Color.Lerp(Accent, Ember, 0.4f), 0.9f) : (hover ? A(Ember, 0.45f) : Line2));
            if (selected && r.width > 30 * S)
                HLine(r.x + 10 * S, r.y + 1, r.width - 20 * S, A(Accent2, 0.7f));
        }

        public static void Pill(Rect r, Color fill, Color? outline = null)
        {
            Draw(FillFor(r), r, fill);
            if (outline.HasValue) Draw(LineFor(r), r, outline.Value);
        }

        /// <summary>
        /// Flat square fills are used here instead of rounded styles. A white rect grown by a
        /// scaled 1.2 pixels (minimum 1) is covered by a dark trough, which leaves a white rim.
        /// </summary>
        public static void HealthBar(Rect r, float fraction, Color? fill = null)
        {
            var shade = Mathf.Max(1f, 1.2f * S);
            Fill(new Rect(r.x - shade, r.y - shade, r.width + shade * 2, r.height + shade * 2), Color.white);
            Fill(r, new Color(0.08f, 0.06f, 0.06f, 1));
            fraction = Mathf.Clamp01(fraction);
            // fraction has been clamped, so 0 or less draws only the empty trough and more than 1
            // fills the whole bar.
            if (fraction > 0)
                Fill(new Rect(r.x, r.y, r.width * fraction, r.height),
                     fill ?? new Color(0.82f, 0.1f, 0.12f));
        }

        public static void Bar(Rect r, float fraction, Color a, Color b, float ghost = -1f)
        {
            Draw(FillFor(r), r, A(Bg0, 0.75f));
            fraction = Mathf.Clamp01(fraction);
            // ghost marks an earlier, larger value as a pale trail behind the fill. The default of
            // -1 is never larger than the clamped fraction, so it draws nothing.
            if (ghost > fraction)
                Draw(FillFor(r), new Rect(r.x, r.y, r.width * Mathf.Clamp01(ghost), r.height), new Color(1, 1, 1, 0.18f));
            // rounded fills get squashed when their rounded ends meet under
            // a few pixels of width; for slivers just paint a flat run.
            if (r.width * fraction >= r.height * 1.2f)
            {
                // For r = 100×10 at S = 1: fraction 0.2 gives a width of 20, which is at least 12,
                // so this rounded fill uses radius 5 (shorter side 10). Fraction 0.1 gives 10, so
                // it takes the flat run instead: 10 wide, 5 tall and vertically centred.
                var fill = new Rect(r.x, r.y, r.width * fraction, r.height);
                Draw(FillFor(fill), fill, a);
                // Bars taller than 6 scaled pixels get their lowest 30% darkened.
                if (fill.height > 6 * S) Fill(new Rect(fill.x, fill.yMax - fill.height * 0.3f, fill.width, fill.height * 0.3f), new Color(0, 0, 0, 0.18f));
            }
            else if (fraction > 0.002f)
                Fill(new Rect(r.x + 1f, r.y + r.height * 0.25f, Mathf.Max(2f, r.width * fraction), r.height * 0.5f), a);
            // The border goes last so it sits over the fill and any ghost.
            Draw(LineFor(r), r, Line);
        }

        /// <summary>
        /// Text is wrapped to r's inner width but never measured, so the caller must make r tall
        /// enough for it.
        /// </summary>
        public static void Tooltip(Rect r, string text, Color? titleLine = null)
        {
            Shadow(r, 14, 0.7f);
            Draw(FillFor(r), r, A(Bg1, 0.97f));
            Draw(LineFor(r), r, A(titleLine ?? Accent, 0.55f));
            HLine(r.x + 12 * S, r.y + 1, r.width - 24 * S, A(titleLine ?? Accent, 0.9f));
            Realm.L.Label(new Rect(r.x + 14 * S, r.y + 10 * S, r.width - 28 * S, r.height - 18 * S),
                text, Style(13, Text, TextAnchor.UpperLeft, Face.Body, true));
        }

        /// <summary>
        /// The button paints first and then reads input. Hover comes from the mouse position, and
        /// the click comes from an invisible GUI.Button laid over r. A disabled button gets a
        /// zero-alpha glow, a muted face and no click handling.
        /// </summary>
        public static bool GoldButton(Rect r, string text, bool enabled = true)
        {
            bool hover = enabled && r.Contains(Event.current.mousePosition);
            Color c = enabled ? (hover ? Color.Lerp(Accent, Accent2, 0.45f) : Accent) : A(Text3, 0.6f);

            // Glow alpha and spread both rise on hover, from 0.05 to 0.18 and from 6 to 10.
            GlowRect(r, A(Ember, enabled ? (hover ? 0.18f : 0.05f) : 0), hover ? 10f : 6);

            float sh = Mathf.Max(1f, S);
            Draw(LineFor(r), new Rect(r.x - sh, r.y - sh, r.width + sh * 2, r.height + sh * 2), Shade);
            Draw(GradFor(r), r, c);
            if (enabled) Draw(FillFor(r), new Rect(r.x, r.y + r.height * 0.5f, r.width, r.height * 0.5f), A(UIKit.Ember, hover ? 0.2f : 0.14f));
            HLine(r.x + 10 * S, r.y + 1.5f * S, r.width - 20 * S, new Color(1, 1, 1, 0.4f));

            Realm.L.Label(r, text, Style(14.5f, enabled ? OnGold : Bg2, TextAnchor.MiddleCenter, Face.Bold));
            // With no content and no style, GUI.Button is invisible but still takes the click. The
            // short-circuit && means a disabled button never creates it.
            bool clicked = enabled && GUI.Button(r, GUIContent.none, GUIStyle.none);
            if (clicked) RealmAudio.Play(Sfx.Click, 1f, 0.05f);
            return clicked;
        }

        public static bool GhostButton(Rect r, string text, bool enabled = true, string icon = null)
        {
            bool hover = enabled && r.Contains(Event.current.mousePosition);
            if (hover) GlowRect(r, A(Ember, 0.1f), 8);
            var hair = Mathf.Max(1f, S);
            Draw(LineFor(r), new Rect(r.x - hair, r.y - hair, r.width + hair * 2, r.height + hair * 2), Shade);
            Draw(FillFor(r), r, hover ? Bg3 : A(Bg2, 0.9f));
            Draw(LineFor(r), r, hover ? A(Color.Lerp(Accent, Ember, 0.5f), 0.85f) : Line2);

            var c = enabled ? (hover ? Accent2 : Text) : Text3;
            if (icon != null)
            {
                // icon + label as one run, measured and centred together
                float d = Mathf.Min(r.height - 14 * S, 22 * S);
                var st = Style(14, c, TextAnchor.MiddleLeft, Face.Bold);
                float lw = st.CalcSize(new GUIContent(text)).x;
                // The icon, an 8-pixel gap and the label are centred as one run. For r = 200×40 at
                // S = 1 with a 60-wide label: d = min(26, 22) = 22, the run is 90 wide, the icon
                // starts 45 left of centre and the label starts 30 after it.
                float x = r.center.x - (d + 8 * S + lw) / 2f;
                DrawIcon(new Rect(x, r.center.y - d / 2, d, d), icon, c);
                Realm.L.Label(new Rect(x + d + 8 * S, r.y, lw + 4, r.height), text, st);
            }
            else
                Realm.L.Label(r, text, Style(14, c, TextAnchor.MiddleCenter, Face.Bold));

            bool clicked = enabled && GUI.Button(r, GUIContent.none, GUIStyle.none);
            if (clicked) RealmAudio.Play(Sfx.Click, 1f, 0.05f);
            return clicked;
        }

        public static bool Button(Rect r, string text, bool primary = false, bool enabled = true)
        {
            // Primary selects the gold style; any other button is a ghost button with no icon.
            return primary ? GoldButton(r, text, enabled) : GhostButton(r, text, enabled);
        }

        /// <summary>
        /// Has no enabled flag, so the link always responds to clicks.
        /// </summary>
        public static bool Link(Rect r, string text, TextAnchor anchor = TextAnchor.MiddleCenter)
        {
            bool hover = r.Contains(Event.current.mousePosition);
            Realm.L.Label(r, text, Style(13.5f, hover ? Accent2 : Accent, anchor, Face.Bold));
            bool clicked = GUI.Button(r, GUIContent.none, GUIStyle.none);
            if (clicked) RealmAudio.Play(Sfx.Click, 1f, 0.05f);
            return clicked;
        }

        public static bool IconButton(Rect r, string icon, string tooltip, bool active = false)
        {
            bool hover = r.Contains(Event.current.mousePosition);

            Shadow(r, 10, 0.45f);
            Draw(FillFor(r), r, active ? Bg3 : A(Bg1, 0.92f));
            Draw(LineFor(r), r, active || hover ? A(Accent, 0.75f) : Line2);
            // The inset is taken from the width on both axes, so the icon is centred only in
            // square rects.
            float inset = r.width * 0.24f;
            DrawIcon(new Rect(r.x + inset, r.y + inset, r.width - inset * 2, r.height - inset * 2), icon, active || hover ? Accent2 : Text2);

            // The tooltip is painted during this call, 6 scaled pixels below r, with its width set
            // to the measured text plus 20. Controls drawn later can paint over it.
            if (hover && !string.IsNullOrEmpty(tooltip))
            {
                var tip = Style(12f, Text, TextAnchor.MiddleCenter, Face.Bold);
                float tw = tip.CalcSize(new GUIContent(tooltip)).x + 20 * S;
                var tr = new Rect(r.center.x - tw / 2, r.yMax + 6 * S, tw, 26 * S);
                Draw(FillFor(tr), tr, A(Bg0, 0.95f));
                Draw(LineFor(tr), tr, A(Accent, 0.5f));
                Realm.L.Label(tr, tooltip, tip);
            }

            bool clicked = GUI.Button(r, GUIContent.none, GUIStyle.none);
            if (clicked) RealmAudio.Play(Sfx.Click, 1f, 0.05f);
            return clicked;
        }

        public static int Segmented(Rect r, string[] options, int selected)
        {
            Draw(FillFor(r), r, A(Bg0, 0.6f));
            Draw(LineFor(r), r, Line);
            float seg = 3f * S;
            // Cells split the inner width evenly after a 3-pixel margin on each side. For a
            // 300-wide r at S = 1 with three options, each cell is 98 wide. A selected index
            // outside the range highlights nothing.
            float w = (r.width - seg * 2) / options.Length;
            for (int i = 0; i < options.Length; i++)
            {
                var cell = new Rect(r.x + seg + i * w, r.y + seg, w, r.height - seg * 2);
                bool on = i == selected;
                if (on)
                {
                    Draw(FillFor(cell), cell, Bg3);
                    Draw(LineFor(cell), cell, A(Accent, 0.45f));
                }
                Realm.L.Label(cell, options[i], Style(13, on ? Text : Text2, TextAnchor.MiddleCenter, on ? Face.Bold : Face.Body));
                // A click on the cell that is already selected is ignored, with no sound and no
                // change.
                if (GUI.Button(cell, GUIContent.none, GUIStyle.none) && !on)
                {
                    RealmAudio.Play(Sfx.Click, 1f, 0.05f);
                    selected = i;
                }
            }
            return selected;
        }

        // Settings row: label on the left, caller owns the right side.
        public static Rect Row(Rect r, string label, string description = null)
        {
            // With a description, the title takes a 20-pixel strip 6 pixels down and the
            // description sits 27 down. The row then needs at least 45 scaled pixels of height.
            // Without a description, the title is centred over the full row height.
            Realm.L.Label(new Rect(r.x, r.y + (description != null ? 6f * S : 0), r.width * 0.6f, description != null ? 20f * S : r.height),
                label, Style(14.5f, Text, TextAnchor.MiddleLeft, Face.Bold));
            if (description != null)
                Realm.L.Label(new Rect(r.x, r.y + 27f * S, r.width * 0.6f, 18f * S), description, Style(12f, Text2, TextAnchor.MiddleLeft));
            HLine(r.x, r.yMax - 1f, r.width, Line);
            // Returns the right 40% of the row at full height for the caller's control.
            return new Rect(r.x + r.width * 0.6f, r.y, r.width * 0.4f, r.height);
        }

        public static bool Toggle(Rect area, bool value)
        {
            // The track is 46×24 scaled pixels, right-aligned in area and vertically centred. Its
            // radius is always 10 rather than chosen by size.
            var track = new Rect(area.xMax - 46 * S, area.center.y - 12 * S, 46 * S, 24 * S);
            Draw(fill10, track, value ? Accent : Bg4);
            Draw(line10, track, value ? A(Accent2, 0.6f) : Line2);
            // The 18-pixel knob sits 3 pixels in from either end: at 25 from the track start when
            // on, and at 3 when off.
            Circle(new Rect(value ? track.xMax - 21 * S : track.x + 3 * S, track.y + 3 * S, 18 * S, 18 * S), value ? OnGold : Text2);

            // The hit zone covers the full height of area and extends 6 pixels past the track on
            // each side. A click returns the flipped value; otherwise the value comes back
            // unchanged.
            if (GUI.Button(new Rect(track.x - 6 * S, area.y, track.width + 12 * S, area.height), GUIContent.none, GUIStyle.none))
            {
                RealmAudio.Play(Sfx.Click, 1f, 0.05f);
                return !value;
            }
            return value;
        }

        public static float Slider(Rect area, float value, float min, float max, string format = "{0:0}%", float displayMul = 100)
        {
            var track = new Rect(area.x, area.center.y - 3 * S, area.width - 64 * S, 6 * S);
            // InverseLerp clamps, so an out-of-range value is drawn at one end but returned
            // unchanged until the user drags.
            float f = Mathf.InverseLerp(min, max, value);

            Draw(fill5, track, Bg4);
            // The fill is never narrower than 6 scaled pixels, so a zero value still shows a stub
            // under the knob.
            Draw(fill5, new Rect(track.x, track.y, Mathf.Max(6 * S, track.width * f), track.height), Accent);
            var knob = new Rect(track.x + track.width * f - 9 * S, track.center.y - 9 * S, 18 * S, 18 * S);
            Circle(knob, Accent2);
            Ring(knob, A(OnGold, 0.8f));

            // The readout shows value × displayMul through format. With the defaults, 0.75
            // displays as 75%.
            Realm.L.Label(new Rect(area.xMax - 56 * S, area.y, 56 * S, area.height), string.Format(format, value * displayMul), Style(13, Text2, TextAnchor.MiddleRight, Face.Bold));

            var hit = new Rect(track.x - 10 * S, area.y, track.width + 20 * S, area.height);
            var e = Event.current;
            // The control ID is requested on every call so it stays matched across events.
            // MouseDown inside hit claims hotControl. Drags then keep updating even after the
            // pointer leaves hit, until MouseUp releases it.
            int id = GUIUtility.GetControlID(FocusType.Passive, hit);
            if ((e.type == EventType.MouseDown && hit.Contains(e.mousePosition)) || (e.type == EventType.MouseDrag && GUIUtility.hotControl == id))
            {
                GUIUtility.hotControl = id;
                // Pointer position maps to value through the track, clamped at both ends. For a
                // track from 0 to 200 with min 0 and max 2, a pointer at 50 gives 0.25 and returns
                // 0.5.
                value = Mathf.Lerp(min, max, Mathf.InverseLerp(track.x, track.xMax, e.mousePosition.x));
                e.Use();
            }
            else if (e.type == EventType.MouseUp && GUIUtility.hotControl == id)
            {
                GUIUtility.hotControl = 0;
                e.Use();
            }
            return value;
        }

        public static void Cooldown(Rect r, float fraction)
        {
            // Nothing is drawn when fraction is zero or negative.
            if (fraction <= 0f) return;
            var h = r.height;
            // The dark cover fills the bottom part of r. For a height of 40 and fraction 0.25, the
            // clip starts 30 down and is 10 tall.
            var clip = new Rect(r.x, r.y + h * (1 - fraction), r.width, h * fraction);
            GUI.BeginGroup(clip);
            // Inside the group, coordinates are local. The full-height shape is shifted up by the
            // uncovered height, so only its lower part shows and keeps r's rounded bottom corners.
            Draw(FillFor(r), new Rect(0, -h * (1 - fraction), r.width, h), new Color(0, 0, 0, 0.7f));
            GUI.EndGroup();
            HLine(clip.x + 4 * S, clip.y, clip.width - 8 * S, A(Accent2, 0.8f));
        }

        // ---- texture compiling -----------------------------------------

        static GUIStyle NineSlice(Texture2D t, int b)
        {
            // The same border on all four sides; only the middle strips stretch.
            return new GUIStyle { border = new RectOffset(b, b, b, b), normal = { background = t } };
        }

        static Texture2D NewTex(int w, int h)
        {
            var t = new Texture2D(w, h, TextureFormat.RGBA32, false);
            // Clamp stops bilinear filtering from blending opposite edges into each other, and no
            // mipmaps are generated.
            t.wrapMode = TextureWrapMode.Clamp;
            t.filterMode = FilterMode.Bilinear;
            return t;
        }

        // signed-distance rounded square; outline > 0 keeps only a band of
        // that width along the edge, gradient darkens towards the bottom.
        static Texture2D RoundRect(int size, int radius, float outline, bool gradient)
        {
            // For size 48 and radius 16, the edge-midpoint texel at x = 0 has dist −0.5 and alpha
            // 1. The corner texel at (0,0) has dist ≈ 5.9 and alpha 0.
            var t = NewTex(size, size);
            var px = new Color[size * size];
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float dx = Mathf.Abs(x + 0.5f - size / 2f) - (size / 2f - radius);
                    float dy = Mathf.Abs(y + 0.5f - size / 2f) - (size / 2f - radius);
                    float dist = new Vector2(Mathf.Max(dx, 0f), Mathf.Max(dy, 0f)).magnitude + Mathf.Min(Mathf.Max(dx, dy), 0f) - radius;
                    float alpha = Mathf.Clamp01(0.5f - dist);
                    // The band keeps texels within about outline of the edge. With 1.4, texels at
                    // dist −0.5, −1.5 and −2.5 get factors of 1, 0.4 and 0.
                    if (outline > 0f) alpha *= Mathf.Clamp01(outline + 0.5f + dist);
                    // Brightness runs from 0.72 on texture row 0 to 1 on the last row. Texture
                    // rows start at the bottom, which gives the darker bottom.
                    float v = gradient ? Mathf.Lerp(0.72f, 1f, (float)y / (size - 1)) : 1f;
                    px[y * size + x] = new Color(v, v, v, alpha);
                }
            t.SetPixels(px);
            t.Apply();
            return t;
        }

        static Texture2D Glow(int size)
        {
            var t = NewTex(size, size);
            var px = new Color[size * size];
            // For size 64 the centre is 31.5, measured in texel coordinates.
            float c = (size - 1) / 2f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    // Within 35% of the half-size from centre, alpha is fully opaque. Beyond that
                    // it falls off with the square of normalised distance and reaches 0 at the
                    // outermost texels. Corners use the Euclidean distance, so they fade round.
                    float gx = Mathf.Max(0f, Mathf.Abs(x - c) - c * 0.35f) / (c * 0.65f);
                    float gy = Mathf.Max(0f, Mathf.Abs(y - c) - c * 0.35f) / (c * 0.65f);
                    float d = Mathf.Clamp01(Mathf.Sqrt(gx * gx + gy * gy));
                    px[y * size + x] = new Color(1, 1, 1, (1 - d) * (1 - d));
                }
            t.SetPixels(px);
            t.Apply();
            return t;
        }

        static Texture2D Circle(int size, bool outline)
        {
            var t = NewTex(size, size);
            var px = new Color[size * size];
            // For size 128 the centre and radius are both 63.5.
            float c = (size - 1) / 2f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float d = Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c));
                    // The filled disc fades over one texel at its rim. The ring peaks at radius c
                    // − 2.5 = 61 and falls to 0 by 1.6 texels either side, so it is about 3.2
                    // texels wide.
                    float alpha = outline ? Mathf.Clamp01(1f - Mathf.Abs(d - (c - 2.5f)) / 1.6f) : Mathf.Clamp01(c - d);
                    px[y * size + x] = new Color(1, 1, 1, alpha);
                }
            t.SetPixels(px);
            t.Apply();
            return t;
        }

        static Texture2D Diamond(int size)
        {
            var t = NewTex(size, size);
            float c = (size - 1) / 2f;
            // Alpha falls with the sum of the x and y distances from centre. It is full within c −
            // 0.5 and fades to 0 over the next texel, which gives the diamond's antialiased edges.
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                    t.SetPixel(x, y, new Color(1, 1, 1, Mathf.Clamp01(c - (Mathf.Abs(x - c) + Mathf.Abs(y - c)) + 0.5f)));
            t.Apply();
            return t;
        }
    }
}
