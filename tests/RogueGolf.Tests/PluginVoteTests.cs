using System.Linq;
using RogueGolf.Core;
using UnityEngine.InputSystem;
using Xunit;

namespace RogueGolf.Tests;

// The vote between holes as the plug-in draws, closes and applies it, on a solo private host.
public class PluginVoteTests
{
    static PluginHost AtFirstVote(string progression = "", string voting = "")
    {
        var host = new PluginHost(config: "[Progression]\n" + progression + "\n[Voting]\n" + voting);
        host.Game.StartCourse(4);
        Assert.True(host.RunUntil(() => host.Plugin.Run.State == RunState.Voting));
        return host;
    }
    static VoteSession Vote(PluginHost host) => host.Field<VoteCoordinator>("voting").Vote;
    static ModifierManager Modifiers(PluginHost host) => host.Field<ModifierManager>("modifiers");

    [Fact]
    public void CandidatesAreDrawnIntoTheVoteAndTheWinnerIsActiveOnTheNextHole()
    {
        using var host = AtFirstVote();
        var options = Vote(host).Options;
        Assert.Equal(new[] { 4, 1 }, new[] { options.Count(o => !o.IsSkip), options.Count(o => o.IsSkip) });
        host.Press(Key.Digit2);
        Assert.Equal(options[1].Id, Vote(host).Winner);
        Assert.True(host.RunUntil(() => host.Plugin.Run.State == RunState.PlayingHole));
        var active = Assert.Single(Modifiers(host).Active);
        Assert.Equal((options[1].Id, 1), (active.Id, active.FirstHole));
        var choice = Assert.Single(host.Field<System.Collections.Generic.List<RunChoice>>("runHistory"));
        Assert.Equal((2, options[1].Id, 1), (choice.Hole, choice.Id, choice.AcquisitionOrdinal));
    }

    [Fact]
    public void SkipIsChargedAndVanillaHoleSuspendsTheStackForOneHole()
    {
        using var host = AtFirstVote("SkipBehavior = VanillaHole\n");
        host.Press(Key.Digit1);
        Assert.True(host.RunUntil(() => host.Plugin.Run.State == RunState.Voting && Vote(host) != null && Vote(host).Winner == ""));
        var skip = Vote(host).Options.ToList().FindIndex(o => o.IsSkip);
        host.Press(Key.Digit1 + skip);
        Assert.Equal("skip", Vote(host).Winner);
        Assert.Equal(1, host.Field<SkipLedger>("skipLedger").Shared);
        Assert.True(host.RunUntil(() => host.Plugin.Run.State == RunState.PlayingHole));
        Assert.All(Modifiers(host).Active, a => Assert.True(a.Suspended));
        Assert.Single(Modifiers(host).Active);
    }

    [Fact]
    public void PersonalSkipsAreCountedPerPlayerAndNotOfferedWhenSpent()
    {
        using var host = AtFirstVote("SkipBudgetMode = PerPlayer\n", "SharedSkips = 1\n");
        System.Collections.Generic.Dictionary<int, int> View() => Traverse(host).Method("PersonalSkipView").GetValue<System.Collections.Generic.Dictionary<int, int>>();
        Assert.Equal(1, View()[0]);
        host.Press(Key.Digit1 + Vote(host).Options.ToList().FindIndex(o => o.IsSkip));
        Assert.Equal("skip", Vote(host).Winner);
        Assert.Equal(0, View()[0]);
        Assert.True(host.RunUntil(() => host.Plugin.Run.State == RunState.Voting && Vote(host) != null && Vote(host).Winner == ""));
        Assert.DoesNotContain(Vote(host).Options, o => o.IsSkip);
    }

    [Fact]
    public void RandomSelectionResolvesOneWeightedDrawAtOnce()
    {
        using var host = AtFirstVote("SelectionMode = Random\n");
        var vote = Vote(host);
        Assert.True(vote.Closed);
        Assert.Single(vote.Options, o => !o.IsSkip);
        Assert.False(vote.Cast(0, vote.Options[0].Id, Mirror.NetworkTime.time));
    }

    [Fact]
    public void AnEmptyPoolRecordsNoEligibleModifier()
    {
        var disabled = string.Join("", ModifierRegistry.Create(new ModifierSettings(1.2f, 2f, .5f, .6f, 1.5f, null)).Definitions.Select(d => d.Id + " = false\n"));
        using var host = new PluginHost(config: "[Modifiers.Enabled]\n" + disabled);
        host.Game.StartCourse(3);
        Assert.True(host.RunUntil(() => host.Field<System.Collections.Generic.List<RunChoice>>("runHistory").Count == 1));
        Assert.Equal("none", host.Field<System.Collections.Generic.List<RunChoice>>("runHistory")[0].Id);
        Assert.Empty(Modifiers(host).Active);
    }

    static HarmonyLib.Traverse Traverse(PluginHost host) => HarmonyLib.Traverse.Create(host.Plugin);
}
