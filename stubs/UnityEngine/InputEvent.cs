// Stand-in for the Unity engine: Event and EventType, the input events handed to OnGUI.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5,
        ScrollWheel = 6, Repaint = 7, Layout = 8, Ignore = 11, Used = 12,
    }

    public sealed class Event
    {
        EventType kind;
        internal Vector2 rawMouse;                    // GUI space of the screen, y down, before GUI.matrix and groups
        internal char character;

        internal Event(EventType type, Vector2 guiMouse) { kind = type; rawMouse = guiMouse; }

        public static Event current { get; internal set; } = new Event(EventType.Layout, Vector2.zero);

        /// <summary>Mouse and key events read as Ignore while GUI.enabled is off.</summary>
        public EventType type { get => !GUI.enabled && kind <= EventType.ScrollWheel ? EventType.Ignore : kind; internal set => kind = value; }
        public int button { get; internal set; }
        public int clickCount { get; internal set; }
        public Vector2 delta { get; internal set; }
        public KeyCode keyCode { get; internal set; }
        /// <summary>In the coordinates of the current GUI.matrix, group and scroll view.</summary>
        public Vector2 mousePosition => GUI.ToLocal(rawMouse);

        /// <summary>Consumes the event: later controls and behaviours see EventType.Used.</summary>
        public void Use()
        {
            if (kind == EventType.Layout || kind == EventType.Repaint) return;
            kind = EventType.Used;
        }

        // Frame hook for the loop's OnGUI passes: a Layout and the event for each input event of the
        // frame, then a Layout and a Repaint. A mouse button going up always releases the hot control.
        internal static IEnumerable<Event> FrameEventsInternal()
        {
            var list = new List<Event>(Input.frameEvents);
            foreach (var e in list)
            {
                yield return new Event(EventType.Layout, e.rawMouse);
                bool up = e.kind == EventType.MouseUp;
                yield return e;
                if (up) GUIUtility.hotControl = 0;
            }
            var m = Input.GuiMouse;
            yield return new Event(EventType.Layout, m);
            yield return new Event(EventType.Repaint, m);
        }
    }
}
