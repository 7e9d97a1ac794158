/*
 * Drives each modifier through the lab request file on a single-player host, then checks the
 * game's numbers while the modifier is active and again after the run ends. With starts a course,
 * waits for the playing hole and a local ball, and hands both to the test body. Lab writes one
 * request and waits for the plug-in's result file, which must echo the request after OK. Each test
 * takes a native value first, applies or stacks modifiers, asserts the scaled value, and calls
 * EndRun before asserting the native value is back.
 */
using System;
using System.IO;
using System.Linq;
using RogueGolf.Core;
using UnityEngine;
using Xunit;

namespace RogueGolf.Tests;

// Modifier families 1-5 applied through the lab on a solo host: the stand-in game's numbers change and return when the run ends.
public class PluginEffectsTests
{
    // A one-hole course by default: the modifier is applied in the playing hole, and the run ends with that hole.
    static void With(Action<PluginHost, GolfBall> body, int holes = 1)
    {
        // The host constructor writes this config before it loads the plug-in, so LabCommands is
        // already set when the plug-in first reads its config.
        using var host = new PluginHost(config: "[Diagnostics]\nLabCommands = true\n");
        host.Game.StartCourse(holes);
        // RunUntil allows up to 120 seconds of engine time. The body runs only once the run is in
        // PlayingHole and the golfer owns a ball, so modifiers land in a live hole.
        Assert.True(host.RunUntil(() => host.Plugin.Run.State == RunState.PlayingHole && GameHost.LocalPlayer.AsGolfer.OwnBall != null));
        body(host, GameHost.LocalPlayer.AsGolfer.OwnBall);
    }
    static void Lab(PluginHost host, string request)
    {
        // The old result file is deleted before the request is written. The wait below can then
        // only succeed on an answer to this request, not on a leftover from the previous one.
        var result = Path.Combine(host.ConfigDir, "RogueGolf.lab.result.txt");
        File.Delete(result); File.WriteAllText(Path.Combine(host.ConfigDir, "RogueGolf.lab.txt"), request);
        // Waits at most five seconds of engine time. The reply must match exactly, e.g. "OK apply
        // moon_golf".
        Assert.True(host.RunUntil(() => File.Exists(result), 5));
        Assert.Equal("OK " + request, File.ReadAllText(result));
    }
    /// <summary>
    /// Either RunComplete or Inactive counts as ended, because the restore checks that follow only
    /// need the run to be over.
    /// </summary>
    static void EndRun(PluginHost host) => Assert.True(host.RunUntil(() => host.Plugin.Run.State is RunState.RunComplete or RunState.Inactive));
    /// <summary>
    /// Steps a tenth of a second first so the ball has been simulated under the current modifiers.
    /// It reads the golfer's current ball, and falls back to the passed ball when the golfer has
    /// none at that moment, such as between holes.
    /// </summary>
    static float BallGravity(PluginHost host, GolfBall ball) { host.Run(.1f); return (GameHost.LocalPlayer.AsGolfer.OwnBall ?? ball).AppliedGravity.y; }

    [Fact]
    public void GlobalAndBallOnlyGravity()
    {
        // Uses two holes so the one-hole Orbital Golf can expire while the run goes on. Expected
        // numbers: moon_golf gives world -1.962. Apply replaces the set, so heavy_ball puts world
        // back to -9.81 and doubles only the ball to -19.62. Stacking jupiter_golf with
        // featherweight gives world -24.525 and ball -12.2625.
        With((host, ball) =>
        {
            Lab(host, "apply moon_golf");
            Assert.Equal(-9.81f * .2f, Physics.gravity.y, 3);
            Assert.Equal(-9.81f * .2f, BallGravity(host, ball), 3);
            Lab(host, "apply heavy_ball");
            Assert.Equal(-9.81f, Physics.gravity.y, 3);
            Assert.Equal(-9.81f * 2, BallGravity(host, ball), 3);
            Lab(host, "stack jupiter_golf featherweight");
            Assert.Equal(-9.81f * 2.5f, Physics.gravity.y, 3);
            Assert.Equal(-9.81f * 2.5f * .5f, BallGravity(host, ball), 3);
            Lab(host, "apply gravity_roulette");
            // gravity_roulette starts at .2 of normal (-1.962), and one tick is expected to move
            // it to .6 (-5.886).
            Assert.Equal(-9.81f * .2f, Physics.gravity.y, 3);
            Lab(host, "tick");
            Assert.Equal(-9.81f * .6f, Physics.gravity.y, 3);
            // Orbital Golf (gravity .15, floored at .2 when composed) lasts one hole: it expires when the hole ends, Heavy Ball stays for the run.
            Lab(host, "stack orbital_golf heavy_ball");
            Assert.Equal(-9.81f * .2f, Physics.gravity.y, 3);
            // Once the first hole ends, Orbital Golf is gone and world gravity returns to -9.81,
            // while the ball still carries Heavy Ball's double.
            Assert.True(host.RunUntil(() => host.Plugin.Run.State != RunState.PlayingHole));
            Assert.Equal(-9.81f, Physics.gravity.y, 3);
            Assert.Equal(-9.81f * 2, BallGravity(host, ball), 3);
            EndRun(host);
            // After the run both world and ball are native again, so no run-long modifier is left
            // behind.
            Assert.Equal(-9.81f, Physics.gravity.y, 3);
            Assert.Equal(-9.81f, BallGravity(host, ball), 3);
        }, 2);
    }

