// Stand-in for the Unity engine: GUI and GUIUtility, the immediate-mode GUI. Drawing does nothing;
// controls answer to Event.current through GUI.matrix, groups and scroll views.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUI
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        /// <summary>
        /// Controls in this stub never read this flag and still respond to input when it is false,
        /// whereas Unity's controls do not react while GUI.enabled is false.
        /// </summary>
        public static bool enabled { get; set; } = true;
        static GUISkin skinValue;
        /// <summary>
        /// Read-only in this stub, while Unity lets GUI.skin be assigned.
        /// </summary>
        public static GUISkin skin => skinValue ?? (skinValue = new GUISkin());

        // Groups and scroll views: offset of the local origin and visible area, both in the space
        // under GUI.matrix.
        struct Clip { public Vector2 offset; public Rect area; }
        static readonly List<Clip> clips = new List<Clip>();
        static readonly Rect Everything = new Rect(-1e7f, -1e7f, 2e7f, 2e7f);
        static string nextName, focusedName;
        static int focusedId;

        static Vector2 Offset => clips.Count > 0 ? clips[clips.Count - 1].offset : Vector2.zero;
        static Rect Area => clips.Count > 0 ? clips[clips.Count - 1].area : Everything;

        // Frame hook: called before each behaviour's OnGUI in every pass.
        internal static void BeginOnGUIInternal()
        {
            matrix = Matrix4x4.identity;
            enabled = true;
            color = new Color(1f, 1f, 1f, 1f);
            clips.Clear();
            nextName = null;
            GUIUtility.ResetPass();
        }

        internal static void ResetFocusInternal()
        {
            focusedName = null; focusedId = 0; nextName = null;
            GUIUtility.hotControl = 0; GUIUtility.keyboardControl = 0;
        }

        internal static Vector2 ToLocal(Vector2 raw)
        {
            var m = matrix;
            Vector3 p0 = m.MultiplyPoint3x4(new Vector3(0f, 0f, 0f));
            Vector3 px = m.MultiplyPoint3x4(new Vector3(1f, 0f, 0f));
            Vector3 py = m.MultiplyPoint3x4(new Vector3(0f, 1f, 0f));
            float ax = px.x - p0.x, ay = px.y - p0.y, bx = py.x - p0.x, by = py.y - p0.y;
            float det = ax * by - bx * ay;
            if (Math.Abs(det) < 1e-12f) return new Vector2(-1e9f, -1e9f);
            float dx = raw.x - p0.x, dy = raw.y - p0.y;
            var o = Offset;
            return new Vector2((dx * by - bx * dy) / det - o.x, (ax * dy - dx * ay) / det - o.y);
        }

        internal static Vector2 ToScreen(Vector2 local)
        {
            var o = Offset;
            Vector3 p = matrix.MultiplyPoint3x4(new Vector3(local.x + o.x, local.y + o.y, 0f));
            return new Vector2(p.x, p.y);
        }

        // A control is hit where the point lies in its rect and inside every enclosing group.
        internal static bool Hit(Rect r, Vector2 local)
        {
            if (!r.Contains(local)) return false;
            var o = Offset;
            return Area.Contains(new Vector2(local.x + o.x, local.y + o.y));
        }

        static Rect Intersect(Rect a, Rect b)
        {
            float x0 = Math.Max(a.x, b.x), y0 = Math.Max(a.y, b.y);
            float x1 = Math.Min(a.x + a.width, b.x + b.width), y1 = Math.Min(a.y + a.height, b.y + b.height);
            return new Rect(x0, y0, Math.Max(0f, x1 - x0), Math.Max(0f, y1 - y0));
        }

        static void Push(Rect position, Vector2 inner)
        {
            var o = Offset;
            var area = Intersect(Area, new Rect(position.x + o.x, position.y + o.y, position.width, position.height));
            clips.Add(new Clip { offset = o + inner, area = area });
        }

        static void Pop() { if (clips.Count > 0) clips.RemoveAt(clips.Count - 1); }

        static int TakeId(int kind, Rect r, out string name)
        {
            name = nextName; nextName = null;
            return GUIUtility.IdFor(kind, r);
        }

        public static void BeginGroup(Rect position) => Push(position, new Vector2(position.x, position.y));
        public static void EndGroup() => Pop();

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
            => BeginScrollView(position, scrollPosition, viewRect, false, false);

        /// <summary>
        /// Only the scroll wheel moves the view here, and the alwaysShow flags are ignored; there
        /// are no scrollbars to drag, unlike Unity's scroll view.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
        {
            TakeId(4, position, out _);
            float maxX = Math.Max(0f, viewRect.width - position.width), maxY = Math.Max(0f, viewRect.height - position.height);
            var e = Event.current;
            if (e != null && e.type == EventType.ScrollWheel && Hit(position, e.mousePosition) && (maxX > 0f || maxY > 0f))
            {
                scrollPosition = new Vector2(scrollPosition.x + e.delta.x * 10f, scrollPosition.y + e.delta.y * 10f);
                e.Use();
            }
            scrollPosition = new Vector2(Mathf.Clamp(scrollPosition.x, 0f, maxX), Mathf.Clamp(scrollPosition.y, 0f, maxY));
            Push(position, new Vector2(position.x - scrollPosition.x - viewRect.x, position.y - scrollPosition.y - viewRect.y));
            return scrollPosition;
        }

        public static void EndScrollView() => Pop();

        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which renders the label text.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) { }
        /// <summary>
        /// Draws nothing in this stub; Unity renders the texture in the rect.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }

        /// <summary>True on the left button's release over the button after it was pressed on it.</summary>
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            int id = TakeId(1, position, out _);
            var e = Event.current;
            if (e == null) return false;
            switch (e.type)
            {
                case EventType.MouseDown:
                    if (e.button == 0 && Hit(position, e.mousePosition)) { GUIUtility.hotControl = id; e.Use(); }
                    break;
                case EventType.MouseDrag:
                    if (GUIUtility.hotControl == id) e.Use();
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id)
                    {
                        GUIUtility.hotControl = 0;
                        e.Use();
                        return Hit(position, e.mousePosition);
                    }
                    break;
            }
            return false;
        }

        public static void SetNextControlName(string name) => nextName = name;
        public static string GetNameOfFocusedControl() => focusedName ?? "";
        public static void FocusControl(string name)
        {
            focusedName = string.IsNullOrEmpty(name) ? null : name;
            focusedId = 0;
            GUIUtility.keyboardControl = 0;
        }

        public static string TextField(Rect position, string text, int maxLength, GUIStyle style) => DoText(position, text, maxLength, false);
        public static string PasswordField(Rect position, string password, char maskChar, int maxLength, GUIStyle style) => DoText(position, password, maxLength, false);
        public static string TextArea(Rect position, string text, int maxLength, GUIStyle style) => DoText(position, text, maxLength, true);

        // A text control: a left click focuses it (a click elsewhere while it is drawn takes the
        // focus away); the focused one takes typed characters and Backspace, the cursor at the end.
        static string DoText(Rect r, string text, int maxLength, bool multiline)
        {
            text = text ?? "";
            int id = TakeId(3, r, out string name);
            bool focused = focusedName != null ? name == focusedName : focusedId != 0 && focusedId == id;
            if (focused) { focusedId = id; GUIUtility.keyboardControl = id; }
            var e = Event.current;
            if (e == null) return text;
            switch (e.type)
            {
                case EventType.MouseDown:
                    if (e.button == 0 && Hit(r, e.mousePosition))
                    {
                        focusedName = name; focusedId = id; GUIUtility.keyboardControl = id;
                        GUIUtility.hotControl = id;
                        e.Use();
                    }
                    else if (focused) { focusedName = null; focusedId = 0; GUIUtility.keyboardControl = 0; }
                    break;
                case EventType.MouseDrag:
                    if (GUIUtility.hotControl == id) e.Use();
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id) { GUIUtility.hotControl = 0; e.Use(); }
                    break;
                case EventType.KeyDown:
                    if (!focused) break;
                    char c = e.character;
                    switch (e.keyCode)
                    {
                        case KeyCode.Backspace:
                            if (text.Length > 0) text = text.Substring(0, text.Length - 1);
                            e.Use();
                            return text;
                        // These keys are consumed without moving a cursor or removing text,
                        // whereas Unity's text fields edit at a movable cursor and Delete removes
                        // the character after it.
                        case KeyCode.Delete: case KeyCode.LeftArrow: case KeyCode.RightArrow:
                        case KeyCode.UpArrow: case KeyCode.DownArrow: case KeyCode.Home: case KeyCode.End:
                            e.Use();
                            return text;
                    }
                    if (c == '\n' || c == '\r') { if (!multiline) break; c = '\n'; }
                    else if (c < ' ' || c == (char)127) break;
                    if (maxLength <= 0 || text.Length < maxLength) text += c;
                    e.Use();
                    break;
            }
            return text;
        }
    }

    public class GUIUtility
    {
        public static int hotControl { get; set; }
        internal static int keyboardControl;
        static readonly Dictionary<int, int> seen = new Dictionary<int, int>();

        internal static void ResetPass() => seen.Clear();

        // Control ids come from the control's kind and its rect on screen (and how many controls
        // with that same key came before in this pass), so they hold from one frame to the next
        // even when other controls come and go.
        internal static int IdFor(int kind, Rect r)
        {
            Vector2 a = GUI.ToScreen(new Vector2(r.x, r.y)), b = GUI.ToScreen(new Vector2(r.x + r.width, r.y + r.height));
            unchecked
            {
                int h = kind * 7919;
                h = h * 31 + (int)Math.Round(a.x * 2f); h = h * 31 + (int)Math.Round(a.y * 2f);
                h = h * 31 + (int)Math.Round(b.x * 2f); h = h * 31 + (int)Math.Round(b.y * 2f);
                seen.TryGetValue(h, out int n);
                seen[h] = n + 1;
                int id = (h * 31 + n) & 0x7fffffff;
                return id == 0 ? 1 : id;
            }
        }

        /// <summary>
        /// The focus type is ignored in this stub, so it has no effect on keyboard focus.
        /// </summary>
        public static int GetControlID(FocusType focus, Rect position) => IdFor(2, position);

        /// <summary>Rotates later GUI about a point given in the current GUI coordinates.</summary>
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            var p = GUI.ToScreen(pivotPoint);
            var at = new Vector3(p.x, p.y, 0f);
            GUI.matrix = Matrix4x4.TRS(at, Quaternion.Euler(0f, 0f, angle), new Vector3(1f, 1f, 1f))
                       * Matrix4x4.TRS(new Vector3(-p.x, -p.y, 0f), Quaternion.identity, new Vector3(1f, 1f, 1f)) * GUI.matrix;
        }

        /// <summary>Scales later GUI about a point given in the current GUI coordinates.</summary>
        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint)
        {
            var p = GUI.ToScreen(pivotPoint);
            GUI.matrix = Matrix4x4.TRS(new Vector3(p.x, p.y, 0f), Quaternion.identity, new Vector3(scale.x, scale.y, 1f))
                       * Matrix4x4.TRS(new Vector3(-p.x, -p.y, 0f), Quaternion.identity, new Vector3(1f, 1f, 1f)) * GUI.matrix;
        }
    }
}
