/*
 * Drives VoteSession and VoteCoordinator with explicit timestamps: which ballots are accepted,
 * when a vote closes, how ties are broken, how disconnects recount, and how skip wins are paid
 * for. RandomChoice is replaced on every session so each random outcome is fixed, and NoRandom
 * makes any unexpected draw fail the test. Coordinator tests check that only one vote is open at a
 * time, how vote ids advance, and how skips remaining decide whether a skip card is offered.
 */
using System;
using System.Linq;
using RogueGolf.Core;
using Xunit;
using static Xunit.Assert;

namespace RogueGolf.Tests;

public class CoreVotingTests
{
    /// <summary>
    /// Each option's label is its id, so tests can refer to options by a single string.
    /// </summary>
    static VoteOption[] Opts(params string[] ids) => ids.Select(i => new VoteOption(i, i, "")).ToArray();
    // Deadline is 10; RandomChoice picks the last leader so random ties are observable.
    static VoteSession S(TieRule tie = TieRule.Random, bool changes = true, bool early = true, int players = 3, params string[] ids) =>
        new VoteSession(1, Opts(ids.Length == 0 ? new[] { "a", "b", "skip" } : ids), Enumerable.Range(1, players), 0,
        new VoteSettings(4, 10, changes, early, tie), new RunRandom(1)) { RandomChoice = n => n - 1 };
    /// <summary>
    /// Installed where a result must come from the counts alone; any random draw throws and fails
    /// the test.
    /// </summary>
    static Func<int, int> NoRandom => _ => throw new InvalidOperationException("random used");

    [Fact] public void Cast_RefusesInvalidBallots() {
        // Player 9 is not eligible, "zzz" is not an option, time 10 is already at the deadline and
        // NaN is not a valid time. None of these leaves a ballot, while a valid ballot is then
        // accepted.
        var s = S(); False(s.Cast(9, "a", 1)); False(s.Cast(1, "zzz", 1)); False(s.Cast(1, "a", 10)); False(s.Cast(1, "a", double.NaN));
        Empty(s.Ballots); True(s.Cast(1, "a", 1)); }

    [Theory, InlineData(true), InlineData(false)] public void Cast_ChangesVoteOnlyWhenAllowed(bool allow) {
        // Re-casting the option a player already holds is refused in either mode, since it changes
        // nothing.
        var s = S(changes: allow); s.Cast(1, "a", 1); Equal(allow, s.Cast(1, "b", 2)); Equal(allow ? "b" : "a", s.Ballots[1]); False(s.Cast(1, s.Ballots[1], 3)); }

    [Fact] public void Cast_SkipRefusedForPlayerWhoMayNotSkip() {
        // MaySkip applies to one player at a time: player 1 cannot choose skip while player 2 can.
        var s = S(); s.MaySkip = p => p != 1; False(s.Cast(1, "skip", 1)); True(s.Cast(2, "skip", 1)); }

    [Theory, InlineData(true), InlineData(false)] public void Tick_EarlyCloseWhenAllVoted(bool early) {
        // After the third ballot every eligible player has voted. With early close the vote ends
        // at time 3 and "b" wins 2 to 1; without it the vote stays open and Winner is an empty
        // string.
        var s = S(early: early); s.Cast(1, "b", 1); s.Cast(2, "b", 1); False(s.Tick(2)); s.Cast(3, "a", 2); Equal(early, s.Tick(3)); Equal(early ? "b" : "", s.Winner); }

    [Fact] public void Tick_ClosesAtDeadline() {
        // The deadline is inclusive: 9.99 stays open and 10 closes. Once closed, Tick returns
        // false.
        var s = S(); s.Cast(1, "b", 1); False(s.Tick(9.99)); True(s.Tick(10)); True(s.Closed); Equal("b", s.Winner); False(s.Tick(11)); }

    [Fact] public void Tick_NoBallotsExcludesSkip() {
        // With no ballots skip is left out and "a" is the only option remaining, so no random draw
        // is needed.
        var s = S(ids: new[] { "a", "skip" }); s.RandomChoice = NoRandom; s.Tick(10); Equal("a", s.Winner); }

    [Theory, InlineData(TieRule.Random, "skip"), InlineData(TieRule.RandomExceptSkip, "a")] public void Tick_RandomTies(TieRule tie, string winner) {
        // A 1-1 tie between "a" and skip: Random keeps skip among the leaders and the last-leader
        // choice picks it, while RandomExceptSkip removes skip first.
        var s = S(tie, players: 2); s.Cast(1, "a", 1); s.Cast(2, "skip", 1); s.Tick(2); Equal(winner, s.Winner); }

    [Fact] public void Tick_FirstToReachCount() {
        // A 2-2 tie: "b" reached two votes with player 3's ballot, before player 4 brought "a"
        // level, so "b" wins without a draw.
        var s = S(TieRule.FirstToReachCount, players: 4); s.RandomChoice = NoRandom; s.Cast(1, "a", 1); s.Cast(2, "b", 1); s.Cast(3, "b", 1); s.Cast(4, "a", 1);
        s.Tick(2); Equal("b", s.Winner); }