    [Fact]
    public void ShotPower()
    {
        With((host, ball) =>
        {
            // A full-power normal swing speed is sampled before any modifier as the baseline;
            // power_surge must then give 1.2 times it.
            float native = ball.AsEntity.AsHittable.GetSwingHitSpeed(false, SwingType.Normal, 1);
            Lab(host, "apply power_surge");
            Assert.Equal(native * 1.2f, ball.AsEntity.AsHittable.GetSwingHitSpeed(false, SwingType.Normal, 1), 3);
            EndRun(host);
            Assert.Equal(native, ball.AsEntity.AsHittable.GetSwingHitSpeed(false, SwingType.Normal, 1), 3);
        });
    }

    [Fact]
    public void BallMassOnCreationAndSizeWithNativeSizeInTheCup()
    {
        With((host, ball) =>
        {
            float mass = ball.Rigidbody.mass, radius = ball.Collider.radius;
            // Stacking sumo_golf and giant_ball is expected to give mass ×3 and collider radius
            // ×2, e.g. mass 1 and radius .5 become 3 and 1.
            Lab(host, "stack sumo_golf giant_ball");
            host.Run(.1f);
            Assert.Equal((mass * 3, radius * 2), (ball.Rigidbody.mass, ball.Collider.radius));
            // A ball instantiated from the prefab while the modifier is active must already have
            // the tripled mass. This covers balls created mid-run, not only the existing one.
            var created = UnityEngine.Object.Instantiate(GolfBall.Prefab); created.SetActive(true);
            Assert.Equal(mass * 3, created.GetComponent<Rigidbody>().mass);
            Lab(host, "cup");
            // The cup request must bring the radius back to native within three seconds while the
            // run, and so the modifier, is still on.
            Assert.True(host.RunUntil(() => ball.Collider.radius == radius, 3));
            EndRun(host);
            Assert.Equal((mass, radius), (ball.Rigidbody.mass, ball.Collider.radius));
        });
    }

    [Fact]
    public void BounceAndFrictionThroughContactsAndDamping()
    {
        With((host, ball) =>
        {
            // Rebound drops the ball at 6 units per second and keeps the highest upward velocity
            // over 20 steps of 1/30 s, about two-thirds of a second.
            float Rebound() { ball.Rigidbody.linearVelocity = Vector3.down * 6; float up = 0; for (int i = 0; i < 20; i++) { host.Run(1 / 30f); up = Mathf.Max(up, ball.Rigidbody.linearVelocity.y); } return up; }
            // Rolling pushes the ball sideways at 4 units per second and reads RollingDamping
            // after .2 s.
            float Rolling() { ball.Rigidbody.linearVelocity = Vector3.right * 4; host.Run(.2f); return ball.RollingDamping; }
            float bounce = Rebound(), rolling = Rolling();
            Lab(host, "stack bouncy_ball fast_greens");
            // bouncy_ball expects 1.4 times the rebound, checked to one decimal because it comes
            // from contact simulation. fast_greens expects .6 of the damping.
            Assert.Equal(bounce * 1.4f, Rebound(), 1);
            Assert.Equal(rolling * .6f, Rolling(), 3);
            EndRun(host);
            Assert.Equal(bounce, Rebound(), 1);
            Assert.Equal(rolling, Rolling(), 3);
        });
    }

    [Fact]
    public void KnockbackDealtAndReceivedFriendlyFireBetweenPlayersOnlyAndProtection()
    {
        With((host, ball) =>
        {
            var player = GameHost.LocalPlayer;
            // Hit fires an airhorn hit from one unit in front of the target, pushing it back, and
            // returns the size of the velocity change. With attacker false no inventory is passed,
            // so the hit has no dealer.
            float Hit(Hittable target, bool attacker = true)
            {
                var body = target.AsEntity.Rigidbody; var before = body.linearVelocity;
                target.HitWithItem(ItemType.Airhorn, default, target.transform.position + Vector3.forward, Vector3.back, attacker ? player.Inventory : null, true);
                return (body.linearVelocity - before).magnitude;
            }
            // The baselines are knockback on the player, knockback on the ball, and the match's
            // KnockbackImmunity rule value.
            float onPlayer = Hit(player.AsHittable), onBall = Hit(ball.AsEntity.AsHittable), immunity = MatchSetupRules.GetValue(MatchSetupRules.Rule.KnockbackImmunity);
            Lab(host, "apply glass_cannon");
            // glass_cannon expects four times the knockback on both targets. A tuple comparer
            // allows 1e-3 on each element.
            Assert.Equal((onPlayer * 4, onBall * 4), (Hit(player.AsHittable), Hit(ball.AsEntity.AsHittable)), (a, b) => Math.Abs(a.Item1 - b.Item1) < 1e-3 && Math.Abs(a.Item2 - b.Item2) < 1e-3);
            // A hit with no attacker takes the received factor only, never the dealt one.
            Lab(host, "apply thick_skin");
            Assert.Equal(onBall * .8f, Hit(ball.AsEntity.AsHittable, false), 3);
            Lab(host, "stack friendly_fire_sale no_mercy");
            // With friendly_fire_sale and no_mercy stacked, a player hit by a player takes 2.5
            // times. The ball keeps its baseline with or without an attacker, and the immunity
            // rule is halved.
            Assert.Equal(onPlayer * 2.5f, Hit(player.AsHittable), 3);
            Assert.Equal(onBall, Hit(ball.AsEntity.AsHittable), 3);
            Assert.Equal(onBall, Hit(ball.AsEntity.AsHittable, false), 3);
            Assert.Equal(immunity * .5f, MatchSetupRules.GetValue(MatchSetupRules.Rule.KnockbackImmunity));
            EndRun(host);
            // Ending the run must restore all three values together.
            Assert.Equal((onPlayer, onBall, immunity), (Hit(player.AsHittable), Hit(ball.AsEntity.AsHittable), MatchSetupRules.GetValue(MatchSetupRules.Rule.KnockbackImmunity)));
        });
    }

