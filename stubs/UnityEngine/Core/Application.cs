// Stand-in for the Unity engine (Application, Screen, Cursor): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum SystemLanguage { English = 10, Unknown = 42 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        public static event Action<bool> focusChanged;
        internal static void RaiseLog(string text, string stack, LogType type) { logMessageReceived?.Invoke(text, stack, type); logMessageReceivedThreaded?.Invoke(text, stack, type); }

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isBatchMode => true;
        public static bool isMobilePlatform => false;
        static bool focused = true;
        // Settable by a driver (stand-in only) to model the window losing focus.
        public static bool isFocused { get => focused; set { if (focused != value) { focused = value; focusChanged?.Invoke(value); } } }
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static string version { get; set; } = "1.0.0";
        public static string unityVersion => "6000.0.0f1";
        public static string productName { get; set; } = "Game";
        public static string companyName { get; set; } = "Company";
        public static string identifier => companyName + "." + productName;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static RuntimePlatform platform => Environment.OSVersion.Platform == PlatformID.Win32NT ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer;
        // Stand-in: folders default to the working directory's "GameData" folder; a driver may point them elsewhere.
        public static string dataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "GameData");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");
        public static string temporaryCachePath => Path.Combine(Path.GetTempPath(), "unity-standin", "cache");
        public static string consoleLogPath => "";

        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null) foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) return;
            foreach (var b in EngineLoop.Behaviours.ToArray())
                if (Object.Alive(b)) EngineLoop.Send(b, EngineLoop.Msg.OnApplicationQuit);
            quitting?.Invoke();
            EngineLoop.QuitRequested = true;
        }
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public struct Resolution { public int width, height; public override string ToString() => $"{width} x {height}"; }

    public static class Screen
    {
        // Settable by a driver (stand-in only).
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi => 96f;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static Resolution currentResolution => new Resolution { width = width, height = height };
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; }
    }

    public enum CursorLockMode { None, Locked, Confined }
    public enum CursorMode { Auto, ForceSoftware }
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
}
