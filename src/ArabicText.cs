using System.Collections.Generic;
using System.Text;

namespace Realm
{
    /// <summary>
    /// Arabic shaping and visual ordering for IMGUI: each letter is
    /// substituted for its contextual form (isolated / final / initial /
    /// medial) and the text is then reordered for right-to-left display.
    /// </summary>
    public static class ArabicText
    {
        // base char -> { isolated, final, initial, medial }
        static readonly Dictionary<char, char[]> Forms = new Dictionary<char, char[]>
        {
            ['ء'] = new[]{'ﺀ', '\0', '\0', '\0'},
            ['آ'] = new[]{'ﺁ', 'ﺂ', '\0', '\0'},
            ['أ'] = new[]{'ﺃ', 'ﺄ', '\0', '\0'},
            ['ؤ'] = new[]{'ﺅ', 'ﺆ', '\0', '\0'},
            ['إ'] = new[]{'ﺇ', 'ﺈ', '\0', '\0'},
            ['ئ'] = new[]{'ﺉ', 'ﺊ', 'ﺋ', 'ﺌ'},
            ['ا'] = new[]{'ﺍ', 'ﺎ', '\0', '\0'},
            ['ب'] = new[]{'ﺏ', 'ﺐ', 'ﺑ', 'ﺒ'},
            ['ة'] = new[]{'ﺓ', 'ﺔ', '\0', '\0'},
            ['ت'] = new[]{'ﺕ', 'ﺖ', 'ﺗ', 'ﺘ'},
            ['ث'] = new[]{'ﺙ', 'ﺚ', 'ﺛ', 'ﺜ'},
            ['ج'] = new[]{'ﺝ', 'ﺞ', 'ﺟ', 'ﺠ'},
            ['ح'] = new[]{'ﺡ', 'ﺢ', 'ﺣ', 'ﺤ'},
            ['خ'] = new[]{'ﺥ', 'ﺦ', 'ﺧ', 'ﺨ'},
            ['د'] = new[]{'ﺩ', 'ﺪ', '\0', '\0'},
            ['ذ'] = new[]{'ﺫ', 'ﺬ', '\0', '\0'},
            ['ر'] = new[]{'ﺭ', 'ﺮ', '\0', '\0'},
            ['ز'] = new[]{'ﺯ', 'ﺰ', '\0', '\0'},
            ['س'] = new[]{'ﺱ', 'ﺲ', 'ﺳ', 'ﺴ'},
            ['ش'] = new[]{'ﺵ', 'ﺶ', 'ﺷ', 'ﺸ'},
            ['ص'] = new[]{'ﺹ', 'ﺺ', 'ﺻ', 'ﺼ'},
            ['ض'] = new[]{'ﺽ', 'ﺾ', 'ﺿ', 'ﻀ'},
            ['ط'] = new[]{'ﻁ', 'ﻂ', 'ﻃ', 'ﻄ'},
            ['ظ'] = new[]{'ﻅ', 'ﻆ', 'ﻇ', 'ﻈ'},
            ['ع'] = new[]{'ﻉ', 'ﻊ', 'ﻋ', 'ﻌ'},
            ['غ'] = new[]{'ﻍ', 'ﻎ', 'ﻏ', 'ﻐ'},
            ['ف'] = new[]{'ﻑ', 'ﻒ', 'ﻓ', 'ﻔ'},
            ['ق'] = new[]{'ﻕ', 'ﻖ', 'ﻗ', 'ﻘ'},
            ['ك'] = new[]{'ﻙ', 'ﻚ', 'ﻛ', 'ﻜ'},
            ['ل'] = new[]{'ﻝ', 'ﻞ', 'ﻟ', 'ﻠ'},
            ['م'] = new[]{'ﻡ', 'ﻢ', 'ﻣ', 'ﻤ'},
            ['ن'] = new[]{'ﻥ', 'ﻦ', 'ﻧ', 'ﻨ'},
            ['ه'] = new[]{'ﻩ', 'ﻪ', 'ﻫ', 'ﻬ'},
            ['و'] = new[]{'ﻭ', 'ﻮ', '\0', '\0'},
            ['ى'] = new[]{'ﻯ', 'ﻰ', '\0', '\0'},
            ['ي'] = new[]{'ﻱ', 'ﻲ', 'ﻳ', 'ﻴ'},
            ['پ'] = new[]{'ﭖ', 'ﭗ', 'ﭘ', 'ﭙ'},
            ['چ'] = new[]{'ﭺ', 'ﭻ', 'ﭼ', 'ﭽ'},
            ['گ'] = new[]{'ﮒ', 'ﮓ', 'ﮔ', 'ﮕ'},
            ['ڤ'] = new[]{'ﭪ', 'ﭫ', 'ﭬ', 'ﭭ'},
        };