    // Two players: won cards reach the joined client through the snapshot, and rank factors split the shot power.
    [Fact]
    public void AJoinedClientAppliesWonCardsFromTheSnapshotAndRankFactorsSplitShotPower()
    {
        // Builds an enabled-modifiers section listing every registered definition, with only
        // low_gravity, leader_tax and last_place_insurance set to true, so votes draw only from
        // those cards.
        var only = string.Join("", ModifierRegistry.Create(new ModifierSettings(1.2f, 2f, .5f, .6f, 1.5f, null)).Definitions
            .Select(d => d.Id + " = " + (d.Id is "low_gravity" or "leader_tax" or "last_place_insurance" ? "true\n" : "false\n")));
        // Eight-second holes keep the two-hole course short enough for the wall-clock waits below.
        using var host = new PluginHost(config: "[Modifiers.Enabled]\n" + only, holeSeconds: 8);
        using var client = host.Join();
        // The course starts only after the client's connection is admitted, so both players are
        // eligible in every vote.
        Assert.True(host.RunReal(() => host.Log.Contains("[NET] Admission verified connection=1"), 30));
        host.Game.StartCourse(2);
        float Speed(PlayerInfo p) => p.AsGolfer.OwnBall.AsEntity.AsHittable.GetSwingHitSpeed(false, SwingType.Normal, 1);
        Assert.True(host.RunReal(() => GameHost.LocalPlayer?.AsGolfer.OwnBall != null, 30));
        float native = Speed(GameHost.LocalPlayer);
        var vote = host.Field<VoteCoordinator>("voting");
        foreach (var id in new[] { "low_gravity", "leader_tax" })
        {
            // For each wanted card, waits for an open vote with two eligible players that offers
            // it. The option's index is then sent 1-based by the client and pressed as the
            // matching digit by the host, e.g. index 1 becomes "2" and Digit2.
            Assert.True(host.RunReal(() => vote?.Vote is { Winner: "" } v && v.Eligible.Length == 2 && v.Options.Any(o => o.Id == id), 40));
            int key = vote.Vote.Options.ToList().FindIndex(o => o.Id == id);
            client.Send((key + 1).ToString()); host.Press(UnityEngine.InputSystem.Key.Digit1 + key);
            Assert.True(host.RunReal(() => vote.Vote.Winner == id, 10));
        }
        Assert.True(host.RunReal(() => host.Plugin.Run.State == RunState.PlayingHole && GameHost.Players.Count(p => p.AsGolfer.OwnBall != null) == 2, 40));
        // low_gravity is expected at .6 of normal, -5.886, on the host.
        Assert.Equal(-9.81f * .6f, Physics.gravity.y, 3);
        // Sorted shot speeds expect one player at .8 of native and the other at native, so the
        // rank factors treat the two players differently.
        Assert.Equal(new[] { native * .8f, native }, GameHost.Players.Select(Speed).OrderBy(v => v), new FloatEq());
        // The client prints its own effective values, then its restore line after the run ends.
        Assert.True(host.RunReal(() => client.Printed("[MODIFIER] Effective shot=1 gravity=0.6"), 20));
        Assert.True(host.RunReal(() => host.Plugin.Run.State is RunState.RunComplete or RunState.Inactive && client.Printed("[MODIFIER] Restored channels; gravity=(0.0000, -9.8100, 0.0000)"), 40));
        // Exact comparison: after the restore, every player's speed equals the host's earlier
        // baseline.
        Assert.True(GameHost.Players.All(p => Speed(p) == native));
    }
    /// <summary>
    /// GetHashCode returns 0 for every value so that hashing never contradicts the tolerant Equals.
    /// </summary>
    sealed class FloatEq : System.Collections.Generic.IEqualityComparer<float> { public bool Equals(float a, float b) => Math.Abs(a - b) < 1e-3; public int GetHashCode(float v) => 0; }
}
