// Stand-in for the Unity engine (UnityEngine.Debug): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static bool isDebugBuild => true;
        public static bool developerConsoleVisible { get; set; }
        // Stand-in only: where log lines go (default: the console); null silences them.
        public static Action<LogType, string> Sink = (type, text) =>
        {
            if (type == LogType.Log) Console.Out.WriteLine(text); else Console.Error.WriteLine($"[{type}] {text}");
        };
        internal static void Write(LogType type, object message, string stack = "")
        {
            var text = message?.ToString() ?? "Null";
            Sink?.Invoke(type, text);
            Application.RaiseLog(text, stack, type);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception, exception?.StackTrace ?? "");
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        // Nothing is drawn in the stand-in; these only exist for the callers.
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
        public static void Break() { }
    }
}
