/*
 * Applies modifier effects to the game's physics by patching native methods with Harmony: ball
 * collider scale, contact bounce and friction, ground damping, knockback and knockback protection.
 * Each group of patches is installed through Channel, so a group that fails to install only leaves
 * its capability flag unset and is logged. Tracked balls live in shapes as leases, and BindShape
 * rebuilds the shared ContactState that the contact callback reads. RestoreShapes puts radii back
 * to native and neutralises contacts. Hit prefixes save and replace a static hitContext that
 * ScaleKnockback reads, and EndHit puts the saved one back. Progression settings are bound to
 * config entries and later captured into immutable run settings by BeginProgression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using RogueGolf.Core;
using RogueGolf.Shared;
using Mirror;
using Unity.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace RogueGolf.Plugin;

public sealed partial class RogueGolfPlugin : BaseUnityPlugin
{
    /// <summary>
    /// Logs a diagnostic snapshot: cup triggers, every effect except the Count sentinel, the first
    /// active spawner's respawn time read from a private field, the sampled contact change, and
    /// per-player ball and knockback values.
    /// </summary>
    private void ProbeLab()
    {
        ProbePhysics();
        foreach (var trigger in scoringTriggers)
            if (trigger != null)
                Logger.LogInfo("[LAB] Cup bounds centre=" + trigger.bounds.center + " extents=" + trigger.bounds.extents + " surface=" + cupSurfaceHeights[trigger]);
        var summary = string.Join(" ", Enum.GetValues(typeof(Parameter)).Cast<Parameter>()
            .Where(p => p != Parameter.Count)
            .Select(p => p + "=" + effects[p]));
        Logger.LogInfo("[LAB] Values " + summary + " rules=" + mechanics);
        foreach (var spawner in UnityEngine.Object.FindObjectsByType<ItemSpawner>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Take(1))
        {
            var settings = (ItemSpawnerSettings)AccessTools.Field(typeof(ItemSpawner), "settings").GetValue(spawner);
            Logger.LogInfo("[LAB] Native item respawn=" + settings.RespawnTime);
        }
        var contact = contacts.Sample;
        if (contact != null) Logger.LogInfo("[LAB] Contact " + contact);
        foreach (var player in Players())
        {
            var ball = player.AsGolfer.OwnBall;
            if (ball != null)
                Logger.LogInfo("[LAB] Ball radius=" + ball.Collider.radius + " mass=" + ball.Rigidbody.mass +
                    " visualChildren=" + ball.GetComponentsInChildren<MeshRenderer>(true).Length +
                    " position=" + ball.Rigidbody.position + " kinematic=" + ball.Rigidbody.isKinematic);
            // Runs the patched reduction on a 10-unit vector under whatever hit context is
            // current, so the logged magnitude includes any ScaleKnockback postfix.
            var native = player.AsHittable.ApplyDefaultKnockbackReduction(Vector3.right * 10f);
            Logger.LogInfo("[LAB] Native incoming knockback=" + native.magnitude + " protection=" +
                MatchSetupRules.GetValue(MatchSetupRules.Rule.KnockbackImmunity));
            // Repeats the probe inside a simulated swing hit so the attacker-present factor is
            // logged; the finally puts the saved context back even if logging throws.
            BeginSwingHit(player.AsGolfer, out var previous);
            try
            {
                var attack = player.AsHittable.ApplyDefaultKnockbackReduction(Vector3.right * 10f);
                Logger.LogInfo("[LAB] Native player-hit knockback=" + attack.magnitude);
            }
            finally { EndHit(previous); }
            // A slot with no remaining uses is reported valid without calling server validation,
            // because the || short-circuits.
            foreach (var slot in player.Inventory.slots.Where(s => s.itemType != ItemType.None))
                Logger.LogInfo("[LAB] Inventory " + slot.itemType + " uses=" + slot.remainingUses +
                    " valid=" + (slot.remainingUses <= 0 || player.Inventory.ServerValidateItemUse(slot.GetUsageValidationHash(-1))));
        }
    }

    private void PreserveLiveSettings()
    {
        // Built only once; later calls keep the first snapshot, taken with the given key
        // predicate.
        resetLiveSettings ??= new ResetSettingsSnapshot(Config, p => p == "LawOfZeus");
    }

    private T LiveSetting<T>(ConfigEntry<T> entry)
    {
        // Reads through the snapshot once one exists, otherwise straight from the config entry.
        return resetLiveSettings == null ? entry.Value : resetLiveSettings.Read(entry);
    }
    private void NativeHook(Type type, string method, string? prefix = null, string? postfix = null, string? finalizer = null)
    {
        // DeclaredMethod only finds methods declared on the type itself, not inherited ones; a
        // missing method throws so the enclosing Channel install fails and is logged.
        var original = AccessTools.DeclaredMethod(type, method) ??
            throw new MissingMethodException(type.Name + "." + method);
        // Patch methods are resolved by name on RogueGolfPlugin, so each string must match a
        // static method here; the transpiler slot is always null.
        harmony!.Patch(original,
            prefix == null ? null : new HarmonyMethod(typeof(RogueGolfPlugin), prefix),
            postfix == null ? null : new HarmonyMethod(typeof(RogueGolfPlugin), postfix),
            null, finalizer == null ? null : new HarmonyMethod(typeof(RogueGolfPlugin), finalizer));
    }

    private void Channel(EffectChannel flag, Action install)
    {
        // The flag is set only after every step of install returns; an exception is logged as a
        // warning and does not stop later channels.
        try { install(); Capabilities |= flag; }
        catch (Exception ex) { Logger.LogWarning("[MODIFIER] Unavailable " + flag + ": " + ex.Message); }
    }

    private void ConfigurePhysicsChannels()
    {
        Channel(EffectChannel.Scale, () =>
        {
            // Both members are checked before any hook is installed, so a missing member skips the
            // whole scale channel without patching anything.
            if (AccessTools.Property(typeof(GolfBall), "Collider") == null)
                throw new MissingMemberException("Ball collider");
            if (AccessTools.Field(typeof(GolfHoleTrigger), "ballTrigger") == null)
                throw new MissingMemberException("Native cup trigger");
            NativeHook(typeof(GolfBall), "OnFixedBUpdate", nameof(PrepareBallShape));
            NativeHook(typeof(GolfBall), "OnModelOverride", null, nameof(RefreshBallSkin));
        });
        // Bounce and friction share one install, so both flags are set together or neither is.
        Channel(EffectChannel.Bounce | EffectChannel.Friction, () =>
        {
            NativeHook(typeof(PhysicsManager), "ModifyContactsInternal", null, nameof(ModifyBallContacts));
            NativeHook(typeof(GolfBall), "ApplyLinearDamping", nameof(BeforeDamping), nameof(AfterDamping));
        });
        Channel(EffectChannel.Knockback, () =>
        {
            // Each hit entry point gets a prefix that saves and replaces hitContext, and EndHit as
            // a finalizer, so the previous context comes back even when the native method throws.
            NativeHook(typeof(Hittable), "HitWithGolfSwingInternal", nameof(BeginSwingHit), null, nameof(EndHit));
            NativeHook(typeof(Hittable), "HitWithItemInternal", nameof(BeginItemHit), null, nameof(EndHit));
            NativeHook(typeof(Hittable), "HitWithDiveInternal", nameof(BeginDiveHit), null, nameof(EndHit));
            // Both reduction methods get the same postfix, so default and vehicle knockback are
            // scaled by the same rule.
            NativeHook(typeof(Hittable), "ApplyDefaultKnockbackReduction", null, nameof(ScaleKnockback));
            NativeHook(typeof(Hittable), "ApplyVehicleHitKnockbackReduction", null, nameof(ScaleKnockback));
        });
        Channel(EffectChannel.Protection, () =>
        {
            NativeHook(typeof(MatchSetupRules), nameof(MatchSetupRules.GetValue), null, nameof(ScaleProtection));
        });
    }

    private void BindShape(GolfBall ball)
    {
        // Drops keys whose GolfBall was destroyed, which Unity's null comparison reports as null,
        // before adding the new ball.
        foreach (var key in shapes.Keys.Where(b => b == null).ToArray()) shapes.Remove(key);
        if (ball == null || ball.Collider == null) return;
        // One lease per ball; a ball bound again reuses its lease and only receives the current
        // scale.
        if (!shapes.TryGetValue(ball, out var lease)) shapes[ball] = lease = new BallShapeLease(ball);
        lease.Apply(effects[Parameter.BallScale]);
        // ContactState is replaced, not updated, with the collider ids of every tracked ball, so
        // the contact callback sees the newly bound ball.
        var ballIds = shapes.Keys.Where(b => b != null).Select(b => b.Collider.GetInstanceID());
        contacts = new ContactState(ballIds, effects[Parameter.Bounce], effects[Parameter.Friction]);
    }

    /// <summary>
    /// Prefix on the ball's fixed update. It returns early for untracked balls, for scale 1 and
    /// while the CupAccommodation rule is active. Otherwise it sets the collider radius each
    /// physics step.
    /// </summary>
    private static void PrepareBallShape(GolfBall __instance)
    {
        var plugin = Instance;
        if (plugin == null || !plugin.shapes.TryGetValue(__instance, out var lease) ||
            plugin.effects[Parameter.BallScale] == 1f || plugin.HasRule(Mechanic.CupAccommodation)) return;
        var scale = plugin.effects[Parameter.BallScale];
        var inAccommodatedCup = false;
        var position = __instance.Rigidbody.position;
        foreach (var trigger in plugin.scoringTriggers)
        {
            if (trigger == null) continue;
            var b = trigger.bounds;
            // A result of exactly 1 from CollisionScale is taken to mean the ball is inside a cup,
            // which needs the native radius. The first such trigger ends the search.
            if (CupAccommodation.CollisionScale(scale, false,
                    position.x, position.y, position.z,
                    b.min.x, b.min.y, b.min.z, b.max.x, b.max.y, b.max.z,
                    plugin.cupSurfaceHeights[trigger], lease.NativeRadius) == 1f)
            {
                inAccommodatedCup = true;
                break;
            }
        }
        // Example: native radius 0.1 and scale 1.5 give 0.15 outside any cup and 0.1 inside one.
        __instance.Collider.radius = lease.NativeRadius * (inAccommodatedCup ? 1f : scale);
        // Logged at most once per trigger binding, because BindScoringTriggers clears cupTraced.
        if (inAccommodatedCup && !plugin.cupTraced && plugin.traceGravity.Value)
        {
            plugin.cupTraced = true;
            plugin.Logger.LogInfo("[PHYSICS] Native cup accommodation scale=" + scale + " radius=" + __instance.Collider.radius);
        }
    }

    // Vanilla re-reads player skin options and recreates the ball renderers; treat that as a model refresh.
    private static void RefreshBallSkin(GolfBall __instance)
    {
        var plugin = Instance;
        if (plugin == null || !plugin.shapes.TryGetValue(__instance, out var lease)) return;
        // Visuals are refreshed before Apply so the recreated renderers also receive the current
        // scale.
        lease.RefreshVisuals();
        lease.Apply(plugin.effects[Parameter.BallScale]);
    }

    private void BindScoringTriggers()
    {
        var field = AccessTools.Field(typeof(GolfHoleTrigger), "ballTrigger");
        // Reads the private ballTrigger collider from each active hole trigger and discards nulls.
        scoringTriggers = FindObjectsByType<GolfHoleTrigger>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
            .Select(t => (Collider)field.GetValue(t)).Where(c => c != null).ToArray();
        cupSurfaceHeights.Clear();
        foreach (var trigger in scoringTriggers)
        {
            var owner = trigger.GetComponentInParent<GolfHole>();
            // The cup surface is the parent GolfHole's height when there is one, otherwise the top
            // of the trigger bounds.
            cupSurfaceHeights[trigger] = owner != null ? owner.transform.position.y : trigger.bounds.max.y;
        }
        cupTraced = false;
    }

    private void RestoreShapes()
    {
        // Each lease is set back to scale 1 before the dictionary is cleared, so tracked balls
        // return to native size.
        foreach (var lease in shapes.Values) lease.Apply(1f);
        shapes.Clear(); scoringTriggers = Array.Empty<Collider>();
        // An empty ball set with factors of 1 makes ModifyBallContacts return at once.
        contacts = new ContactState(Array.Empty<int>(), 1f, 1f);
    }

    // Only pairs that involve a tracked ball are modified, so unrelated object contacts retain original values.
    private static void ModifyBallContacts(NativeArray<ModifiableContactPair> contactPairs)
    {
        // The shared state is read once into a local so the whole batch uses one consistent set of
        // ids and factors, even if BindShape replaces it meanwhile.
        var state = contacts;
        // Neutral factors skip the loop entirely, which is the state after RestoreShapes.
        if (state.Bounce == 1f && state.Friction == 1f) return;
        for (var pairIndex = 0; pairIndex < contactPairs.Length; pairIndex++)
        {
            var pair = contactPairs[pairIndex];
            if (!state.Balls.Contains(pair.colliderInstanceID) && !state.Balls.Contains(pair.otherColliderInstanceID)) continue;
            for (var i = 0; i < pair.contactCount; i++)
            {
                var originalBounce = pair.GetBounciness(i);
                var originalFriction = pair.GetDynamicFriction(i);
                // Bounce is capped at 1: an original 0.6 with a factor of 2 gives 1.2, stored as
                // 1. Friction is not capped.
                pair.SetBounciness(i, Math.Min(1f, originalBounce * state.Bounce));
                pair.SetStaticFriction(i, pair.GetStaticFriction(i) * state.Friction);
                pair.SetDynamicFriction(i, originalFriction * state.Friction);
                // Only the first modified contact is recorded, as a before-and-after string that
                // ProbeLab logs.
                if (state.Sample == null)
                    state.Sample = "bounce=" + originalBounce + " -> " + pair.GetBounciness(i) +
                        " friction=" + originalFriction + " -> " + pair.GetDynamicFriction(i);
            }
        }
    }

    /// <summary>
    /// Captures the velocity before native damping; Harmony passes it to AfterDamping through
    /// __state.
    /// </summary>
    private static void BeforeDamping(GolfBall __instance, out Vector3 __state) =>
        __state = __instance.Rigidbody.linearVelocity;

    private static void AfterDamping(GolfBall __instance, Vector3 __state)
    {
        var plugin = Instance;
        if (plugin == null || !__instance.IsGrounded || plugin.effects[Parameter.Friction] == 1f) return;
        var body = __instance.Rigidbody;
        // Scales only the native damping change, and only while grounded. Example: before
        // (10,0,0), native (8,0,0), so the reduction is (-2,0,0); a factor of 3 gives (4,0,0).
        var reduction = body.linearVelocity - __state;
        var adjusted = __state + reduction * plugin.effects[Parameter.Friction];
        // If the scaled reduction would reverse direction, as with factor 6 giving (-2,0,0), the
        // ball is stopped instead.
        body.linearVelocity = Vector3.Dot(adjusted, __state) < 0f ? Vector3.zero : adjusted;
        // Traced once, and only when native damping actually changed the velocity.
        if (!plugin.dampingTraced && plugin.traceGravity.Value && reduction.sqrMagnitude > 1e-6f)
        {
            plugin.dampingTraced = true;
            plugin.Logger.LogInfo("[PHYSICS] Damping before=" + __state.ToString("F6") + " native=" +
                (__state + reduction).ToString("F6") + " actual=" + body.linearVelocity.ToString("F6") +
                " factor=" + plugin.effects[Parameter.Friction]);
        }
    }

    private static void BeginSwingHit(PlayerGolfer hitter, out HitContext __state)
    {
        // Saves the outer context for EndHit. Only swing hits set GolfSwing, which ScaleKnockback
        // reads to leave golf balls unscaled.
        __state = hitContext;
        hitContext = new HitContext { Attacker = hitter?.PlayerInfo, GolfSwing = true };
    }
    private static void BeginDiveHit(PlayerMovement hitter, out HitContext __state)
    {
        __state = hitContext;
        // Dive hits record the attacker but not GolfSwing.
        hitContext = new HitContext { Attacker = hitter?.PlayerInfo };
    }
    private static bool BeginItemHit(ItemType itemType, PlayerInventory itemUser, out HitContext __state)
    {
        __state = hitContext;
        hitContext = new HitContext { Attacker = itemUser?.PlayerInfo };
        // Returning false skips the native item hit; offensive items are blocked only while the
        // Pacifist rule is active.
        return Instance == null || !Instance.HasRule(Mechanic.Pacifist) || !Offensive(itemType);
    }
    /// <summary>
    /// Finalizer shared by all three hit paths; it puts back the context saved by the matching
    /// prefix, so nested hits unwind correctly.
    /// </summary>
    private static void EndHit(HitContext __state) { hitContext = __state; }

    private static void ScaleKnockback(Hittable __instance, ref Vector3 __result)
    {
        var plugin = Instance;
        if (plugin == null) return;
        // A golf swing hitting a golf ball is left at native knockback.
        if (hitContext.GolfSwing && __instance.AsEntity.IsGolfBall) return;
        // Only hits with a known attacker take the outgoing (dealt) knockback factor; environmental or
        // attacker-less knockback uses 1.
        var factor = hitContext.Attacker != null ? plugin.effects[Parameter.Outgoing] : 1f;
        // With friendly_fire_sale active, hits on non-player targets recompose the outgoing factor
        // from every other active effect, so that modifier's own contribution is left out for
        // those targets.
        if (plugin.HasModifier("friendly_fire_sale") && hitContext.Attacker != null && !__instance.AsEntity.IsPlayer)
        {
            // Falls back to a registry built from the modifier settings when no live modifier set
            // exists.
            var registry = plugin.modifiers?.Registry ?? ModifierRegistry.Create(plugin.modifierSettings!);
            factor = registry.Compose(plugin.CurrentEffects
                .Where(e => e.Id != "friendly_fire_sale"))[Parameter.Outgoing];
        }
        // The product is clamped to 0.1 to 6: outgoing 2 with incoming 4 gives 8, applied as 6.
        __result *= Mathf.Clamp(factor * plugin.effects[Parameter.Incoming], 0.1f, 6f);
    }

    private static void ScaleProtection(MatchSetupRules.Rule rule, ref float __result)
    {
        // Only the KnockbackImmunity rule is scaled; every other rule keeps its native value.
        if (Instance != null && rule == MatchSetupRules.Rule.KnockbackImmunity)
            __result *= Instance.effects[Parameter.Protection];
    }

    private void ConfigureProgression()
    {
        // Each setting is bound to its own config entry; BeginProgression reads the values at run
        // start, so later edits apply from the next run.
        selectionMode = Config.Bind("Progression", "SelectionMode", SelectionMode.Vote,
            "Vote, Random (one weighted draw), or Hybrid (automatic pick from generated candidates).");
        persistenceMode = Config.Bind("Progression", "Persistence", PersistenceMode.StackForRun,
            "StackForRun or Mixed retain canonical durations; PerHole makes every choice temporary. Boss/Pacifist always remain one hole.");
        skipMode = Config.Bind("Progression", "SkipBudgetMode", SkipMode.SharedRun,
            "SharedRun, PerPlayer, Unlimited or Disabled. Voting.SharedSkips is the shared or personal starting budget.");
        skipBehavior = Config.Bind("Progression", "SkipBehavior", SkipBehavior.NoNewModifier,
            "NoNewModifier retains the stack; VanillaHole suspends it for one affected hole.");
        bossEnabled = Config.Bind("Progression", "BossEnabled", true,
            "Boss cards are offered only in scheduled Boss selections.");
        bossInterval = Config.Bind("Progression", "BossInterval", RogueGolfDefaults.BossInterval,
            new ConfigDescription("Every Nth inter-hole round is a Boss round, including skips/empty rounds.", new AcceptableValueRange<int>(1, 99)));
        randomSkips = Config.Bind("Progression", "RandomSkipsEnabled", false,
            "Allow automatic skips when the budget permits. Personal mode requires every eligible player to afford one; all pay.");
        randomSkipWeight = WeightConfig("Progression", "RandomSkipWeight", RogueGolfDefaults.AutomaticSkipWeight);
        randomModifierWeight = Config.Bind("Progression", "RandomModifierWeight", RogueGolfDefaults.AutomaticModifierWeight,
            new ConfigDescription("Weight of choosing a modifier versus an automatic skip.", new AcceptableValueRange<int>(1, 10000)));
        densityMode = Config.Bind("Density", "Mode", SelectionDensityMode.Standard,
            "Standard: short-course floor; SinglePick: one vote per round; Custom: editable floor/cap. High is reserved and unavailable.");
        densityFloor = Config.Bind("Density", "ShortRunSelectionFloor", RogueGolfDefaults.ShortRunSelectionFloor,
            new ConfigDescription("Target minimum opportunities, subject to ordinary-round cap.", new AcceptableValueRange<int>(0, 999)));
        densityCap = Config.Bind("Density", "MaxSelectionsPerOrdinaryRound", RogueGolfDefaults.MaxSelectionsPerOrdinaryRound,
            new ConfigDescription("Custom cap 1-5; Standard never exceeds two. Boss rounds always one.", new AcceptableValueRange<int>(1, 5)));
        var tiers = new[] { "Early", "EarlyMid", "MidLate", "Late" };
        var defaults = RogueGolfDefaults.TierWeights;
        // Threshold binding reports problems through a logged warning rather than failing.
        phaseThresholds.AddRange(ProgressionConfig.BindThresholds(Config,
            message => Logger.LogWarning(message)));
        Logger.LogInfo("[CONFIG] Adaptive progression thresholds (%)=" +
            string.Join(",", phaseThresholds.Select(c => c.Value)));
        // Tier weights are added in a fixed order, tier then rarity, at index tier*3+rarity;
        // MidLate (2) with rarity 1 reads defaults[7]. The two boss entries follow at 12 and 13,
        // and BeginProgression passes them in this order.
        for (var tier = 0; tier < 4; tier++)
            for (var rarity = 0; rarity < 3; rarity++)
                tierWeights.Add(WeightConfig("Weights." + tiers[tier], ((ModifierRarity)rarity).ToString(), defaults[tier * 3 + rarity]));
        tierWeights.Add(WeightConfig("Weights.BossSelection", "Legendary", defaults[12]));
        tierWeights.Add(WeightConfig("Weights.BossSelection", "Boss", defaults[13]));
        // A registry built from default settings lists every definition, so each modifier id gets
        // its own weight entry.
        foreach (var definition in ModifierRegistry.Create(new ModifierSettings(
            RogueGolfDefaults.PowerSurge, RogueGolfDefaults.HeavyBall, RogueGolfDefaults.Featherweight, RogueGolfDefaults.LowGravity, RogueGolfDefaults.HighGravity, null)).Definitions)
            modifierWeights.Add(definition.Id, WeightConfig("Weights.Modifiers", definition.Id, RogueGolfDefaults.ModifierWeight));
    }

    /// <summary>
    /// Weights accept 0 to 10000, and 0 excludes a choice.
    /// </summary>
    private ConfigEntry<int> WeightConfig(string section, string key, int value) =>
        Config.Bind(section, key, value, new ConfigDescription(
            "Relative selection weight (0 excludes). Normalized among eligible choices; need not total 100.",
            new AcceptableValueRange<int>(0, 10000)));

    private void BeginProgression(uint seedValue)
    {
        // Snapshots all bound values into one settings object; the null-forgiving reads require
        // ConfigureProgression to have run first.
        progression = new ProgressionSettings(selectionMode!.Value, persistenceMode!.Value,
            skipMode!.Value, skipBehavior!.Value, bossEnabled!.Value, bossInterval!.Value,
            randomSkips!.Value, randomSkipWeight!.Value, randomModifierWeight!.Value,
            tierWeights.Select(c => c.Value).ToArray(),
            new[] { 0f }.Concat(phaseThresholds.Select(c => c.Value)).ToArray(),
            modifierWeights.Select(p => new KeyValuePair<string, int>(p.Key, p.Value.Value)));
        density = new DensitySettings(densityMode!.Value, densityFloor!.Value, densityCap!.Value);
        // Plans selection density for the current course's hole count, 9 when none is known,
        // marking boss rounds through the progression schedule.
        densityPlan = SelectionDensityPlanner.Plan(GameManager.CurrentCourse?.Holes?.Length ?? 9, density,
            n => progression.IsBoss(n));
        roundSelections = new RoundSelectionState();
        Logger.LogInfo($"[DENSITY] captured mode={density.Mode} floor={density.ShortRunSelectionFloor} cap={density.MaxSelectionsPerOrdinaryRound} schedule={string.Join(",", densityPlan)}");
        skipLedger = new SkipLedger(progression.Skips, skipBudget!.Value);
        // The seed is XOR-mixed with a fixed constant, so the selection stream differs from one
        // seeded with the raw value.
        selectionRandom = new RunRandom(seedValue ^ 0xA511E9B3);
        // Clears per-run selection, boss, summary and history state so a new run starts fresh.
        selectionNumber = 0;
        bossSelection = false;
        summaryComplete = false;
        progressionSeed = seedValue;
        runHistory.Clear();
        votePlayers.Clear();
        summaryPage = 0;
        Logger.LogInfo("[PROGRESSION] captured selection=" + progression.Selection +
            " persistence=" + progression.Persistence + " skips=" + progression.Skips +
            " skipEffect=" + progression.SkipEffect + " bossInterval=" + progression.BossInterval +
            " positiveWeights=" + string.Join(",", progression.ModifierWeights.Where(p => p.Value > 0).Select(p => p.Key + ":" + p.Value)));
    }
}
