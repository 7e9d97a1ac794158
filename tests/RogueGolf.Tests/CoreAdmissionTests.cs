/*
 * Covers the admission rules: the AdmissionGate's per-peer challenge window, the
 * CompatibilityPolicy tests for matching builds and for relaxing limits, and BuildIdentity hashing
 * and the form it accepts. Each test calls the code directly with fixed times and values and
 * asserts the outcome.
 */
using System;
using RogueGolf.Core;
using Xunit;
using static Xunit.Assert;
using static RogueGolf.Core.CompatibilityPolicy;

namespace RogueGolf.Tests;

public class CoreAdmissionTests
{
    /// <summary>
    /// A 32-character lowercase hex value; the rejected forms below differ from it by one missing
    /// character or one uppercase letter.
    /// </summary>
    const string Build = "0123456789abcdef0123456789abcdef";

    /// <summary>
    /// With Begin at time 0, a wrong challenge, a false flag and another peer are all refused; the
    /// right challenge at 11.9 passes once, and a repeat is refused.
    /// </summary>
    [Fact] public void Verify_OnceForMatchingChallengeInWindow() {
        var g = new AdmissionGate(); g.Begin(1, "c", 0); False(g.Verify(1, "x", true, 1)); False(g.Verify(1, "c", false, 1));
        False(g.Verify(2, "c", true, 1)); False(g.Verified(1)); True(g.Verify(1, "c", true, 11.9)); False(g.Verify(1, "c", true, 11.9)); True(g.Verified(1)); }

    /// <summary>
    /// After a Begin at 0, expiry starts exactly at 12, and Verify at 12 is refused; a peer that
    /// was never begun never expires.
    /// </summary>
    [Fact] public void Verify_RefusedAtDeadlineWhenPeerExpires() {
        var g = new AdmissionGate(); g.Begin(1, "c", 0); False(g.Expired(1, 11.9)); True(g.Expired(1, 12)); False(g.Verify(1, "c", true, 12)); False(g.Expired(2, 100)); }

    /// <summary>
    /// A verified peer does not expire at 50; a new Begin at 20 clears verification, and time 31
    /// (11 after the restart) is inside the new window.
    /// </summary>
    [Fact] public void Begin_ResetsVerificationAndRestartsWindow() {
        var g = new AdmissionGate(); g.Begin(1, "c", 0); g.Verify(1, "c", true, 1); False(g.Expired(1, 50)); g.Begin(1, "d", 20); False(g.Verified(1));
        True(g.Verify(1, "d", true, 31)); g.Remove(1); False(g.Verified(1)); }

    /// <summary>
    /// Each false row changes one input: uppercase ids, a different expected id, protocol 9, policy
    /// 2 or capabilities 1. Uppercase fails even when both ids agree.
    /// </summary>
    [Theory, InlineData(Build, Build, 10, 1, 65535, true), InlineData("0123456789ABCDEF0123456789ABCDEF", "0123456789ABCDEF0123456789ABCDEF", 10, 1, 65535, false),
        InlineData(Build, "ffffffffffffffffffffffffffffffff", 10, 1, 65535, false), InlineData(Build, Build, 9, 1, 65535, false),
        InlineData(Build, Build, 10, 2, 65535, false), InlineData(Build, Build, 10, 1, 1, false)]
    public void Matches_NeedsEveryFieldEqual(string build, string expected, int protocol, int policy, int caps, bool ok) {
        Equal(ok, Matches(build, expected, protocol, policy, (EffectChannel)caps, EffectChannel.All)); }

    [Fact] public void MayRelax_NeedsEveryCondition() {
        // Each loop pass makes exactly one of the five conditions false, and any single false one
        // refuses relaxing.
        True(MayRelax(true, true, PrivateLobby("friends"), true, true)); False(PrivateLobby("public"));
        for (int i = 0; i < 5; i++) False(MayRelax(i != 0, i != 1, i != 2, i != 3, i != 4)); }

    /// <summary>
    /// Interval .05 gives a relaxed interval of .005 and a reset gap of .05, and tolerance 5 gives
    /// 200 and 1000. Interval .5 gives .01 and .25, and tolerance 50 gives 1000 and 2500.
    /// </summary>
    [Theory, InlineData(.05f, 5, .005f, 200, 1000, .05f), InlineData(.5f, 50, .01f, 1000, 2500, .25f)]
    public void RelaxedLimits_ScaleWithinFloorsAndCaps(float interval, int tolerance, float relaxed, int suspicion, int confirmation, float gap) {
        Equal(relaxed, Interval(interval), 5); Equal(suspicion, Suspicion(tolerance));
        Equal(confirmation, Confirmation(tolerance)); Equal(gap, ResetGap(interval), 5); }

    [Fact] public void BuildIdentity_StableAndCoversEveryInput() {
        // Equal inputs in fresh arrays give the same id, and changing the version, the plugin
        // bytes or the final integer changes it.
        byte[] core = { 1, 2 }, plugin = { 3 }; var id = BuildIdentity.Compute("1.0", core, plugin, 0); True(BuildIdentity.Valid(id));
        Equal(id, BuildIdentity.Compute("1.0", new byte[] { 1, 2 }, new byte[] { 3 }, 0)); NotEqual(id, BuildIdentity.Compute("1.1", core, plugin, 0));
        NotEqual(id, BuildIdentity.Compute("1.0", core, plugin, 1)); NotEqual(id, BuildIdentity.Compute("1.0", core, new byte[] { 4 }, 0));
        // Without the core length prefix both pairs would hash the same bytes 09 05 00 00 00 01 00 00 00 07.
        NotEqual(BuildIdentity.Compute("1.0", new byte[] { 9 }, new byte[] { 1, 0, 0, 0, 7 }, 0), BuildIdentity.Compute("1.0", new byte[] { 9, 5, 0, 0, 0 }, new byte[] { 7 }, 0)); }

    [Fact] public void BuildIdentity_RequiresVersionAndBothImages() {
        Throws<ArgumentException>(() => BuildIdentity.Compute("", new byte[] { 1 }, new byte[] { 1 }, 0));
        Throws<ArgumentException>(() => BuildIdentity.Compute("1", Array.Empty<byte>(), new byte[] { 1 }, 0));
        Throws<ArgumentException>(() => BuildIdentity.Compute("1", new byte[] { 1 }, null, 0)); }

    [Theory, InlineData("0123456789abcdef0123456789abcde"), InlineData("0123456789abcdef0123456789abcdeF")]
    public void BuildIdentity_ValidRejectsOtherForms(string value) {
        False(BuildIdentity.Valid(value)); }
}