        /// <summary>
        /// Harakat and the superscript alef are skipped when looking for neighbours, so a vowelled
        /// letter still joins across its marks.
        /// </summary>
        static bool IsMark(char c) => (c >= 0x064B && c <= 0x065F) || c == 0x0670;
        /// <summary>
        /// Covers the base Arabic block plus both presentation-form blocks, so text that Shape has
        /// already substituted still counts as Arabic.
        /// </summary>
        static bool IsArabic(char c) => (c >= 0x0600 && c <= 0x06FF) || (c >= 0xFB50 && c <= 0xFDFF) || (c >= 0xFE70 && c <= 0xFEFF);

        // Whether a glyph connects onward to the letter after it (on its left).
        static bool JoinsBefore(char c) => c == '\u0640' || (Forms.TryGetValue(c, out var f) && f[2] != 0);
        // Whether it connects back to the letter before it (on its right).
        static bool JoinsAfter(char c) => c == '\u0640' || (Forms.TryGetValue(c, out var f) && f[1] != 0);

        /// <summary>
        /// Substitutes each letter in the Forms table for its contextual glyph; other characters,
        /// marks included, pass through unchanged. Output is never longer than the input, since a
        /// lam-alef pair collapses to one glyph.
        /// </summary>
        public static string Shape(string s)
        {
            var o = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (!Forms.TryGetValue(c, out var g)) { o.Append(c); continue; }
                char prev = Prev(s, i);
                // lam-alef ligatures
                char next = Next(s, i, out int after);
                // Lam followed by any alef variant becomes a single ligature glyph; only its final
                // or isolated form is chosen, by whether the letter before lam joins onward.
                if (c == 'ل' && (next == 'ا' || next == 'أ' || next == 'إ' || next == 'آ'))
                {
                    bool joinedBefore = prev != '\0' && JoinsBefore(prev);
                    char lig = next switch
                    {
                        'أ' => joinedBefore ? 'ﻸ' : 'ﻷ',
                        'إ' => joinedBefore ? 'ﻺ' : 'ﻹ',
                        'آ' => joinedBefore ? 'ﻶ' : 'ﻵ',
                        _ => joinedBefore ? 'ﻼ' : 'ﻻ',
                    };
                    o.Append(lig);
                    // write out any marks that sat between
                    for (int k = i + 1; k < after; k++) o.Append(s[k]);
                    // Skips to the alef's index; the loop's i++ then moves past it, so the alef is
                    // consumed by the ligature and not written again.
                    i = after;
                    continue;
                }

                // A letter takes its final form only if the previous letter joins onward and this
                // one accepts a join from the right.
                bool b = prev != '\0' && JoinsBefore(prev) && JoinsAfter(c);
                bool a = next != '\0' && JoinsBefore(c) && JoinsAfter(next);
                // Rows with no initial or medial form hold '\0' there, so a non-joining letter
                // such as alef falls back to isolated below.
                char form = b && a ? g[3] : b ? g[1] : a ? g[2] : g[0];
                o.Append(form != '\0' ? form : g[0]);
            }
            return o.ToString();
        }

        /// <summary>
        /// Returns the nearest non-mark character before i if it is a shapeable letter or tatweel,
        /// else '\0'; any other character, such as a space, breaks the join.
        /// </summary>
        static char Prev(string s, int i)
        {
            for (int j = i - 1; j >= 0; j--)
            {
                if (IsMark(s[j])) continue;
                return Forms.ContainsKey(s[j]) || s[j] == '\u0640' ? s[j] : '\0';
            }
            return '\0';
        }

