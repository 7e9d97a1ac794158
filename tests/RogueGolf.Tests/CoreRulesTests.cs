/*
 * Checks the rule helpers that sit under gameplay: a one-time balance migration, rank-based shot
 * factors, the gravity resolver, the world-event controller with its spawn caps and scheduled
 * jobs, and the intermission gate. Each test builds its own object and drives it with explicit
 * timestamps, so the results do not depend on real time. A small fake hazard records how often it
 * is observed and stopped. It can be set to throw from Stop, which lets the tests check cleanup
 * when a hazard fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RogueGolf.Core;
using RogueGolf.Shared.Physics;
using Xunit;
using static Xunit.Assert;

namespace RogueGolf.Tests;

public class CoreRulesTests
{
    [Fact] public void Migration_ReplacesOnlyOldDefaults() {
        // The false flag means the migration has not yet run. Only values still equal to the old
        // defaults change: TimedLow .6 becomes .35 and total_war.Ammo 8 becomes 7, while TimedHigh
        // at 1.7 is untouched. The return value 2 is the number of keys rewritten.
        var v = new Dictionary<string, float> { ["TimedLow"] = .6f, ["TimedHigh"] = 1.7f, ["total_war.Ammo"] = 8 }; Equal(2, BalanceMigration.Apply0101(v, false));
        Equal(new Dictionary<string, float> { ["TimedLow"] = .35f, ["TimedHigh"] = 1.7f, ["total_war.Ammo"] = 7 }, v); }

    [Fact] public void Migration_DoesNothingOnceApplied() {
        // With the flag set, even a value that still equals an old default is left alone and 0 is
        // returned.
        var v = new Dictionary<string, float> { ["TimedLow"] = .6f }; Equal(0, BalanceMigration.Apply0101(v, true)); Equal(.6f, v["TimedLow"]); }

    /// <summary>
    /// The board lists players in rank order: 10 leads and 30 is last.
    /// </summary>
    static readonly ulong[] Board = { 10, 20, 30 };
    static Dictionary<ulong, float> Rank(Mechanic m, ModifierSettings s = null) => RankEffects.Calculate(Board, m, s ?? new ModifierSettings());

    [Fact] public void Rank_TaxAndInsuranceAtTheEnds() {
        // Tax and insurance touch only the two ends: the leader gets .8, the last player 1.2, and
        // the player in between stays at 1.
        var r = Rank(Mechanic.LeaderTax | Mechanic.LastPlaceInsurance); Equal(new[] { .8f, 1f, 1.2f }, Board.Select(p => r[p])); }

    [Fact] public void Rank_ComebackLinear() {
        // Factors grow in equal steps of .15 from leader to last. They are rounded to four places
        // so float error cannot fail the equality.
        var r = Rank(Mechanic.ComebackSeason); Equal(new[] { 1f, 1.15f, 1.3f }, Board.Select(p => (float)Math.Round(r[p], 4))); }

    [Fact] public void Rank_Clamped() {
        // Tuning outside the allowed range is clamped: a tax factor of .3 is raised to .5 and an
        // insurance factor of 2 is lowered to 1.5.
        var s = new ModifierSettings(tuning: new Dictionary<string, float> { ["LeaderTaxFactor"] = .3f, ["LastPlaceFactor"] = 2 });
        var r = Rank(Mechanic.LeaderTax | Mechanic.LastPlaceInsurance, s); Equal((.5f, 1.5f), (r[10], r[30])); }

    [Fact] public void Rank_SoloHasNoFactorsAndDuplicatesThrow() {
        // A single player gets no entries at all, and a repeated id throws even when no mechanic
        // is active.
        Empty(RankEffects.Calculate(new ulong[] { 10 }, Mechanic.LeaderTax, new ModifierSettings()));
        Throws<ArgumentException>(() => RankEffects.Calculate(new ulong[] { 10, 10 }, Mechanic.None, new ModifierSettings())); }

    [Fact] public void Gravity_OrdinaryMultiplySourceReplaces() {
        // With no sources the factor is 1. Ordinary factors multiply (.5 × 2.5 = 1.25); setting
        // "a" again replaces its factor (2 × 2.5 = 5), and removing "b" leaves 2.
        var g = new GravityResolver(); Equal(1f, g.Resolve(0)); g.SetOrdinary("a", .5f); g.SetOrdinary("b", 2.5f); Equal(1.25f, g.Resolve(0), 5);
        g.SetOrdinary("a", 2f); Equal(5f, g.Resolve(0), 5); g.RemoveOrdinary("b"); Equal(2f, g.Resolve(0), 5); }

    [Fact] public void Gravity_OverrideByPriorityThenSource() {
        // Any override ignores the ordinary factor of 2. Priority 5 beats priority 1, and the tie
        // between "y" and "x" at priority 5 is settled by source, with "x" winning.
        var g = new GravityResolver(); g.SetOrdinary("a", 2f); g.SetOverride("z", .3f, 1, 10); Equal(.3f, g.Resolve(0)); g.SetOverride("y", .7f, 5, 10);
        g.SetOverride("x", .9f, 5, 10); Equal(("x", .9f), (g.Winner(0).Source, g.Resolve(0))); }

    [Fact] public void Gravity_OverrideLapsesAtDeadline() {
        // At 9.9 the higher-priority "short" wins. At exactly 10 it has lapsed, even though it
        // stays listed until Expire(10) removes it. At 20 "long" lapses as well and the result
        // falls back to 1.
        var g = new GravityResolver(); g.SetOverride("long", .5f, 1, 20); g.SetOverride("short", .3f, 9, 10); Equal(.3f, g.Resolve(9.9));
        Equal(.5f, g.Resolve(10)); g.Expire(10); Equal(new[] { "long" }, g.Overrides.Select(o => o.Source)); Equal(1f, g.Resolve(20)); }

    /// <summary>
    /// The exception type thrown from Stop is arbitrary; it only has to differ from anything the
    /// controller throws itself.
    /// </summary>
    sealed class Hazard : IWorldHazard {
        public bool Alive { get; set; } = true; public bool Throws; public int Observed, Stops; public void Observe() => Observed++;
        public void Stop() { Stops++; if (Throws) throw new InvalidTimeZoneException(); } }

    [Fact] public void Zeus_BurstsUpToTheCap() {
        // The log records each burst as its number and how many hazards were spawned in it.
        var c = new WorldEventController(1, maxActive: 3); var log = new List<(int, int)>();
        var zeus = new LawOfZeusEvent(() => c.TrySpawn("law_of_zeus", "storm", () => new Hazard()), (b, n) => log.Add((b, n)), .8, 1.5, 2, 2); zeus.Start(c, 0);
        // No burst has fired by .79. The later ticks log bursts of 2 and then 1: the third hazard
        // fills the cap of 3, and the fourth attempt is counted as a rejection.
        c.Tick(.79, true); Empty(log); c.Tick(1.5, true); c.Tick(3, true); Equal(new[] { (1, 2), (2, 1) }, log); Equal((3, 1), (c.ActiveCount, c.Rejected)); }

    [Fact] public void TrySpawn_PerSecondCountsAccepted() {
        // A factory that returns null makes TrySpawn fail without counting as a rejection. "c" is
        // refused and counted, and after a one-second Tick, "d" is accepted again.
        var c = new WorldEventController(1, perSecond: 2); False(c.TrySpawn("a", "t", () => null)); True(c.TrySpawn("b", "t", () => new Hazard()));
        False(c.TrySpawn("c", "t", () => new Hazard())); Equal((1, 1), (c.Spawned, c.Rejected)); c.Tick(1, true); True(c.TrySpawn("d", "t", () => new Hazard())); }

    [Fact] public void TrySpawn_ActiveSourceTypeCaps() {
        // "s" with "u" and the extra argument 2 is refused but succeeds without it. A third hazard
        // from source "s" and a second of type "t" are both refused, which leaves 2 active and 3
        // rejected.
        var c = new WorldEventController(1, maxActive: 3, perType: 1, perSource: 2); True(c.TrySpawn("s", "t", () => new Hazard(), 2));
        False(c.TrySpawn("s", "u", () => new Hazard(), 2)); True(c.TrySpawn("s", "u", () => new Hazard()));
        False(c.TrySpawn("s", "v", () => new Hazard())); False(c.TrySpawn("r", "t", () => new Hazard())); Equal((2, 3), (c.ActiveCount, c.Rejected)); }

    [Fact] public void Tick_PrunesDeadHazards() {
        // A dead hazard is still observed once during the tick and then pruned from the active
        // set.
        var c = new WorldEventController(1); var h = new Hazard(); c.TrySpawn("s", "t", () => h); h.Alive = false; c.Tick(.5, true);
        Equal((1, 0), (h.Observed, c.ActiveCount)); }

    [Fact] public void Tick_UnplayableStopsAll() {
        // A tick that is not playable stops every hazard and drops every job. From then on spawns
        // are refused, and scheduling "k" throws.
        var c = new WorldEventController(1); var h = new Hazard(); c.TrySpawn("s", "t", () => h); c.ScheduleRepeating("j", 1, 2, () => { }, 0); c.Tick(1, false);
        Equal((1, 0, 0), (h.Stops, c.ActiveCount, c.ScheduledCount)); False(c.TrySpawn("s", "t", () => new Hazard()));
        Throws<ArgumentException>(() => c.ScheduleRepeating("k", 1, 2, () => { }, 1)); }

    [Fact] public void Tick_ThrowingActionStopsThenRethrows() {
        // Cleanup runs before the exception escapes: the hazard has been stopped and no job is
        // left scheduled when Tick throws.
        var c = new WorldEventController(1); var h = new Hazard(); c.TrySpawn("s", "t", () => h); c.ScheduleRepeating("j", .1, .1, () => throw new FormatException(), 0);
        Throws<FormatException>(() => c.Tick(1, true)); Equal((1, 0), (h.Stops, c.ScheduledCount)); }

    [Fact] public void Stop_StopsEveryHazard() {
        // Stop goes on to "b" after "a" throws, so every hazard is stopped and the set is emptied.
        // The first failure then comes out wrapped as the inner exception of an
        // InvalidOperationException.
        var c = new WorldEventController(1); Hazard a = new Hazard { Throws = true }, b = new Hazard(); c.TrySpawn("a", "t", () => a); c.TrySpawn("b", "u", () => b);
        var e = Throws<InvalidOperationException>(() => c.Stop()); IsType<InvalidTimeZoneException>(e.InnerException);
        Equal((1, 1, 0), (a.Stops, b.Stops, c.ActiveCount)); }

    [Fact] public void Schedule_RefusesBadJobs() {
        // Eight jobs fit and a ninth is refused. A duplicate name, an argument of .05 and the pair
        // 2-then-1 are each refused with ArgumentException.
        var c = new WorldEventController(1); for (int i = 0; i < 8; i++) c.ScheduleRepeating("j" + i, 1, 2, () => { }, 0);
        Throws<ArgumentException>(() => c.ScheduleRepeating("j8", 1, 2, () => { }, 0)); var d = new WorldEventController(1);
        d.ScheduleRepeating("j", 1, 2, () => { }, 0); Throws<ArgumentException>(() => d.ScheduleRepeating("j", 1, 2, () => { }, 0));
        Throws<ArgumentException>(() => d.ScheduleRepeating("k", .05, 2, () => { }, 0)); Throws<ArgumentException>(() => d.ScheduleRepeating("k", 2, 1, () => { }, 0)); }

    [Fact] public void Intermission_HoldsEachHoleOnce() {
        // A second Hold while one is held fails. Release runs the continuation exactly once, and a
        // second Release finds nothing to run. The same run and hole cannot be held again even
        // after release, while a new run id starts fresh.
        var g = new IntermissionGate(); int resumed = 0; True(g.Hold("r", 1, () => resumed++, () => true)); False(g.Hold("r", 2, () => { }, () => true));
        True(g.Release()); Equal(1, resumed); False(g.Release()); False(g.Hold("r", 1, () => { }, () => true)); True(g.Hold("s", 1, () => { }, () => true)); }

    [Fact] public void Intermission_InvalidReleaseDropsContinuation() {
        // When the validity check returns false, Release drops the hold without running the
        // continuation, so a later Release has nothing to do.
        var g = new IntermissionGate(); int resumed = 0; g.Hold("r", 1, () => resumed++, () => false); False(g.Release()); False(g.Held);
        False(g.Release()); Equal(0, resumed); }

    [Fact] public void Intermission_CancelForgets() {
        // Cancel clears the hold and also forgets the hole, so the same run and hole can be held
        // again.
        var g = new IntermissionGate(); g.Hold("r", 1, () => { }, () => true); g.Cancel(); False(g.Held); True(g.Hold("r", 1, () => { }, () => true)); }

    [Fact] public void Intermission_ContinuationMayHoldNext() {
        // The continuation runs inside Release and may place the next hold itself; the gate then
        // ends up holding hole 2.
        var g = new IntermissionGate(); bool inner = false; g.Hold("r", 1, () => inner = g.Hold("r", 2, () => { }, () => true), () => true); True(g.Release());
        True(inner && g.Held && g.WasIntercepted("r", 2)); }
}
