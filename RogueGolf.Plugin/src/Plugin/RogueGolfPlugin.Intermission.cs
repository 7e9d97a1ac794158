/*
 * Holds the game's start of the next hole for an intermission in which a vote or modifier
 * selection can run, then lets it go. ConfigureIntermission binds the stage and hold length and
 * resolves the game's next-match method. InterceptNext decides whether a call to that method
 * passes or is held in the gate, and the gate's release callback re-invokes the method with the
 * releasing flag set so the second call passes. Update releases the hold on a timer in stages
 * without a vote, and stops the run when the mode is disabled. Course-flow hooks move the run
 * through hole loading, starting and ending.
 */
using System;
using System.Security.Cryptography;
using System.Xml.Serialization;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Mirror;
using RogueGolf.Core;
using UnityEngine;

namespace RogueGolf.Plugin
{
    public sealed partial class RogueGolfPlugin : BaseUnityPlugin
    {
        private void ConfigureIntermission()
        {
            stage = Config.Bind("General", "Stage", DefaultsConfig.Stage,
                "Modifiers (canonical catalogue), Voting (dummy cards), Intermission, or Lifecycle.");
            holdSeconds = Config.Bind("Intermission", "DurationSeconds", DefaultsConfig.IntermissionSeconds,
                new ConfigDescription("Phase 2 automatic hold duration.",
                    new AcceptableValueRange<float>(1f, 60f)));
            // Resolved here for the release callback in InterceptNext, which calls the game method
            // by reflection with the original skipInventories argument.
            nextMethod = AccessTools.DeclaredMethod(typeof(CourseManager),
                "ServerStartNextMatch", new[] { typeof(bool) });
        }

        private bool InterceptNext(CourseManager manager, bool skipInventories)
        {
            // The releasing check comes first so the call made by the gate's own release passes
            // straight through. Outside an active server run, in the Lifecycle stage or before the
            // first hole, the game proceeds untouched.
            if (releasing || !NetworkServer.active || !Run.Active
                || runStage == PrototypeStage.Lifecycle || Run.HoleIndex < 0) return true;
            // A repeated call for a run and hole that is already held is swallowed rather than
            // held a second time.
            if (gate.WasIntercepted(Run.RunId, Run.HoleIndex)) return false;
            if (Run.State != RunState.HoleEnding) return true;
            // If the bridge's check fails, the run ends and the game goes on without an
            // intermission.
            if (!bridge.CanStart(out notice))
            {
                ShowNotice(notice);
                ClearRunResources();
                Run.Stop("PeerNotCompatible");
                return true;
            }
            if (runStage == PrototypeStage.Modifiers && modifiers == null) return true;
            string id = Run.RunId;
            int hole = Run.HoleIndex;
            // The second delegate reports whether the manager and server still exist and the
            // captured run id and hole still match the live run.
            gate.Hold(id, hole, () =>
            {
                releasing = true;
                try { nextMethod.Invoke(manager, new object[] { skipInventories }); }
                finally { releasing = false; }
            }, () => manager != null && NetworkServer.active && Run.RunId == id
                && Run.HoleIndex == hole && Run.Active);
            // Update compares releaseAt with NetworkTime only in stages without a vote.
            releaseAt = NetworkTime.time + holdSeconds.Value;
            NextMatchCountdown.Hide();
            voting?.ClearVote();
            if (runStage == PrototypeStage.Modifiers)
            {
                // This is the upcoming hole's one-based ordinal. After hole index 0 it is 2, which
                // reads densityPlan[1]; past the plan's length the density falls back to 1.
                int ordinal = Run.HoleIndex + 2;
                int density = ordinal <= densityPlan.Length ? densityPlan[ordinal - 1] : 1;
                roundSelections.Begin(density, progression.IsBoss(roundSelections.RoundOrdinal + 1));
            }
            Run.Transition(RunState.HoleEnding, RunState.PreparingVote, "IntermissionHeld");
            if (runStage == PrototypeStage.Voting || runStage == PrototypeStage.Modifiers) OpenVote();
            return false;
        }

        private void ReleaseIntermission()
        {
            // Returns early without a held gate or off the server, so both the timed path and the
            // disabled path can call it freely.
            if (!gate.Held || !NetworkServer.active) return;
            // The state moves to StartingHole before the gate releases; if the release fails, the run is
            // stopped rather than left mid-transition.
            Run.Transition(Run.State, RunState.StartingHole, "IntermissionReleased");
            if (!gate.Release()) { ClearRunResources(); Run.Stop("InvalidTransitionTarget"); }
        }

