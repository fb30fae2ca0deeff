using System.Text.RegularExpressions;
using UnityEngine;

namespace Realm
{
    /// <summary>The label drawer behind every line of text in the interface. Styles carry rich
    /// text; any Arabic in the text is shaped and put in display order (ArabicText.Visual) a line
    /// and a tag at a time, so the tags and the line order survive.</summary>
    public static class L
    {
        static readonly Regex Breaks = new Regex(@"(<[^>]*>|\n)");

        public static void Label(Rect r, string text, GUIStyle style)
        {
            if (text != null)
                foreach (char c in text)
                    if (c >= '\u0600' && c <= '\u06FF')
                    {
                        var parts = Breaks.Split(text);
                        for (int i = 0; i < parts.Length; i++)
                            if (!Breaks.IsMatch(parts[i])) parts[i] = ArabicText.Visual(parts[i]);
                        text = string.Concat(parts);
                        break;
                    }
            GUI.Label(r, text, style);
        }
    }
}
