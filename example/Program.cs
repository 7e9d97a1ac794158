// The host's part: starts the stand-in game, has the loader stand-in load the RogueGolf plug-in, hosts a private lobby
// or joins one on a loopback port, plays a course with automatic players and presses the keys read from standard input.
//   dotnet run --project example -- host --config run/host [--port 7777] [--holes 3] [--public] [--wait 5]
//   dotnet run --project example -- join --config run/client [--port 7777]
// --vanilla runs the game without the mod.
// Input lines: a key (1-6, F6-F9, Escape, Q, E, Enter, Left, Right, Up, Down, Tab), "click X Y", "ui", "setup",
// "console", "cheats", "start", "quit".
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx;
using BepInEx.Bootstrap;
using Core.Session;
using Course.Background;
using UnityEngine;
using UnityEngine.InputSystem;

static class Program
{
    static int Main(string[] args)
    {
        string Arg(string name, string fallback) { int i = Array.IndexOf(args, "--" + name); return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback; }
        var mode = args.FirstOrDefault();
        if (mode != "host" && mode != "join") { Console.Error.WriteLine("usage: host|join --config DIR [--port 7777] [--holes 3] [--public] [--wait 5] [--vanilla]"); return 2; }
        var host = mode == "host";
        ushort port = ushort.Parse(Arg("port", "7777")); int holes = int.Parse(Arg("holes", "3")); double wait = double.Parse(Arg("wait", "5"));
        Paths.SetConfigPath(Path.GetFullPath(Arg("config", Path.Combine("run", mode))));
        var game = GameHost.Create(host ? 76561190000000001UL : 76561190000000000UL + (ulong)Environment.ProcessId, host ? "Host" : "Guest" + Environment.ProcessId);
        if (!args.Contains("--vanilla") && Chainloader.LoadPlugin(Path.Combine(AppContext.BaseDirectory, "RogueGolf.dll")) == null) { Console.Error.WriteLine("RogueGolf did not load"); return 1; }
        if (host) game.Host(port, args.Contains("--public") ? LobbyMode.Public : LobbyMode.Private); else game.Join(port);
        var input = new BlockingCollection<string>();
        new Thread(() => { string line; while ((line = Console.ReadLine()) != null) input.Add(line.Trim()); }) { IsBackground = true }.Start();
        var clock = Stopwatch.StartNew(); double started = -1, over = -1, nextShot = 0; var frame = TimeSpan.FromSeconds(1 / 60.0);
        while (!EngineLoop.QuitRequested)
        {
            while (input.TryTake(out var line)) if (!Command(line, game)) { Application.Quit(); return 0; }
            if (host && started < 0 && Time.timeAsDouble >= wait) { game.StartCourse(holes); started = Time.timeAsDouble; }
            if (host && Time.timeAsDouble >= nextShot) { nextShot = Time.timeAsDouble + 1.5; foreach (var player in GameHost.Players) GameHost.AutoSwing(player); }
            if (host && started >= 0 && GameHost.MatchState == MatchState.CourseOver && over < 0) over = Time.timeAsDouble;
            if (over >= 0 && Time.timeAsDouble > over + 10) { Application.Quit(); break; }
            var target = clock.Elapsed + frame; EngineLoop.Step((float)frame.TotalSeconds);
            var rest = target - clock.Elapsed; if (rest > TimeSpan.Zero) Thread.Sleep(rest);
        }
        game.Stop(); EngineLoop.Step(1 / 60f);
        return 0;
    }

    static bool Command(string line, GameHost game)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        switch (words[0].ToLowerInvariant())
        {
            case "quit": return false;
            case "ui": PrintUi(); return true;
            case "setup": if (MatchSetupMenu.IsActive) GameHost.CloseMatchSetup(); else GameHost.OpenMatchSetup(); return true;
            case "console": GameHost.SetConsole(!DevConsoleGui.Active); return true;
            case "cheats": MatchSetupRules.Instance.SetValue(MatchSetupRules.Rule.ConsoleCommands, MatchSetupRules.IsCheatsEnabled() ? 0 : 1); Console.WriteLine("cheats " + MatchSetupRules.IsCheatsEnabled()); return true;
            case "start": game.StartCourse(3); return true;
            case "click": Mouse.current.Click(new Vector2(float.Parse(words[1]), float.Parse(words[2]))); return true;
        }
        var name = words[0] switch { "1" or "2" or "3" or "4" or "5" or "6" => "Digit" + words[0], "Esc" => "Escape", "Left" or "Right" or "Up" or "Down" => words[0] + "Arrow", _ => words[0] };
        if (Enum.TryParse<Key>(name, true, out var key) && key != Key.None) Keyboard.current.Press(key); else Console.WriteLine("unknown command: " + line);
        return true;
    }

    // The texts the plug-in's screens show, top to bottom and left to right, then the cursor state.
    static void PrintUi()
    {
        var texts = UnityEngine.Object.FindObjectsByType<TMPro.TextMeshProUGUI>(FindObjectsSortMode.None)
            .Where(t => t.isActiveAndEnabled && t.GetComponentInParent<Canvas>() is { } c && c.name.StartsWith("RogueGolf") && !string.IsNullOrWhiteSpace(t.text))
            .OrderByDescending(t => Math.Round(t.rectTransform.position.y)).ThenBy(t => t.rectTransform.position.x);
        Console.WriteLine("--- ui ---"); foreach (var t in texts) Console.WriteLine(t.text.Replace("\n", " / ")); Console.WriteLine("cursor " + Cursor.lockState + (Cursor.visible ? " visible" : " hidden")); Console.WriteLine("--- end ---");
    }
}
