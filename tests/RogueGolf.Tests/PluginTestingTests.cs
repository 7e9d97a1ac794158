/*
 * Drives the testing tools as a player would. Menu buttons are clicked at their on-screen
 * position, and lab requests are written as a file whose answer is read back from a result file.
 * Plug-in state is read by field name through host.Field. Most tests run inside With, which turns
 * lab commands on unless a test passes its own config.
 */
using System;
using System.IO;
using System.Linq;
using RogueGolf.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace RogueGolf.Tests;

// The host's testing tools: the F6 testing menu, lab commands from RogueGolf.lab.txt, the training golfer, gravity traces.
public class PluginTestingTests
{
    /// <summary>
    /// A config passed in replaces the default, so such a caller loses LabCommands. Console state
    /// is static on GameHost, so finally switches it off to keep it out of the next test.
    /// </summary>
    static void With(Action<PluginHost> body, string config = "[Diagnostics]\nLabCommands = true\n")
    {
        using var host = new PluginHost(config: config);
        try { body(host); } finally { GameHost.SetConsole(false); }
    }
    /// <summary>
    /// Both the console and the ConsoleCommands match rule are set; the F6 test shows that the
    /// console alone is refused.
    /// </summary>
    static void Cheats(PluginHost host) { GameHost.SetConsole(true); host.Game.Rules.SetValue(MatchSetupRules.Rule.ConsoleCommands, 1); }
    static void PlayHole(PluginHost host) { host.Game.StartCourse(3); Assert.True(host.RunUntil(() => host.Plugin.Run.State == RunState.PlayingHole)); }
    static string Lab(PluginHost host, string request)
    {
        // Deleting the old result before writing the request means the wait only ends on an answer
        // to this request, and the test fails if none comes within five seconds.
        var result = Path.Combine(host.ConfigDir, "RogueGolf.lab.result.txt");
        File.Delete(result); File.WriteAllText(Path.Combine(host.ConfigDir, "RogueGolf.lab.txt"), request);
        Assert.True(host.RunUntil(() => File.Exists(result), 5));
        return File.ReadAllText(result);
    }
    // Clicks the plug-in's button with this label where it is drawn on the screen.
    static void Click(PluginHost host, string label)
    {
        // If several active labels match, the one highest on screen is clicked.
        var text = UnityEngine.Object.FindObjectsByType<TMPro.TextMeshProUGUI>(FindObjectsSortMode.None)
            .Where(t => t.isActiveAndEnabled && t.text == label).OrderByDescending(t => t.transform.position.y).First();
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so the mean of
        // corners 0 and 2 is the centre of the button's parent rect; the short run lets the click
        // be handled.
        var corners = new Vector3[4]; ((RectTransform)text.transform.parent).GetWorldCorners(corners);
        Mouse.current.Click((corners[0] + corners[2]) / 2); host.Run(.2f);
    }
    static ModifierManager Modifiers(PluginHost host) => host.Field<ModifierManager>("modifiers");

    [Fact]
    public void F6OpensTheTestingMenuInTheRangeOnlyWithConsoleAndCheatsAndItsButtonsWork()
    {
        With(host =>
        {
            GameHost.SetConsole(true);
            host.Press(Key.F6);
            Assert.False(host.Field<bool>("testingOpen"));
            Assert.Contains("[TEST] Enable Console Commands and open the console first.", host.Log);
            Cheats(host);
            host.Press(Key.F6);
            Assert.True(host.Field<bool>("testingOpen"));
            // While the menu is open, the dev console's drawn-frame counter stays still over 0.3
            // seconds; after Escape it has moved on.
            int drawn = DevConsoleGui.Instance.DrawnFrames; host.Run(.3f);
            Assert.Equal(drawn, DevConsoleGui.Instance.DrawnFrames);
            Click(host, "Add");
            Click(host, "Apply stack");
            Assert.Single(Modifiers(host).Active);
            Click(host, "Thunder nearby");
            Assert.NotNull(host.Field<object>("thunderProof"));
            Click(host, "Stop thunder");
            Click(host, "Spawn dummy");
            Assert.NotNull(host.Field<PlayerInfo>("dummy"));
            Click(host, "Remove dummy");
            Assert.Null(host.Field<PlayerInfo>("dummy"));
            Click(host, "Clear all effects");
            Assert.Empty(Modifiers(host).Active);
            host.Press(Key.Escape);
            Assert.False(host.Field<bool>("testingOpen"));
            Assert.True(DevConsoleGui.Instance.DrawnFrames > drawn);
            // Turning the ConsoleCommands rule off leaves the testing context, which empties the
            // range id and clears the range's effects.
            host.Game.Rules.SetValue(MatchSetupRules.Rule.ConsoleCommands, 0); host.Run(.2f);
            Assert.Equal("", host.Field<string>("testingRangeId"));
            Assert.Contains("[TEST] Driving-range effects cleared", host.Log);
        });
    }