    [Fact] public void HostTie_HostChoosesWithinFiveSeconds() {
        // The tie deadline is the vote deadline plus 5 (10 + 5 = 15). The host may pick only a
        // tied option, so skip is refused.
        var s = S(TieRule.HostBreaksTie); s.Cast(1, "a", 1); s.Cast(2, "b", 1); s.Tick(10); True(s.AwaitingHost); Equal(new[] { "a", "b" }, s.Tied);
        Equal(15, s.TieDeadline); False(s.HostChoose("skip", 11)); True(s.HostChoose("b", 14.9)); Equal("b", s.Winner); }

    [Fact] public void HostTie_TimeoutDrawsFromTied() {
        // At 15 the host's window has closed, and the tick draws from the tied options; the
        // last-leader choice gives "b".
        var s = S(TieRule.HostBreaksTie); s.Cast(1, "a", 1); s.Cast(2, "b", 1); s.Tick(10); False(s.HostChoose("a", 15)); True(s.Tick(15)); Equal("b", s.Winner); }

    [Fact] public void Disconnect_DuringHostTieRecounts() {
        // Losing player 2 removes the ballot for "b", which ends the tie and reopens the count, so
        // the next tick gives "a" outright.
        var s = S(TieRule.HostBreaksTie); s.Cast(1, "a", 1); s.Cast(2, "b", 1); s.Tick(10); True(s.Disconnect(2)); False(s.Closed); Empty(s.Tied);
        s.Tick(11); Equal("a", s.Winner); }

    [Fact] public void Disconnect_DropsBallotAndEligibility() {
        // A disconnect removes both the ballot and the eligibility, so a second disconnect and a
        // new ballot are refused. The remaining voter alone counts as everyone, so the vote closes
        // early at 2.
        var s = S(players: 2); s.RandomChoice = NoRandom; s.Cast(1, "b", 1); s.Cast(2, "a", 1); True(s.Disconnect(1)); False(s.Disconnect(1));
        False(s.Cast(1, "a", 2)); True(s.Tick(2)); Equal("a", s.Winner); }

    [Fact] public void ResolveAutomatic_ClosesOnce() {
        // An unknown id does not close the vote. The first valid call does, and later resolves and
        // ballots are refused.
        var s = S(); False(s.ResolveAutomatic("zzz")); True(s.ResolveAutomatic("b")); False(s.ResolveAutomatic("a")); Equal("b", s.Winner); False(s.Cast(1, "a", 1)); }

    [Fact] public void Coordinator_OneOpenVoteAtATime() {
        var c = new VoteCoordinator(new VoteSettings(), 5); c.Open(new[] { 1 }, 0, Opts("a", "b"));
        // Only once the tick has closed the first vote can another be opened, and the new id is
        // the old one plus 1.
        Throws<InvalidOperationException>(() => c.Open(new[] { 1 }, 1, Opts("a", "b"))); c.Vote.Cast(1, "a", 1); c.Tick(1); int id = c.Vote.Id;
        c.Open(new[] { 1 }, 2, Opts("a", "b")); Equal(id + 1, c.Vote.Id); }

    [Theory, InlineData(true, 1), InlineData(false, 2)] public void Coordinator_SkipWinCostsOnce(bool manage, int left) {
        // The vote closes at 2, and a later tick reports nothing new, so the skip is charged once
        // at most. The third constructor argument decides whether the coordinator charges it: true
        // leaves 1 skip, false leaves 2. RevealUntil is the close time plus the reveal of 3 (2 + 3
        // = 5).
        var c = new VoteCoordinator(new VoteSettings(skips: 2, reveal: 3), 5, manage); c.Open(new[] { 1 }, 0, Opts("a", "skip")); c.Vote.Cast(1, "skip", 1);
        True(c.Tick(2)); False(c.Tick(4)); Equal(left, c.Skips); Equal(5, c.RevealUntil); }

    [Fact] public void Coordinator_SkipCardOnlyWhileSkipsLeft() {
        // Open without options generates the cards itself: three candidates plus skip at the end,
        // all distinct. Once the only skip is spent, the next vote offers three cards and no skip.
        var c = new VoteCoordinator(new VoteSettings(candidates: 3, skips: 1), 5); c.Open(new[] { 1 }, 0); Equal(4, c.Vote.Options.Length);
        Equal(4, c.Vote.Options.Select(o => o.Id).Distinct().Count()); Equal("skip", c.Vote.Options.Last().Id); c.Vote.Cast(1, "skip", 1); c.Tick(1);
        c.Open(new[] { 1 }, 2); Equal(3, c.Vote.Options.Length); DoesNotContain(c.Vote.Options, o => o.IsSkip); }

    [Fact] public void Coordinator_SkipWinWithoutSkipsThrows() {
        // A skip card passed in by hand can still win when no skips remain, and Tick then throws
        // rather than letting the skip through.
        var c = new VoteCoordinator(new VoteSettings(skips: 0), 5); c.Open(new[] { 1 }, 0, Opts("a", "skip")); c.Vote.Cast(1, "skip", 1);
        Throws<InvalidOperationException>(() => c.Tick(1)); }
}
