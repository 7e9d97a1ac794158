// Stand-in for the Unity engine (UnityEngine.Debug): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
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
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception, exception?.StackTrace ?? "");
    }
}
