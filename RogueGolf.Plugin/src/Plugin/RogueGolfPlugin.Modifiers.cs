/*
 * Connects run modifiers to the native game by patching its physics and rules methods with
 * Harmony: ball gravity, shot speed, ball mass on spawn, and cart gravity and speed. Each hook
 * that installs adds a flag to Capabilities. ConfigureModifiers binds settings and installs hooks
 * once. BeginModifiers resets state and seeds a run. ActivateModifier and ExpireModifiers change
 * the active set per hole, and each change goes through ApplyEffects. ApplyEffects writes the
 * composed values into the shared `effects` field, shared gravity and leased rigidbody masses, and
 * the static patches read them back through Instance. RestoreEffects undoes these changes, and
 * peers rebuild the same values from host snapshots.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using RogueGolf.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RogueGolf.Plugin;

public sealed partial class RogueGolfPlugin : BaseUnityPlugin
{
    /// <summary>
    /// Removes existing hooks first, so configuring again cannot stack a second patch. Single
    /// throws on zero or several matches of the generated local-function name. The transpiler's
    /// replacement-count check runs during Patch. Any of these failures reaches the catch, which
    /// removes the hooks again and leaves formula1Available unset by this call.
    /// </summary>
    private void ConfigureFormula1(Type cartType = null)
    {
        RemoveFormula1Hooks();
        try
        {
            formulaGravityTarget = AccessTools.GetDeclaredMethods(cartType ?? typeof(GolfCartMovement)).Single(m => m.Name.Contains("g__ApplyGravity|") && m.Name.Contains("OnFixedBUpdate"));
            formulaSpeedTarget = AccessTools.DeclaredMethod(typeof(MatchSetupRules), "GetValue") ?? throw new MissingMethodException("CartSpeed rule");
            harmony.Patch(formulaGravityTarget, transpiler: new HarmonyMethod(typeof(RogueGolfPlugin), nameof(CartGravityInstructions)));
            harmony.Patch(formulaSpeedTarget, postfix: new HarmonyMethod(typeof(RogueGolfPlugin), nameof(ScaleCartSpeed)));
            formula1Available = true;
        }
        catch (Exception x)
        {
            RemoveFormula1Hooks();
            Logger.LogWarning("[MODIFIER] Formula 1 unavailable; other inventory modifiers remain supported: " + x.Message);
        }
    }
    /// <summary>
    /// Swaps the Physics.gravity getter for EffectiveCartGravity. Both are static, take no
    /// arguments and return Vector3, so the evaluation stack keeps its shape. Exactly one swap is
    /// required; any other count throws, which makes the Patch call in ConfigureFormula1 fail
    /// instead of installing a partial rewrite.
    /// </summary>
    private static IEnumerable<CodeInstruction> CartGravityInstructions(IEnumerable<CodeInstruction> instructions)
    {
        var getter = AccessTools.PropertyGetter(typeof(Physics), nameof(Physics.gravity));
        int replacements = 0;
        foreach (var instruction in instructions)
        {
            // Forces a plain Call because the replacement is static and has no receiver.
            if (instruction.Calls(getter)) { instruction.opcode = OpCodes.Call; instruction.operand = AccessTools.Method(typeof(RogueGolfPlugin), nameof(EffectiveCartGravity)); replacements++; }
            yield return instruction;
        }
        if (replacements != 1) throw new InvalidOperationException("Native cart gravity expression changed");
    }
    /// <summary>
    /// Falls back to a factor of 1 without an instance or Formula 1 support, so carts see native
    /// gravity. Example: gravity (0,-9.81,0) with CartGravity 0.5 gives (0,-4.905,0).
    /// </summary>
    private static Vector3 EffectiveCartGravity() => Physics.gravity * (Instance != null && Instance.formula1Available ? Instance.effects[Parameter.CartGravity] : 1);
    /// <summary>
    /// Postfix on the rules getter; only the CartSpeed rule is scaled. Example: native 10 with
    /// CartSpeed 1.2 returns 12.
    /// </summary>
    private static void ScaleCartSpeed(MatchSetupRules.Rule rule, ref float __result)
    {
        if (rule == MatchSetupRules.Rule.CartSpeed && Instance != null && Instance.formula1Available) __result *= Instance.effects[Parameter.CartSpeed];
    }
    private void PeerSceneLoaded(Scene scene, LoadSceneMode mode) { QueuePeerSceneRefresh(); }
    /// <summary>
    /// Only pure clients schedule a rebind, and they defer it one frame past the scene load.
    /// </summary>
    private void QueuePeerSceneRefresh()
    {
        if (!NetworkServer.active && NetworkClient.active) peerSceneRefreshFrame = Time.frameCount + 1;
    }
    /// <summary>
    /// A value of -1 means nothing is pending. The flag is cleared before the remaining checks, so
    /// each scheduled load gets exactly one attempt.
    /// </summary>
    private void RefreshPeerScene()
    {
        if (peerSceneRefreshFrame < 0 || Time.frameCount < peerSceneRefreshFrame) return;
        peerSceneRefreshFrame = -1;
        // Skips when acting as host, when disconnected, or when no replicated snapshot has arrived
        // yet.
        if (NetworkServer.active || !NetworkClient.isConnected || bridge?.Replica.Current == null) return;
        ReceiveEffects(bridge.Replica.Current);
        NetLog("Rebound peer effects after scene load");
    }

    /// <summary>
    /// Flags accumulate as each native hook installs; the registry later uses them to filter the
    /// modifiers it offers.
    /// </summary>
    internal EffectChannel Capabilities { get; private set; }
    private static GravityVector ReadGravity() => new(Physics.gravity.x, Physics.gravity.y, Physics.gravity.z);
    /// <summary>
    /// Binds a multiplier in the Modifiers section, with the given range enforced by the config
    /// entry.
    /// </summary>
    private ConfigEntry<float> Factor(string name, float value, float min, float max, string description = "Multiplier captured from host config at run start.") => Config.Bind("Modifiers", name, value, new ConfigDescription(description, new AcceptableValueRange<float>(min, max)));
    private void ConfigureModifiers()
    {
        traceGravity = Config.Bind("Diagnostics", "TraceGravity", false, "Read-only native physics and shot-speed samples for local verification.");
        powerFactor = Factor("PowerSurge", RogueGolfDefaults.PowerSurge, 1f, 3f);
        heavyFactor = Factor("HeavyBall", RogueGolfDefaults.HeavyBall, 1f, 4f, "Ball-only gravity multiplier (previously mass). Multiplies shared gravity; players are unchanged.");
        featherFactor = Factor("Featherweight", RogueGolfDefaults.Featherweight, .25f, 1f, "Ball-only gravity multiplier (previously mass). Multiplies shared gravity; players are unchanged.");
        lowFactor = Factor("LowGravity", RogueGolfDefaults.LowGravity, .1f, 1f);
        highFactor = Factor("HighGravity", RogueGolfDefaults.HighGravity, 1f, 4f);
        // Builds the registry with default factors only to enumerate its definitions; each
        // definition gets an enable toggle.
        foreach (var definition in ModifierRegistry.Create(new(RogueGolfDefaults.PowerSurge, RogueGolfDefaults.HeavyBall, RogueGolfDefaults.Featherweight, RogueGolfDefaults.LowGravity, RogueGolfDefaults.HighGravity, null)).Definitions)
        {
            modifierEnabled[definition.Id] = Config.Bind("Modifiers.Enabled", definition.Id, true, "Offer " + definition.Name + " when supported and compatible.");
            // These five ids already have dedicated Factor entries. Every other definition gets
            // one Tuning entry per contribution, keyed "id.Parameter" and bounded by the catalog
            // range for that parameter.
            if (!new[] { "power_surge", "heavy_ball", "featherweight", "low_gravity", "high_gravity" }.Contains(definition.Id))
                foreach (var contribution in definition.Contributions)
                    tuning[definition.Id + "." + contribution.Parameter] = Config.Bind("Tuning", definition.Id + "." + contribution.Parameter, contribution.Factor, new ConfigDescription("Per-run channel multiplier.", new AcceptableValueRange<float>(CanonicalCatalog.Minimum(contribution.Parameter), CanonicalCatalog.Maximum(contribution.Parameter))));
        }
        // One-time migration: a stored 10 becomes 5, and any other value is kept. The saved flag
        // prevents it from running again. The tuning indexer throws if the registry defines no
        // infinite_warfare Ammo contribution.
        var infiniteAmmoMigration = Config.Bind("Compatibility", "InfiniteWarfareFiveUses", false, "Tracks the one-time 0.10.0 ammo balance migration.");
        if (!infiniteAmmoMigration.Value)
        {
            if (tuning["infinite_warfare.Ammo"].Value == 10) tuning["infinite_warfare.Ammo"].Value = 5;
            infiniteAmmoMigration.Value = true; Config.Save();
        }
        tuning["LeaderTaxFactor"] = Config.Bind("Tuning", "LeaderTaxFactor", RogueGolfDefaults.LeaderTax, new ConfigDescription("Leader shot factor.", new AcceptableValueRange<float>(.5f, 1)));
        tuning["LastPlaceFactor"] = Config.Bind("Tuning", "LastPlaceFactor", RogueGolfDefaults.LastPlace, new ConfigDescription("Last place shot factor.", new AcceptableValueRange<float>(1, 1.5f)));
        tuning["ComebackMaximum"] = Config.Bind("Tuning", "ComebackMaximum", RogueGolfDefaults.ComebackMaximum, new ConfigDescription("Maximum rank assistance.", new AcceptableValueRange<float>(1, 1.5f)));
        // Each tuple carries its own key, default and range, so adding a preset needs only one
        // more tuple.
        foreach (var preset in new (string Key, float Value, float Min, float Max)[] { ("TimedLow", RogueGolfDefaults.TimedLow, .1f, 1), ("TimedHigh", RogueGolfDefaults.TimedHigh, 1, 3), ("RouletteMoon", RogueGolfDefaults.RouletteMoon, .1f, 1), ("RouletteLow", RogueGolfDefaults.RouletteLow, .1f, 1), ("RouletteHigh", RogueGolfDefaults.RouletteHigh, 1, 4) })
            tuning[preset.Key] = Config.Bind("Tuning", preset.Key, preset.Value, new ConfigDescription("Timed physics preset factor.", new AcceptableValueRange<float>(preset.Min, preset.Max)));
        tuning["IntervalSeconds"] = Config.Bind("Tuning", "IntervalSeconds", RogueGolfDefaults.IntervalSeconds, new ConfigDescription("Host interval for timed effects.", new AcceptableValueRange<float>(5, 120)));
        tuning["ImpactThreshold"] = Config.Bind("Tuning", "ImpactThreshold", RogueGolfDefaults.ImpactThreshold, new ConfigDescription("Minimum impact speed for explosions.", new AcceptableValueRange<float>(5, 80)));
        tuning["ExplosionCooldown"] = Config.Bind("Tuning", "ExplosionCooldown", RogueGolfDefaults.ExplosionCooldown, new ConfigDescription("Global explosion cooldown.", new AcceptableValueRange<float>(.5f, 30)));
        tuning["ExplosionRadius"] = Config.Bind("Tuning", "ExplosionRadius", RogueGolfDefaults.ExplosionRadius, new ConfigDescription("Native explosion radius, Nuclear Golf doubles it up to 12.", new AcceptableValueRange<float>(1, 12)));
        // Copies every tuning value into a plain dictionary. Apply0101 edits that copy and returns
        // how many entries it changed. The results are written back to every key, so unchanged
        // values are rewritten with the same number.
        var balance0101Migration = Config.Bind("Compatibility", "Balance0101", false, "Tracks the one-time 0.10.1 balance-default migration; custom values are preserved.");
        if (!balance0101Migration.Value)
        {
            var current = tuning.ToDictionary(p => p.Key, p => p.Value.Value);
            int updated = BalanceMigration.Apply0101(current, false);
            foreach (var pair in current) tuning[pair.Key].Value = pair.Value;
            balance0101Migration.Value = true; Config.Save(); Logger.LogInfo("[CONFIG] 0.10.1 balance migration updated " + updated + " legacy defaults");
        }
        // The gravity channel needs both native methods. The player hook is only a diagnostic
        // postfix and is installed just when tracing is on.
        var gravityApply = AccessTools.DeclaredMethod(typeof(GolfBall), "ApplyGravity", Type.EmptyTypes);
        var playerGravity = AccessTools.DeclaredMethod(typeof(PlayerMovement), "GetBaseGravitySpeedDelta", Type.EmptyTypes);
        if (gravityApply != null && playerGravity != null)
        {
            // The prefix saves the velocity before native gravity runs, and the postfix rescales
            // the change.
            harmony.Patch(gravityApply, new(typeof(RogueGolfPlugin), nameof(BeforeBallGravity)), new(typeof(RogueGolfPlugin), nameof(AfterBallGravity)));
            Capabilities |= EffectChannel.Gravity;
            if (traceGravity.Value) harmony.Patch(playerGravity, postfix: new(typeof(RogueGolfPlugin), nameof(AfterPlayerGravity)));
        }
        else Logger.LogWarning("[MODIFIER] Gravity channel unavailable: missing native consumer hooks");
        try
        {
            // Both the parameter list and the float return type are checked, so a changed native
            // signature disables only this channel.
            swingSpeedMethod = AccessTools.DeclaredMethod(typeof(Hittable), nameof(Hittable.GetSwingHitSpeed), [typeof(bool), typeof(SwingType), typeof(float)]);
            if (swingSpeedMethod == null || swingSpeedMethod.ReturnType != typeof(float)) throw new MissingMethodException("GetSwingHitSpeed");
            harmony.Patch(swingSpeedMethod, postfix: new(typeof(RogueGolfPlugin), nameof(ScaleShotSpeed)));
            Capabilities |= EffectChannel.ShotPower;
        }
        catch (Exception x) { Logger.LogWarning("[MODIFIER] Shot power unavailable: " + x.Message); }
        try
        {
            var awake = AccessTools.DeclaredMethod(typeof(GolfBall), "Awake", Type.EmptyTypes);
            if (awake == null) throw new MissingMethodException("GolfBall.Awake");
            // Applying mass in an Awake postfix lets balls spawned after ApplyEffects still
            // receive the current factor.
            harmony.Patch(awake, postfix: new(typeof(RogueGolfPlugin), nameof(BallCreated)));
            Capabilities |= EffectChannel.BallMass;
        }
        catch (Exception x) { Logger.LogWarning("[MODIFIER] Mass unavailable: " + x.Message); }
        // These run after the core hooks, so the final log shows every channel that was added.
        ConfigurePhysicsChannels();
        ConfigureWorldChannels();
        ConfigureActiveEvents();
        ConfigureDunkGolf();
        ConfigureLab();
        ConfigureTestingMenu();
        ConfigureDummy();
        Logger.LogInfo("[MODIFIER] Supported channels=" + Capabilities);
    }
    /// <summary>
    /// Restores first, so effects from a previous run cannot leak into the gravity baseline read
    /// next.
    /// </summary>
    private void BeginModifiers(uint seedValue)
    {
        RestoreEffects();
        var gravity = sharedGravity.Base;
        gravityBaseline = new(gravity.x, gravity.y, gravity.z);
        // Freezes the host config values for the whole run; later config edits do not affect it.
        modifierSettings = new(
            powerFactor.Value, heavyFactor.Value, featherFactor.Value, lowFactor.Value, highFactor.Value,
            tuning.Select(p => new KeyValuePair<string, float>(p.Key, p.Value.Value)));
        // Modifiers exist only in the Modifiers stage, built from the enabled ids and the
        // installed capabilities.
        modifiers = runStage == PrototypeStage.Modifiers
            ? new(ModifierRegistry.Create(modifierSettings), modifierEnabled.Where(p => p.Value.Value).Select(p => p.Key), Capabilities)
            : null;
        if (modifiers != null) modifiers.ContextAllows = AllowsContext;
        // XOR with different constants splits one seed into separate event, world and modifier
        // streams, each reproducible for the same seed.
        eventSeed = seedValue ^ 24069u;
        worldRandom = new(seedValue ^ 594711u);
        modifierRandom = new(seedValue ^ 2769414579u);
        if (modifiers != null) Logger.LogInfo("[MODIFIER] Available=" + string.Join(",", modifiers.Available));
    }
    private void ActivateModifier(string id)
    {
        // The activation hole is passed one-based. Activate returning false throws, so no effect
        // is applied for an ineligible winner.
        if (modifiers == null || !modifiers.Activate(id, Run.HoleIndex + 1, progression.Persistence)) throw new InvalidOperationException("Winner is no longer eligible: " + id);
        // Timed rules draw a variant from 0 to 31 on the world stream, so activation order affects
        // later world draws.
        if (CanonicalCatalog.IsTimed(modifiers.Registry.Get(id).Rule)) modifiers.SetVariant(id, worldRandom.Next(32));
        ApplyEffects(Run.RunId, gravityBaseline, modifiers.Values);
        Logger.LogInfo("[MODIFIER] Activated " + id + " active=" + string.Join(",", modifiers.Active.Select(e => e.Id)));
    }
    private void ExpireModifiers(int hole)
    {
        if (modifiers == null) return;
        var before = modifiers.Active;
        // Effects are recomputed only when completing the hole changed the set. The expired ids
        // are those active before and not after.
        if (modifiers.CompleteHole(hole))
        {
            ApplyEffects(Run.RunId, gravityBaseline, modifiers.Values);
            Logger.LogInfo("[MODIFIER] Expired=" + string.Join(",", before.Select(e => e.Id).Except(modifiers.Active.Select(e => e.Id))) + " hole=" + hole);
        }
    }
    /// <summary>
    /// Previous ammo is read before `effects` is replaced; trimming happens only when ammo drops,
    /// for example from 5 to 1. Dead rigidbodies are pruned from the leases before every live ball
    /// is updated.
    /// </summary>
    private void ApplyEffects(string runId, GravityVector baseline, EffectValues values)
    {
        BindScoringTriggers();
        dampingTraced = false; var previousAmmo = effects[Parameter.Ammo];
        effects = values; RefreshMechanics();
        if (values[Parameter.Ammo] < previousAmmo) TrimAmmo();
        sharedGravity.SetUnderlying(new Vector3(baseline.X, baseline.Y, baseline.Z), values.Gravity);
        foreach (var rigidbody in massLeases.Keys.Where(b => b == null).ToArray()) massLeases.Remove(rigidbody);
        foreach (var ball in UnityEngine.Object.FindObjectsByType<GolfBall>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            ApplyBallMass(ball);
        Logger.LogInfo("[MODIFIER] Effective shot=" + values.ShotPower + " gravity=" + values.Gravity + " mass=" + values.BallMass + " vector=" + Physics.gravity.ToString("F4"));
    }
    /// <summary>
    /// A lease, which captures the body's mass getter and setter, is created only when the factor
    /// differs from 1. An existing lease keeps receiving the factor, including 1. The setter skips
    /// bodies already destroyed.
    /// </summary>
    private void ApplyBallMass(GolfBall ball)
    {
        foreach (var rigidbody in massLeases.Keys.Where(b => b == null).ToArray()) massLeases.Remove(rigidbody);
        if (ball == null || ball.Rigidbody == null) return;
        BindShape(ball);
        var rb = ball.Rigidbody;
        if (!massLeases.TryGetValue(rb, out var lease))
        {
            if (effects.BallMass == 1f) return;
            lease = new(() => rb.mass, v => { if (rb != null) rb.mass = v; });
            massLeases.Add(rb, lease);
        }
        lease.Apply(effects.BallMass);
        if (traceGravity.Value) Logger.LogInfo("[PHYSICS] Mass hole=" + CourseManager.CurrentHoleCourseIndex + " factor=" + effects.BallMass + " actual=" + rb.mass);
    }
    private static void BallCreated(GolfBall __instance) => Instance?.ApplyBallMass(__instance);
    /// <summary>
    /// Only golf-ball hits are scaled. The combined factor is clamped to 0.25..3. Example:
    /// ShotPower 1.5 and a player factor of 0.9 give 1.35; 2.5 and 1.5 give 3.75, clamped to 3.
    /// </summary>
    private static void ScaleShotSpeed(Hittable __instance, ref float __result)
    {
        var plugin = Instance;
        if (plugin == null || !plugin.enabled || __instance.AsEntity == null || !__instance.AsEntity.IsGolfBall) return;
        float original = __result;
        __result *= Mathf.Clamp(plugin.effects.ShotPower * plugin.PlayerShotFactor(__instance.AsEntity.AsGolfBall.Owner?.PlayerInfo), .25f, 3);
        if (plugin.traceGravity.Value) plugin.Logger.LogInfo("[PHYSICS] Shot native=" + original.ToString("F6") + " factor=" + plugin.effects.ShotPower + " actual=" + __result.ToString("F6"));
    }
    /// <summary>
    /// Invoking the patched swing method runs the ScaleShotSpeed postfix, which logs a shot trace;
    /// the returned speed is discarded.
    /// </summary>
    private void ProbePhysics()
    {
        if (!traceGravity.Value) return;
        foreach (var ball in UnityEngine.Object.FindObjectsByType<GolfBall>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
        {
            Logger.LogInfo("[PHYSICS] Probe hole=" + CourseManager.CurrentHoleCourseIndex + " mass=" + ball.Rigidbody.mass + " gravity=" + Physics.gravity.ToString("F4"));
            if ((Capabilities & EffectChannel.ShotPower) != 0) swingSpeedMethod.Invoke(ball.AsEntity.AsHittable, [false, SwingType.LightTap, .5f]);
        }
    }
    internal void ResetPeerEffects() => RestoreEffects();
    /// <summary>
    /// Cancels any pending peer rebind. Ammo is trimmed only if the old value was above 1. Leases
    /// restore the masses of live bodies before the table is cleared. traceGravity may still be
    /// unbound here, hence the null-conditional read.
    /// </summary>
    private void RestoreEffects()
    {
        peerSceneRefreshFrame = -1;
        sharedGravity.ClearModifiers(); var hadExtraAmmo = effects[Parameter.Ammo] > 1; effects = EffectValues.Normal; if (hadExtraAmmo) TrimAmmo();
        foreach (var lease in massLeases)
            if (lease.Key != null)
            {
                lease.Value.Restore();
                if (traceGravity?.Value ?? false) Logger.LogInfo("[PHYSICS] Mass restored=" + lease.Key.mass);
            }
        massLeases.Clear(); modifiers?.Clear(); RestoreShapes(); ResetWorldEffects();
        Logger.LogInfo("[MODIFIER] Restored channels; gravity=" + Physics.gravity.ToString("F4"));
    }
    /// <summary>
    /// The host ignores snapshots. A client stores the remote state even while disabled, and an
    /// empty active list restores defaults. Otherwise the effect values are rebuilt locally from
    /// the host's settings and active ids.
    /// </summary>
    private void ReceiveEffects(RunSnapshot s)
    {
        if (NetworkServer.active) return;
        remoteActive = s.ActiveModifiers; modifierSettings = s.ModifierSettings;
        playerShotFactors = new(s.PlayerShotFactors);
        if (!base.enabled || s.ActiveModifiers.Length == 0) { RestoreEffects(); return; }
        ApplyEffects(s.RunId, s.GravityBaseline, ModifierRegistry.Create(s.ModifierSettings).Compose(s.ActiveModifiers));
    }
    /// <summary>
    /// The key changes with the hole, the gravity vector or the ball gravity factor, so each trace
    /// logs once per distinct state.
    /// </summary>
    private string GravitySampleKey => CourseManager.CurrentHoleCourseIndex + ":" + Physics.gravity.ToString("F4") + ":" + effects[Parameter.BallGravity];
    private static void BeforeBallGravity(Rigidbody ___rigidbody, out Vector3 __state) => __state = ___rigidbody.linearVelocity;
    /// <summary>
    /// Scales the whole velocity change made during native ApplyGravity. Example: before (0,0,0),
    /// after (0,-0.196,0), scale 2 gives (0,-0.392,0). A total gravity override pins the scale to
    /// 1.
    /// </summary>
    private static void AfterBallGravity(Rigidbody ___rigidbody, Vector3 __state)
    {
        var plugin = Instance; if (plugin == null) return;
        float ballScale = plugin.sharedGravity.TotalOverride ? 1 : plugin.effects.BallGravityScale;
        if (ballScale != 1) ___rigidbody.linearVelocity = __state + (___rigidbody.linearVelocity - __state) * ballScale;
        if (!plugin.traceGravity.Value || plugin.ballSample == plugin.GravitySampleKey) return;
        plugin.ballSample = plugin.GravitySampleKey;
        plugin.Logger.LogInfo("[PHYSICS] Ball hole=" + CourseManager.CurrentHoleCourseIndex + " gravity=" + Physics.gravity.ToString("F4") + " ballFactor=" + ballScale + " delta=" + (___rigidbody.linearVelocity - __state).magnitude.ToString("F6") + " expected=" + (Physics.gravity.magnitude * Time.fixedDeltaTime * ballScale).ToString("F6"));
    }
    /// <summary>
    /// Logs the native player gravity delta next to the value computed from gravity, the base and
    /// instance factors, and the fixed timestep, to compare them.
    /// </summary>
    private static void AfterPlayerGravity(float __result, float ___gravityFactor)
    {
        var plugin = Instance;
        if (plugin == null || plugin.playerSample == plugin.GravitySampleKey) return;
        plugin.playerSample = plugin.GravitySampleKey;
        float expected = Physics.gravity.y * GameManager.PlayerMovementSettings.BaseGravityFactor * ___gravityFactor * Time.fixedDeltaTime;
        plugin.Logger.LogInfo("[PHYSICS] Player hole=" + CourseManager.CurrentHoleCourseIndex + " gravity=" + Physics.gravity.ToString("F4") + " delta=" + __result.ToString("F6") + " expected=" + expected.ToString("F6"));
    }
}
