/*
 * Drives the between-hole vote on a solo private host. Each test starts a course, waits for
 * RunState.Voting and presses number keys to vote. It then reads the vote session, the modifier
 * manager, the round selection state and the run history by field name. Config lines pick the
 * selection mode, skip rules, boss interval or stage, so each test shows how one setting changes
 * the draw, the close, or what carries into the next hole.
 */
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
        // Both sections are always written, empty when no lines are given; a four-hole course
        // gives the first round two picks.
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
        // With the only voter in, pressing Digit2 closes the vote at once on the second option.
        host.Press(Key.Digit2);
        Assert.Equal(options[1].Id, Vote(host).Winner);
        Assert.True(host.RunUntil(() => host.Plugin.Run.State == RunState.PlayingHole));
        // The winner starts at hole 1, and its history entry records hole 2, the first
        // acquisition, and pick 1 of 2.
        Assert.Equal(1, Modifiers(host).Active.Single(a => a.Id == options[1].Id).FirstHole);
        var choice = host.Field<System.Collections.Generic.List<RunChoice>>("runHistory")[0];
        Assert.Equal((2, options[1].Id, 1, 1, 2), (choice.Hole, choice.Id, choice.AcquisitionOrdinal, choice.PickIndex, choice.PickCount));
    }

    [Fact]
    public void SkipIsChargedAndVanillaHoleSuspendsTheStackForOneHole()
    {
        using var host = AtFirstVote("SkipBehavior = VanillaHole\n");
        // Digit1 spends the round's first pick; the test then waits for the second vote to open
        // without a winner. Digit1 plus the skip's index presses the skip's key, since the digit
        // keys are consecutive in the Key enum.
        host.Press(Key.Digit1);
        Assert.True(host.RunUntil(() => host.Plugin.Run.State == RunState.Voting && Vote(host) != null && Vote(host).Winner == ""));
        var skip = Vote(host).Options.ToList().FindIndex(o => o.IsSkip);
        host.Press(Key.Digit1 + skip);
        Assert.Equal("skip", Vote(host).Winner);
        // The skip is charged to the shared ledger, and VanillaHole keeps the stack on the next
        // hole with every modifier suspended.
        Assert.Equal(1, host.Field<SkipLedger>("skipLedger").Shared);
        Assert.True(host.RunUntil(() => host.Plugin.Run.State == RunState.PlayingHole));
        Assert.NotEmpty(Modifiers(host).Active);
        Assert.All(Modifiers(host).Active, a => Assert.True(a.Suspended));
    }

    [Fact]
    public void PersonalSkipsAreCountedPerPlayerAndNotOfferedWhenSpent()
    {
        using var host = AtFirstVote("SkipBudgetMode = PerPlayer\n", "SharedSkips = 1\n");
        System.Collections.Generic.Dictionary<int, int> View() => Traverse(host).Method("PersonalSkipView").GetValue<System.Collections.Generic.Dictionary<int, int>>();
        // Player 0 starts with one personal skip. Spending it drops the count to 0, and the second
        // vote offers no skip at all.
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
        // Random selection closes the vote as soon as it is drawn, with one candidate, and a later
        // cast is rejected.
        Assert.True(vote.Closed);
        Assert.Single(vote.Options, o => !o.IsSkip);
        Assert.False(vote.Cast(0, vote.Options[0].Id, Mirror.NetworkTime.time));
    }

    [Fact]
    public void AnEmptyPoolRecordsNoEligibleModifier()
    {
        // Every definition the registry builds is listed as disabled, so the pool is empty and the
        // first choice is recorded as "none".
        var disabled = string.Join("", ModifierRegistry.Create(new ModifierSettings(1.2f, 2f, .5f, .6f, 1.5f, null)).Definitions.Select(d => d.Id + " = false\n"));
        using var host = new PluginHost(config: "[Modifiers.Enabled]\n" + disabled);
        host.Game.StartCourse(3);
        Assert.True(host.RunUntil(() => host.Field<System.Collections.Generic.List<RunChoice>>("runHistory").Count == 1));
        Assert.Equal("none", host.Field<System.Collections.Generic.List<RunChoice>>("runHistory")[0].Id);
        Assert.Empty(Modifiers(host).Active);
    }

    [Fact]
    public void BossRoundsOfferOnlyLegendaryAndBossCards()
    {
        using var host = AtFirstVote("BossInterval = 1\n");
        Assert.True(host.Field<bool>("bossSelection"));
        var registry = Modifiers(host).Registry;
        // With BossInterval 1 the first round is a boss round, and every candidate is Legendary or
        // rarer.
        Assert.All(Vote(host).Options.Where(o => !o.IsSkip), o => Assert.True(registry.Get(o.Id).Rarity >= ModifierRarity.Legendary));
    }

    [Fact]
    public void SnapshotsStayValidWhenARoundWithTwoPicksFollowsABossRound()
    {
        using var host = new PluginHost(config: "[Progression]\nBossInterval = 2\n");
        host.Game.StartCourse(5);
        // BossInterval 2 on five holes makes round 3 follow a boss round; the 400-second limit
        // covers the holes played before it.
        Assert.True(host.RunUntil(() => host.Field<RoundSelectionState>("roundSelections").RoundOrdinal == 3 && host.Plugin.Run.State == RunState.Voting, 400));
        Assert.Equal(2, host.Field<RoundSelectionState>("roundSelections").PickCount);
        host.Run(1);
        // A second of voting must produce no rejected snapshots, and the view still reports
        // Voting.
        Assert.DoesNotContain(host.Log, l => l.Contains("Rejected malformed"));
        Assert.Equal(RunState.Voting, Traverse(host).Property<RunSnapshot>("View").Value.State);
    }

    [Fact]
    public void ShortCoursesGetExtraPicksPerRound()
    {
        using var host = AtFirstVote();
        var round = host.Field<RoundSelectionState>("roundSelections");
        // After the first of two picks, the second vote opens and the run stays in Voting.
        Assert.Equal((1, 2), (round.PickIndex, round.PickCount));
        host.Press(Key.Digit1);
        Assert.True(host.RunUntil(() => round.PickIndex == 2 && Vote(host)?.Winner == ""));
        Assert.Equal(RunState.Voting, host.Plugin.Run.State);
    }

    [Fact]
    public void HybridWithAutomaticSkipsPicksFromTheCandidates()
    {
        using var host = AtFirstVote("SelectionMode = Hybrid\nRandomSkipsEnabled = true\n");
        var vote = Vote(host);
        Assert.True(vote.Closed);
        Assert.Contains(vote.Winner, vote.Options.Select(o => o.Id));
        Assert.True(vote.Options.Count(o => !o.IsSkip) > 1);
    }

    [Theory]
    [InlineData("Lifecycle")]
    [InlineData("Intermission")]
    [InlineData("Voting")]
    public void OtherStagesHoldAsTheirCodeSays(string stage)
    {
        using var host = new PluginHost(config: "[General]\nStage = " + stage + "\n");
        host.Game.StartCourse(3);
        Assert.True(host.RunUntil(() => GameHost.MatchState == MatchState.MatchOver));
        host.Run(7);
        var gate = host.Field<IntermissionGate>("gate");
        // Lifecycle never holds the gate, so seven seconds after MatchOver the game is already on
        // hole 1.
        if (stage == "Lifecycle") { Assert.False(gate.Held); Assert.Equal(1, GameHost.HoleIndex); return; }
        Assert.True(gate.Held);
        // Intersect against the five gem names must match the candidate count, so every candidate
        // carries one of those names.
        if (stage == "Voting") Assert.Equal(new[] { "Amber", "Amethyst", "Emerald", "Ruby", "Sapphire" }.Intersect(Vote(host).Options.Select(o => o.Name)).Count(), Vote(host).Options.Count(o => !o.IsSkip));
        else Assert.True(host.RunUntil(() => GameHost.HoleIndex == 1, 10));
    }

    [Fact]
    public void TurningTheModOffMidRunFreesTheHeldHole()
    {
        using var host = AtFirstVote();
        // F8 turns the mod off mid-vote, which ends the run and lets the held hole start.
        host.Press(Key.F8);
        Assert.False(host.Plugin.Run.Active);
        Assert.True(host.RunUntil(() => GameHost.HoleIndex == 1, 10));
    }

    /// <summary>
    /// Reaches the plug-in's private members by name, for the skip view method and the snapshot
    /// property.
    /// </summary>
    static HarmonyLib.Traverse Traverse(PluginHost host) => HarmonyLib.Traverse.Create(host.Plugin);
}
