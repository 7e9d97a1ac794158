/*
 * Runs three host-side game tweaks and a hook teardown. A training golfer is a clone of the player
 * prefab, spawned for the host and wired to its own movement hit handlers. Dunk golf turns the
 * green into a wide pit: it cuts terrain holes, hides the cup and builds a rim, then scores balls
 * and golfers that fall through. Explosive collisions queue player impacts from hook callbacks and
 * spend them on the next impact tick, unless a rearm entry blocks the target. The Tick methods
 * tear their own state down when their conditions fail, and each setup records undo actions
 * (dummyUnbind, dunkRestore) that the matching remove or stop method replays.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Mirror;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RogueGolf.Core;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RogueGolf.Plugin
{
    public sealed partial class RogueGolfPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Requires the testing context, installed dummy hooks and exactly one server connection. A
        /// second call resets the existing dummy instead of spawning another. Any failure after the
        /// clone exists runs RemoveDummy, destroys the clone and rethrows, so no half-wired golfer
        /// survives.
        /// </summary>
        void SpawnDummy()
        {
            if (!dummyHooksInstalled || !CanUseTestingMenu(out _)) throw new InvalidOperationException("Dummy requires the private host testing context.");
            if (Mirror.NetworkServer.connections.Count != 1) throw new InvalidOperationException("Training golfer currently requires a solo host session.");
            if (dummy) { ResetDummy(); return; }
            var host = GameManager.LocalPlayerInfo;
            if (!host || Mirror.NetworkServer.localConnection == null) throw new InvalidOperationException("A local host golfer is required.");
            // Spawn point is five units ahead of the host and one unit up; ResetDummy later moves
            // it onto probed ground.
            var position = host.transform.position + host.transform.forward * 5f + Vector3.up;
            var clone = UnityEngine.Object.Instantiate(((NetworkManager)BNetworkManager.singleton).playerPrefab, position, host.transform.rotation);
            try
            {
                dummy = clone.GetComponent<PlayerInfo>();
                // The fixed guid is set through both setters before Spawn, so the identity carries
                // it from the moment it is spawned.
                dummy.PlayerId.ServerSetGuid(DummyGuid);
                dummy.PlayerId.Networkguid = DummyGuid;
                // Spawning with the host's local connection gives ownership of the clone to the
                // host.
                Mirror.NetworkServer.Spawn(clone, Mirror.NetworkServer.localConnection);
                // Copies only readable and writable Network properties ending in CosmeticKey, plus
                // NetworkskinColorIndex, so the clone looks like the host.
                foreach (var p in typeof(PlayerCosmetics).GetProperties().Where(p => p.CanRead && p.CanWrite && p.Name.StartsWith("Network") && (p.Name.EndsWith("CosmeticKey") || p.Name == "NetworkskinColorIndex"))) p.SetValue(dummy.Cosmetics, p.GetValue(host.Cosmetics));
                // The scene handle is stored so TickDummy can drop the dummy once the active scene
                // changes.
                dummyScene = (int)SceneManager.GetActiveScene().handle;
                var movement = dummy.Movement; var hittable = dummy.AsHittable;
                // Each pair names a Hittable event and the PlayerMovement method that handles it;
                // the names are used exactly as written.
                foreach (var link in new[] { ("WillApplyGolfSwingHitPhysics", "OnLocalPlayerWillApplyGolfSwingHitPhysics"), ("WillApplySwingProjectileHitPhysics", "OnLocalPlayerWillApplySwingProjectileHitPhysics"), ("WillApplyDiveHitPhysics", "OnLocalPlayerWillApplyDiveHitPhysics"), ("WillApplyItemHitPhysics", "OnLocalPlayerWillApplyItemHitPhysics"), ("WillApplyRocketLauncherBackBlastHitPhysics", "OnLocalPlayerWillApplyRocketLauncherBackBlastHitPhysics"), ("WillApplyRocketDriverSwingPostHitSpinHitPhysics", "OnLocalPlayerWillWillApplyRocketDriverSwingPostHitSpinHitPhysics"), ("WillApplyReturnedBallHitPhysics", "OnLocalPlayerWillApplyReturnedBallHitPhysics"), ("WillApplyJumpPadPhysics", "OnLocalPlayerWillApplyJumpPadPhysics"), ("FrozenStateChanged", "OnLocalPlayerFrozenStateChanged") })
                {
                    var ev = typeof(Hittable).GetEvent(link.Item1);
                    // The delegate is bound to this dummy's movement instance. If an event or
                    // method cannot be found, a null reflection result throws here and the catch
                    // path cleans up.
                    var handler = Delegate.CreateDelegate(ev.EventHandlerType, movement, AccessTools.DeclaredMethod(typeof(PlayerMovement), link.Item2));
                    ev.AddEventHandler(hittable, handler);
                    // Every binding gets its own undo so RemoveDummy can detach it later. The null
                    // check covers a hittable that has already been destroyed.
                    dummyUnbind.Add(() => { if (hittable != null) ev.RemoveEventHandler(hittable, handler); });
                }
                // The reset places the dummy on clear ground. If no ground is found it throws, and
                // the dummy is discarded.
                ResetDummy();
                Logger.LogInfo("[DUMMY] Spawned native golfer netId=" + dummy.netId + " hostIdentity=" + Mirror.NetworkServer.localConnection.identity.netId);
            }
            catch { RemoveDummy(); if (clone) UnityEngine.Object.Destroy(clone); throw; }
        }

        /// <summary>
        /// Returns the dummy to a neutral, standing state next to the host. Private PlayerMovement
        /// members are reached by reflection, so a missing member makes this throw. TickDummy
        /// catches that throw and removes the dummy.
        /// </summary>
        void ResetDummy()
        {
            if (!dummy) return;
            var host = GameManager.LocalPlayerInfo;
            if (!host) throw new InvalidOperationException("Host golfer unavailable.");
            var position = FindDummyGround(host);
            var movement = dummy.Movement; var body = dummy.AsEntity.Rigidbody;
            dummy.AsHittable.NetworkfrozenState = FrozenState.NotFrozen;
            movement.StopAllCoroutines();
            AccessTools.DeclaredMethod(typeof(PlayerMovement), "CancelKnockoutImmunity").Invoke(movement, null);
            AccessTools.DeclaredMethod(typeof(PlayerMovement), "SetDivingState").Invoke(movement, new object[] { DivingState.NotDiving });
            // Physics is re-enabled with gravity off and only yaw free, so the golfer stays
            // upright.
            body.isKinematic = false; body.useGravity = false; body.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
            AccessTools.DeclaredMethod(typeof(PlayerMovement), "SetKnockOutState").Invoke(movement, new object[] { KnockoutState.NotKnockedOut });
            // Body and transform are both set, so the rigidbody and the transform agree
            // immediately.
            movement.NetworkisVisible = true; body.position = position; body.rotation = host.transform.rotation;
            dummy.transform.SetPositionAndRotation(position, body.rotation);
            body.linearVelocity = Vector3.zero; body.angularVelocity = Vector3.zero;
            movement.NetworksyncedVelocity = Vector3.zero; movement.NetworkstatusEffects = StatusEffect.None;
            // Clears leftover movement input and records the new spot as the movement's initial
            // position.
            AccessTools.Field(typeof(PlayerMovement), "moveVector2d").SetValue(movement, Vector2.zero);
            AccessTools.Field(typeof(PlayerMovement), "initialPosition").SetValue(movement, position);
            movement.UpdateEnabledColliders();
            dummy.AsGolfer.NetworkisInitialized = true;
            // Clears the flag so TickDummy does not reset again on the next tick.
            dummyNeedsReset = false;
            Logger.LogInfo("[DUMMY] Reset position=" + position);
        }

        /// <summary>
        /// Makes 16 probes around the host, relative to its facing. Probes 0 to 7 sit 5 units out
        /// and probes 8 to 15 sit 8 units out, each at (i mod 8) times 45 degrees; for example, i =
        /// 10 gives 90 degrees at 8 units. The first probe that passes both checks wins.
        /// </summary>
        Vector3 FindDummyGround(PlayerInfo host)
        {
            for (var i = 0; i < 16; i++)
            {
                var axis = Quaternion.AngleAxis(i % 8 * 45f, Vector3.up) * host.transform.forward;
                // The ray starts 5 units up and travels 12 down, so it finds ground from 5 above
                // to 7 below the host. Hits with normal.y under 0.7 (steeper than about 45
                // degrees) are rejected.
                if (!Physics.Raycast(host.transform.position + axis * (i < 8 ? 5 : 8) + Vector3.up * 5, Vector3.down, out var hit, 12, GameManager.LayerSettings.PlayerGroundableMask, QueryTriggerInteraction.Ignore) || hit.normal.y < .7f) continue;
                var p = hit.point + Vector3.up * .15f;
                // The capsule spans 0.65 to 1.65 units above the hit, with radius 0.35, on all
                // layers. The dummy's own colliders are ignored, so only other geometry blocks the
                // spot.
                if (!Physics.OverlapCapsule(p + Vector3.up * .5f, p + Vector3.up * 1.5f, .35f, ~0, QueryTriggerInteraction.Ignore).Any(c => !c.transform.IsChildOf(dummy.transform))) return p;
            }
            throw new InvalidOperationException("No clear ground nearby. Move to open ground and try again.");
        }

        /// <summary>
        /// Detaches the event bindings first, then clears the field before destroying the object.
        /// Called with no dummy, it only empties the unbind list. Under an active server the object
        /// is destroyed through the network so clients lose it too.
        /// </summary>
        void RemoveDummy()
        {
            foreach (var undo in dummyUnbind) undo();
            dummyUnbind.Clear();
            var old = dummy;
            dummy = null; dummyNeedsReset = false;
            if (old)
            {
                if (Mirror.NetworkServer.active) Mirror.NetworkServer.Destroy(old.gameObject);
                else UnityEngine.Object.Destroy(old.gameObject);
                Logger.LogInfo("[DUMMY] Removed");
            }
        }

        void TickDummy()
        {
            // A dummy destroyed elsewhere leaves bindings behind; they are undone here.
            if (!dummy) { if (dummyUnbind.Count != 0) RemoveDummy(); return; }
            // The dummy is removed if any condition fails: solo active server, host present, mode
            // enabled, same scene, cheats on and the bridge able to start. The last condition
            // keeps it only while the run plays a hole, or in the driving range with no run
            // active.
            if (!Mirror.NetworkServer.active || Mirror.NetworkServer.connections.Count != 1 || !GameManager.LocalPlayerInfo || !enabledMode.Value || (SceneHandle)dummyScene != SceneManager.GetActiveScene().handle || !MatchSetupRules.IsCheatsEnabled() || bridge == null || !bridge.CanStart(out _) || ((!InDrivingRange || Run.Active) && Run.State != RunState.PlayingHole)) { RemoveDummy(); return; }
            // A reset happens when one is flagged or when the dummy has fallen more than 60 units
            // below the host.
            if (dummyNeedsReset || dummy.transform.position.y < GameManager.LocalPlayerInfo.transform.position.y - 60f)
            {
                try { ResetDummy(); }
                catch (Exception exception) { Logger.LogWarning("[DUMMY] Reset failed: " + exception.Message); RemoveDummy(); }
            }
        }

        /// <summary>
        /// The green-bounds field is checked up front, so a missing field fails when the channel is
        /// configured rather than during play. The two static methods below are the targets of
        /// these hooks.
        /// </summary>
        void ConfigureDunkGolf()
        {
            Channel(EffectChannel.HoleGeometry, () =>
            {
                if (AccessTools.Field(typeof(BoundsManager), "greenBounds") == null) throw new MissingFieldException("BoundsManager.greenBounds");
                NativeHook(typeof(GolfHoleTrigger), "OnTriggerEnter", "AllowRegularCup", null, null);
                NativeHook(typeof(GolfBall), "OnTeleported", "DunkBallTeleported", null, null);
            });
        }
        /// <summary>
        /// Forgets a teleported ball's last offset, so the jump is not read as a crossing of the
        /// opening.
        /// </summary>
        static void DunkBallTeleported(GolfBall __instance) => Instance?.dunkPrevious.Remove(__instance);
        /// <summary>
        /// Returns false only when a dunk hole exists and the trigger belongs to it. With no plugin
        /// instance or no dunk hole it returns true.
        /// </summary>
        static bool AllowRegularCup(GolfHoleTrigger __instance) => Instance == null || Instance.dunkHole == null || __instance.GetComponentInParent<GolfHole>() != Instance.dunkHole;

        void TickDunkGolf()
        {
            // The server follows EffectsPlaying; clients follow the viewed run state. Leaving the
            // mode clears the failure latch, so a later hole can try to build again.
            if (!(Mirror.NetworkServer.active ? EffectsPlaying : View?.State == RunState.PlayingHole) || !HasRule(Mechanic.DunkGolf)) { StopDunkGolf(); dunkFailed = false; return; }
            if (dunkFailed) return;
            try
            {
                // The goal is built on clients as well, since terrain holes and the rim are local.
                // Only the server scores.
                if (!dunkHole) { var hole = GolfHoleManager.MainHole; if (!hole) return; BuildDunkGoal(hole); }
                if (!Mirror.NetworkServer.active) return;
                foreach (var ball in UnityEngine.Object.FindObjectsByType<GolfBall>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
                {
                    // Skips balls with no owner, balls whose owner is already resolved and
                    // kinematic balls.
                    if (!ball.Owner || ball.Owner.IsMatchResolved || ball.Rigidbody.isKinematic) continue;
                    var offset = ball.Rigidbody.position - dunkCenter;
                    // Crossed compares last tick's offset with this tick's offset against the
                    // opening and the ball radius. A ball has no previous offset on its first
                    // tick, so it cannot score then.
                    if (dunkPrevious.TryGetValue(ball, out var previous) && DunkGoal.Crossed(previous.x, previous.y, previous.z, offset.x, offset.y, offset.z, dunkRadius, ball.Collider.radius))
                    {
                        dunkPrevious.Remove(ball); Logger.LogInfo("[DUNK] Scored golfer=" + ball.Owner.PlayerInfo.netId + " radius=" + dunkRadius);
                        // At most one score per tick. Returning here also skips the stale-key
                        // cleanup for this tick.
                        dunkHole.ServerInformFellIn(ball.AsEntity); return;
                    }
                    dunkPrevious[ball] = offset;
                }
                foreach (var player in Players())
                {
                    var golfer = player.AsGolfer; var offset = golfer.transform.position - dunkCenter;
                    // A visible golfer scores when more than 1.5 units below the cup and inside
                    // the opening minus 0.5. With an opening of 11.5, a horizontal distance of
                    // 10.9 scores and 11.0 does not.
                    if (golfer.IsMatchResolved || !player.Movement.IsVisible || offset.y >= -1.5f || new Vector2(offset.x, offset.z).magnitude >= dunkRadius - .5f) continue;
                    dunkHole.ServerInformFellIn(player.AsEntity); return;
                }
                // Removes keys for destroyed balls, which compare as null.
                foreach (var stale in dunkPrevious.Keys.Where(b => !b).ToArray()) dunkPrevious.Remove(stale);
            }
            catch (Exception exception)
            {
                // The latch stops rebuild attempts until the mode turns off. On the server, the
                // effects are re-applied and published only when suspending the modifier reports
                // true.
                StopDunkGolf(); dunkFailed = true; Logger.LogError("[DUNK] Disabled after geometry failure: " + exception);
                if (Mirror.NetworkServer.active && modifiers?.Suspend("dunk_golf", true) == true) { ApplyEffects(EffectRunId, gravityBaseline, modifiers.Values); Publish(); }
            }
        }

        /// <summary>
        /// Green radius comes from the first green spline contour that contains the cup. Each
        /// contour is sampled at 128 points, and a point-in-polygon test runs in the XZ plane. If
        /// no contour contains the cup, the radius stays 0 and the range check throws. dunkHole is
        /// set before the terrain work, so a later throw still lets StopDunkGolf undo what was
        /// recorded.
        /// </summary>
        void BuildDunkGoal(GolfHole hole)
        {
            var spline = (UnityEngine.Splines.SplineContainer)AccessTools.Field(typeof(BoundsManager), "greenBounds").GetValue(SingletonBehaviour<BoundsManager>.Instance);
            if (!spline) throw new InvalidOperationException("No native green splines");
            dunkCenter = hole.transform.position; var greenRadius = 0f;
            foreach (var contour in spline.Splines)
            {
                var points = new Vector3[128];
                for (var i = 0; i < points.Length; i++) points[i] = spline.transform.TransformPoint(UnityEngine.Splines.SplineUtility.EvaluatePosition(contour, i / (float)points.Length));
                // Even-odd ray casting: each polygon edge that straddles the cup's z and lies to
                // the right of the cup flips inside.
                bool inside = false; for (int i = 0, j = points.Length - 1; i < points.Length; j = i++) if ((points[i].z > dunkCenter.z) != points[j].z > dunkCenter.z && dunkCenter.x < (points[j].x - points[i].x) * (dunkCenter.z - points[i].z) / (points[j].z - points[i].z) + points[i].x) inside = !inside;
                if (!inside) continue;
                greenRadius = points.Max(p => new Vector2(p.x - dunkCenter.x, p.z - dunkCenter.z).magnitude); break;
            }
            if (greenRadius < 2 || greenRadius > 80) throw new InvalidOperationException("Unsupported green radius " + greenRadius);
            // The opening extends 1.5 past the green; for example, a green radius of 10 gives
            // 11.5.
            dunkRadius = greenRadius + 1.5f; dunkHole = hole;
            var terrainCount = 0;
            foreach (var terrain in Terrain.activeTerrains)
            {
                var data = terrain.terrainData; var origin = terrain.transform.position;
                var res = data.holesResolution; if (res <= 0) continue;
                // Converts the opening's bounding square into hole-map cells, clamped to the map.
                // Example: origin 0, size 1000, res 1024, centre 500, opening 11.5 gives x0 = 500
                // and x1 = 524.
                var x0 = Mathf.Clamp(Mathf.FloorToInt((dunkCenter.x - dunkRadius - origin.x) / data.size.x * res), 0, res - 1);
                var z0 = Mathf.Clamp(Mathf.FloorToInt((dunkCenter.z - dunkRadius - origin.z) / data.size.z * res), 0, res - 1);
                var x1 = Mathf.Clamp(Mathf.CeilToInt((dunkCenter.x + dunkRadius - origin.x) / data.size.x * res), 0, res);
                var z1 = Mathf.Clamp(Mathf.CeilToInt((dunkCenter.z + dunkRadius - origin.z) / data.size.z * res), 0, res);
                if (x1 <= x0 || z1 <= z0) continue;
                var original = data.GetHoles(x0, z0, x1 - x0, z1 - z0);
                // The margin is about half a cell diagonal, so every cell the circle touches is
                // cut. GetHoles returns rows by z, then columns by x.
                var modified = (bool[,])original.Clone(); var changed = false; var margin = Math.Max(data.size.x, data.size.z) / res * .71f;
                for (int hz = 0; hz < modified.GetLength(0); hz++) for (int hx = 0; hx < modified.GetLength(1); hx++)
                {
                    var dx = origin.x + (x0 + hx + .5f) / res * data.size.x - dunkCenter.x; var dz = origin.z + (z0 + hz + .5f) / res * data.size.z - dunkCenter.z;
                    if (dx * dx + dz * dz > (dunkRadius + margin) * (dunkRadius + margin)) continue;
                    // In Unity's hole map, false marks a hole, so these cells lose their surface.
                    modified[hz, hx] = false; changed = true;
                }
                if (!changed) continue;
                // The untouched copy is queued for restore before the patch is written.
                dunkRestore.Add(() => data.SetHoles(x0, z0, original));
                data.SetHoles(x0, z0, modified);
                terrainCount++;
            }
            // Without a cut terrain, nothing could fall in, so the build fails.
            if (terrainCount == 0) throw new InvalidOperationException("Green does not have a supported terrain surface");
            // Colliders are disabled when they are triggers or named like a cup or hole; renderers
            // are matched by name only. Each one queues its own re-enable.
            foreach (var cup in hole.GetComponentsInChildren<Collider>().Where(c => c.isTrigger || c.name.IndexOf("cup", StringComparison.OrdinalIgnoreCase) >= 0 || c.name.IndexOf("hole", StringComparison.OrdinalIgnoreCase) >= 0))
            { cup.enabled = false; dunkRestore.Add(() => { if (cup) cup.enabled = true; }); }
            foreach (var renderer in hole.GetComponentsInChildren<Renderer>().Where(r => r.name.IndexOf("cup", StringComparison.OrdinalIgnoreCase) >= 0 || r.name.IndexOf("hole", StringComparison.OrdinalIgnoreCase) >= 0))
            { renderer.enabled = false; dunkRestore.Add(() => { if (renderer) renderer.enabled = true; }); }
            CreateDunkRim();
            Logger.LogInfo("[DUNK] Built center=" + dunkCenter + " greenRadius=" + greenRadius + " opening=" + dunkRadius + " terrains=" + terrainCount);
        }

        /// <summary>
        /// Builds 97 rings of three vertices: an outer lip at opening plus 0.35, an inner lip at
        /// the opening (both 0.12 up) and a wall bottom 6 units down. The last ring repeats the
        /// first to close the seam and adds no triangles, giving 291 vertices and 384 triangles.
        /// </summary>
        void CreateDunkRim()
        {
            dunkVisual = new GameObject("RogueGolf Dunk Golf rim"); dunkVisual.transform.position = dunkCenter;
            var vertices = new List<Vector3>(); var triangles = new List<int>(); var colors = new List<Color>(); var clearance = .35f;
            for (var step = 0; step <= 96; step++)
            {
                var angle = step * 2 * Mathf.PI / 96; var outwardAxis = new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle));
                foreach (var point in new[] { outwardAxis * (dunkRadius + clearance) + Vector3.up * .12f, outwardAxis * dunkRadius + Vector3.up * .12f, outwardAxis * dunkRadius - Vector3.up * 6 }) vertices.Add(point);
                colors.Add(new Color(1, .48f, .08f)); colors.Add(new Color(1, .48f, .08f)); colors.Add(new Color(.05f, .04f, .025f));
                if (step == 96) continue;
                var index = step * 3;
                // The first two triangles form the top lip between the outer and inner edges; the
                // last two form the inner wall down to the bottom ring.
                triangles.AddRange(new[] { index + 0, index + 1, index + 4, index + 0, index + 4, index + 3, index + 1, index + 5, index + 2, index + 1, index + 4, index + 5 });
            }
            dunkMesh = new Mesh { name = "RogueGolf original hoop mesh" }; dunkMesh.SetVertices(vertices); dunkMesh.SetTriangles(triangles, 0); dunkMesh.SetColors(colors); dunkMesh.RecalculateNormals();
            dunkVisual.AddComponent<MeshFilter>().sharedMesh = dunkMesh;
            var shader = Shader.Find("Sprites/Default") ?? throw new InvalidOperationException("Rim material unavailable");
            dunkMaterial = new Material(shader); dunkVisual.AddComponent<MeshRenderer>().sharedMaterial = dunkMaterial;
            // The same mesh is used as a collider, so balls and golfers can hit the rim.
            dunkVisual.AddComponent<MeshCollider>().sharedMesh = dunkMesh;
        }

        void StopDunkGolf()
        {
            // Undo actions run newest first, each guarded separately, so one failure does not stop
            // the rest and overlapping terrain patches return to their first saved state.
            for (var i = dunkRestore.Count - 1; i >= 0; i--) { try { dunkRestore[i](); } catch (Exception exception) { Logger.LogWarning("[DUNK] Restoration failed: " + exception.Message); } }
            dunkRestore.Clear(); dunkPrevious.Clear(); dunkHole = null;
            // The mesh and material were created separately from the object, so each is destroyed
            // explicitly.
            if (dunkVisual) Destroy(dunkVisual); if (dunkMesh) Destroy(dunkMesh); if (dunkMaterial) Destroy(dunkMaterial);
            dunkVisual = null; dunkMesh = null; dunkMaterial = null;
        }

        void ResetImpactTracking()
        {
            impactRearming.Clear();
            pendingPlayerImpacts.Clear();
        }
        bool ImpactBlocked(Hittable target) => impactRearming.TryGetValue(target, out var rearm) && rearm.Blocked;
        /// <summary>
        /// Only players and golf balls get a rearm entry. Suppression also discards any impact
        /// already queued for that target.
        /// </summary>
        void SuppressImpact(Hittable target)
        {
            if (target == null || !target.AsEntity.IsPlayer && !target.AsEntity.IsGolfBall) return;
            if (!impactRearming.TryGetValue(target, out var rearm)) impactRearming[target] = rearm = new ImpactRearm();
            rearm.Suppress();
            pendingPlayerImpacts.Remove(target);
        }
        static void PlayerItemImpact(Hittable __instance, ItemType itemType, PlayerInventory itemUser, bool canHitWithNoUser)
        {
            if (!__instance.AsEntity.IsPlayer) return;
            // Only offensive items count, and only when used by someone or allowed to hit with no
            // user; hitting yourself is ignored.
            if (Offensive(itemType) && (itemUser != null | canHitWithNoUser))
            {
                if (itemUser == null || itemUser.PlayerInfo != __instance.AsEntity.PlayerInfo) Instance?.QueuePlayerImpact(__instance);
            }
        }
        static void PlayerClubImpact(Hittable __instance, float power, PlayerGolfer hitter)
        {
            if (__instance.AsEntity.IsPlayer && power > 0 && hitter != null && hitter.PlayerInfo != __instance.AsEntity.PlayerInfo) Instance?.QueuePlayerImpact(__instance);
        }
        static void PlayerProjectileImpact(Hittable __instance, Hittable hitter, float normalizedHitSpeed, PlayerGolfer responsiblePlayer)
        {
            var self = Instance;
            // A blocked hitter cannot cause an impact. For a golf ball, the ball's owner counts as
            // responsible instead of the passed player.
            if (self == null || !__instance.AsEntity.IsPlayer || hitter == null || normalizedHitSpeed <= 0 || self.ImpactBlocked(hitter)) return;
            var responsible = hitter.AsEntity.IsGolfBall ? hitter.GetComponent<GolfBall>().Owner : responsiblePlayer;
            if (responsible != null && responsible.PlayerInfo != __instance.AsEntity.PlayerInfo) self.QueuePlayerImpact(__instance);
        }
        static void PlayerVehicleImpact(PlayerMovement knockedOutPlayer, KnockoutType knockoutType)
        {
            // Only vehicle, minecart and air cargo truck knockouts count.
            if (knockoutType == KnockoutType.Vehicle || knockoutType == KnockoutType.Minecart || knockoutType == KnockoutType.AirCargoTruck) Instance?.QueuePlayerImpact(knockedOutPlayer.PlayerInfo.AsHittable);
        }
        void QueuePlayerImpact(Hittable target)
        {
            // Queues only on the server, while effects play with explosive collisions on and
            // nuclear golf off. Nothing queues while an explosion is being created or once 64
            // impacts are pending.
            if (!Mirror.NetworkServer.active || !EffectsPlaying || creatingExplosion || HasRule(Mechanic.NuclearGolf) || !HasRule(Mechanic.ExplosiveCollisions) || target == null || !target.AsEntity.IsPlayer || ImpactBlocked(target) || pendingPlayerImpacts.Count >= 64) return;
            pendingPlayerImpacts.Add(target);
        }
        void TickImpactTracking()
        {
            if (!HasRule(Mechanic.ExplosiveCollisions)) { ResetImpactTracking(); return; }
            var now = NetworkTime.time;
            // Iterates a copy because entries are removed in the loop. An entry is dropped as soon
            // as it stops blocking, so the map holds only blocked targets.
            foreach (var item in impactRearming.ToArray())
            {
                var target = item.Key; if (target == null) { impactRearming.Remove(target); continue; }
                var entity = target.AsEntity;
                var grounded = entity.IsPlayer ? entity.PlayerInfo.Movement.IsGrounded : entity.IsGolfBall && entity.GetComponent<GolfBall>().IsGrounded;
                item.Value.Observe(now, grounded, entity.GetNetworkedVelocity().magnitude);
                if (!item.Value.Blocked) impactRearming.Remove(target);
            }
            // The queue is cleared before the explosions run, so impacts queued during them wait
            // for the next tick.
            var batch = pendingPlayerImpacts.ToArray(); pendingPlayerImpacts.Clear();
            foreach (var target in batch) if (target != null && !ImpactBlocked(target)) TryExplosion(target.transform.position, target, true);
        }
        /// <summary>
        /// Removes only this plugin's two patch methods from their targets and clears the targets,
        /// so a repeated call does nothing.
        /// </summary>
        void RemoveFormula1Hooks()
        {
            formula1Available = false;
            if (formulaGravityTarget != null) harmony.Unpatch(formulaGravityTarget, AccessTools.Method(typeof(RogueGolfPlugin), "CartGravityInstructions"));
            if (formulaSpeedTarget != null) harmony.Unpatch(formulaSpeedTarget, AccessTools.Method(typeof(RogueGolfPlugin), "ScaleCartSpeed"));
            formulaGravityTarget = formulaSpeedTarget = null;
        }
    }
}
