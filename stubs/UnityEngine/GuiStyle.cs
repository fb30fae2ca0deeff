// Stand-in for the Unity engine: GUIStyle, GUIStyleState, GUIContent, GUISkin and the GUI enums.
// Text is measured with an approximate glyph: 0.55 of the font size wide, lines 1.3 of it high.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextClipping { Overflow = 0, Clip = 1 }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum FocusType { Keyboard = 1, Passive = 2 }

    public class GUIContent
    {
        internal string text;
        static readonly GUIContent noneValue = new GUIContent();
        public GUIContent() { text = ""; }
        public GUIContent(string text) { this.text = text ?? ""; }
        public static GUIContent none => noneValue;
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = new Color(0f, 0f, 0f, 1f);
        internal GUIStyleState Copy() => new GUIStyleState { background = background, textColor = textColor };
    }

    public class GUIStyle
    {
        const float DefaultFontSize = 13f, GlyphWidth = 0.55f, LineHeight = 1.3f;
        static readonly Regex Tags = new Regex(@"</?(b|i|color|size|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);
        static GUIStyle noneValue;

        public GUIStyle() { normal = new GUIStyleState(); }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) { normal = new GUIStyleState(); return; }
            normal = other.normal.Copy();
            alignment = other.alignment; border = other.border; clipping = other.clipping; font = other.font;
            fontSize = other.fontSize; fontStyle = other.fontStyle; padding = other.padding;
            richText = other.richText; wordWrap = other.wordWrap;
        }

        public static GUIStyle none => noneValue ?? (noneValue = new GUIStyle());

        public TextAnchor alignment { get; set; }
        public RectOffset border { get; set; }
        public TextClipping clipping { get; set; }
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        /// <summary>
        /// The normal state has only a getter here, so it can be changed but not replaced, while
        /// Unity's GUIStyle.normal also has a setter.
        /// </summary>
        public GUIStyleState normal { get; }
        public RectOffset padding { get; set; }
        public bool richText { get; set; }
        public bool wordWrap { get; set; }

        float Size => fontSize > 0 ? fontSize : DefaultFontSize;
        float CharW => Size * GlyphWidth;

        string[] Lines(GUIContent content)
        {
            string t = content?.text ?? "";
            if (richText) t = Tags.Replace(t, "");
            return t.Replace("\r", "").Split('\n');
        }

        /// <summary>Width of the longest line and height of all lines, without wrapping.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            // Unity measures text with the font's own glyph widths; this stub counts every
            // character the same. At the default size 13 with no padding, "Hello" comes out 5 ×
            // 7.15 = 35.75 wide and 1 × 13 × 1.3 = 16.9 high.
            var lines = Lines(content);
            int longest = 0;
            foreach (var l in lines) longest = Math.Max(longest, l.Length);
            return new Vector2(longest * CharW + (padding?.horizontal ?? 0), lines.Length * Size * LineHeight + (padding?.vertical ?? 0));
        }

        /// <summary>Height at the given width, wrapping at word breaks when wordWrap is set.</summary>
        public float CalcHeight(GUIContent content, float width)
        {
            var lines = Lines(content);
            float pad = padding?.vertical ?? 0;
            if (!wordWrap) return lines.Length * Size * LineHeight + pad;
            int perLine = Math.Max(1, (int)Math.Floor((width - (padding?.horizontal ?? 0)) / CharW));
            int count = 0;
            foreach (var l in lines) count += Wrapped(l, perLine);
            return count * Size * LineHeight + pad;
        }

        static int Wrapped(string line, int perLine)
        {
            if (line.Length <= perLine) return 1;
            int count = 1, used = 0;
            foreach (var word in line.Split(' '))
            {
                int w = word.Length;
                int need = used == 0 ? w : used + 1 + w;
                if (need <= perLine) { used = need; continue; }
                if (used > 0) { count++; used = 0; }
                while (w > perLine) { count++; w -= perLine; }     // a word longer than a line breaks inside
                used = w;
            }
            return count;
        }

        /// <summary>
        /// The body is empty and nothing is drawn, whereas Unity draws the style's background and
        /// content for the given state.
        /// </summary>
        public void Draw(Rect position, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }
    }

    public class GUISkin : ScriptableObject
    {
        Font fontValue;
        GUIStyle labelValue;
        internal GUISkin() { }
        public Font font => fontValue ?? (fontValue = new Font());
        public GUIStyle label
        {
            get
            {
                if (labelValue == null)
                {
                    labelValue = new GUIStyle { font = font, wordWrap = true, alignment = TextAnchor.UpperLeft };
                    labelValue.normal.textColor = new Color(0.9f, 0.9f, 0.9f, 1f);
                }
                return labelValue;
            }
        }
    }
}
