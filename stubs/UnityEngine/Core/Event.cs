// Stand-in for the Unity engine (UnityEngine.Event, immediate-mode GUI event): plain replacement so RogueGolf runs without the engine; nothing is rendered.
namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12, Ignore = 11 }
    public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8 }

    public sealed class Event
    {
        // Set by EngineLoop.Step around the OnGUI pass (a Repaint event); null outside it.
        public static Event current { get; set; }
        public EventType type { get; set; }
        public EventType rawType => type;
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public Vector2 mousePosition { get; set; }
        public Vector2 delta { get; set; }
        public int button { get; set; }
        public int clickCount { get; set; }
        public EventModifiers modifiers { get; set; }
        public bool shift => (modifiers & EventModifiers.Shift) != 0;
        public bool control => (modifiers & EventModifiers.Control) != 0;
        public bool alt => (modifiers & EventModifiers.Alt) != 0;
        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
        public bool isMouse => type >= EventType.MouseDown && type <= EventType.MouseDrag;
        public void Use() => type = EventType.Used;
    }
}