        /// <summary>
        /// Like Prev, but also reports through at where the neighbour sits; at is s.Length when
        /// only marks remain.
        /// </summary>
        static char Next(string s, int i, out int at)
        {
            for (int j = i + 1; j < s.Length; j++)
            {
                if (IsMark(s[j])) continue;
                at = j;
                return Forms.ContainsKey(s[j]) || s[j] == '\u0640' ? s[j] : '\0';
            }
            at = s.Length;
            return '\0';
        }

        static char Mirror(char c) => c switch
        {
            ')' => '(', '(' => ')',
            ']' => '[', '[' => ']',
            '}' => '{', '{' => '}',
            '<' => '>', '>' => '<',
            '«' => '»', '»' => '«',
            _ => c,
        };

        /// <summary>Shape and reorder for display. Call this as the LAST thing
        /// you do to an Arabic string; the result is pre-arranged so a
        /// left-to-right renderer draws it correctly.</summary>
        public static string Visual(string logical)
        {
            // Null and empty pass through unchanged.
            if (string.IsNullOrEmpty(logical)) return logical;
            bool any = false;
            foreach (char c in logical) if (IsArabic(c)) { any = true; break; }
            if (!any) return logical; // pure Latin is left alone
            string shaped = Shape(logical);
            int n = shaped.Length;
            // Classify each glyph: 1 = Arabic, 0 = Latin/digit, -1 = neutral
            // (space, punctuation). Neutrals between two runs of the same
            // direction take that direction; otherwise they take the
            // surrounding (paragraph) direction, which is right-to-left here.
            var dir = new int[n];
            for (int i = 0; i < n; i++)
            {
                char c = shaped[i];
                // Digits count as 0 here, so numbers stay in Latin runs and keep their
                // left-to-right order.
                dir[i] = char.IsDigit(c) ? 0 : IsArabic(c) ? 1 : char.IsLetterOrDigit(c) ? 0 : -1;
            }
            for (int i = 0; i < n; i++)
            {
                if (dir[i] != -1) continue;
                int l = i - 1; while (l >= 0 && dir[l] == -1) l--;
                int r = i + 1; while (r < n && dir[r] == -1) r++;
                // Example: in "abc 12", the space sits between two Latin runs and becomes 0. A
                // neutral at either end, or touching any Arabic, becomes 1.
                dir[i] = (l >= 0 && r < n && dir[l] == 0 && dir[r] == 0) ? 0 : 1;
            }
            // Now reverse the RUNS of Arabic text (and mirror any brackets in
            // them). Latin runs keep their internal order, or numbers and URLs
            // would come out backwards too.
            var runs = new List<string>();
            int start = 0;
            for (int i = 1; i <= n; i++)
            {
                // i runs up to n so the final run is flushed once the end is reached.
                if (i < n && dir[i] == dir[start]) continue;
                string run = shaped.Substring(start, i - start);
                if (dir[start] == 1)
                {
                    char[] rev = run.ToCharArray();
                    System.Array.Reverse(rev);
                    // Keep each base letter ahead of its marks so they attach to it.
                    for (int k = 0; k < rev.Length; k++)
                    {
                        int m = k; while (m < rev.Length && IsMark(rev[m])) m++;
                        if (m > k && m < rev.Length) { char bc = rev[m]; System.Array.Copy(rev, k, rev, k + 1, m - k); rev[k] = bc; k = m; }
                    }
                    for (int k = 0; k < rev.Length; k++) rev[k] = Mirror(rev[k]);
                    run = new string(rev);
                }
                runs.Add(run);
                start = i;
            }
            // Paragraph is right-to-left, so the runs are laid out in reverse.
            runs.Reverse();
            // Example: logical runs [A1][" "][lat] become [lat][" "][A1'], where A1' is A1
            // reversed and mirrored.
            return string.Concat(runs);
        }
    }
}
