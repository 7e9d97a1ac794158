/*
 * Round-trips packets through Wire.Encode and Wire.Decode and checks what the codec refuses.
 * Snapshot builds a packet with every field set, including dictionaries inserted out of key order
 * and a non-ASCII string. A decoded snapshot must re-encode to the same bytes. The refusal tests
 * corrupt encoded bytes, cut them short, exceed size limits or break consistency between snapshot
 * fields. Each refusal is expected to surface as InvalidDataException, or EndOfStreamException
 * when data runs out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RogueGolf.Core;
using Xunit;
using static Xunit.Assert;

namespace RogueGolf.Tests;

public class CoreWireTests
{
    /// <summary>
    /// A sequence of 1 &lt;&lt; 40 needs more than 32 bits, so a narrower encoding would fail the
    /// round trip.
    /// </summary>
    static Packet Vote() => new Packet { Kind = PacketKind.Vote, Session = "host", RunId = "run", VoteId = 7, Sequence = 1L << 40, Option = "power_surge" };

    /// <summary>
    /// Keys are inserted out of order (2 before 1, 20 before 10), so producing the same bytes after
    /// a decode shows that the encoding does not depend on insertion order.
    /// </summary>
    static RunSnapshot Snapshot() => new RunSnapshot {
        Revision = 12, RunId = "run", State = RunState.Voting, Hole = 3, Skips = 1, VoteId = 4, Recipient = 2, Host = 1, Seed = 99, ModifierMode = true,
        Progression = new ProgressionSettings(bossInterval: 3, modifierWeights: new Dictionary<string, int> { ["power_surge"] = 50 }),
        Density = new DensitySettings(SelectionDensityMode.Custom, 8, 3),
        RoundOrdinal = 2, AcquisitionOrdinal = 1, CurrentRoundPickIndex = 2, CurrentRoundPickCount = 2, SelectionNumber = 3,
        History = new[] { new RunChoice(2, "power_surge", false, 1, 1, 1), new RunChoice(3, "skip", false, 1, 2, 1) },
        PersonalSkips = new Dictionary<int, int> { [2] = 1, [1] = 0 }, PlayerShotFactors = new Dictionary<ulong, float> { [20] = 1.2f, [10] = .8f },
        ModifierSettings = new ModifierSettings(tuning: new Dictionary<string, float> { ["TimedLow"] = .4f }),
        AvailableModifiers = new[] { "power_surge", "low_gravity" }, ActiveModifiers = new[] { new ActiveModifier("power_surge", 2) },
        GravityBaseline = new GravityVector(0, -9.81f, 0), Settings = new VoteSettings(3, 20, false, true, TieRule.HostBreaksTie, 1, 2),
        Options = new[] { new VoteOption("low_gravity", "Low Gravity", "ü"), new VoteOption("skip", "Skip", "") },
        Eligible = new[] { 1, 2 }, Ballots = new Dictionary<int, string> { [2] = "low_gravity" }, Deadline = 30, RevealUntil = 33, NextCycleAt = 1, Notice = "hi"
    };

    static Packet Snap(RunSnapshot s) => new Packet { Kind = PacketKind.Snapshot, Session = "host", Snapshot = s };

    [Fact] public void Vote_RoundTrips() {
        var p = Wire.Decode(Wire.Encode(Vote()));
        Equal((PacketKind.Vote, "host", "run", 7, 1L << 40, "power_surge"), (p.Kind, p.Session, p.RunId, p.VoteId, p.Sequence, p.Option)); }

    [Theory, InlineData(PacketKind.Hello), InlineData(PacketKind.Proof)] public void Admission_RoundTrips(PacketKind kind) {
        // Both kinds carry Nonce and Capabilities, but only Proof carries Build and Policy. A
        // decoded Hello shows "" and 0 for them even though they were set before encoding.
        var p = Wire.Decode(Wire.Encode(new Packet { Kind = kind, Session = "s", Nonce = "n", Build = "b", Policy = 1, Capabilities = EffectChannel.All }));
        Equal(("n", EffectChannel.All), (p.Nonce, p.Capabilities)); Equal(kind == PacketKind.Hello ? ("", 0) : ("b", 1), (p.Build, p.Policy)); }

    [Fact] public void Snapshot_RoundTripsToSameBytes() {
        // Session is taken from the enclosing packet, not from the snapshot object, which never
        // set it.
        var bytes = Wire.Encode(Snap(Snapshot())); var p = Wire.Decode(bytes); Equal(bytes, Wire.Encode(p)); var s = p.Snapshot; Equal("host", s.Session);
        Equal((RunState.Voting, 3, "low_gravity", "power_surge", -1), (s.State, s.Hole, s.Ballots[2], s.ActiveModifiers.Single().Id, s.ActiveModifiers[0].RemainingHoles));
        Equal(("skip", 2, 50), (s.History[1].Id, s.History[1].PickCount, s.Progression.Weight("power_surge")));
        Equal((.4f, -9.81f, .8f), (s.ModifierSettings.Get("TimedLow", 0), s.GravityBaseline.Y, s.PlayerShotFactors[10])); }

    [Theory, InlineData("version"), InlineData("kind"), InlineData("trailing"), InlineData("length")]
    public void Decode_RefusesCorruptPacket(string corruption) {
        // Each case changes one thing in a valid vote packet: the first byte, byte 4, byte 5, or
        // one extra trailing byte. All of them must be refused as invalid data.
        var b = Wire.Encode(Vote()).ToList(); if (corruption == "version") b[0]++; if (corruption == "kind") b[4] = 99; if (corruption == "trailing") b.Add(0);
        if (corruption == "length") b[5] = 65; Throws<InvalidDataException>(() => Wire.Decode(b.ToArray())); }

    [Fact] public void Decode_RefusesTruncated() {
        // Losing the last three bytes makes the reader run out, which surfaces as
        // EndOfStreamException rather than InvalidDataException.
        var b = Wire.Encode(Vote()); Throws<EndOfStreamException>(() => Wire.Decode(b.Take(b.Length - 3).ToArray())); }

    [Fact] public void Oversized_Refused() {
        // Input one byte over MaxBytes is refused before any parsing. On the encoding side, 200
        // long tuning keys plus 128 long modifier ids make the snapshot too large, and a
        // 17-character option string of é is refused for a vote packet.
        Throws<InvalidDataException>(() => Wire.Decode(new byte[Wire.MaxBytes + 1])); var s = Snapshot();
        s.ModifierSettings = new ModifierSettings(tuning: Enumerable.Range(0, 200).Select(i => new KeyValuePair<string, float>(i.ToString("D64"), 1)));
        s.AvailableModifiers = Enumerable.Range(0, 128).Select(i => i.ToString("D32")).ToArray();
        Equal("Oversized packet", Throws<InvalidDataException>(() => Wire.Encode(Snap(s))).Message);
        Throws<InvalidDataException>(() => Wire.Encode(new Packet { Kind = PacketKind.Vote, Option = new string('é', 17) })); }

    [Theory, InlineData("ballot"), InlineData("winner"), InlineData("effect")]
    public void Decode_RefusesInconsistentSnapshot(string fault) {
        // Each fault is accepted by Encode and caught only by Decode: a ballot from player 3, who
        // is not in Eligible; a winner that is not among the options; or ModifierMode turned off
        // with the rest of the snapshot unchanged.
        var s = Snapshot(); if (fault == "ballot") s.Ballots[3] = "skip"; if (fault == "winner") s.Winner = "moon_golf"; if (fault == "effect") s.ModifierMode = false;
        var bytes = Wire.Encode(Snap(s)); Throws<InvalidDataException>(() => Wire.Decode(bytes)); }
}
