/*
 * Runs a file-driven lab console for a solo private host. On a 0.25 second NetworkTime cadence,
 * TickLab picks up one request file from the BepInEx config folder and deletes it. It checks the
 * session, dispatches the first space-separated word to a test action, and writes "OK" or "ERROR"
 * with a message to a separate result file. The test actions swap in modifier stacks, move balls,
 * drive the dummy player and verify cleanup. Some actions keep state for later ones through fields
 * such as labBlastNeighbor, dummy and the dunk fields, so some commands must run in order across
 * separate requests.
 */
using Eflatun.SceneReference;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Mirror;
using RogueGolf.Core;
using RogueGolf.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RogueGolf.Plugin
{
    public sealed partial class RogueGolfPlugin : BaseUnityPlugin
    {
        void TickLab()
        {
            // Does nothing unless the labCommands config entry is true. The nextLabRead throttle
            // means a request written right after the last read waits up to a quarter second.
            if (labCommands?.Value != true || NetworkTime.time < nextLabRead) return;
            nextLabRead = NetworkTime.time + 0.25;
            string requestPath = Path.Combine(Paths.ConfigPath, "RogueGolf.lab.txt");
            if (!File.Exists(requestPath)) return;
            string request = File.ReadAllText(requestPath).Trim();
            // The request file is deleted before any validation, so a rejected or failing request
            // is consumed, not retried. The caller learns the outcome only from the result file.
            File.Delete(requestPath);
            try
            {
                string reason;
                // Requires an active server with exactly one connection and a bridge that can
                // start. The command must also be density_probe, or the run must be playing a
                // hole, or the session must be in the driving range with a command prefixed
                // "dummy_" or "custom_". For example, "custom_probe" works in the range outside a
                // hole, but "apply x" there is rejected.
                if (!NetworkServer.active || NetworkServer.connections.Count != 1 || bridge == null || !bridge.CanStart(out reason) || (request != "density_probe" && Run.State != RunState.PlayingHole && (!InDrivingRange || !(request.StartsWith("dummy_") || request.StartsWith("custom_"))))) throw new InvalidOperationException("Lab requires a playing hole in a solo private host run");
                if (request.Length > 256) throw new ArgumentException("Lab request too long");
                // Splitting on single spaces means a doubled space yields an empty part. "apply
                // x" then has three parts, matches no branch and ends as "Unknown lab command".
                string[] parts = request.Split(' '); string c = parts[0];
                if (c == "density_probe") Logger.LogInfo("[DENSITY-PROBE] active=" + Run.Active + " held=" + gate.Held + " status=" + roundSelections.Status + " round=" + roundSelections.RoundOrdinal + " pick=" + roundSelections.PickIndex + "/" + roundSelections.PickCount + " acquisitions=" + roundSelections.AcquisitionOrdinal + " vote=" + (voting?.Vote?.Id ?? 0) + " replicaPick=" + (View?.CurrentRoundPickIndex ?? 0) + "/" + (View?.CurrentRoundPickCount ?? 0) + " replicaVote=" + (View?.VoteId ?? 0));
                else if (c == "custom_enable") { customItems.Registry.Master.Value = true; Config.Save(); }
                else if (c == "custom_disable") { customItems.Registry.Master.Value = false; customItems.Cleanup("lab disable"); Config.Save(); }
                else if (c == "custom_give" && parts.Length == 2) customItems.Force(parts[1]);
                else if (c == "custom_gravity") Logger.LogInfo(sharedGravity.Inspect());
                else if (c == "custom_probe") customItems.Inspect();
                else if (c == "custom_test" && parts.Length == 2) customItems.Test(parts[1], dummy);
                else if (c == "custom_clear") customItems.Cleanup("lab cleanup");
                else if (c == "custom_use") GameManager.LocalPlayerInfo.Inventory.TryUseItem(false, out bool _);
                else if (c == "apply" && parts.Length == 2)
                {
                    ModifierRegistry registry = ModifierRegistry.Create(modifierSettings);
                    ModifierDefinition d = registry.Get(parts[1]);
                    // The mask test accepts the modifier only if every bit of its Channel is
                    // present in Capabilities. With Channel 0b0110 and Capabilities 0b0111, the
                    // AND is 0b0110 and passes. With Capabilities 0b0101, the AND is 0b0100 and
                    // the modifier is rejected.
                    if (d == null || (d.Channel & Capabilities) != d.Channel) throw new ArgumentException("Unsupported lab modifier");
                    if (d.Id == "golf_kart_warfare" && UnityEngine.Object.FindObjectsByType<TrafficSpawner>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Length == 0) throw new ArgumentException("No native traffic in current scene");
                    // A fresh registry and manager are built from current settings over every
                    // registry id, so the lab stack never inherits the live manager's activations.
                    // ContextAllows is set before Activate so the context check applies to this
                    // activation.
                    ModifierManager next = new ModifierManager(registry, registry.Definitions.Select(x => x.Id), Capabilities);
                    next.ContextAllows = AllowsContext;
                    // The modifier is activated for the current hole with run persistence, before
                    // anything is restored, so a rejection leaves the current run untouched.
                    if (!next.Activate(d.Id, Run.HoleIndex, PersistenceMode.StackForRun)) throw new InvalidOperationException("Lab activation rejected");
                    // Old effects are restored before the new manager replaces the field. Effects
                    // are then applied from the gravity baseline for the current run and hole, and
                    // published.
                    RestoreEffects(); modifiers = next;
                    ApplyEffects(Run.RunId, gravityBaseline, modifiers.Values); StartHoleEffects(Run.HoleIndex); Publish();
                    Logger.LogInfo("[LAB] Applied " + d.Id);
                }
                else if (c == "stack" && parts.Length > 1 && parts.Length <= 13)
                {
                    // Accepts one to twelve ids, since parts.Length runs from 2 to 13. For "stack
                    // a b", parts are ["stack","a","b"] and a then b are activated in that order.
                    ModifierRegistry registry = ModifierRegistry.Create(modifierSettings);
                    ModifierManager next = new ModifierManager(registry, registry.Definitions.Select(x => x.Id), Capabilities);
                    next.ContextAllows = AllowsContext;
                    // Each id is activated on the new manager before RestoreEffects runs. An
                    // incompatible id aborts the whole stack and leaves the live modifiers and
                    // effects as they were.
                    foreach (string id in parts.Skip(1)) if (!next.Activate(id, Run.HoleIndex, PersistenceMode.StackForRun)) throw new ArgumentException("Incompatible lab stack: " + id);
                    RestoreEffects(); modifiers = next;
                    ApplyEffects(Run.RunId, gravityBaseline, modifiers.Values); StartHoleEffects(Run.HoleIndex); Publish();
                    Logger.LogInfo("[LAB] Applied stack " + string.Join(",", parts.Skip(1)));
                }
                else if (c == "clear") { RestoreEffects(); Publish(); }
                else if (c == "empty")
                {
                    // Empties every slot holding an item in every player's inventory by invoking
                    // the removeItem method by reflection with the slot index.
                    foreach (PlayerInfo p in Players())
                        for (int i = 0; i < p.Inventory.slots.Count; i++)
                            if (p.Inventory.slots[i].itemType != ItemType.None) removeItem.Invoke(p.Inventory, new object[] { i, false, false });
                }
                else if (c == "tick") { nextWorldTick = 0; TickWorldEffects(); }
                else if (c == "green_probe" || c == "dummy_green_probe")
                {
                    GolfHole hole = GolfHoleManager.MainHole;
                    // Passing true includes inactive children, so disabled colliders and renderers
                    // under the main hole are logged too.
                    foreach (Collider col in hole.GetComponentsInChildren<Collider>(true)) Logger.LogInfo("[GREEN] collider=" + col.name + " type=" + col.GetType().Name + " trigger=" + col.isTrigger + " bounds=" + col.bounds + " scale=" + col.transform.lossyScale);
                    foreach (Renderer renderer in hole.GetComponentsInChildren<Renderer>(true)) Logger.LogInfo("[GREEN] renderer=" + renderer.name + " bounds=" + renderer.bounds + " scale=" + renderer.transform.lossyScale);
                }
                else if (c == "dummy_dunk_drop" || c == "dummy_dunk_miss")
                {
                    if (dunkHole == null) throw new InvalidOperationException("Dunk rim not active");
                    // The local player's own ball is moved, so the dunk state fields must already
                    // be set by an active dunk rim.
                    GolfBall ball = GameManager.LocalPlayerInfo.AsGolfer.OwnBall;
                    ball.AsEntity.InformWillTeleport();
                    // A drop lands half a radius from the rim center and a miss lands five units
                    // outside the radius, both eight units up. With dunkRadius 4, drop is 2 units
                    // right of center and miss is 9 units right.
                    ball.Rigidbody.position = dunkCenter + Vector3.right * (c == "dummy_dunk_drop" ? dunkRadius * 0.5f : dunkRadius + 5) + Vector3.up * 8;
                    // The transform is set alongside the rigidbody so both agree at once. The
                    // teleport notifications bracket the move, and the downward velocity of 12
                    // makes the ball fall into or beside the rim.
                    ball.transform.position = ball.Rigidbody.position; ball.Rigidbody.linearVelocity = Vector3.down * 12; ball.AsEntity.InformTeleported();
                }
                else if (c == "dummy_dunk_expire") { modifiers.CompleteHole(EffectHole); ApplyEffects(EffectRunId, gravityBaseline, modifiers.Values); Publish(); }
                else if (c == "dummy_dunk_verify_clean")
                {
                    // Cleanup counts as done only when the dunk rim and its restore and previous
                    // collections are gone. Gravity must also be within 0.001 of the stored
                    // baseline and the ball-scale effect must be back to 1.
                    if (dunkHole != null || dunkRestore.Count != 0 || dunkPrevious.Count != 0 || Vector3.Distance(Physics.gravity, new Vector3(gravityBaseline.X, gravityBaseline.Y, gravityBaseline.Z)) > 0.001f || effects[Parameter.BallScale] != 1) throw new InvalidOperationException("Dunk cleanup incomplete");
                    GolfHole hole = GolfHoleManager.MainHole;
                    if (hole.GetComponent<Renderer>() == null || !hole.GetComponent<Renderer>().enabled || !hole.Collider.enabled) throw new InvalidOperationException("Native cup renderer not restored");
                    Logger.LogInfo("[DUNK] Verified rim cleanup, original cup, gravity and ball scale");
                }
                else if (c == "dummy_dunk_clear") { RestoreEffects(); Publish(); }
                else if (c == "dummy_dunk_status") Logger.LogInfo("[DUNK] active=" + (dunkHole != null) + " center=" + dunkCenter + " radius=" + dunkRadius + " restore=" + dunkRestore.Count);
                else if (c == "cup")
                {
                    // Places the first player's ball two units above the main hole with zero
                    // velocity, letting it drop into the cup.
                    GolfBall ball = Players().First().AsGolfer.OwnBall;
                    ball.AsEntity.InformWillTeleport(); ball.Rigidbody.position = GolfHoleManager.MainHole.transform.position + Vector3.up * 2;
                    ball.transform.position = ball.Rigidbody.position; ball.Rigidbody.linearVelocity = Vector3.zero; ball.AsEntity.InformTeleported();
                }
                else if (c == "swap_probe")
                {
                    PlayerGolfer golfer = Players().First().AsGolfer; GolfBall own = golfer.OwnBall;
                    Vector3 original = own.Rigidbody.position;
                    // The extra ball starts two units to the right, so after the rotation the two
                    // balls are expected to have traded positions within 0.01.
                    GolfBall extra = golfer.ServerSpawnBall(original + Vector3.right * 2, Quaternion.identity);
                    try
                    {
                        RotateBalls(new[] { own, extra });
                        if (Vector3.Distance(own.Rigidbody.position, original + Vector3.right * 2) > 0.01f || Vector3.Distance(extra.Rigidbody.position, original) > 0.01f) throw new InvalidOperationException("Native swap failed");
                        Logger.LogInfo("[LAB] Two native ball swap passed");
                    }
                    finally
                    {
                        // The finally block runs even when the swap check throws. It puts the
                        // original ball back, makes it the golfer's ball again and destroys the
                        // spawned one.
                        own.Rigidbody.position = original; own.transform.position = original; golfer.NetworkownBall = own;
                        NetworkServer.Destroy(extra.gameObject);
                    }
                }
                else if (c == "equip_pistol") { PlayerInventory inv = Players().First().Inventory; Grant(inv, ItemType.Pistol, true); inv.TrySelectItemSlot(0, false); }
                else if (c == "use_item") { bool used = Players().First().Inventory.TryUseItem(false, out bool ateInput); Logger.LogInfo("[LAB] Native item use=" + used + " ateInput=" + ateInput); }
                else if (c == "thunder") SpawnThunderProof(false);
                else if (c == "thunder_here") SpawnThunderProof(true);
                else if (c == "thunder_stop") StopThunderProof();
                else if (c == "thunder_status") Logger.LogInfo("[THUNDER] proof=" + (thunderProof != null) + " storms=" + UnityEngine.Object.FindObjectsByType<Thunderstorm>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Length + " strikes=" + UnityEngine.Object.FindObjectsByType<ThunderstormLightningStrike>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Length);
                else if (c == "explode") TryExplosion(Players().First().AsGolfer.OwnBall.transform.position + Vector3.up, null, false);
                else if (c == "spawn_blast_neighbor")
                {
                    PlayerGolfer golfer = Players().First().AsGolfer; GolfBall own = golfer.OwnBall;
                    // Any earlier neighbor is destroyed before a new one is spawned one unit to
                    // the right. The field keeps the neighbor for a later source_blast_probe
                    // request, and the golfer's own ball is reassigned afterward.
                    if (labBlastNeighbor != null) NetworkServer.Destroy(labBlastNeighbor.gameObject);
                    labBlastNeighbor = golfer.ServerSpawnBall(own.Rigidbody.position + Vector3.right, Quaternion.identity);
                    golfer.NetworkownBall = own;
                }
                else if (c == "source_blast_probe")
                {
                    PlayerGolfer golfer = Players().First().AsGolfer; GolfBall own = golfer.OwnBall; Rigidbody rb = own.Rigidbody; Vector3 pos = rb.position, velocity = rb.linearVelocity, angular = rb.angularVelocity;
                    GolfBall neighbor = labBlastNeighbor;
                    if (neighbor == null) throw new InvalidOperationException("Run spawn_blast_neighbor first, then let native initialization finish");
                    int sourceHits = 0; float neighborImpulse = 0;
                    // Source hits are only counted. The neighbor handler adds up the magnitude of
                    // the vector passed in the sixth position for each item-hit physics event.
                    System.Action<PlayerInventory, ItemType, ItemUseId, Vector3, float, Vector3, bool, bool, ProtectiveState> sourceHandler = (a, b, u, d, e, f, g, h, i) => sourceHits++;
                    System.Action<PlayerInventory, ItemType, ItemUseId, Vector3, float, Vector3, bool, bool, ProtectiveState> neighborHandler = (a, b, u, d, e, f, g, h, i) => neighborImpulse += f.magnitude;
                    own.AsEntity.AsHittable.WillApplyItemHitPhysics += sourceHandler;
                    neighbor.AsEntity.AsHittable.WillApplyItemHitPhysics += neighborHandler;
                    try
                    {
                        neighbor.Rigidbody.position = pos + Vector3.right;
                        neighbor.transform.position = neighbor.Rigidbody.position;
                        neighbor.Rigidbody.linearVelocity = Vector3.right * 5;
                        // Both balls are given velocity and UpdateIsStationary is invoked by
                        // reflection. Physics.SyncTransforms pushes the moved transforms into the
                        // physics scene before the blast queries it.
                        rb.linearVelocity = new Vector3(1, 2, 3);
                        MethodInfo stationary = AccessTools.DeclaredMethod(typeof(GolfBall), "UpdateIsStationary");
                        stationary.Invoke(own, null); stationary.Invoke(neighbor, null);
                        Physics.SyncTransforms();
                        int count = explosionsThisHole; TryExplosion(pos, own.AsEntity.AsHittable, false);
                        // The probe passes only if exactly one explosion was counted, the source
                        // ball received no hit and the neighbor received at least 0.01 of summed
                        // impulse.
                        if (explosionsThisHole != count + 1 || sourceHits != 0 || neighborImpulse < 0.01f) throw new InvalidOperationException("Blast probe: count=" + (explosionsThisHole - count) + " sourceHits=" + sourceHits + " neighborImpulse=" + neighborImpulse);
                        // After TryExplosion returns, the explosion source field must be null and
                        // the creating flag false.
                        if (explosionSource != null || creatingExplosion) throw new InvalidOperationException("Blast scope leaked");
                        Logger.LogInfo("[LAB] Source blast probe passed: sourceHits=0; neighborImpulse=" + neighborImpulse);
                    }
                    finally
                    {
                        // The handlers are detached and the source's velocities restored even on
                        // failure. The neighbor is destroyed, so spawn_blast_neighbor must run
                        // again before another probe.
                        own.AsEntity.AsHittable.WillApplyItemHitPhysics -= sourceHandler;
                        neighbor.AsEntity.AsHittable.WillApplyItemHitPhysics -= neighborHandler;
                        rb.linearVelocity = velocity; rb.angularVelocity = angular; golfer.NetworkownBall = own;
                        NetworkServer.Destroy(neighbor.gameObject);
                    }
                }
                else if (c == "drop_ball") { GolfBall ball = Players().First().AsGolfer.OwnBall; ball.AsEntity.InformWillTeleport(); ball.Rigidbody.position += Vector3.up * 8f; ball.transform.position = ball.Rigidbody.position; ball.Rigidbody.linearVelocity = Vector3.down * 20f; ball.Rigidbody.angularVelocity = Vector3.zero; ball.AsEntity.InformTeleported(); }
                else if (c == "dummy_spawn") SpawnDummy();
                else if (c == "dummy_reset") ResetDummy();
                else if (c == "dummy_remove") RemoveDummy();
                else if (c == "dummy_verify")
                {
                    // The dummy must be owned but not the local player and must have non-kinematic
                    // physics. It must be visible, and the host's local connection must still map
                    // to the local player's identity.
                    if (dummy == null || dummy.isLocalPlayer || !dummy.isOwned || dummy.AsEntity.Rigidbody.isKinematic || !dummy.Movement.IsVisible || NetworkServer.localConnection.identity != GameManager.LocalPlayerInfo.netIdentity) throw new InvalidOperationException("Dummy ownership/physics/host identity invariant failed");
                    // Reads the course manager's private matchParticipants set by reflection and
                    // fails if it contains the dummy's golfer.
                    if (((HashSet<PlayerGolfer>)AccessTools.Field(typeof(CourseManager), "matchParticipants").GetValue(CourseManager.Instance)).Contains(dummy.AsGolfer)) throw new InvalidOperationException("Dummy counted as a course participant");
                    Logger.LogInfo("[DUMMY] Verified native simulation and host identity isolation");
                }
                else if (c == "dummy_verify_removed")
                {
                    // Removal is verified only when the dummy field is null, dummyUnbind is empty
                    // and no PlayerInfo in the scene passes IsDummy.
                    if (dummy != null || dummyUnbind.Count != 0 || UnityEngine.Object.FindObjectsByType<PlayerInfo>(FindObjectsSortMode.None).Any(IsDummy)) throw new InvalidOperationException("Dummy cleanup incomplete");
                    Logger.LogInfo("[DUMMY] Verified removal and handler cleanup");
                }
                else if (c == "dummy_eliminate")
                {
                    if (dummy == null) throw new InvalidOperationException("Spawn dummy first");
                    dummy.AsGolfer.ServerEliminate(EliminationReason.McDog);
                }
                else if (c == "dummy_finish_hole")
                {
                    if (InDrivingRange) throw new InvalidOperationException("Requires a course");
                    // Invokes the local golfer's CmdFinishHole by reflection. The driving range is
                    // rejected, since the command needs a course.
                    AccessTools.Method(typeof(PlayerGolfer), "CmdFinishHole").Invoke(GameManager.LocalPlayerInfo.AsGolfer, null);
                }
                else if (c == "dummy_stack")
                {
                    // Testing-menu rules apply here as well. On success, range testing begins
                    // before the remaining words are applied as a stack.
                    if (!CanUseTestingMenu(out reason)) throw new InvalidOperationException(reason);
                    BeginRangeTesting(); ApplyTestingStack(parts.Skip(1));
                }
                else if (c == "dummy_probe")
                {
                    Logger.LogInfo("[DUMMY] probe=" + (dummy == null ? "absent" : "position=" + dummy.transform.position + " velocity=" + dummy.AsEntity.Rigidbody.linearVelocity + " knockout=" + dummy.Movement.KnockoutState + " visible=" + dummy.Movement.IsVisible + " local=" + dummy.isLocalPlayer + " owned=" + dummy.isOwned));
                }
                else if (c == "dummy_hit")
                {
                    if (dummy == null) throw new InvalidOperationException("Spawn dummy first");
                    // Calls the hittable's internal item-hit method by reflection as a pistol hit
                    // from the local player's inventory. The direction is the normalized sum of up
                    // and forward, and the time is the current NetworkTime.
                    AccessTools.DeclaredMethod(typeof(Hittable), "HitWithItemInternal").Invoke(dummy.AsHittable, new object[] { ItemType.Pistol, ItemUseId.Invalid, Vector3.zero, (Vector3.up + Vector3.forward).normalized, Vector3.zero, 0f, GameManager.LocalPlayerInfo.Inventory, false, false, false, NetworkTime.time });
                }
                else if (c == "skin_probe") ProbeLateBallSkin();
                else if (c == "player_hit_probe") ProbePlayerImpact();
                else if (c == "eliminate") Players().First().AsGolfer.ServerEliminate(EliminationReason.McDog);
                else if (c != "probe") throw new ArgumentException("Unknown lab command");
                // ProbeLab runs after every successful command, before OK is written. An exception
                // it throws turns the result into ERROR even though the command already took
                // effect.
                ProbeLab();
                // The result file is overwritten on each request, so it holds only the latest
                // outcome.
                File.WriteAllText(Path.Combine(Paths.ConfigPath, "RogueGolf.lab.result.txt"), "OK " + request);
            }
            catch (Exception e) { Logger.LogWarning("[LAB] Rejected " + e.Message); File.WriteAllText(Path.Combine(Paths.ConfigPath, "RogueGolf.lab.result.txt"), "ERROR " + e.Message); }
        }
    }
}
