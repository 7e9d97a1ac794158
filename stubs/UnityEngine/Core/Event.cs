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
        public Vector2 delta { get; set; }
        public EventModifiers modifiers { get; set; }
    }
}
