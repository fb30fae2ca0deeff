/*
 * Parses JSON text into plain objects and writes objects back out as JSON. The reader is recursive
 * descent: Value looks at the next character and picks an object, array, string, literal or
 * number, and every routine advances one shared index passed by ref. Str decodes quoted text
 * together with its escapes. The writer walks an object graph in W, choosing the output form by
 * runtime type, and Q quotes strings. The helpers read a typed field from a parsed object and fall
 * back to a default when the key is missing or of another type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Realm
{
    /// <summary>
    /// A small JSON reader and writer so the game has no dependency on a third
    /// party parser. Parses into Dictionary, List, string, double and bool.
    /// </summary>
    public static class MiniJson
    {
        /// <summary>Parse a JSON document. Returns null on bad input rather than throwing.</summary>
        public static object Parse(string s)
        {
            if (string.IsNullOrEmpty(s)) return null;
            int i = 0;
            // Any exception from a malformed document, such as running past the end or a bad
            // number, becomes null. A document that is just the literal null also returns null, so
            // the two cases can't be told apart.
            try   { return Value(s, ref i); }
            catch { return null; }
        }

        static void Ws(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

        /// <summary>
        /// On entry i is at or before the value, with whitespace allowed in between; on return i
        /// sits just past the value.
        /// </summary>
        static object Value(string s, ref int i)
        {
            Ws(s, ref i);
            char c = s[i];
            if (c == '{')
            {
                var dict = new Dictionary<string, object>();
                i++;                                            // {
                Ws(s, ref i);
                if (s[i] == '}') { i++; return dict; }
                while (true)
                {
                    Ws(s, ref i);
                    // Str does not check that it starts on a quote; it steps over whatever
                    // character is there.
                    string k = Str(s, ref i);
                    // The colon is skipped without being checked.
                    Ws(s, ref i); i++;                          // :
                    // When a key appears twice, the later value replaces the earlier one.
                    dict[k] = Value(s, ref i);
                    Ws(s, ref i);
                    if (s[i] == ',') { i++; continue; }
                    break;                                      // }
                }
                i++;
                return dict;
            }
            if (c == '[')
            {
                var list = new List<object>();
                i++;                                            // [
                Ws(s, ref i);
                if (s[i] == ']') { i++; return list; }
                while (true)
                {
                    list.Add(Value(s, ref i));
                    Ws(s, ref i);
                    if (s[i] == ',') { i++; continue; }
                    break;
                }
                i++;
                return list;
            }
            if (c == '"') return Str(s, ref i);
            // The literal checks compare ordinally and case-sensitively, so "True" falls through
            // to the number branch and fails there.
            if (s.Length - i >= 4 && string.CompareOrdinal(s, i, "true", 0, 4) == 0)  { i += 4; return true; }
            if (s.Length - i >= 5 && string.CompareOrdinal(s, i, "false", 0, 5) == 0) { i += 5; return false; }
            if (s.Length - i >= 4 && string.CompareOrdinal(s, i, "null", 0, 4) == 0)  { i += 4; return null; }
            // number
            int start = i;
            while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
            // Every number becomes a double, so "42" reads back as 42.0.
            return double.Parse(s.Substring(start, i - start), CultureInfo.InvariantCulture);
        }

        static string Str(string s, ref int i)
        {
            var sb = new StringBuilder();
            i++;                                                // opening quote
            // An escaped quote never stops this loop, because its backslash sends it to the escape
            // branch.
            while (s[i] != '"')
            {
                char c = s[i++];
                if (c != '\\') { sb.Append(c); continue; }
                char e = s[i++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 't': sb.Append('\t'); break;
                    case 'r': sb.Append('\r'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        sb.Append((char)int.Parse(s.Substring(i, 4), System.Globalization.NumberStyles.HexNumber));
                        i += 4;
                        break;
                    // The default branch covers \" \\ and \/ by appending the escaped character
                    // itself.
                    default:  sb.Append(e); break;
                }
            }
            i++;                                                // closing quote
            return sb.ToString();
        }

        // ---------- writer ----------

        public static string Write(object o) { var sb = new StringBuilder(); W(sb, o); return sb.ToString(); }

        /// <summary>Already valid JSON, written through untouched. For text that
        /// was encoded elsewhere.</summary>
        public class RawJson { public string json; public RawJson(string j) { json = j; } }

        static void W(StringBuilder sb, object o)
        {
            if (o == null) { sb.Append("null"); return; }
            switch (o)
            {
                // Strings must match before the IEnumerable case, since a string enumerates its
                // characters and would otherwise be written as an array.
                case string s:    Q(sb, s); break;
                case bool b:      sb.Append(b ? "true" : "false"); break;
                // The "R" format round-trips the value, and the invariant culture keeps '.' as the
                // decimal point.
                case double d:    sb.Append(d.ToString("R", CultureInfo.InvariantCulture)); break;
                case float f:     sb.Append(f.ToString("R", CultureInfo.InvariantCulture)); break;
                case int n:       sb.Append(n.ToString(CultureInfo.InvariantCulture)); break;
                case long l:      sb.Append(l.ToString(CultureInfo.InvariantCulture)); break;
                // The raw text is inserted verbatim, so it must already be valid JSON.
                case RawJson raw: sb.Append(raw.json); break;
                // Only dictionaries with string keys and object values become JSON objects; any
                // other collection falls through to the array case.
                case IDictionary<string, object> dict:
                    sb.Append('{'); bool first = true;
                    foreach (var kv in dict)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        Q(sb, kv.Key); sb.Append(':'); W(sb, kv.Value);
                    }
                    sb.Append('}');
                    break;
                case System.Collections.IEnumerable e:
                    sb.Append('['); bool f1 = true;
                    foreach (object v in e)
                    {
                        if (!f1) sb.Append(',');
                        f1 = false;
                        W(sb, v);
                    }
                    sb.Append(']');
                    break;
                // Anything else, such as an enum, is written as its quoted ToString text.
                default: Q(sb, o.ToString()); break;
            }
        }

        static void Q(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c < 32) sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            sb.Append('"');
        }

        // ---------- helpers ----------

        public static string S(object o, string key) => o is Dictionary<string, object> d && d.TryGetValue(key, out var v) && v != null ? v.ToString() : null;
        /// <summary>
        /// Returns def when the key is missing or its value isn't a double, so numbers sent as
        /// strings read as def.
        /// </summary>
        public static double N(object o, string key, double def = 0) => o is Dictionary<string, object> d && d.TryGetValue(key, out var v) && v is double x ? x : def;
        /// <summary>
        /// Returns false for a missing key or any non-bool value.
        /// </summary>
        public static bool   B(object o, string key) => o is Dictionary<string, object> d && d.TryGetValue(key, out var v) && v is bool  x && x;
        public static object Get(object o, string key) => o is Dictionary<string, object> d && d.TryGetValue(key, out var v) ? v : null;
        /// <summary>
        /// Never returns null: a missing key or a non-list value gives a fresh empty list.
        /// </summary>
        public static List<object> L(object o, string key) => Get(o, key) as List<object> ?? new List<object>();
    }
}
