// Stand-in for the Unity engine: Input (keys, mouse buttons, mouse position, axes) and InputFeed,
// the stand-in's own queue that hosts and tests fill in place of a device.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static Vector2 mouse = new Vector2(960f, 540f);          // screen space, y up
        static bool mouseSet;
        static Vector2 mouseDelta, scroll;
        internal static readonly List<Event> frameEvents = new List<Event>();
        static int frame, lastClickFrame = -100, lastClickButton = -1, clicks;
        static Vector2 lastClickAt;

        public static Vector3 mousePosition { get { EnsureMouse(); return new Vector3(mouse.x, mouse.y, 0f); } }
        public static Vector2 mouseScrollDelta => scroll;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);

        // Mouse axes are the movement of this frame in pixels times the default sensitivity 0.1.
        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X": return mouseDelta.x * 0.1f;
                case "Mouse Y": return mouseDelta.y * 0.1f;
                case "Mouse ScrollWheel": return scroll.y * 0.1f;
            }
            throw new ArgumentException("Input Axis " + axisName + " is not setup.");
        }

        static void EnsureMouse()
        {
            if (mouseSet) return;
            mouseSet = true;
            mouse = new Vector2(Screen.width / 2f, Screen.height / 2f);
        }

        internal static Vector2 GuiMouse { get { EnsureMouse(); return new Vector2(mouse.x, Screen.height - mouse.y); } }

        // Frame hook: physics cache refresh, then this frame's queued input becomes state and events.
        internal static void BeginFrameInternal()
        {
            Physics.AutoSync();
            frame++;
            down.Clear(); up.Clear(); mouseDelta = Vector2.zero; scroll = Vector2.zero;
            frameEvents.Clear();
            EnsureMouse();
            foreach (var a in InputFeed.TakeFrame()) Apply(a);
        }

        internal static void EndFrameInternal()
        {
            down.Clear(); up.Clear(); mouseDelta = Vector2.zero; scroll = Vector2.zero;
            frameEvents.Clear();
        }

        internal static void ResetState()
        {
            held.Clear(); down.Clear(); up.Clear(); mouseDelta = Vector2.zero; scroll = Vector2.zero;
            frameEvents.Clear();
        }

        static int LowestButton()
        {
            for (int b = 0; b < 7; b++) if (held.Contains(KeyCode.Mouse0 + b)) return b;
            return -1;
        }

        static void Apply(InputFeed.Act a)
        {
            Vector2 gui = GuiMouse;
            switch (a.kind)
            {
                case InputFeed.Kind.Move:
                {
                    var d = a.pos - mouse;
                    mouse = a.pos; mouseDelta += d;
                    int b = LowestButton();
                    if (b >= 0 && d != Vector2.zero)
                        frameEvents.Add(new Event(EventType.MouseDrag, GuiMouse) { button = b, delta = new Vector2(d.x, -d.y) });
                    break;
                }
                case InputFeed.Kind.Down:
                    if (a.key >= KeyCode.Mouse0 && a.key <= KeyCode.Mouse6)
                    {
                        int b = a.key - KeyCode.Mouse0;
                        if (held.Add(a.key)) down.Add(a.key);
                        // Double clicks follow this stub's own rule: the same button within 10
                        // frames and within 5 GUI pixels of the last press. Unity uses the
                        // operating system's double-click timing instead. For example, a press on
                        // frame 12 at (100,100) after one on frame 5 at (103,104) is 9 + 16 = 25
                        // squared pixels away and 7 frames later, so it gets clickCount 2.
                        bool again = b == lastClickButton && frame - lastClickFrame <= 10 && (gui - lastClickAt).sqrMagnitude <= 25f;
                        clicks = again ? clicks + 1 : 1;
                        lastClickButton = b; lastClickFrame = frame; lastClickAt = gui;
                        frameEvents.Add(new Event(EventType.MouseDown, gui) { button = b, clickCount = clicks });
                    }
                    else
                    {
                        if (held.Add(a.key)) down.Add(a.key);
                        frameEvents.Add(new Event(EventType.KeyDown, gui) { keyCode = a.key, character = a.ch });
                    }
                    break;
                case InputFeed.Kind.Up:
                    if (!held.Remove(a.key)) break;
                    up.Add(a.key);
                    if (a.key >= KeyCode.Mouse0 && a.key <= KeyCode.Mouse6)
                        frameEvents.Add(new Event(EventType.MouseUp, gui) { button = a.key - KeyCode.Mouse0, clickCount = clicks });
                    else
                        frameEvents.Add(new Event(EventType.KeyUp, gui) { keyCode = a.key });
                    break;
                case InputFeed.Kind.Char:
                    frameEvents.Add(new Event(EventType.KeyDown, gui) { keyCode = a.key, character = a.ch });
                    break;
                case InputFeed.Kind.Scroll:
                    scroll += new Vector2(0f, a.pos.y);
                    frameEvents.Add(new Event(EventType.ScrollWheel, gui) { delta = new Vector2(0f, -a.pos.y * 3f) });
                    break;
            }
        }
    }

    /// <summary>The stand-in's input device: calls queue input that the next frame takes in order.</summary>
    public static class InputFeed
    {
        internal enum Kind { Move, Down, Up, Char, Scroll }
        internal struct Act { public Kind kind; public KeyCode key; public char ch; public Vector2 pos; public int delay; }
        static readonly List<Act> queue = new List<Act>();
        static readonly object gate = new object();

        static void Add(Act a) { lock (gate) queue.Add(a); }

        internal static List<Act> TakeFrame()
        {
            var now = new List<Act>();
            lock (gate)
            {
                for (int i = 0; i < queue.Count; i++)
                {
                    var a = queue[i];
                    if (a.delay <= 0) { now.Add(a); queue.RemoveAt(i); i--; }
                    else { a.delay--; queue[i] = a; }
                }
            }
            return now;
        }

        /// <summary>Holds a key (or a mouse button as KeyCode.Mouse0..6) from the next frame on.</summary>
        public static void KeyDown(KeyCode k) => Add(new Act { kind = Kind.Down, key = k });
        public static void KeyUp(KeyCode k) => Add(new Act { kind = Kind.Up, key = k });
        /// <summary>Down in the next frame, up in the one after.</summary>
        public static void Press(KeyCode k)
        {
            Add(new Act { kind = Kind.Down, key = k });
            Add(new Act { kind = Kind.Up, key = k, delay = 1 });
        }
        /// <summary>Screen space, y up like Input.mousePosition.</summary>
        public static void MoveMouse(Vector2 screenPos) => Add(new Act { kind = Kind.Move, pos = screenPos });
        public static void MouseDown(int button) => KeyDown(KeyCode.Mouse0 + button);
        public static void MouseUp(int button) => KeyUp(KeyCode.Mouse0 + button);
        /// <summary>GUI space (y down): the mouse moves there and the button goes down; it goes up the next frame.</summary>
        public static void Click(Vector2 guiPos, int button = 0)
        {
            MoveMouse(new Vector2(guiPos.x, Screen.height - guiPos.y));
            Add(new Act { kind = Kind.Down, key = KeyCode.Mouse0 + button });
            Add(new Act { kind = Kind.Up, key = KeyCode.Mouse0 + button, delay = 1 });
        }
        /// <summary>Wheel notches this frame; positive scrolls up (Input.mouseScrollDelta.y).</summary>
        public static void Scroll(float dy) => Add(new Act { kind = Kind.Scroll, pos = new Vector2(0f, dy) });
        /// <summary>Typed text as KeyDown events carrying characters ('\n' is Return, '\b' Backspace).</summary>
        public static void Type(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            foreach (char c in text)
            {
                if (c == '\n' || c == '\r') Add(new Act { kind = Kind.Char, key = KeyCode.Return, ch = '\n' });
                else if (c == '\b') Add(new Act { kind = Kind.Char, key = KeyCode.Backspace });
                else if (c == '\t') Add(new Act { kind = Kind.Char, key = KeyCode.Tab, ch = '\t' });
                else Add(new Act { kind = Kind.Char, key = KeyCode.None, ch = c });
            }
        }
        /// <summary>Drops queued input, releases every key and button, and clears GUI focus and hot control.</summary>
        public static void Clear()
        {
            lock (gate) queue.Clear();
            Input.ResetState();
            GUI.ResetFocusInternal();
        }
    }
}