    [Fact]
    public void LabCommandRunsInAPlayingHoleAndWritesItsResult()
    {
        With(host =>
        {
            PlayHole(host);
            Assert.Equal("OK apply low_gravity", Lab(host, "apply low_gravity"));
            // low_gravity scales gravity to 0.6 of -9.81, about -5.886.
            Assert.Equal(-9.81f * .6f, Physics.gravity.y, 3);
            Assert.Contains(host.Log, l => l == "[LAB] Applied low_gravity");
            // A stack that clashes is refused as a whole, so low_gravity stays the only active
            // modifier.
            Assert.Equal("ERROR Incompatible lab stack: high_gravity", Lab(host, "stack low_gravity high_gravity"));
            Assert.Equal("low_gravity", Modifiers(host).Active.Single().Id);
            // "apply " plus 260 characters makes a 266-character request, which is refused as too
            // long.
            Assert.Equal("ERROR Lab request too long", Lab(host, "apply " + new string('x', 260)));
            Assert.Equal("ERROR Unknown lab command", Lab(host, "bogus"));
        });
    }

    [Fact]
    public void LabIsRefusedOutsideAPlayingHoleExceptTrainingGolferCommandsInTheRange()
    {
        With(host =>
        {
            // With no course and no cheats, both an apply and a dummy command are refused, each
            // with its own message.
            Assert.Equal("ERROR Lab requires a playing hole in a solo private host run", Lab(host, "apply low_gravity"));
            Assert.Equal("ERROR Dummy requires the private host testing context.", Lab(host, "dummy_spawn"));
            Cheats(host);
            // With cheats on, dummy commands work in the range without a course, and the dropped
            // dunk scores within five seconds.
            Assert.Equal("OK dummy_spawn", Lab(host, "dummy_spawn"));
            Assert.Equal("OK dummy_stack dunk_golf", Lab(host, "dummy_stack dunk_golf"));
            Assert.Equal("OK dummy_dunk_drop", Lab(host, "dummy_dunk_drop"));
            Assert.True(host.RunUntil(() => host.Log.Any(l => l.StartsWith("[DUNK] Scored golfer=")), 5));
        });
    }

    [Fact]
    public void PlayerHitProbePassesWithExplosiveCollisions()
    {
        With(host =>
        {
            PlayHole(host);
            Assert.Equal("OK apply explosive_collisions", Lab(host, "apply explosive_collisions"));
            Assert.Equal("OK player_hit_probe", Lab(host, "player_hit_probe"));
        });
    }

    [Fact]
    public void TrainingGolferIsSimulatedByTheServerKeptOutOfScoringAndResetOrRemoved()
    {
        With(host =>
        {
            Cheats(host); PlayHole(host);
            Assert.Equal("OK dummy_spawn", Lab(host, "dummy_spawn"));
            var dummy = host.Field<PlayerInfo>("dummy"); var guid = dummy.PlayerId.Guid;
            Assert.Equal("OK dummy_verify", Lab(host, "dummy_verify"));
            var start = dummy.transform.position;
            Assert.Equal("OK dummy_hit", Lab(host, "dummy_hit"));
            // The hit counts only if the training golfer moves more than half a unit within three
            // seconds.
            Assert.True(host.RunUntil(() => Vector3.Distance(dummy.transform.position, start) > .5f, 3));
            Assert.Equal("OK dummy_eliminate", Lab(host, "dummy_eliminate"));
            Assert.Contains(host.Log, l => l.StartsWith("[DUMMY] Reset position="));
            // Elimination resets the golfer and drops it from the course's player states; once the
            // hole ends, it is gone from the standings and despawned.
            Assert.False(CourseManager.TryGetPlayerState(guid, out _));
            Assert.True(host.RunUntil(() => host.Plugin.Run.State != RunState.PlayingHole));
            Assert.DoesNotContain(CourseManager.GetSortedPlayerStates(), s => s.playerGuid == guid);
            Assert.Null(host.Field<PlayerInfo>("dummy"));
            Assert.Contains("[DUMMY] Removed", host.Log);
        });
    }

    [Fact]
    public void TraceGravityLogsBallAndPlayerSamples()
    {
        With(host =>
        {
            PlayHole(host);
            Assert.True(host.RunUntil(() => host.Log.Any(l => l.StartsWith("[PHYSICS] Ball hole=0")), 20));
            // This test's own config has no lab commands. The player sample shows normal gravity
            // and a measured velocity delta equal to the expected one.
            Assert.Contains(host.Log, l => l.StartsWith("[PHYSICS] Player hole=0 gravity=(0.0000, -9.8100, 0.0000) delta=-0.392400 expected=-0.392400"));
        }, "[Diagnostics]\nTraceGravity = true\n");
    }
}
