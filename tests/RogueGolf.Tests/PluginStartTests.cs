/*
 * Starts the plug-in through a PluginHost and checks what start-up leaves behind. It covers the
 * singleton instance, a valid build fingerprint, Harmony patches owned by the plug-in, the
 * sections of the written config, migration of an older config, and a three-hole host course that
 * waits for the vote after each hole.
 */
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using RogueGolf.Core;
using RogueGolf.Plugin;
using Xunit;

namespace RogueGolf.Tests;

public class PluginStartTests
{
    [Fact]
    public void LoaderStartsThePluginWhichBindsPatchesAndUnloadsCleanly()
    {
        // Declared outside the using block so the section checks can still run after the host has
        // been disposed.
        string config;
        using (var host = new PluginHost())
        {
            Assert.Same(host.Plugin, RogueGolfPlugin.Instance);
            Assert.True(BuildIdentity.Valid(host.Plugin.BuildFingerprint));
            Assert.Contains(Harmony.GetAllPatchedMethods(), m => m.Name == "ServerStartNextMatch");
            config = File.ReadAllText(host.ConfigFile);
            Chainloader.UnloadPlugin(RogueGolfPlugin.Id);
            Assert.Null(RogueGolfPlugin.Instance);
            // After unloading, no patched method may still list the plug-in's id among its Harmony
            // owners, so every patch it bound is gone.
            Assert.DoesNotContain(Harmony.GetAllPatchedMethods(), m => Harmony.GetPatchInfo(m).Owners.Contains(RogueGolfPlugin.Id));
        }
        foreach (var section in new[] { "[General]", "[Intermission]", "[Voting]", "[Progression]", "[Density]", "[Modifiers.Enabled]", "[Tuning]", "[LawOfZeus]", "[Diagnostics]" }) Assert.Contains(section, config);
    }

    [Fact]
    public void OldConfigIsMigratedAtStart()
    {
        // The old file holds values the migration must rewrite: the tie rule becomes Random and
        // Balance0101 turns true, with a log line saying so.
        var old = "[Voting]\nTieRule = HostBreaksTie\n\n[Progression]\nEarlyMidStartsAtHole = 3\nMidLateStartsAtHole = 5\nLateStartsAtHole = 7\n\n[Tuning]\nTimedLow = 0.6\n\n[Compatibility]\nBalance0101 = false\n";
        using var host = new PluginHost(config: old);
        var text = File.ReadAllText(host.ConfigFile);
        Assert.Contains("TieRule = Random", text);
        Assert.Contains("Balance0101 = true", text);
        Assert.Contains(host.Log, l => l.Contains("balance migration updated"));
    }

    [Fact]
    public void HostCourseHoldsEachHoleForTheVoteAndEndsWithTheSummary()
    {
        using var host = new PluginHost();
        host.Game.StartCourse(3);
        Assert.True(host.Plugin.Run.Active);
        Assert.True(host.RunUntil(() => host.Plugin.Run.State == RunState.Voting));
        Assert.Equal(0, host.Plugin.Run.HoleIndex);
        // While the run votes, the game sits in MatchOver, and ten more seconds leave its hole
        // index at 0, so the vote holds back the next hole.
        Assert.Equal(MatchState.MatchOver, GameHost.MatchState);
        host.Run(10);
        Assert.Equal(0, GameHost.HoleIndex);
        Assert.True(host.RunUntil(() => !host.Plugin.Run.Active, 300));
        // Three holes end with the game at index 2, the last zero-based hole.
        Assert.Equal(2, GameHost.HoleIndex);
        Assert.True(host.Field<bool>("summaryComplete"));
        Assert.Contains(host.Log, l => l.StartsWith("[RUN] Complete holes=3"));
    }
}
