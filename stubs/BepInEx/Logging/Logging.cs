// Stand-in for the BepInEx plug-in loader (BepInEx.Logging): plain replacement so RogueGolf runs without the loader; log lines go to the console and to any listener the host adds.
using System;
using System.Collections.Generic;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32, All = Fatal | Error | Warning | Message | Info | Debug }

    public sealed class LogEventArgs : EventArgs
    {
        public LogEventArgs(object data, LogLevel level, ILogSource source) { Data = data; Level = level; Source = source; }
        public object Data { get; }
        public LogLevel Level { get; }
        public ILogSource Source { get; }
        /// <summary>The console form: <c>[Level:Source] message</c>.</summary>
        public override string ToString() => $"[{Level}:{Source.SourceName}] {Data}";
    }

    public interface ILogSource : IDisposable
    {
        string SourceName { get; }
        event EventHandler<LogEventArgs> LogEvent;
    }

    public interface ILogListener : IDisposable
    {
        void LogEvent(object sender, LogEventArgs eventArgs);
    }

    public class ManualLogSource : ILogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }
        public event EventHandler<LogEventArgs> LogEvent;
        public void Log(LogLevel level, object data) => LogEvent?.Invoke(this, new LogEventArgs(data, level, this));
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void Dispose() => Logger.Sources.Remove(this);
    }

    /// <summary>Writes every event as one <c>[Level:Source] message</c> line to standard output.</summary>
    public sealed class ConsoleLogListener : ILogListener
    {
        public LogLevel Filter { get; set; } = LogLevel.All;
        static readonly object Gate = new object();
        public void LogEvent(object sender, LogEventArgs e) { if ((e.Level & Filter) == 0) return; lock (Gate) Console.Out.WriteLine(e.ToString()); }
        public void Dispose() { }
    }

    /// <summary>Routes every source's events to every listener. The console listener is installed at start; a host may add its own or remove it.</summary>
    public static class Logger
    {
        public static ICollection<ILogListener> Listeners { get; } = new List<ILogListener> { new ConsoleLogListener() };
        public static ICollection<ILogSource> Sources { get; } = new SourceList();

        public static ManualLogSource CreateLogSource(string sourceName)
        {
            var source = new ManualLogSource(sourceName);
            Sources.Add(source);
            return source;
        }

        static void Route(object sender, LogEventArgs e)
        {
            ILogListener[] listeners;
            lock (Listeners) listeners = new List<ILogListener>(Listeners).ToArray();
            foreach (var l in listeners) l.LogEvent(sender, e);
        }

        sealed class SourceList : List<ILogSource>, ICollection<ILogSource>
        {
            void ICollection<ILogSource>.Add(ILogSource item) { item.LogEvent += Route; Add(item); }
            bool ICollection<ILogSource>.Remove(ILogSource item) { item.LogEvent -= Route; return Remove(item); }
        }
    }
}
