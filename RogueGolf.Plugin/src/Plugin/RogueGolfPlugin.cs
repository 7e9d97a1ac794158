/*
 * Runs the RogueGolf BepInEx plugin's core lifecycle. It binds configuration, installs Harmony
 * patches and tears everything down again in reverse. It drives the server-side Law of Zeus storm
 * event through a WorldEventController that is rebuilt for each run and hole. It ticks the custom
 * item runtime and shuts it down on failure. It draws the conditions HUD with change highlights
 * and a cycle countdown. It installs hooks that let the server simulate a training dummy player
 * and keep it out of scoring, match participation, golf carts and elimination. Static Harmony
 * callbacks reach the live plugin through Instance, which Awake sets before any patch is
 * installed.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Mirror;
using RogueGolf.Core;
using RogueGolf.Shared;
using System;
using System.Reflection;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RogueGolf.Plugin
{
    [BepInPlugin(Id, "RogueGolf", Version)]
    public sealed partial class RogueGolfPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Id doubles as the plugin GUID and the Harmony id. The custom item patches use Id plus
        /// ".customitems" so they can be removed on their own. Version also feeds the build
        /// fingerprint.
        /// </summary>
        public const string Id = "evririx.roguegolf", Version = "1.1.5";
        /// <summary>
        /// Static patch methods reach the plugin through this field. OnDestroy clears it only if it
        /// still points at this instance.
        /// </summary>
        internal static RogueGolfPlugin Instance;
        private Harmony harmony;
        private ConfigEntry<bool> enabledMode;
        private bool subscribed, quitting;
        private TextMeshProUGUI settingsHelpName;
        private ThunderstormAdapter.Lease thunderProof;
        private int thunderProofStrikes;
        private double thunderProofNext;
        private ConfigEntry<bool> tutorialSeen;
        private RectTransform tutorialButton;
        private RectTransform tutorialQuestion;
        private NetworkBridge bridge;
        private VoteCoordinator voting;
        private ConfigEntry<int> candidateCount, skipBudget, seed;
        private ConfigEntry<float> voteSeconds, revealSeconds;
        private ConfigEntry<bool> voteChanges, earlyClose;
        private ConfigEntry<TieRule> tieRule;
        private long snapshotRevision;
        private double noticeUntil;
        private int lastWinnerVote;
        private bool networkFault;
        private GameObject uiObject;
        private RectTransform uiRoot, uiContent;
        private TMP_FontAsset uiFont, uiTitleFont;
        private int selected, effectPage, settingsPage, pauseTab, weightTab;
        private bool cursorOwned, previousVisible, uiFocus, pauseMinimized, setupOpen;
        private CursorLockMode previousCursor;
        private ModifierSettings hudSettings;
        private ModifierRegistry hudRegistry;
        private RunRandom worldRandom;
        private double nextWorldTick, nextPlayerScan, nextExplosion;
        private int explosionsThisHole;
        private ItemType sharedLoadout;
        private MethodInfo removeItem;
        private MethodInfo explodeRocket;
        private bool creatingExplosion, pendingAmmoTrim, explosionRecipientOnly;
        /// <summary>
        /// ThreadStatic gives each thread its own copy of this value.
        /// </summary>
        [ThreadStatic] private static HitContext hitContext;
        private Hittable explosionSource;
        private Mechanic mechanics;
        private WorldEventController worldEvents;
        private WorldSpawnLocations eventLocations;
        private uint eventSeed;
        private bool eventFaulted;
        private ConfigEntry<int> stormCap, burstMin, burstMax;
        private ConfigEntry<float> burstIntervalMin, burstIntervalMax;
        private ConfigEntry<bool> eventVerbose;
        private ConfigEntry<int>[] eventWeights;
        private CustomItems.CustomItemRuntime customItems;
        private TextMeshProUGUI cycleLabel;
        private CycleRing cycleRing;
        /// <summary>
        /// Binds the LawOfZeus settings and registers a startup probe for the WorldEvents channel.
        /// The probe throws MissingMethodException if ThunderstormManager has no
        /// ServerCreateThunderstorm overload taking a Vector3, a PlayerInventory and an ItemUseId.
        /// </summary>
        private void ConfigureActiveEvents()
        {
            stormCap = Config.Bind("LawOfZeus", "MaxActiveStorms", RogueGolfDefaults.Zeus.StormCap, new ConfigDescription("Maximum RogueGolf storms, including fading clouds. Existing vanilla item storms consume free capacity. Captured when the event starts.", new AcceptableValueRange<int>(1, 7)));
            burstMin = Config.Bind("LawOfZeus", "MinBurstSize", RogueGolfDefaults.Zeus.MinBurst, new ConfigDescription(
                "Whole storms per burst, not individual bolts.", new AcceptableValueRange<int>(1, 3)));
            burstMax = Config.Bind("LawOfZeus", "MaxBurstSize", RogueGolfDefaults.Zeus.MaxBurst, new ConfigDescription(
                "Maximum whole storms per burst.", new AcceptableValueRange<int>(1, 3)));
            burstIntervalMin = Config.Bind("LawOfZeus", "MinBurstInterval", RogueGolfDefaults.Zeus.MinInterval, new ConfigDescription(
                "Scaled seconds between bursts.", new AcceptableValueRange<float>(0.4f, 10f)));
            burstIntervalMax = Config.Bind("LawOfZeus", "MaxBurstInterval", RogueGolfDefaults.Zeus.MaxInterval, new ConfigDescription(
                "Maximum scaled seconds between bursts.", new AcceptableValueRange<float>(0.4f, 10f)));
            eventVerbose = Config.Bind("LawOfZeus", "VerboseSpawns", RogueGolfDefaults.Zeus.Verbose,
                "Log each chosen storm center; normal logs summarize bursts only.");
            // The order of these names fixes the index order of the weight array later passed to
            // TryScatter. Each name takes the default at the same index, so TargetWeights needs at
            // least five entries.
            var names = new[] { "GreenWeight", "PlayerWeight", "BallWeight", "ItemPointWeight", "FairwayWeight" };
            int[] defaults = RogueGolfDefaults.Zeus.TargetWeights;
            eventWeights = names.Select((n, i) => Config.Bind("LawOfZeus", n, defaults[i],
                new ConfigDescription("Relative area targeting weight. Zero excludes this category. Unavailable landmarks are omitted.",
                    new AcceptableValueRange<int>(0, 1000)))).ToArray();
            Channel(EffectChannel.WorldEvents, () =>
            {
                if (AccessTools.Method(typeof(ThunderstormManager), nameof(ThunderstormManager.ServerCreateThunderstorm),
                        new[] { typeof(Vector3), typeof(PlayerInventory), typeof(ItemUseId) }) == null)
                    throw new MissingMethodException("Vanilla thunderstorm factory");
            });
        }
        /// <summary>
        /// Runs the Zeus event only on the server, with the mod enabled, effects playing and
        /// law_of_zeus active, unsuspended and already reached by the current hole. It also needs
        /// the bridge to allow a start. If any of these fails, the event is stopped, so turning the
        /// modifier off removes its storms on the next tick.
        /// </summary>
        private void TickActiveEvents()
        {
            string ignored;
            if (!NetworkServer.active || !enabledMode.Value || !EffectsPlaying ||
                modifiers == null || !modifiers.Active.Any(e => e.Id == "law_of_zeus" && !e.Suspended && e.FirstHole <= EffectHole) ||
                bridge == null || !bridge.CanStart(out ignored))
            {
                StopActiveEvents();
                return;
            }
            // After a failure the event stays off until something else clears eventFaulted. The
            // gate above still stops it.
            if (eventFaulted) return;
            try
            {
                // A change of run id or hole discards the old controller, so each hole gets a
                // fresh schedule and seed.
                if (worldEvents != null && (eventRun != EffectRunId || eventHole != EffectHole)) StopActiveEvents();
                if (worldEvents == null)
                {
                    StopThunderProof();
                    eventRun = EffectRunId; eventHole = EffectHole;
                    eventLocations = new WorldSpawnLocations();
                    // Cap, weights, intervals and burst sizes are read once here, when the event
                    // starts. Later config edits only apply after the next rebuild.
                    int cap = LiveSetting(stormCap);
                    int[] weights = eventWeights.Select(w => LiveSetting(w)).ToArray();
                    // All-zero weights leave TryScatter nothing to choose from. The throw lands in
                    // the catch below and disables the event.
                    if (weights.Sum() == 0) throw new InvalidOperationException("At least one Zeus targeting weight must be positive.");
                    // The seed mixes eventSeed with the hole, so each hole is reproducible but
                    // different. For example, hole 0 XORs in 7919 and hole 2 XORs in 3 × 7919 =
                    // 23757. The multiplication is unchecked, so it wraps instead of throwing.
                    worldEvents = new WorldEventController(eventSeed ^ unchecked((uint)((EffectHole + 1) * 7919)), cap, cap, cap, 4);
                    // Mathf.Max keeps each upper bound at or above its lower bound. With
                    // MinBurstSize 3 and MaxBurstSize 1, every burst is exactly 3 storms.
                    new LawOfZeusEvent(() => SpawnZeusStorm(weights),
                        (burst, count) => { if (count > 0) Logger.LogInfo($"[EVENT] LawOfZeus burst={burst} count={count} active={worldEvents.ActiveCount}/{cap}"); },
                        LiveSetting(burstIntervalMin), Mathf.Max(LiveSetting(burstIntervalMin), LiveSetting(burstIntervalMax)),
                        LiveSetting(burstMin), Mathf.Max(LiveSetting(burstMin), LiveSetting(burstMax))).Start(worldEvents, Time.timeAsDouble);
                    Logger.LogInfo($"[EVENT] LawOfZeus started cap={cap} {eventLocations.Summary}");
                }
                // Every call advances the schedule, so bursts fire on whichever tick passes their
                // due time.
                worldEvents.Tick(Time.timeAsDouble, true);
            }
            catch (Exception ex)
            {
                // The finally sets eventFaulted even if stopping throws. In that case the stop
                // exception propagates and the error log line is not reached.
                try { StopActiveEvents(); }
                finally
                {
                    eventFaulted = true;
                }
                Logger.LogError("[EVENT] Disabled for this hole after failure: " + ex);
            }
        }
        /// <summary>
        /// Returns false without spawning when the total storm count, including vanilla item
        /// storms, already meets the cap, or when no target point is found. The last TrySpawn
        /// argument counts storms the controller does not own. For example, with 5 active centers
        /// and 3 owned, 2 storms take capacity from the budget.
        /// </summary>
        private bool SpawnZeusStorm(int[] weights)
        {
            Vector3[] activeStorms = ThunderstormAdapter.ActiveCenters;
            if (activeStorms.Length >= worldEvents.MaxActive) return false;
            if (!eventLocations.TryScatter(worldEvents.Random, weights, Players(), activeStorms, out var point, out var target)) return false;
            bool spawned = worldEvents.TrySpawn("law_of_zeus", "thunderstorm",
                () => thunderAdapter.Spawn(point), Mathf.Max(0, activeStorms.Length - worldEvents.ActiveCount));
            if (spawned && LiveSetting(eventVerbose)) Logger.LogInfo($"[EVENT] Thunderstorm target={target} position={point}");
            return spawned;
        }
        /// <summary>
        /// Fields are cleared before old.Stop runs, so a throw inside Stop still leaves no
        /// controller behind. The empty run id and hole -1 force a rebuild on the next eligible
        /// tick.
        /// </summary>
        private void StopActiveEvents()
        {
            var old = worldEvents;
            worldEvents = null; eventLocations = null; eventRun = ""; eventHole = -1;
            if (old == null) return;
            old.Stop();
            Logger.LogInfo($"[EVENT] Stopped; schedules=0 owned=0 spawned={old.Spawned} budgetRejected={old.Rejected}");
        }
        /// <summary>
        /// Instance is assigned first because the patch callbacks installed below read it. Settings
        /// are bound before any patch can run.
        /// </summary>
        private void Awake()
        {
            Instance = this; harmony = new Harmony(Id);
            enabledMode = Config.Bind("General", "Enabled", RogueGolfDefaults.Enabled, "Master switch. Turning RogueGolf off stops the current run.");
            tutorialSeen = Config.Bind("General", "TutorialSeen", false, "The How it works page was opened.");
            ConfigureIntermission(); ConfigureModifiers(); ConfigureVoting(); ConfigureAdmission(); ConfigureCustomItems();
            // The held next match and the course flow are joined once every part is configured.
            harmony.Patch(nextMethod, prefix: new HarmonyMethod(typeof(RogueGolfPlugin), nameof(HoldNextMatch)));
            PatchCourseFlow();
            // The fingerprint combines the version, the raw bytes of the Core assembly, the raw
            // bytes of this plugin's assembly, and a flag that is 1 if the custom item runtime
            // started and 0 if it did not. This is why it is computed after ConfigureCustomItems.
            BuildFingerprint = BuildIdentity.Compute(Version, System.IO.File.ReadAllBytes(typeof(RunController).Assembly.Location), System.IO.File.ReadAllBytes(typeof(RogueGolfPlugin).Assembly.Location), customItems != null ? 1 : 0);
            // Every run transition is logged and published, so peers see each stage as it starts.
            Run.Changed += reason => { Logger.LogInfo("[RUN] " + reason + " -> " + Run.State + " hole=" + Run.HoleIndex); Publish(); };
            Run.Warning += warning => Logger.LogWarning("[RUN] " + warning);
            // The subscribed flag lets OnDestroy remove exactly this handler once.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += PeerSceneLoaded; subscribed = true;
            Logger.LogInfo("[START] RogueGolf " + Version + " build=" + BuildFingerprint + " capabilities=" + Capabilities);
        }
        private void OnApplicationQuit() => quitting = true;
        /// <summary>
        /// Unhooks the scene handler first, then releases run, dummy, Formula 1, custom item,
        /// bridge and UI resources and restores the cursor. The main Harmony patches are removed
        /// last. The custom item Harmony id is not unpatched here.
        /// </summary>
        private void OnDestroy()
        {
            if (subscribed) UnityEngine.SceneManagement.SceneManager.sceneLoaded -= PeerSceneLoaded; subscribed = false;
            ClearRunResources(); RemoveDummy(); RemoveFormula1Hooks();
            customItems?.Dispose(); customItems = null; bridge?.Dispose();
            DisposeUi(); DisposeSetupTextures(); RestoreCursor();
            harmony?.UnpatchSelf();
            if (Instance == this) Instance = null;
        }
        /// <summary>
        /// Returning true lets CourseManager's original method run. With no live plugin, the next
        /// match always proceeds unchanged.
        /// </summary>
        private static bool HoldNextMatch(CourseManager __instance, bool skipInventories) => Instance == null || Instance.InterceptNext(__instance, skipInventories);
        /// <summary>
        /// Custom item patches go on their own Harmony id, so a failure here removes only them and
        /// the rest of the plugin keeps working. The lambdas read bridge each time they are called
        /// and return false while it is null.
        /// </summary>
        private void ConfigureCustomItems()
        {
            var customHarmony = new Harmony(Id + ".customitems");
            try { customItems = new CustomItems.CustomItemRuntime(Config, customHarmony, sharedGravity,
                () => bridge != null && bridge.CanStart(out _), id => bridge != null && bridge.Verified(id),
                () => bridge?.ClientVerified ?? false, () => effects[Parameter.ItemQuality],
                s => Logger.LogInfo("[CUSTOM] " + s), ShowNotice); }
            catch (Exception ex)
            {
                // The static Current is disposed in case the constructor got far enough to
                // register itself before throwing. A cleanup error is logged and does not hide the
                // original exception.
                try { CustomItems.CustomItemRuntime.Current?.Dispose(); } catch (Exception cleanup) { Logger.LogError("[CUSTOM] Initialization cleanup failed: " + cleanup); }
                customHarmony.UnpatchSelf();
                customItems = null;
                Logger.LogError("[CUSTOM] Unavailable on this game build: " + ex);
            }
        }
        /// <summary>
        /// The physics flag picks FixedTick over Tick. On any exception the runtime is marked
        /// faulted, its master switch is turned off and it is cleaned up. The object itself stays
        /// assigned.
        /// </summary>
        private void TickCustomItems(bool physics = false)
        {
            if (customItems == null) return;
            try { if (physics) customItems.FixedTick(); else customItems.Tick(); }
            catch (Exception ex)
            {
                Logger.LogError("[CUSTOM] Disabled after runtime failure: " + ex);
                customItems.Faulted = true;
                customItems.Registry.Master.Value = false;
                try { customItems.Cleanup("runtime failure"); } catch (Exception cleanup) { Logger.LogError("[CUSTOM] Cleanup failure: " + cleanup); }
            }
        }
        private void FixedUpdate() => TickCustomItems(true);
        /// <summary>
        /// Tracks when each condition's value last changed, resetting that history whenever the run
        /// id changes. The local player's shot factor comes from the snapshot. A missing entry
        /// leaves the multiplier at 0, and it falls back to 1.
        /// </summary>
        private void DrawConditions()
        {
            RunSnapshot view = View;
            if (conditionRun != view.RunId)
            {
                conditionValues.Clear();
                conditionChanged.Clear();
                conditionRun = view.RunId;
            }
            float multiplier = 1f;
            if (GameManager.LocalPlayerId != null)
                view.PlayerShotFactors.TryGetValue(GameManager.LocalPlayerId.Guid, out multiplier);
            if (multiplier <= 0f) multiplier = 1f;
            var rows = Conditions.Rows(UiRegistry, view.ModifierSettings, view.ActiveModifiers, view.Hole, multiplier);
            bool hasCycle = view.ActiveModifiers.Any(e => !e.Suspended && e.FirstHole <= view.Hole &&
                EffectPresentation.HasCycle(UiRegistry.Get(e.Id).Rule));
            // The panel is skipped only when there are no rows and no active modifier with a cycle
            // rule. A cycle alone still shows the ring.
            if (rows.Length == 0 && !hasCycle) return;
            foreach (var row in rows)
            {
                // A new key or a changed value is stamped with unscaled time. UpdateCycleDisplay
                // fades that row from yellow back to white from that moment.
                if (!conditionValues.TryGetValue(row.Key, out var previous) || previous != row.Value)
                    conditionChanged[row.Key] = Time.unscaledTime;
                conditionValues[row.Key] = row.Value;
            }
            // Keys that no longer appear in the rows are dropped. A condition that returns later
            // counts as changed.
            foreach (string key in conditionValues.Keys.Except(rows.Select(r => r.Key)).ToArray()) conditionValues.Remove(key);
            // At most 10 rows are drawn, plus a 22-pixel overflow line. For 12 rows the height is
            // 45 + 10 × 22 + 22 = 287 and the footer reads "+2 conditions".
            int rowCount = Mathf.Min(10, rows.Length);
            Transform panel = Shape(uiContent, 20, 145, 282, 45 + rowCount * 22 + (rows.Length > rowCount ? 22 : 0),
                new Color32(24, 39, 30, 185), 10, false).transform;
            Label(panel, 12, 9, 217, 24, "CONDITIONS", 13, new Color32(215, 225, 199, 255), true);
            if (hasCycle)
            {
                var ring = Rect(panel, 239, 7, 32, 32, "Element").gameObject.AddComponent<CycleRing>();
                cycleRing = ring; ring.raycastTarget = false;
                cycleLabel = Label(panel, 240, 12, 30, 21, "", 12, Color.white, true);
                cycleLabel.alignment = TextAlignmentOptions.Center;
            }
            for (int i = 0; i < rowCount; i++)
                conditionLabels.Add(new KeyValuePair<string, TextMeshProUGUI>(rows[i].Key, Label(panel, 12, 40 + i * 22, 258, 22, rows[i].Value, 16, Color.white)));
            if (rows.Length > rowCount) Label(panel, 12, 40 + rowCount * 22, 258, 22, "+" + (rows.Length - rowCount) + " conditions · Esc for details", 13, new Color32(215, 225, 199, 255));
        }
        /// <summary>
        /// Colors each condition label from its change time, with a linear fade over 1.1 seconds.
        /// Keys with no stamp use age 10, which is fully white. The countdown shows a dash when
        /// NextCycleAt is 0 or less. Otherwise it shows the whole seconds left, rounded up. With a
        /// 30-second interval and 12.3 seconds left, the label reads 13 and the ring progress is
        /// 0.41.
        /// </summary>
        private void UpdateCycleDisplay()
        {
            foreach (var label in conditionLabels)
            {
                if (label.Value == null) continue;
                float age = conditionChanged.TryGetValue(label.Key, out float changed) ? Time.unscaledTime - changed : 10f;
                label.Value.color = Color.Lerp(new Color32(255, 220, 105, 255), Color.white, Mathf.Clamp01(age / 1.1f));
            }
            if (cycleLabel == null || cycleRing == null || View == null) return;
            double remaining = Math.Max(0, View.NextCycleAt - NetworkTime.time);
            cycleLabel.text = View.NextCycleAt <= 0d ? "–" : Math.Ceiling(remaining).ToString();
            cycleRing.Progress = Mathf.Clamp01((float)(remaining / View.ModifierSettings.Interval));
        }

        /// <summary>
        /// Marks the training dummy. IsDummy compares a player's Guid with this value.
        /// </summary>
        private const ulong DummyGuid = 0xffffffffffffffd5UL;
        private PlayerInfo dummy;
        private int dummyScene;
        private bool dummyHooksInstalled, dummyNeedsReset;
        private GolfHole dunkHole;
        private Vector3 dunkCenter;
        private float dunkRadius;
        private GameObject dunkVisual;
        private Mesh dunkMesh;
        private Material dunkMaterial;
        private bool dunkFailed;
        private bool formula1Available;
        private MethodInfo formulaGravityTarget, formulaSpeedTarget;
        private GravityVector gravityBaseline;
        private ModifierManager modifiers;
        private RunRandom modifierRandom;
        private ConfigEntry<float> powerFactor, heavyFactor, featherFactor, lowFactor, highFactor;
        private ConfigEntry<bool> traceGravity;
        private MethodInfo swingSpeedMethod;
        private bool resetConfirmation;
        private TextMeshProUGUI settingsHelp;
        private ConfigEntry<UnityEngine.InputSystem.Key> testingKey;
        private bool testingOpen, testingUiReady;
        private int testingPage;
        private ConfigEntry<PrototypeStage> stage;
        private ConfigEntry<float> holdSeconds;
        private PrototypeStage runStage;
        private MethodInfo nextMethod;
        private bool releasing;
        private double releaseAt;
        private ConfigEntry<bool> labCommands;
        private double nextLabRead;
        private GolfBall labBlastNeighbor;
        private ResetSettingsSnapshot resetLiveSettings;
        private bool dampingTraced, cupTraced;
        private ConfigEntry<SelectionMode> selectionMode;
        private ConfigEntry<PersistenceMode> persistenceMode;
        private ConfigEntry<SkipMode> skipMode;
        private ConfigEntry<SkipBehavior> skipBehavior;
        private ConfigEntry<bool> bossEnabled, randomSkips;
        private ConfigEntry<int> bossInterval, randomSkipWeight, randomModifierWeight;
        private SkipLedger skipLedger;
        private RunRandom selectionRandom;
        private int selectionNumber;
        private ConfigEntry<SelectionDensityMode> densityMode;
        private ConfigEntry<int> densityFloor, densityCap;
        private bool bossSelection, summaryComplete;
        private uint progressionSeed;
        private int summaryPage;
        private double nextRateReview;

        /// <summary>
        /// Returns false for a null player or a null PlayerId, so callers need no null checks of
        /// their own.
        /// </summary>
        private static bool IsDummy(PlayerInfo player)
        { return player != null && player.PlayerId != null && player.PlayerId.Guid == DummyGuid; }

        /// <summary>
        /// Stands in for isLocalPlayer in the patched PlayerMovement methods. Local players still
        /// return true. On the server, the dummy's movement also returns true, so the host
        /// simulates it.
        /// </summary>
        private static bool SimulatesDummy(NetworkBehaviour value)
        {
            if (value.isLocalPlayer) return true;
            var movement = value as PlayerMovement;
            return NetworkServer.active && movement != null && IsDummy(movement.PlayerInfo);
        }

        /// <summary>
        /// Swaps each call to the isLocalPlayer getter for a static call to SimulatesDummy. The
        /// instance already on the stack becomes its argument. The enumerator runs while Harmony
        /// patches the method, so the throw when nothing matched makes that Patch call fail.
        /// </summary>
        private static IEnumerable<CodeInstruction> DummyMovementAuthority(IEnumerable<CodeInstruction> code)
        {
            MethodInfo getter = AccessTools.PropertyGetter(typeof(NetworkBehaviour), nameof(NetworkBehaviour.isLocalPlayer));
            int replacements = 0;
            foreach (CodeInstruction instruction in code)
            {
                if (instruction.Calls(getter))
                {
                    replacements++;
                    instruction.opcode = System.Reflection.Emit.OpCodes.Call;
                    instruction.operand = AccessTools.Method(typeof(RogueGolfPlugin), nameof(SimulatesDummy));
                }
                yield return instruction;
            }
            if (replacements == 0) throw new InvalidOperationException("Native dummy movement authority gate changed.");
        }

        private void ConfigureDummy()
        {
            try
            {
                // The same transpiler is applied to each listed method. If any patch throws, the
                // hooks after it are not installed and dummyHooksInstalled stays false.
                foreach (string method in new[] { "FixedUpdate", "LateUpdate", "OnCollisionEnter", "OnCollisionStay", "RemoveStatusEffect" })
                    harmony.Patch(AccessTools.DeclaredMethod(typeof(PlayerMovement), method),
                        transpiler: new HarmonyMethod(typeof(RogueGolfPlugin), nameof(DummyMovementAuthority)));
                // RegisterDummyRendering returns void and cannot skip the original. The
                // bool-returning hooks below decide whether the original runs.
                NativeHook(typeof(GameManager), nameof(GameManager.RegisterPlayer), null, nameof(RegisterDummyRendering));
                NativeHook(typeof(PlayerId), "OnGuidChanged", nameof(DummyIdentityChanged), null);
                NativeHook(typeof(CourseManager), nameof(CourseManager.InformPlayerKnockedOut), nameof(DummyKnockoutScore), null);
                NativeHook(typeof(CourseManager), nameof(CourseManager.RegisterMatchParticipant), nameof(DummyParticipant), null);
                NativeHook(typeof(PlayerInfo), nameof(PlayerInfo.ExitGolfCart), nameof(DummyExitGolfCart), null);
                NativeHook(typeof(PlayerInfo), nameof(PlayerInfo.CanEnterGolfCart), nameof(DummyCanEnterGolfCart), null);
                NativeHook(typeof(PlayerGolfer), nameof(PlayerGolfer.ServerEliminate), nameof(DummyEliminate), null);
                dummyHooksInstalled = true;
            }
            catch (Exception ex) { Logger.LogWarning("[DUMMY] Unavailable: " + ex.Message); }
        }

        /// <summary>
        /// Runs only for the dummy and only on the server. Through reflection, it removes the
        /// dummy's entry from GameManager's remotePlayerPerconnectionId dictionary, keyed by its
        /// connectionToClient id.
        /// </summary>
        private static void RegisterDummyRendering(PlayerInfo playerInfo)
        {
            if (!IsDummy(playerInfo) || !NetworkServer.active) return;
            var values = (System.Collections.Generic.Dictionary<int, PlayerInfo>)
                AccessTools.Field(typeof(GameManager), "remotePlayerPerconnectionId").GetValue(GameManager.Instance);
            values.Remove(playerInfo.connectionToClient.connectionId);
        }

        /// <summary>
        /// For the dummy Guid, this sets both the display name and the rich-text-free name to
        /// "Training Golfer" and skips the original handler. Every other Guid runs the original.
        /// The triple-underscore parameters are Harmony's injected private fields.
        /// </summary>
        private static bool DummyIdentityChanged(PlayerId __instance, ulong currentGuid,
            ref string ___playerNameLocal, ref string ___playerNameNoRichText)
        {
            if (currentGuid != DummyGuid) return true;
            ___playerNameLocal = ___playerNameNoRichText = "Training Golfer";
            return false;
        }

        /// <summary>
        /// A dummy knockout is reported as not counted, and the original is skipped, so it does not
        /// score.
        /// </summary>
        private static bool DummyKnockoutScore(PlayerMovement knockedOutPlayer, ref bool knockoutCounted)
        {
            if (!IsDummy(knockedOutPlayer.PlayerInfo)) return true;
            knockoutCounted = false; return false;
        }
        /// <summary>
        /// Returning false skips RegisterMatchParticipant for the dummy, leaving it out of the
        /// match.
        /// </summary>
        private static bool DummyParticipant(PlayerGolfer participant) { return !IsDummy(participant.PlayerInfo); }
        private static bool DummyExitGolfCart(PlayerInfo __instance) { return !IsDummy(__instance); }
        /// <summary>
        /// Forces a false result for the dummy without running the original, so it can never enter
        /// a golf cart.
        /// </summary>
        private static bool DummyCanEnterGolfCart(PlayerInfo __instance, ref bool __result)
        {
            if (!IsDummy(__instance)) return true;
            __result = false; return false;
        }
        /// <summary>
        /// The dummy is never eliminated. Instead it is flagged so a later reset can restore it.
        /// Real golfers go through the original ServerEliminate.
        /// </summary>
        private static bool DummyEliminate(PlayerGolfer __instance)
        {
            if (!IsDummy(__instance.PlayerInfo)) return true;
            if (Instance != null) Instance.dummyNeedsReset = true;
            return false;
        }
    }
}
