/*
 * Checks the progression core without the game: phase and tier-weight lookup, boss-round timing,
 * candidate generation, automatic picks, per-hole pick planning, the skip ledger and two state
 * machines. Candidate tests share one registry built from default modifier settings and build a
 * fresh manager on each call. A fixed seed makes every draw repeat exactly. The state-machine
 * tests first drive each object through a legal order of calls, then check that out-of-order calls
 * are refused, by an exception or by a false return, and which refusals also raise a warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RogueGolf.Core;
using Xunit;
using static Xunit.Assert;

namespace RogueGolf.Tests;

public class CoreProgressionTests
{
    /// <summary>
    /// Built once for the whole class; the tests only read from it, so sharing it between tests is
    /// harmless.
    /// </summary>
    static readonly ModifierRegistry R = ModifierRegistry.Create(new ModifierSettings());
    /// <summary>
    /// A new manager on every call, offering every registered id on all effect channels, so no call
    /// sees state left by an earlier one.
    /// </summary>
    static ModifierManager Mgr() => new ModifierManager(R, R.Definitions.Select(d => d.Id), EffectChannel.All);
    static ModifierRarity Rarity(VoteOption o) => R.Get(o.Id).Rarity;
    /// <summary>
    /// Every call passes the same literal 10 after the hole number and seeds RunRandom with 7, so
    /// equal arguments always give equal candidates.
    /// </summary>
    static VoteOption[] Gen(ProgressionSettings s, int hole, bool boss, int count = 5, ModifierManager m = null) =>
        ProgressionCandidates.Generate(m ?? Mgr(), s, hole, 10, boss, count, new RunRandom(7));

    /// <summary>
    /// -1 is clamped into Early and 5 into Late, while .25 already counts as EarlyMid, so a phase
    /// begins at its threshold and includes it.
    /// </summary>
    [Theory, InlineData(-1f, ProgressionPhase.Early), InlineData(.25f, ProgressionPhase.EarlyMid), InlineData(5f, ProgressionPhase.Late)]
    public void GetPhase_ClampsAndEntersAtThreshold(float progress, ProgressionPhase phase) {
        Equal(phase, new ProgressionSettings().GetPhase(progress)); }

    [Fact] public void TierWeight_PhaseSlotsAndBossSlots() {
        // With weights 1 to 14, every returned value names its own slot: Rare at .6 reads the
        // eighth entry, and the last two entries serve boss rounds only. Boss rarity outside a
        // boss round gets 0, and so does Common inside one.
        var s = new ProgressionSettings(tierWeights: Enumerable.Range(1, 14).ToArray()); Equal(8, s.TierWeight(.6f, ModifierRarity.Rare, false));
        Equal(0, s.TierWeight(.6f, ModifierRarity.Boss, false)); Equal(13, s.TierWeight(.6f, ModifierRarity.Legendary, true));
        Equal(14, s.TierWeight(.6f, ModifierRarity.Boss, true)); Equal(0, s.TierWeight(.6f, ModifierRarity.Common, true)); }

    /// <summary>
    /// Round 8 is a boss round at interval 4 and round 6 is not; round 0 never is, even though it
    /// divides evenly, and with bosses disabled round 4 is not.
    /// </summary>
    [Theory, InlineData(8, true, true), InlineData(6, true, false), InlineData(0, true, false), InlineData(4, false, false)]
    public void IsBoss_EveryIntervalthRoundWhenEnabled(int round, bool enabled, bool boss) {
        Equal(boss, new ProgressionSettings(bossEnabled: enabled, bossInterval: 4).IsBoss(round)); }

    [Fact] public void Generate_NothingBeforeFirstHole() {
        // On hole 1 no vote has come yet, so even a request for five cards returns none.
        Empty(Gen(new ProgressionSettings(), 1, false)); }

    [Fact] public void Generate_TierFollowsCourseProgress() {
        // The zeros leave a single possible tier in each phase, so the rarity drawn shows which
        // phase the hole fell in: hole 2 gives only Common and hole 10 only Legendary.
        var s = new ProgressionSettings(tierWeights: new[] { 1, 0, 0, 0, 1, 0, 0, 1, 0, 0, 0, 1, 1, 1 });
        Equal(Enumerable.Repeat(ModifierRarity.Common, 5), Gen(s, 2, false).Select(Rarity));
        Equal(Enumerable.Repeat(ModifierRarity.Legendary, 5), Gen(s, 10, false).Select(Rarity)); }

    [Fact] public void Generate_BossRoundLegendaryAndBossOnly() {
        var c = Gen(new ProgressionSettings(), 5, true);
        // Five distinct ids means a boss round never repeats a card. The comparison relies on Boss
        // ordering after Legendary in the rarity enum.
        Equal(5, c.Select(o => o.Id).Distinct().Count()); All(c, o => True(Rarity(o) >= ModifierRarity.Legendary));
        // Zeroing the second-to-last slot and keeping the last at 1 leaves Boss as the only rarity
        // a boss round can draw.
        Equal(Enumerable.Repeat(ModifierRarity.Boss, 5), Gen(new ProgressionSettings(tierWeights: new[] { 0, 0, 1, 0, 0, 1, 0, 0, 1, 0, 0, 1, 0, 1 }), 5, true).Select(Rarity)); }

    [Fact] public void Generate_ZeroWeightIdsAreNeverOffered() {
        var m = new ModifierManager(R, new[] { "power_surge", "dead_arms" }, EffectChannel.All);
        var s = new ProgressionSettings(modifierWeights: new Dictionary<string, int> { ["power_surge"] = 0 });
        // A zero weight removes power_surge entirely. The request for 5 then returns the single
        // remaining id once, so the count is an upper limit and is never padded with repeats.
        Equal(new[] { "dead_arms" }, Gen(s, 3, false, 5, m).Select(o => o.Id)); }

    [Fact] public void Generate_PerHolePersistenceRewordsRunCards() {
        var m = new ModifierManager(R, new[] { "power_surge" }, EffectChannel.All);
        // In PerHole mode the card text is rewritten to end with the next-hole wording, whatever
        // the modifier's usual text says.
        var d = Gen(new ProgressionSettings(persistence: PersistenceMode.PerHole), 3, false, 1, m).Single().Description;
        EndsWith("Next hole only.", d); }

    [Fact] public void Automatic_NoneSkipOrCandidate() {
        var one = new[] { new VoteOption("power_surge", "", "") };
        // The skip weight of 10000 dwarfs the modifier weight of 1, so with this seed the skip
        // roll wins whenever skipping is allowed.
        var skippy = new ProgressionSettings(randomSkips: true, randomSkipWeight: 10000, randomModifierWeight: 1);
        // An empty candidate list gives "none" before any roll is made.
        Equal("none", ProgressionCandidates.Automatic(Array.Empty<VoteOption>(), skippy, true, new RunRandom(1)));
        // Seed 1 rolls 0 of 10001, below the skip weight.
        Equal("skip", ProgressionCandidates.Automatic(one, skippy, true, new RunRandom(1)));
        // The third argument false rules out the skip roll, so the single candidate is picked.
        Equal("power_surge", ProgressionCandidates.Automatic(one, skippy, false, new RunRandom(1)));
        // A large skip weight on its own does nothing: unless randomSkips is set, the candidate is
        // picked.
        Equal("power_surge", ProgressionCandidates.Automatic(one, new ProgressionSettings(randomSkipWeight: 10000), true, new RunRandom(1))); }

    static readonly Func<int, bool> NoBoss = _ => false;
    /// <summary>
    /// The plan holds one entry per hole; the boss predicate is given round numbers, not hole
    /// indices.
    /// </summary>
    static int[] Plan(int holes, DensitySettings d, Func<int, bool> boss) => SelectionDensityPlanner.Plan(holes, d, boss);

    [Fact] public void Density_SinglePick() {
        // SinglePick ignores the numbers in the settings: hole 0 gets nothing and every later hole
        // gets exactly one pick.
        Equal(new[] { 0, 1, 1, 1 }, Plan(4, new DensitySettings(SelectionDensityMode.SinglePick, 11, 5), NoBoss)); }

    // 6 holes: the per-hole cap binds and every hole after the first gets 2. 10 holes: the floor binds, 2 extras aimed at 0.30 and 0.85.
    [Theory, InlineData(6, new[] { 0, 2, 2, 2, 2, 2 }), InlineData(10, new[] { 0, 1, 1, 2, 1, 1, 1, 1, 2, 1 })]
    public void Density_ShortRunToppedUpToFloor(int holes, int[] plan) {
        Equal(plan, Plan(holes, new DensitySettings(), NoBoss)); }

    [Fact] public void Density_LongRunGetsNoExtras() {
        // With 12 holes the eleven single picks already meet the default floor, so no hole gets an
        // extra.
        Equal(new[] { 0 }.Concat(Enumerable.Repeat(1, 11)), Plan(12, new DensitySettings(), NoBoss)); }

    /// <summary>
    /// The cap of 2 is applied around the boss round, but plan index 4 keeps its single pick.
    /// </summary>
    [Fact] public void Density_BossHolesGetNoExtraPicks() {
        // Hole 5 follows round 4, the boss round.
        Equal(new[] { 0, 2, 2, 2, 1, 2 }, Plan(6, new DensitySettings(), r => r == 4)); }

    [Theory, InlineData(SelectionDensityMode.Standard, 2), InlineData(SelectionDensityMode.Custom, 5)]
    public void Density_StandardCapsAtTwoCustomAtMax(SelectionDensityMode mode, int perHole) {
        // Both modes are given a maximum of 5: Standard still caps each hole at 2, while Custom
        // uses the full 5.
        Equal(new[] { 0, perHole, perHole }, Plan(3, new DensitySettings(mode, 11, 5), NoBoss)); }

    [Fact] public void Density_HighThrowsBadCourseEmpty() {
        // High mode with default settings throws instead of returning a plan; zero holes give an
        // empty plan rather than an error.
        Throws<InvalidOperationException>(() => Plan(6, new DensitySettings(SelectionDensityMode.High), NoBoss));
        Empty(Plan(0, new DensitySettings(), NoBoss)); }

    [Fact] public void Skips_SharedBudgetChargesOncePerSkip() {
        // One shared pool of 2: a skip by two players costs 1 in total, and Remaining is the same
        // for any id, even one that never voted. After the second skip the pool is empty and the
        // third is refused.
        var l = new SkipLedger(SkipMode.SharedRun, 2); True(l.Charge(new ulong[] { 1, 2 })); Equal(1, l.Remaining(3));
        True(l.Charge(new ulong[] { 3 })); False(l.Charge(new ulong[] { 1 })); }

    [Fact] public void Skips_PerPlayerAllOrNothing() {
        // The repeated id 5 is charged only once, or the budget of 1 could not cover it. The batch
        // {6, 5} then fails as a whole and 6 keeps its skip. Id 0 and an empty batch are always
        // refused.
        var l = new SkipLedger(SkipMode.PerPlayer, 1); True(l.Charge(new ulong[] { 5, 5 })); Equal(0, l.Remaining(5));
        False(l.Charge(new ulong[] { 6, 5 })); Equal(1, l.Remaining(6)); False(l.Charge(new ulong[] { 0 })); False(l.Charge(Array.Empty<ulong>())); }

    [Theory, InlineData(SkipMode.Unlimited, true, 99), InlineData(SkipMode.Disabled, false, 0)]
    public void Skips_UnlimitedAndDisabled(SkipMode mode, bool pays, int left) {
        // Unlimited always pays and reports 99 remaining whatever budget it was given; Disabled
        // never pays and reports 0.
        var l = new SkipLedger(mode, 2); Equal(pays, l.Charge(new ulong[] { 1 })); Equal(left, l.Remaining(1)); }

    [Fact] public void Round_WalksPicksAndCountsAcquisitions() {
        // Two picks: the first Resolve(true) counts an acquisition and Advance moves to pick 2,
        // which is voting again. The second Resolve(false) adds nothing, so AcquisitionOrdinal
        // stays 1, and Advance returns false to end the round. The next Begin opens round 2 at
        // pick 1.
        var r = new RoundSelectionState(); r.Begin(2, false); r.Resolve(true); True(r.Advance());
        Equal((2, RoundSelectionStatus.Voting), (r.PickIndex, r.Status)); r.Resolve(false); False(r.Advance());
        Equal((RoundSelectionStatus.Complete, 1), (r.Status, r.AcquisitionOrdinal)); r.Begin(1, true); Equal((2, 1), (r.RoundOrdinal, r.PickIndex)); }

    [Fact] public void Round_RefusesOutOfOrderSteps() {
        // A fresh state refuses Begin(2, true) and a Resolve with no round open. It also refuses a
        // second Begin while a round is open, Advance before the current pick is resolved, and a
        // second Resolve for the same pick.
        var r = new RoundSelectionState(); Throws<InvalidOperationException>(() => r.Begin(2, true));
        Throws<InvalidOperationException>(() => r.Resolve(true)); r.Begin(1, false); Throws<InvalidOperationException>(() => r.Begin(1, false));
        Throws<InvalidOperationException>(() => r.Advance()); r.Resolve(true); Throws<InvalidOperationException>(() => r.Resolve(true)); }

    [Fact] public void Round_CancelKeepsOrdinals() {
        // Cancel returns to Idle and clears the pick count but keeps both ordinals. The next round
        // is therefore number 2, and the pick already resolved still counts as acquisition 1.
        var r = new RoundSelectionState(); r.Begin(3, false); r.Resolve(true); r.Cancel(); Equal((RoundSelectionStatus.Idle, 0), (r.Status, r.PickCount));
        r.Begin(1, false); Equal((2, 1), (r.RoundOrdinal, r.AcquisitionOrdinal)); }

    [Fact] public void Run_WalksHoleAndVoteLoop() {
        // Warnings are collected so the test can check that a legal walk raises none.
        var run = new RunController(); var warnings = new List<string>(); run.Warning += warnings.Add; True(run.Begin("r1"));
        True(run.HoleLoaded(0)); True(run.HoleStarted(0)); True(run.HoleEnded(0));
        // The vote loop between holes; each Transition names the state it expects to leave, and
        // "v" is only a reason label.
        var loop = new[] { RunState.HoleEnding, RunState.PreparingVote, RunState.Voting, RunState.ResolvingVote, RunState.ApplyingModifier, RunState.StartingHole };
        for (int i = 1; i < loop.Length; i++) True(run.Transition(loop[i - 1], loop[i], "v"));
        True(run.HoleLoaded(1));
        // Revision counts accepted changes: Begin, HoleLoaded, HoleStarted and HoleEnded make 4,
        // five transitions make 9, and HoleLoaded(1) makes 10. Loading the next hole sets
        // HoleIndex without leaving StartingHole.
        Equal((RunState.StartingHole, 1, 10L), (run.State, run.HoleIndex, run.Revision)); Empty(warnings); }

    [Fact] public void Run_StaleSilentWrongStateWarns() {
        // Before Begin a hole event is refused silently.
        var run = new RunController(); var warnings = new List<string>(); run.Warning += warnings.Add; False(run.HoleLoaded(0));
        // A second Begin during a run, a repeated HoleLoaded(1) and HoleStarted for the wrong hole
        // are all refused without a warning, since they are stale rather than out of place.
        run.Begin("r1"); run.HoleLoaded(1); False(run.Begin("r2")); False(run.HoleLoaded(1)); False(run.HoleStarted(0)); Empty(warnings);
        // Once the hole is playing, a load or a vote transition is refused with a warning that
        // names the call or the transition's reason, and the state stays PlayingHole.
        run.HoleStarted(1); False(run.HoleLoaded(2)); False(run.Transition(RunState.PlayingHole, RunState.Voting, "skip"));
        Equal(new[] { "HoleLoaded rejected in PlayingHole", "skip rejected in PlayingHole" }, warnings); Equal(RunState.PlayingHole, run.State); }

    [Fact] public void Run_CompleteCleansUpToInactive() {
        // Changed is subscribed only after setup, so the list holds exactly the three events that
        // Complete raises, in order. Afterwards the run is Inactive with hole index -1 and a new
        // Begin is accepted.
        var run = new RunController(); run.Begin("r1"); run.HoleLoaded(0); var changes = new List<string>(); run.Changed += changes.Add; run.Complete();
        Equal(new[] { "RunCompleted", "Cleanup:CourseComplete", "RunStopped:CourseComplete" }, changes);
        Equal((RunState.Inactive, -1), (run.State, run.HoleIndex)); True(run.Begin("r2")); }
}
