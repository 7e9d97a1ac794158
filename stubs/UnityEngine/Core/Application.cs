// Stand-in for the Unity engine (Application, Screen, Cursor): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        public static event Action<bool> focusChanged;
        internal static void RaiseLog(string text, string stack, LogType type) { logMessageReceived?.Invoke(text, stack, type); logMessageReceivedThreaded?.Invoke(text, stack, type); }

        static bool focused = true;
        // Settable by a driver (stand-in only) to model the window losing focus.
        public static bool isFocused { get => focused; set { if (focused != value) { focused = value; focusChanged?.Invoke(value); } } }
        public static string version { get; set; } = "1.0.0";

        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null) foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) return;
            foreach (var b in EngineLoop.Behaviours.ToArray())
                if (Object.Alive(b)) EngineLoop.Send(b, EngineLoop.Msg.OnApplicationQuit);
            quitting?.Invoke();
            EngineLoop.QuitRequested = true;
        }
    }

    public static class Screen
    {
        // Settable by a driver (stand-in only).
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi => 96f;
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }
}
