/*
 * Runs the server-side world effects of a run. Patch hooks bias weighted item rolls, block
 * offensive items under Pacifist, scale traffic spawn delays and turn eliminations and hard ball
 * landings into rocket explosions. StartHoleEffects resets per-hole state once per hole.
 * TickWorldEffects then grants starting items on a half-second scan and, on each configured
 * interval, re-rolls timed variants, reshuffles inventories and swaps balls. TryExplosion sets
 * creatingExplosion, explosionSource and explosionRecipientOnly before spawning a rocket, so the
 * range and target hooks change only that blast, and it clears them in a finally block. The
 * partial class's shared fields are also declared here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using Mirror;
using RogueGolf.Core;
using RogueGolf.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RogueGolf.Plugin
{
    public sealed partial class RogueGolfPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Replaces the pool's weighted pick only on the server, with worldRandom set and
        /// ItemQuality not 1; returning true lets the original method run. Powerful items have
        /// their weight multiplied by ItemQuality. Example: A weight 1 and powerful, B weight 3,
        /// quality 2 gives weights 2 and 3 and a total of 5. A roll of 1.5 ends on A; a roll of 4
        /// passes A (4-2=2) and ends on B.
        /// </summary>
        private static bool SelectWeightedItem(ItemPool __instance, ref ItemType __result)
        {
            var p = Instance;
            if (!p || !Mirror.NetworkServer.active || p.worldRandom == null || p.effects[Parameter.ItemQuality] == 1f) return true;
            // Entries with zero weight or no item are dropped; if none remain, the original
            // selection runs instead.
            var chances = __instance.SpawnChances.Where(e => e.spawnChanceWeight > 0f && e.item != ItemType.None).ToArray();
            if (chances.Length == 0) return true;
            float Weight(ItemPool.ItemSpawnChance e) => Powerful(e.item) ? e.spawnChanceWeight * p.effects[Parameter.ItemQuality] : e.spawnChanceWeight;
            // Next(1000000)/1e6 lies in [0, 0.999999], so the roll stays below the total weight.
            // The fallback to the last entry after the loop covers float rounding that leaves the
            // roll just above zero.
            var roll = p.worldRandom.Next(1000000) / 1e6 * chances.Sum(Weight);
            foreach (var chance in chances)
            {
                roll -= Weight(chance);
                if (roll <= 0d) { __result = chance.item; return false; }
            }
            __result = chances[chances.Length - 1].item;
            return false;
        }
        /// <summary>
        /// Under Pacifist, an offensive equipped item reports that it can't be used and eats the
        /// input, skipping the original check; every other case defers to it.
        /// </summary>
        private static bool RestrictItemUse(PlayerInventory __instance, ref bool __result, ref bool shouldEatInput)
        {
            if (!Instance || !Instance.HasRule(Mechanic.Pacifist) || !Offensive(__instance.GetEffectivelyEquippedItem(false))) return true;
            __result = false; shouldEatInput = true;
            return false;
        }
        /// <summary>
        /// Stores the original delay in __state, then divides it by TrafficRate with a floor of
        /// 0.5. Example: delay 4 at rate 2 becomes 2; delay 0.8 at rate 4 becomes 0.5.
        /// </summary>
        private static void BeforeTraffic(ref float ___spawnDelay, out float __state)
        {
            __state = ___spawnDelay;
            if (Instance && Mirror.NetworkServer.active && Instance.effects[Parameter.TrafficRate] != 1f) ___spawnDelay = Math.Max(.5f, ___spawnDelay / Instance.effects[Parameter.TrafficRate]);
        }
        private static void AfterTraffic(ref float ___spawnDelay, float __state)
        {
            var p = Instance;
            if (!p || !Mirror.NetworkServer.active || p.effects[Parameter.TrafficRate] == 1f) return;
            // Restores the stored delay only if the field still holds the value the prefix
            // computed (within 0.0001). If the original method assigned a fresh delay in the
            // meantime, that delay is kept.
            if (Math.Abs(___spawnDelay - Math.Max(.5f, __state / p.effects[Parameter.TrafficRate])) < .0001f) ___spawnDelay = __state;
        }
        /// <summary>
        /// Returns every per-run and per-hole field to its starting value. Setting worldHole to -1
        /// makes the next StartHoleEffects call run for any hole.
        /// </summary>
        private void ResetWorldEffects()
        {
            StopDunkGolf(); StopThunderProof(); StopActiveEvents(); eventFaulted = false; remoteActive = []; playerShotFactors.Clear(); mechanics = 0; currentIds.Clear(); nextWorldTick = nextPlayerScan = nextExplosion = 0; worldHole = -1; explosionsThisHole = 0; grantedPlayers.Clear(); deathPositions.Clear(); creatingExplosion = false; explosionSource = null; explosionRecipientOnly = false; ResetImpactTracking();
        }
        private void StartHoleEffects(int hole)
        {
            // The worldHole check turns repeat calls for the same hole into no-ops.
            if (!Mirror.NetworkServer.active || modifiers == null || hole == worldHole) return;
            // The golf_kart_warfare modifier is suspended when the scene has no active
            // TrafficSpawner. Effects are reapplied only when Suspend reports a change.
            var traffic = UnityEngine.Object.FindObjectsByType<TrafficSpawner>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Length != 0;
            if (traffic) verifiedTrafficScenes.Add(SceneManager.GetActiveScene().name);
            if (modifiers.Suspend("golf_kart_warfare", !traffic)) ApplyEffects(EffectRunId, gravityBaseline, modifiers.Values);
            // The first timed tick is due one Interval after the hole starts. nextPlayerScan of 0
            // makes the next tick grant starting items at once. sharedLoadout is drawn once here,
            // so every EqualLoadout grant this hole is the same item.
            eventFaulted = false; BindScoringTriggers(); worldHole = hole; nextWorldTick = Mirror.NetworkTime.time + modifierSettings.Interval; nextPlayerScan = 0; grantedPlayers.Clear(); deathPositions.Clear(); explosionsThisHole = 0; ResetImpactTracking(); sharedLoadout = ChooseItem(false, false); RecalculateRankEffects(); Publish();
        }
        /// <summary>
        /// Builds shot factors only from connected, non-spectating players, in the order
        /// CourseManager sorts them. The result replaces playerShotFactors, which is keyed by
        /// player guid.
        /// </summary>
        private void RecalculateRankEffects()
        {
            playerShotFactors.Clear();
            var states = CourseManager.GetSortedPlayerStates().Where(p => p.isConnected && !p.isInSpectatorMode).ToArray();
            playerShotFactors = RankEffects.Calculate(states.Select(p => p.playerGuid), mechanics, modifierSettings);
        }
        /// <summary>
        /// basic limits the choice to Coffee, DuelingPistol, Airhorn and SpringBoots; powerful
        /// limits it to items Powerful accepts; both filters require item data. The item is drawn
        /// from worldRandom. None is returned when nothing matches, and Grant ignores it.
        /// </summary>
        private ItemType ChooseItem(bool basic, bool powerful)
        {
            var items = Enum.GetValues(typeof(ItemType)).Cast<ItemType>().Where(t => t != ItemType.None && (!basic || t is ItemType.Coffee or ItemType.DuelingPistol or ItemType.Airhorn or ItemType.SpringBoots) && (!powerful || Powerful(t)) && GameManager.AllItems.TryGetItemData(t, out _)).ToArray();
            return items.Length != 0 ? items[worldRandom.Next(items.Length)] : ItemType.None;
        }
        /// <summary>
        /// With a full inventory, the item is added only if replaceIfFull is set and at least one
        /// slot exists; slot 0 is then removed through the reflected removeItem. Items arrive with
        /// full MaxUses, and only a successful add is logged.
        /// </summary>
        private void Grant(PlayerInventory inventory, ItemType item, bool replaceIfFull = false)
        {
            if (item == ItemType.None || !GameManager.AllItems.TryGetItemData(item, out var data)) return;
            if (!inventory.HasSpaceForItem(out _))
            {
                if (!replaceIfFull || inventory.slots.Count == 0) return;
                removeItem.Invoke(inventory, new object[] { 0, false, false });
            }
            if (inventory.ServerTryAddItem(item, data.MaxUses)) Logger.LogInfo("[EFFECT] Granted " + item + " uses=" + data.MaxUses + " hole=" + worldHole);
        }
        /// <summary>
        /// Leaves the inventory alone while its owner is using or aiming an item. Otherwise it
        /// empties every occupied slot and refills: all slots when powerful, else at most two.
        /// Example: 3 slots without powerful yields 2 items.
        /// </summary>
        private void Reroll(PlayerInventory inventory, bool powerful)
        {
            if (inventory.PlayerInfo.NetworkedCurrentItemUse != ItemUseType.None || inventory.PlayerInfo.NetworkedIsAimingItem) return;
            for (var i = 0; i < inventory.slots.Count; i++) if (inventory.slots[i].itemType != ItemType.None) removeItem.Invoke(inventory, new object[] { i, false, false });
            var count = powerful ? inventory.slots.Count : Math.Min(2, inventory.slots.Count);
            for (var i = 0; i < count; i++) Grant(inventory, ChooseItem(false, powerful));
        }
        /// <summary>
        /// Any slot holding more uses than its item's MaxUses is removed and re-added at MaxUses. A
        /// player busy using or aiming is skipped and pendingAmmoTrim is set again, so the next
        /// TickWorldEffects retries.
        /// </summary>
        private void TrimAmmo()
        {
            if (!Mirror.NetworkServer.active || removeItem == null) return;
            pendingAmmoTrim = false;
            foreach (var info in Players())
            {
                if (info.NetworkedCurrentItemUse != ItemUseType.None || info.NetworkedIsAimingItem) { pendingAmmoTrim = true; continue; }
                for (var i = 0; i < info.Inventory.slots.Count; i++)
                {
                    var slot = info.Inventory.slots[i];
                    if (slot.itemType != ItemType.None && GameManager.AllItems.TryGetItemData(slot.itemType, out var data) && data.MaxUses > 0 && slot.remainingUses > data.MaxUses)
                    {
                        removeItem.Invoke(info.Inventory, new object[] { i, false, false });
                        info.Inventory.ServerTryAddItem(slot.itemType, data.MaxUses);
                    }
                }
            }
        }
        /// <summary>
        /// Ordering by netId keeps the iteration order, and so the sequence of worldRandom draws,
        /// the same between calls with the same players.
        /// </summary>
        private static PlayerInfo[] Players() => UnityEngine.Object.FindObjectsByType<PlayerInfo>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Where(p => p.Inventory && p.AsGolfer && !IsDummy(p)).OrderBy(p => p.netId).ToArray();
        private void TickWorldEffects()
        {
            // The pending trim is retried before the effect guards, so it still runs when effects
            // aren't playing; TrimAmmo has its own server check.
            if (pendingAmmoTrim) TrimAmmo();
            if (!Mirror.NetworkServer.active || modifiers == null || !EffectsPlaying || worldRandom == null) return;
            TickImpactTracking();
            if (Mirror.NetworkTime.time >= nextPlayerScan)
            {
                nextPlayerScan = Mirror.NetworkTime.time + .5;
                // grantedPlayers makes starting items a once-per-player-per-hole event, since
                // StartHoleEffects clears it. Because of short-circuiting, a resolved player is
                // skipped without being marked. TotalWar replaces the other starting loadouts,
                // while the laser and mine grants stack on top of whichever ran.
                foreach (var info in Players())
                {
                    if (info.AsGolfer.MatchResolution != PlayerMatchResolution.None || !grantedPlayers.Add(info.netId)) continue;
                    if (HasRule(Mechanic.TotalWar)) Reroll(info.Inventory, true);
                    else
                    {
                        if (HasRule(Mechanic.HotStart)) Grant(info.Inventory, ChooseItem(true, false), true);
                        if (HasRule(Mechanic.RandomLoadout)) Grant(info.Inventory, ChooseItem(false, false), true);
                        if (HasRule(Mechanic.EqualLoadout)) Grant(info.Inventory, sharedLoadout, true);
                    }
                    if (HasRule(Mechanic.LaserLoadout)) Grant(info.Inventory, ItemType.OrbitalLaser, true);
                    if (HasRule(Mechanic.MineLoadout)) Grant(info.Inventory, ItemType.Landmine, true);
                }
            }
            // Everything below runs at most once per modifierSettings.Interval.
            if (Mirror.NetworkTime.time < nextWorldTick) return;
            nextWorldTick = Mirror.NetworkTime.time + modifierSettings.Interval;
            var changed = false;
            foreach (var active in modifiers.Active)
            {
                // Each unsuspended timed modifier gets a new variant. GravityRoulette cycles 0, 1,
                // 2, 3, 0; every other timed rule draws 0 to 31. changed records whether any
                // SetVariant reported a change.
                if (!active.Suspended && CanonicalCatalog.IsTimed(modifiers.Registry.Get(active.Id).Rule))
                    changed |= modifiers.SetVariant(active.Id, modifiers.Registry.Get(active.Id).Rule == Mechanic.GravityRoulette ? (active.Variant + 1) % 4 : worldRandom.Next(32));
            }
            if (changed)
            {
                ApplyEffects(EffectRunId, gravityBaseline, modifiers.Values);
                Publish();
                Logger.LogInfo("[EFFECT] Timed physics updated hole=" + worldHole);
            }
            // Interval inventory effects take priority TotalWar, then ChaosLoadout, then
            // SuddenInventory. Respawning or resolved players are skipped.
            foreach (var info in Players())
            {
                if (info.Movement.IsRespawning || info.AsGolfer.MatchResolution != PlayerMatchResolution.None) continue;
                if (HasRule(Mechanic.TotalWar)) Reroll(info.Inventory, true);
                else if (HasRule(Mechanic.ChaosLoadout)) Reroll(info.Inventory, false);
                else if (HasRule(Mechanic.SuddenInventory)) Grant(info.Inventory, ChooseItem(false, false));
            }
            if (HasRule(Mechanic.MusicalChairs)) SwapBalls();
            // When no variant changed but an unsuspended effect has a presentation cycle, Publish
            // still runs, so such intervals publish exactly once either way.
            if (!changed && CurrentEffects.Any(e => !e.Suspended && EffectPresentation.HasCycle(modifiers.Registry.Get(e.Id).Rule))) Publish();
        }
        private void SwapBalls()
        {
            // Only balls of active players that exist and aren't kinematic take part; fewer than
            // two means there is nothing to swap.
            var balls = Players().Where(p => !p.Movement.IsRespawning && p.AsGolfer.MatchResolution == PlayerMatchResolution.None).Select(p => p.AsGolfer.OwnBall).Where(b => b && !b.Rigidbody.isKinematic).ToArray();
            if (balls.Length < 2) return;
            RotateBalls(balls);
        }
        private void RotateBalls(GolfBall[] balls)
        {
            // Positions are captured before any move, so each ball lands on the next ball's
            // original spot. Example: A, B, C at pA, pB, pC end at pB, pC, pA. The transform is
            // synced to the rigidbody and both velocities are zeroed, so the ball rests where it
            // lands.
            var positions = balls.Select(b => b.Rigidbody.position).ToArray();
            for (var i = 0; i < balls.Length; i++)
            {
                var ball = balls[i];
                ball.AsEntity.InformWillTeleport();
                ball.Rigidbody.position = positions[(i + 1) % balls.Length];
                ball.transform.position = ball.Rigidbody.position;
                ball.Rigidbody.linearVelocity = Vector3.zero;
                ball.Rigidbody.angularVelocity = Vector3.zero;
                ball.AsEntity.InformTeleported();
            }
            Logger.LogInfo("[EFFECT] Swapped balls=" + balls.Length + " hole=" + worldHole);
        }
        private static void BeforeElimination(PlayerGolfer __instance)
        {
            // The prefix records the position before elimination runs, and the postfix removes it.
            // ConfirmedElimination uses the recorded position if it is still present, otherwise
            // the player's current transform.
            if (Instance && Mirror.NetworkServer.active) Instance.deathPositions[__instance] = __instance.transform.position;
        }
        private static void AfterElimination(PlayerGolfer __instance) => Instance?.deathPositions.Remove(__instance);
        private static void ConfirmedElimination(PlayerGolfer eliminatedPlayer)
        {
            var p = Instance;
            // The explosion has no source, so every target in range can be hit.
            if (p && Mirror.NetworkServer.active && p.HasRule(Mechanic.DeathExplosion | Mechanic.NuclearGolf)) p.TryExplosion(p.deathPositions.TryGetValue(eliminatedPlayer, out var position) ? position : eliminatedPlayer.transform.position, null, false);
        }
        private static void BallImpact(GolfBall __instance, Collision collision)
        {
            var p = Instance;
            // Impacts slower than ImpactThreshold, and collisions with anything under a
            // PlayerInfo, never explode.
            if (!p || !Mirror.NetworkServer.active || !p.HasRule(Mechanic.ExplosiveCollisions | Mechanic.NuclearGolf) || collision.relativeVelocity.magnitude < p.modifierSettings.ImpactThreshold) return;
            if (collision.collider.GetComponentInParent<PlayerInfo>()) return;
            for (var i = 0; i < collision.contactCount; i++)
            {
                var contact = collision.GetContact(i);
                // Only contacts whose normal is mostly upward (y at least 0.5), ball landings as the
                // card says, trigger a blast; the first such contact wins.
                if (!(contact.normal.y < .5f)) { p.TryExplosion(contact.point, __instance.AsEntity.AsHittable, false); return; }
            }
        }
        private static bool AllowExplosionTarget(Hittable __instance, ItemType itemType)
        {
            var p = Instance;
            // Acts only during this plugin's own rocket blast. With recipientOnly, the source is
            // the only allowed target; otherwise the source is the one excluded. Allowed targets
            // get their impact suppressed.
            if (!p || !p.creatingExplosion || itemType != ItemType.Rocket) return true;
            var allowed = p.explosionRecipientOnly ? __instance == p.explosionSource : __instance != p.explosionSource;
            if (allowed) p.SuppressImpact(__instance);
            return allowed;
        }
        private static void ExplosionRange(ref float __result)
        {
            // During this plugin's blasts the range is ExplosionRadius, doubled under NuclearGolf
            // and capped at 12. Example: radius 5 gives 5, or 10 with NuclearGolf; radius 8 with
            // NuclearGolf gives 16, capped at 12.
            if (Instance && Instance.creatingExplosion) __result = Math.Min(12f, Instance.modifierSettings.ExplosionRadius * (Instance.HasRule(Mechanic.NuclearGolf) ? 2 : 1));
        }
        private void TryExplosion(Vector3 position, Hittable source = null, bool recipientOnly = false)
        {
            // Blasts require the server and a playing state. The creatingExplosion check blocks
            // re-entry, the cooldown and a limit of 24 per hole cap their rate, and Pacifist
            // disables them.
            if (!Mirror.NetworkServer.active || (!EffectsPlaying && Run.State != RunState.PlayingHole) || creatingExplosion || Mirror.NetworkTime.time < nextExplosion || explosionsThisHole >= 24 || HasRule(Mechanic.Pacifist)) return;
            if (source && ImpactBlocked(source)) return;
            // A recipient-only blast needs a player source, because the target hook would
            // otherwise leave it no allowed target.
            if (recipientOnly && (!source || !source.AsEntity.IsPlayer)) return;
            if (!GameManager.ItemSettings.RocketPrefab) return;
            if (source) SuppressImpact(source);
            // The cooldown and the per-hole count are spent before spawning, so a blast that
            // throws still counts.
            nextExplosion = Mirror.NetworkTime.time + modifierSettings.ExplosionCooldown;
            explosionsThisHole++;
            creatingExplosion = true;
            explosionSource = source;
            explosionRecipientOnly = recipientOnly;
            try
            {
                // The rocket is created at the blast point with no owner, spawned on the network
                // and detonated at once through the reflected explodeRocket.
                var rocket = Instantiate(GameManager.ItemSettings.RocketPrefab, position, Quaternion.identity);
                rocket.ServerInitialize(null, null, ItemUseId.Invalid);
                Mirror.NetworkServer.Spawn(rocket.gameObject);
                explodeRocket.Invoke(rocket, new object[] { position });
                Logger.LogInfo("[EFFECT] Native explosion count=" + explosionsThisHole + " hole=" + worldHole);
            }
            finally
            {
                // Clearing the flags in finally keeps the range and target hooks from staying in
                // explosion mode after an exception.
                creatingExplosion = false;
                explosionSource = null;
                explosionRecipientOnly = false;
            }
        }
        private string eventRun = "";
        private int eventHole = -1;
        private readonly Dictionary<string, string> conditionValues = [];
        private readonly Dictionary<string, float> conditionChanged = [];
        private readonly List<KeyValuePair<string, TMPro.TextMeshProUGUI>> conditionLabels = [];
        private string conditionRun = "";
        private readonly List<Action> dummyUnbind = [];
        private readonly Dictionary<GolfBall, Vector3> dunkPrevious = [];
        private readonly List<Action> dunkRestore = [];
        private readonly Dictionary<Hittable, ImpactRearm> impactRearming = [];
        private readonly HashSet<Hittable> pendingPlayerImpacts = [];
        private readonly SharedGravity sharedGravity = new();
        private ModifierSettings modifierSettings = new(RogueGolfDefaults.PowerSurge, RogueGolfDefaults.HeavyBall, RogueGolfDefaults.Featherweight, RogueGolfDefaults.LowGravity, RogueGolfDefaults.HighGravity);
        /// <summary>
        /// A parameter value of 1 means unmodified; the hooks above skip their work when the value
        /// they read is exactly 1.
        /// </summary>
        private EffectValues effects = EffectValues.Normal;
        private readonly Dictionary<UnityEngine.Rigidbody, ScalarLease> massLeases = [];
        private readonly Dictionary<string, BepInEx.Configuration.ConfigEntry<bool>> modifierEnabled = [];
        private readonly Dictionary<string, BepInEx.Configuration.ConfigEntry<float>> tuning = [];
        private string ballSample = "", playerSample = "";
        private int peerSceneRefreshFrame = -1;
        private int consoleSuppressFrame = -1;
        private string testingDetail = "";
        private string testingMessage = "";
        private string testingRangeId = "";
        private readonly HashSet<string> testingDraft = [];
        private readonly IntermissionGate gate = new();
        private Collider[] scoringTriggers = [];
        private readonly Dictionary<Collider, float> cupSurfaceHeights = [];
        private readonly Dictionary<GolfBall, BallShapeLease> shapes = [];
        private readonly List<BepInEx.Configuration.ConfigEntry<int>> tierWeights = [];
        private readonly List<BepInEx.Configuration.ConfigEntry<float>> phaseThresholds = [];
        private readonly Dictionary<string, BepInEx.Configuration.ConfigEntry<int>> modifierWeights = [];
        private ProgressionSettings progression = new(default(SelectionMode), default(PersistenceMode), default(SkipMode), default(SkipBehavior), true, RogueGolfDefaults.BossInterval, false, RogueGolfDefaults.AutomaticSkipWeight, RogueGolfDefaults.AutomaticModifierWeight, null, null, null);
        private readonly Dictionary<int, ulong> votePlayers = [];
        private readonly List<RunChoice> runHistory = [];
        private DensitySettings density = new(default(SelectionDensityMode), RogueGolfDefaults.ShortRunSelectionFloor, RogueGolfDefaults.MaxSelectionsPerOrdinaryRound);
        private RoundSelectionState roundSelections = new();
        private int[] densityPlan = [];
        private string dismissedSummary = "";
        private readonly Dictionary<Component, List<RateLease>> rateOwners = [];
        internal string BuildFingerprint { get; private set; } = "";
        internal readonly RunController Run = new();
        private string detailId = "";
        private readonly Dictionary<string, Texture2D> setupTextures = new(StringComparer.Ordinal);
        private readonly ThunderstormAdapter thunderAdapter = new();
        private string thunderProofRun = ""; private int thunderProofHole = -1;
        private readonly SetupArtwork[] tutorialSparkles = new SetupArtwork[3];
        private float tutorialAttentionStarted = -1;
        private string notice = "", uiKey = "";
        private readonly List<UiAction> uiActions = [];
        private ActiveModifier[] remoteActive = [];
        /// <summary>
        /// Per-player shot factors keyed by player guid, rebuilt in full by RecalculateRankEffects.
        /// </summary>
        private Dictionary<ulong, float> playerShotFactors = [];
        /// <summary>
        /// -1 means no hole has started since the last reset.
        /// </summary>
        private int worldHole = -1;
        /// <summary>
        /// netIds of players who already received starting items this hole.
        /// </summary>
        private readonly HashSet<uint> grantedPlayers = [];
        /// <summary>
        /// Positions captured just before each elimination, read by ConfirmedElimination.
        /// </summary>
        private readonly Dictionary<PlayerGolfer, Vector3> deathPositions = [];
        private readonly HashSet<string> verifiedTrafficScenes = [];
        private readonly HashSet<string> currentIds = [];
        /// <summary>
        /// ContactState's set and factors are fixed at construction, so new values come from
        /// assigning a new object; volatile governs the reads and writes of that reference.
        /// </summary>
        private static volatile ContactState contacts = new ContactState([], 1f, 1f);
        private static readonly Color SetupCream = new Color32(255, 253, 229, 255);
        private static readonly Color SetupRow = new Color32(244, 240, 217, 255);
        private static readonly Color SetupBorder = new Color32(213, 213, 185, 255);
        private static readonly Color Paper = new Color32(255, 251, 224, 255);
        private static readonly Color Ink = new Color32(48, 58, 37, 255);
        private static readonly Color Green = new Color32(112, 181, 65, 255);
        private static readonly Color Gold = new Color32(249, 198, 67, 255);
        private static readonly Color Muted = new Color32(107, 116, 88, 255);
        private sealed class SettingRow { internal string Name, Value; internal SettingControlKind Kind; internal Action Previous, Next; }
        /// <summary>
        /// Copies the given ball ids into its own set, so later changes to the source sequence
        /// don't reach it.
        /// </summary>
        private sealed class ContactState { internal readonly HashSet<int> Balls; internal readonly float Bounce, Friction; internal volatile string Sample; internal ContactState(IEnumerable<int> balls, float bounce, float friction) { Balls = new(balls); Bounce = bounce; Friction = friction; } }
        private sealed partial class BallShapeLease
        {
            /// <summary>
            /// The collider radius is captured once at creation and exposed as NativeRadius.
            /// visuals maps each visual root to the local scale it had when first seen.
            /// </summary>
            private readonly GolfBall ball; private readonly float radius; private readonly Dictionary<Transform, Vector3> visuals = [];
            internal BallShapeLease(GolfBall b) { ball = b; radius = b.Collider.radius; RefreshVisuals(); }
            internal float NativeRadius => radius;
            /// <summary>
            /// Drops entries whose transforms Unity has destroyed. It then walks each mesh or
            /// skinned-mesh renderer, inactive ones included, up to the child directly under the
            /// ball and records that child's scale only the first time. Later calls therefore keep
            /// the first-seen scale.
            /// </summary>
            internal void RefreshVisuals()
            {
                foreach (var stale in visuals.Keys.Where(t => t == null).ToArray()) visuals.Remove(stale);
                foreach (var renderer in ball.GetComponentsInChildren<Renderer>(true))
                {
                    if (!(renderer is MeshRenderer || renderer is SkinnedMeshRenderer)) continue;
                    var root = renderer.transform;
                    while (root.parent != ball.transform && root.parent != null) root = root.parent;
                    if (root != ball.transform && !visuals.ContainsKey(root)) visuals[root] = root.localScale;
                }
            }
        }
    }
}
