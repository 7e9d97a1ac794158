// Test helper: runs the stand-in game with the RogueGolf plug-in loaded by the loader stand-in, as example/ does.
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using Core.Session;
using HarmonyLib;
using Mirror;
using RogueGolf.Plugin;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RogueGolf.Tests;

/// <summary>
/// Each test creates one host and must dispose it. It owns a temporary config directory, a log
/// listener and the loaded plug-in on a global engine loop, which is why the assembly attribute
/// above runs tests one at a time.
/// </summary>
sealed class PluginHost : IDisposable
{
    public readonly GameHost Game; public readonly RogueGolfPlugin Plugin; public readonly string ConfigDir;
    public readonly List<string> Log = new(); readonly Listener listener;
    public string ConfigFile => Path.Combine(ConfigDir, RogueGolfPlugin.Id + ".cfg");

    public PluginHost(LobbyMode mode = LobbyMode.Private, string config = null, float holeSeconds = 4)
    {
        // Resets the global loop and sets it to rethrow, so an exception raised while stepping
        // surfaces in the test.
        EngineLoop.Reset(); EngineLoop.RethrowExceptions = true;
        ConfigDir = Directory.CreateTempSubdirectory("roguegolf-").FullName;
        // The lobby directory variable and config path both point into the fresh temp directory.
        // The config file is written before LoadPlugin so it exists when the plug-in loads.
        Environment.SetEnvironmentVariable("ROGUEGOLF_LOBBY_DIR", Path.Combine(ConfigDir, "lobbies"));
        Paths.SetConfigPath(ConfigDir);
        if (config != null) File.WriteAllText(ConfigFile, config);
        BepInEx.Logging.Logger.Listeners.Add(listener = new Listener(Log));
        Game = GameHost.Create(76561190000000001UL, "Host");
        Plugin = (RogueGolfPlugin)Chainloader.LoadPlugin(Path.Combine(AppContext.BaseDirectory, "RogueGolf.dll"));
        // Hosts in the requested lobby mode, sets the hole time limit, then runs one second before
        // the test begins.
        Game.Host(0, mode); Game.Rules.SetValue(MatchSetupRules.Rule.HoleTimeLimit, holeSeconds); Run(1);
    }
    public void Run(float seconds) => EngineLoop.RunFor(seconds, 1 / 30f);
    /// <summary>
    /// Bounded by engine time, not wall time, in 1/30 s steps. It checks done() once more at the
    /// end so a condition met at the deadline still counts.
    /// </summary>
    public bool RunUntil(Func<bool> done, float seconds = 120) { var end = Time.timeAsDouble + seconds; while (!done() && Time.timeAsDouble < end) EngineLoop.Step(1 / 30f); return done(); }
    /// <summary>
    /// Reads a private plug-in field by name through Harmony's Traverse, so renaming that field
    /// breaks the tests that read it.
    /// </summary>
    public T Field<T>(string name) => Traverse.Create(Plugin).Field<T>(name).Value;
    public void Press(UnityEngine.InputSystem.Key key) { UnityEngine.InputSystem.Keyboard.current.Press(key); EngineLoop.RunFor(.2f, 1 / 30f); }
    /// <summary>Runs the example's join process against this host and steps the host in real time beside it.</summary>
    public JoinProcess Join(params string[] extra) => new(this, extra);
    /// <summary>
    /// Bounded by wall-clock time, sleeping 15 ms between 1/60 s steps so the separate client
    /// process can keep pace.
    /// </summary>
    public bool RunReal(Func<bool> done, double seconds) { var clock = System.Diagnostics.Stopwatch.StartNew(); while (!done() && clock.Elapsed.TotalSeconds < seconds) { EngineLoop.Step(1 / 60f); System.Threading.Thread.Sleep(15); } return done(); }
    public void Dispose()
    {
        // Stops the game and steps once before unloading the plug-in. A temp directory that can't
        // be deleted is left in place.
        Game.Stop(); EngineLoop.Step(1 / 30f); Chainloader.UnloadPlugin(RogueGolfPlugin.Id);
        BepInEx.Logging.Logger.Listeners.Remove(listener); EngineLoop.Reset();
        try { Directory.Delete(ConfigDir, true); } catch (IOException) { }
    }
    sealed class Listener(List<string> log) : ILogListener { public void LogEvent(object sender, LogEventArgs e) { lock (log) log.Add(e.Data?.ToString()); } public void Dispose() { } }
}

sealed class JoinProcess : IDisposable
{
    readonly System.Diagnostics.Process process; readonly List<string> output = new();
    public JoinProcess(PluginHost host, string[] extra)
    {
        // The client build is found relative to the test output directory, so the client project
        // must be built in Debug beside the tests.
        var example = Path.Combine(AppContext.BaseDirectory, "../../../../../example/bin/Debug/net10.0");
        var start = new System.Diagnostics.ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
        // The client gets its own config directory inside the host's temp directory and connects
        // to the host's listening port.
        foreach (var a in new[] { Path.Combine(example, "RogueGolf.Example.dll"), "join", "--config", Path.Combine(host.ConfigDir, "client"), "--port", NetworkServer.listenPort.ToString() }) start.ArgumentList.Add(a);
        foreach (var a in extra) start.ArgumentList.Add(a);
        process = System.Diagnostics.Process.Start(start);
        // Output lines are collected asynchronously under a lock, and Printed takes the same lock
        // while scanning them for a substring.
        process.OutputDataReceived += (_, e) => { lock (output) output.Add(e.Data); }; process.BeginOutputReadLine();
    }
    public bool Printed(string text) { lock (output) return output.Exists(l => l != null && l.Contains(text)); }
    public void Send(string line) { process.StandardInput.WriteLine(line); process.StandardInput.Flush(); }
    /// <summary>
    /// Asks the client to quit, ignoring a broken pipe, and kills it if it hasn't exited after five
    /// seconds.
    /// </summary>
    public void Dispose() { try { Send("quit"); } catch (IOException) { } if (!process.WaitForExit(5000)) process.Kill(); }
}