        /// <summary>
        /// The run follows the game's course flow: the course start begins it, each loaded and
        /// started hole moves it on and applies the stack, a finished hole expires one-hole effects
        /// (the last one completes the run with its summary), and stopped networking stops the bridge.
        /// </summary>
        private void PatchCourseFlow()
        {
            NativeHook(typeof(CourseManager), "ServerStartCourse", nameof(CourseStarting), null);
            NativeHook(typeof(CourseManager), "ServerOnHoleLoaded", nameof(CourseHoleLoaded), null);
            NativeHook(typeof(CourseManager), "ServerStartMatch", null, nameof(CourseHoleStarted));
            NativeHook(typeof(CourseManager), "ServerEndMatch", null, nameof(CourseHoleOver));
            NativeHook(typeof(BNetworkManager), "OnStopServer", null, nameof(ServerStopped));
            NativeHook(typeof(BNetworkManager), "OnStopClient", null, nameof(ClientStopped));
        }
        // The game's course start runs only when the run may begin; a blocked start blocks the course.
        private static bool CourseStarting() => Instance?.BeginAuthoritativeRun() ?? true;
        private static void CourseHoleLoaded() => Instance?.Run.HoleLoaded(CourseManager.CurrentHoleCourseIndex);
        private static void CourseHoleStarted()
        {
            // Skipped when there is no plugin instance or the run rejects this hole index.
            var p = Instance; if (p == null || !p.Run.HoleStarted(CourseManager.CurrentHoleCourseIndex)) return;
            // No selection is in progress once a hole is played, so a boss round ends with its hole.
            p.bossSelection = false;
            if (p.modifiers != null) { p.ApplyEffects(p.Run.RunId, p.gravityBaseline, p.modifiers.Values); p.StartHoleEffects(p.Run.HoleIndex); }
            p.Publish();
        }
        private static void CourseHoleOver()
        {
            var p = Instance; int hole = CourseManager.CurrentHoleCourseIndex;
            if (p == null || !p.Run.Active || hole != p.Run.HoleIndex) return;
            // With 18 holes, hole index 17 gives 18 >= 18 and completes the run. A missing course
            // or hole list counts as zero holes, so any hole that ends then completes it.
            if (hole + 1 >= (GameManager.CurrentCourse?.Holes?.Length ?? 0)) { p.summaryComplete = true; p.ClearRunResources(); p.Run.Complete(); p.Logger.LogInfo("[RUN] Complete holes=" + (hole + 1) + " choices=" + p.runHistory.Count); }
            else if (p.Run.HoleEnded(hole)) p.ExpireModifiers(hole);
            p.Publish();
        }
        /// <summary>
        /// Both the server and client stop paths also stop the custom items' networking.
        /// </summary>
        private static void ServerStopped() { Instance?.bridge?.StopServer(); Instance?.customItems?.StopNetworking(); }
        private static void ClientStopped() { Instance?.bridge?.StopClient(); Instance?.customItems?.StopNetworking(); }

        private void Update()
        {
            UpdateRangeTesting();
            bridge?.Update();
            TickRateCompatibility();
            TickCustomItems(false);
            UpdateUIInput();
            TickWorldEffects();
            TickThunderProof();
            TickActiveEvents();
            TickDunkGolf();
            TickLab();
            TickDummy();
            // Turning the mode off mid-run first lets any held match start, then clears run
            // resources and stops the run.
            if (NetworkServer.active && Run.Active && !enabledMode.Value)
            {
                ReleaseIntermission();
                ClearRunResources();
                Run.Stop("Disabled");
            }
            // In the voting stages TickVote drives the hold; other stages release it once
            // NetworkTime reaches releaseAt.
            if (runStage == PrototypeStage.Voting || runStage == PrototypeStage.Modifiers)
                TickVote();
            else if (gate.Held && NetworkTime.time >= releaseAt) ReleaseIntermission();
        }

        private void ConfigureLab()
        {
            labCommands = Config.Bind("Diagnostics", "LabCommands", false,
                "Solo private host only: process RogueGolf.lab.txt in this profile config directory. Testing only.");
        }
    }
}
