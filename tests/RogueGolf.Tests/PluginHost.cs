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

sealed class PluginHost : IDisposable
{
    public readonly GameHost Game; public readonly RogueGolfPlugin Plugin; public readonly string ConfigDir;
    public readonly List<string> Log = new(); readonly Listener listener;
    public string ConfigFile => Path.Combine(ConfigDir, RogueGolfPlugin.Id + ".cfg");

    public PluginHost(LobbyMode mode = LobbyMode.Private, string config = null, float holeSeconds = 4)
    {
        EngineLoop.Reset(); EngineLoop.RethrowExceptions = true;
        ConfigDir = Directory.CreateTempSubdirectory("roguegolf-").FullName;
        Environment.SetEnvironmentVariable("ROGUEGOLF_LOBBY_DIR", Path.Combine(ConfigDir, "lobbies"));
        Paths.SetConfigPath(ConfigDir);
        if (config != null) File.WriteAllText(ConfigFile, config);
        BepInEx.Logging.Logger.Listeners.Add(listener = new Listener(Log));
        Game = GameHost.Create(76561190000000001UL, "Host");
        Plugin = (RogueGolfPlugin)Chainloader.LoadPlugin(Path.Combine(AppContext.BaseDirectory, "RogueGolf.dll"));
        Game.Host(0, mode); Game.Rules.SetValue(MatchSetupRules.Rule.HoleTimeLimit, holeSeconds); Run(1);
    }
    public void Run(float seconds) => EngineLoop.RunFor(seconds, 1 / 30f);
    public bool RunUntil(Func<bool> done, float seconds = 120) { var end = Time.timeAsDouble + seconds; while (!done() && Time.timeAsDouble < end) EngineLoop.Step(1 / 30f); return done(); }
    public T Field<T>(string name) => Traverse.Create(Plugin).Field<T>(name).Value;
    public void Press(UnityEngine.InputSystem.Key key) { UnityEngine.InputSystem.Keyboard.current.Press(key); EngineLoop.RunFor(.2f, 1 / 30f); }
    public void Dispose()
    {
        Game.Stop(); EngineLoop.Step(1 / 30f); Chainloader.UnloadPlugin(RogueGolfPlugin.Id);
        BepInEx.Logging.Logger.Listeners.Remove(listener); EngineLoop.Reset();
        try { Directory.Delete(ConfigDir, true); } catch (IOException) { }
    }
    sealed class Listener(List<string> log) : ILogListener { public void LogEvent(object sender, LogEventArgs e) { lock (log) log.Add(e.Data?.ToString()); } public void Dispose() { } }
}
