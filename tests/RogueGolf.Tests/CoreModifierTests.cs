/*
 * Tests the modifier system against the catalogue built from default ModifierSettings. It covers
 * which ids a ModifierManager offers, the rules Activate enforces, how active modifiers compose
 * into EffectValues, how their lifetime counts down per hole, how candidates are drawn and how
 * saved state is validated. The registry R is built once and shared, while every test makes its
 * own manager, so no manager state carries between tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RogueGolf.Core;
using Xunit;
using static Xunit.Assert;

namespace RogueGolf.Tests;

public class CoreModifierTests
{
    static readonly ModifierRegistry R = ModifierRegistry.Create(new ModifierSettings());
    /// <summary>
    /// With no ids, every catalogue definition is offered, and all channels are enabled.
    /// </summary>
    static ModifierManager M(params string[] ids) => new ModifierManager(R, ids.Length == 0 ? R.Definitions.Select(d => d.Id) : ids, EffectChannel.All);
    /// <summary>
    /// Activates each id on hole 2 and fails the test, naming the id, when any activation is
    /// refused.
    /// </summary>
    static ModifierManager With(params string[] ids) { var m = M(); foreach (var id in ids) True(m.Activate(id, 2), id); return m; }

    /// <summary>
    /// "nope" is unknown, and low_gravity and leader_tax need channels beyond ShotPower (leader_tax
    /// also needs Ranking), so only power_surge is offered; an id that is not offered cannot be
    /// activated.
    /// </summary>
    [Fact] public void Manager_OffersOnlyKnownFullyCapableIds() {
        var m = new ModifierManager(R, new[] { "power_surge", "low_gravity", "leader_tax", "nope" }, EffectChannel.ShotPower);
        Equal(new[] { "power_surge" }, m.Available); False(m.Activate("low_gravity", 2)); }

    [Fact] public void Activate_RefusesSameIdAndSameExclusiveGroup() {
        // low_gravity and moon_golf share an exclusive group, so moon_golf is refused, while
        // heavy_ball clashes with neither active modifier.
        var m = With("power_surge", "low_gravity"); False(m.CanActivate("power_surge")); False(m.Activate("moon_golf", 2)); True(m.Activate("heavy_ball", 2)); }

    [Fact] public void Activate_RefusesBadHoleAndBlockedContext() {
        // Holes -1 and 1000 are refused, and ContextAllows filters definitions at activation,
        // blocking power_surge but not dead_arms.
        var m = M(); False(m.Activate("power_surge", -1)); False(m.Activate("power_surge", 1000)); m.ContextAllows = d => d.Id != "power_surge";
        False(m.Activate("power_surge", 2)); True(m.Activate("dead_arms", 2)); }

    [Fact] public void Values_StackMultiplicatively() {
        // power_surge's 1.2 (seen in the suspend test) times supercharged's factor gives 1.8, so
        // supercharged contributes 1.5.
        Equal(1.8f, With("power_surge", "supercharged").Values.ShotPower, 4); }

    /// <summary>
    /// The expected composed values are gravity .2 for orbital_golf, friction .01 for pinball with
    /// zero_traction, and ball scale 4 for balloon_animals with giant_ball or 10 for dunk_golf.
    /// </summary>
    [Theory, InlineData("orbital_golf", Parameter.Gravity, .2f), InlineData("pinball,zero_traction", Parameter.Friction, .01f),
        InlineData("balloon_animals,giant_ball", Parameter.BallScale, 4f), InlineData("dunk_golf", Parameter.BallScale, 10f)]
    public void Compose_FloorsAndClamps(string ids, Parameter p, float expected) {
        Equal(expected, With(ids.Split(',')).Values[p], 4); }

    [Fact] public void EffectValues_BallGravityFloorOnProduct() {
        // All sixteen factors are 1 except gravity .5 and ball gravity .3. Their product .15 is
        // lifted to .2 as EffectiveBallGravity, and BallGravityScale is .2 / .5 = .4.
        var f = Enumerable.Repeat(1f, 16).ToArray(); f[(int)Parameter.Gravity] = .5f; f[(int)Parameter.BallGravity] = .3f; var v = new EffectValues(f);
        Equal(.2f, v.EffectiveBallGravity, 4); Equal(.4f, v.BallGravityScale, 4); }

    /// <summary>
    /// power_surge lasts the whole run (-1) when stacking and one hole under PerHole; law_of_zeus
    /// has one hole even when stacking for the run.
    /// </summary>
    [Theory, InlineData("power_surge", PersistenceMode.StackForRun, -1), InlineData("power_surge", PersistenceMode.PerHole, 1),
        InlineData("law_of_zeus", PersistenceMode.StackForRun, 1)]
    public void Activate_LifetimeFromDurationAndPersistence(string id, PersistenceMode mode, int remaining) {
        var m = M(); m.Activate(id, 2, mode); Equal(remaining, m.Active.Single().RemainingHoles); }

    [Fact] public void CompleteHole_ExpiresOneHoleEffectsOnTheirHole() {
        // Both start on hole 3, so completing hole 2 removes nothing. Completing hole 3 ends only
        // law_of_zeus and returns true.
        var m = M(); m.Activate("law_of_zeus", 3); m.Activate("power_surge", 3); False(m.CompleteHole(2)); Equal(2, m.Active.Length);
        True(m.CompleteHole(3)); Equal(new[] { "power_surge" }, m.Active.Select(a => a.Id)); }

    [Fact] public void ActiveModifier_CountsEachHoleOnce() {
        // The first CompleteHole(2) takes the count from 2 to 1. The copy remembers that hole 2
        // was counted, so repeating it, or the earlier hole 1, changes nothing, and hole 3 reaches
        // zero and returns true.
        var a = new ActiveModifier("x", 2, 2); False(a.CompleteHole(2)); var copy = a.Copy(); False(copy.CompleteHole(2));
        False(copy.CompleteHole(1)); Equal(1, copy.RemainingHoles); True(copy.CompleteHole(3)); }

    [Fact] public void Suspend_NeutralisesEffect() {
        // A second suspend returns false. While suspended, power_surge leaves ShotPower at the
        // neutral 1, and resuming restores 1.2.
        var m = With("power_surge"); True(m.Suspend("power_surge", true)); False(m.Suspend("power_surge", true)); Equal(1f, m.Values.ShotPower);
        True(m.Suspend("power_surge", false)); Equal(1.2f, m.Values.ShotPower, 4); }

    [Fact] public void SuspendForHole_VanillaUntilHoleCompletes() {
        // SuspendForHole(4) keeps every active modifier suspended through hole 3 and lifts the
        // suspension only when hole 4 completes.
        var m = With("power_surge"); m.SuspendForHole(4); All(m.Active, a => True(a.Suspended)); Equal(1f, m.Values.ShotPower);
        False(m.CompleteHole(3)); Equal(1f, m.Values.ShotPower); True(m.CompleteHole(4)); Equal(1.2f, m.Values.ShotPower, 4); }

    [Fact] public void SetVariant_TimedOnlyAndRandomRulesUsesTemporaryRule() {
        // Only random_rules takes a variant, and 32 is refused. Variant 1 adds a .8 shot-power
        // factor on top of power_surge's 1.2.
        var m = With("random_rules", "power_surge"); False(m.SetVariant("power_surge", 1)); False(m.SetVariant("random_rules", 32));
        True(m.SetVariant("random_rules", 1)); Equal(1.2f * .8f, m.Values.ShotPower, 4); }

    [Theory, InlineData(Mechanic.GravityRoulette, 6, Parameter.Gravity, 1f), InlineData(Mechanic.UnstableReality, 1, Parameter.Bounce, .35f),
        InlineData(Mechanic.UnstableReality, 7, Parameter.Bounce, 2f)]
    public void Variation_PicksByVariant(Mechanic rule, int variant, Parameter p, float factor) {
        // The variant picks the factor: GravityRoulette 6 gives gravity 1, and UnstableReality 1
        // and 7 give bounce .35 and 2.
        var c = CanonicalCatalog.Variation(rule, variant).Single(); Equal(p, c.Parameter); Equal(factor, c.Factor, 4); }

    [Fact] public void Variation_BreakdownAllSixUntimedNone() {
        // RealityBreakdown touches six parameters, each with factor .35 or 2; a rule without
        // variation such as LeaderTax yields none.
        var c = CanonicalCatalog.Variation(Mechanic.RealityBreakdown, 3);
        Equal(new[] { Parameter.Gravity, Parameter.Bounce, Parameter.Friction, Parameter.ShotPower, Parameter.Incoming, Parameter.BallScale }, c.Select(x => x.Parameter));
        All(c, x => Contains(x.Factor, new[] { .35f, 2f })); Empty(CanonicalCatalog.Variation(Mechanic.LeaderTax, 3)); }

    [Fact] public void Candidates_WeightedDraw() {
        // Sorted pool: low_gravity (Rare, 3), moon_golf (Legendary, 2), power_surge (Common, 4).
        var m = M("power_surge", "low_gravity", "moon_golf"); var rolls = new HashSet<int>();
        // A fresh RunRandom with the same seed reproduces the manager's first Next(9) roll. Rolls
        // 0-2 must pick low_gravity, 3-4 moon_golf and 5-8 power_surge, and all nine rolls must
        // occur.
        for (uint i = 1; i <= 60; i++) { uint seed = i * 2654435761u; int r = new RunRandom(seed).Next(9); rolls.Add(r);
            Equal(r < 3 ? "low_gravity" : r < 5 ? "moon_golf" : "power_surge", m.Candidates(1, false, new RunRandom(seed))[0].Id); }
        Equal(9, rolls.Count); }

    [Fact] public void Candidates_NoRepeatsSkipOnlyAfterRealOption() {
        // Asking for five from a two-id pool returns each id once plus skip; the test sorts the
        // ids itself, so the order is not checked. A pool with no real option yields no skip
        // either.
        var c = M("power_surge", "dead_arms").Candidates(5, true, new RunRandom(3));
        Equal(new[] { "dead_arms", "power_surge", "skip" }, c.Select(o => o.Id).OrderBy(x => x == "skip").ThenBy(x => x));
        Empty(M("nope").Candidates(5, true, new RunRandom(3))); }

    [Fact] public void Validate_RejectsStateActivateWouldNotMake() {
        // Validate accepts what Activate could build and throws for two modifiers from one
        // exclusive group, a one-hole modifier given -1, a variant on a modifier without variants,
        // or an id outside the available list.
        var avail = new[] { "low_gravity", "moon_golf", "law_of_zeus", "power_surge", "random_rules" };
        R.Validate(new[] { new ActiveModifier("power_surge", 2), new ActiveModifier("random_rules", 2) { Variant = 5 } }, avail);
        R.Validate(new[] { new ActiveModifier("power_surge", 2, 1) }, avail, PersistenceMode.PerHole);
        Throws<ArgumentException>(() => R.Validate(new[] { new ActiveModifier("low_gravity", 2), new ActiveModifier("moon_golf", 2) }, avail));
        Throws<ArgumentException>(() => R.Validate(new[] { new ActiveModifier("law_of_zeus", 2, -1) }, avail));
        Throws<ArgumentException>(() => R.Validate(new[] { new ActiveModifier("power_surge", 2) { Variant = 1 } }, avail));
        Throws<ArgumentException>(() => R.Validate(new[] { new ActiveModifier("dead_arms", 2) }, avail)); }

    [Fact] public void Catalog_TuningOverridesWithinBounds() {
        // A tuning key of the form "id.Parameter" replaces that contribution's factor, and the
        // description shows it as a percentage; 3.5 is outside the allowed bounds and throws.
        var tuned = ModifierRegistry.Create(new ModifierSettings(tuning: new Dictionary<string, float> { ["dead_arms.ShotPower"] = .5f })).Get("dead_arms");
        Equal(.5f, tuned.Contributions.Single().Factor); StartsWith("Common | 50% ShotPower.", tuned.Description);
        Throws<ArgumentException>(() => CanonicalCatalog.Create(new ModifierSettings(tuning: new Dictionary<string, float> { ["dead_arms.ShotPower"] = 3.5f }))); }

    [Fact] public void Catalog_WeightsByRarityChannelsJoined() {
        // Weights follow rarity (Common 4, Rare 3, Legendary 2, law_of_zeus 1), and a definition's
        // channel is a combined flag set.
        Equal(new[] { 4, 3, 2, 1 }, new[] { "power_surge", "low_gravity", "moon_golf", "law_of_zeus" }.Select(id => R.Get(id).Weight));
        Equal(EffectChannel.ShotPower | EffectChannel.Ranking, R.Get("leader_tax").Channel);
        Equal(EffectChannel.Gravity | EffectChannel.Scale | EffectChannel.HoleGeometry | EffectChannel.Inventory, R.Get("dunk_golf").Channel); }
}
