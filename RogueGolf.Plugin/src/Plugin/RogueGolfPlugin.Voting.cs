using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using AntiCheat;
using BepInEx;
using BepInEx.Configuration;
using Core.Session;
using Core.Settings;
using Course.Background;
using Course.Event;
using Course.RandomBag;
using Course.Splines;
using HarmonyLib;
using Manager;
using Mirror;
using RogueGolf.Core;
using UI;
using UI.Buttons;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace RogueGolf.Plugin;

public sealed partial class RogueGolfPlugin : BaseUnityPlugin
{
    void SetupRule(RectTransform p, float y) { for (int i = 0; i < 76; i++) SetupSurface(p, 28 + i * 8, y, 4, 1, new Color32(211, 213, 180, 255)); }
    void SetupHelpBox(RectTransform p, string title, string description, float y = 559) { SetupRule(p, y - 6); SetupSurface(p, 28, y, 624, 64, SetupRow, 13); settingsHelpName = Label(p, 44, y + 6, 486, 22, title, 16, null, true); settingsHelp = Label(p, 44, y + 30, 492, 28, description, 12, Muted); SetupArt(p, 553, y + 5, 54, SetupGlyph.Golf, null, .23f); }
    /// <summary>
    /// The page dots are centred on x=348 (each dot's left edge is first + i*12 and it is 8 wide).
    /// At most 16 are drawn, but the offset is computed from the full page count.
    /// </summary>
    void SetupFooter(RectTransform p, int page, int pages, Action previous, Action next) { SetupAction(p, 28, 630, 164, 35, previous, Green, page > 0, null, "Previous", 19); Label(p, 240, 630, 204, 24, "Page " + (page + 1) + " of " + pages, 15, Muted, true).alignment = TMPro.TextAlignmentOptions.Center; float first = 342 - (pages - 1) * 6; for (int i = 0; i < Math.Min(pages, 16); i++) SetupSurface(p, first + i * 12, 658, 8, 8, i == page ? Green : SetupBorder, 4); SetupAction(p, 488, 630, 164, 35, next, Green, page < pages - 1, null, "Next", 19); SetupRule(p, 674); Label(p, 30, 679, 620, 18, "Arrows / D-pad: select  ·  Enter / A: use  ·  Esc / B: back", 11, Muted).alignment = TMPro.TextAlignmentOptions.Center; }
    /// <summary>
    /// Tier must be in the range 0–3, or indexing throws.
    /// </summary>
    Color SetupTierColor(int tier) => (new[] { new Color32(103,174,65,255), new Color32(52,126,232,255), new Color32(142,72,208,255), new Color32(223,79,101,255) })[tier];
    /// <summary>Host-only native storm staging.</summary>
    void SpawnThunderProof(bool here)
    {
        if (!NetworkServer.active || !enabledMode.Value || !EffectsPlaying || bridge == null || !bridge.CanStart(out _)) throw new InvalidOperationException("Thunder proof requires a compatible private host in active play.");
        if (worldEvents != null || HasModifier("law_of_zeus")) throw new InvalidOperationException("Clear Law of Zeus before spawning a manual test storm.");
        // Ticking first clears a storm that has already expired or whose run or hole has ended, so
        // a finished storm does not block the new request below.
        TickThunderProof();
        if (thunderProof != null) throw new InvalidOperationException("One test storm is already active. Let it finish or stop it first.");
        // The two-second spacing is stamped only after every check has passed, so a refused
        // request never pushes back the next allowed one.
        if (Time.timeAsDouble < thunderProofNext) throw new InvalidOperationException("Wait two seconds between storm requests.");
        var golfer = Players().FirstOrDefault(p => p.isLocalPlayer); if (golfer == null) throw new InvalidOperationException("Host golfer unavailable.");
        var at = golfer.transform.position;
        // The storm is dropped ahead on the flattened facing direction, at three quarters of the
        // native storm radius capped at 12 units; a radius of 10 gives 7.5 units, and a radius of
        // 20 gives 12.
        if (!here) { var ahead = golfer.transform.forward; ahead.y = 0; at += ahead.normalized * Math.Min(12f, GameManager.ItemSettings.ThunderstormRadius * .75f); }
        thunderProofNext = Time.timeAsDouble + 2; thunderProof = thunderAdapter.Spawn(at); thunderProofRun = EffectRunId; thunderProofHole = EffectHole; thunderProofStrikes = 0;
        Logger.LogInfo("[THUNDER] Spawned one ownerless vanilla storm netId=" + thunderProof.Storm.netId + " position=" + thunderProof.Storm.NetworkaimPoint + " " + ThunderstormAdapter.SettingsSummary());
    }
    void TickThunderProof()
    {
        if (thunderProof == null) return;
        // The storm belongs to one run and one hole. Any change of run id, hole, host role or
        // bridge readiness cancels it, so it cannot carry over.
        if (!NetworkServer.active || !enabledMode.Value || !EffectsPlaying || EffectRunId != thunderProofRun || EffectHole != thunderProofHole || bridge == null || !bridge.CanStart(out _)) { StopThunderProof(); return; }
        // StrikeCount is the number of strikes alive at this moment, so this keeps the highest
        // value seen over the storm's life for the expiry log.
        thunderProof.Observe(); thunderProofStrikes = Math.Max(thunderProofStrikes, thunderProof.StrikeCount);
        if (!thunderProof.Alive) { Logger.LogInfo("[THUNDER] Native expiry complete; peak observed concurrent strikes=" + thunderProofStrikes); thunderProof = null; }
    }
    /// <summary>
    /// The run id and hole are reset to sentinel values so that stale ownership cannot match a
    /// later check.
    /// </summary>
    void StopThunderProof() { if (thunderProof == null) return; thunderProof.Stop(); thunderProof = null; thunderProofRun = ""; thunderProofHole = -1; Logger.LogInfo("[THUNDER] Test storm and its pending strikes cancelled."); }
    /// <summary>
    /// Opening the tutorial marks it as seen and saves at once, which stops the attention effect
    /// for good. Tab 4 is the tutorial page.
    /// </summary>
    void OpenTutorial() { tutorialSeen.Value = true; Config.Save(); pauseTab = 4; settingsPage = 0; selected = 0; uiKey = ""; }
    void PrepareTutorialAttention(ScorecardShape button)
    {
        tutorialButton = (RectTransform)button.transform; tutorialButton.pivot = new Vector2(.5f, .5f); tutorialButton.anchoredPosition += new Vector2(54, -16);
        tutorialQuestion = (RectTransform)SetupArt(button.transform, 5, 8, 16, SetupGlyph.Question, null, 1).transform;
        var question = Label(tutorialQuestion, 0, -1, 16, 18, "?", 13, Color.white, true); question.alignment = TMPro.TextAlignmentOptions.Center; tutorialQuestion.pivot = new Vector2(.5f, .5f); tutorialQuestion.anchoredPosition += new Vector2(8, -8);
        float[] left = { 4, 106, 87 }, top = { -5, 4, 31 }; for (int i = 0; i < 3; i++) tutorialSparkles[i] = SetupArt(button.transform, left[i], top[i], 6, SetupGlyph.Spark, null, 0);
        // The start time is recorded only once, so rebuilding the button does not restart the
        // pulse animation.
        if (tutorialAttentionStarted < 0) tutorialAttentionStarted = Time.unscaledTime;
    }
    void UpdateTutorialAttention()
    {
        if (tutorialButton == null) return;
        // The attention effect runs only while setup is open, the tutorial tab is not showing, and
        // the tutorial has never been opened. Otherwise energy is 0, which hides the sparkles.
        bool active = setupOpen && pauseTab != 4 && !resetConfirmation && !tutorialSeen.Value;
        float elapsed = Time.unscaledTime - tutorialAttentionStarted;
        float energy = active ? TutorialPresentation.Pulse(elapsed) : 0;
        tutorialButton.localScale = Vector3.one * (1 + .04f * energy);
        if (tutorialQuestion != null) tutorialQuestion.localRotation = Quaternion.Euler(0, 0, active ? TutorialPresentation.Wobble(elapsed) : 0);
        foreach (var sparkle in tutorialSparkles) if (sparkle != null) sparkle.color = new Color(1, 1, 1, energy);
    }
    void DrawTutorial(RectTransform panel)
    {
        SetupSection(panel, 147, "HOW IT WORKS", "A normal first hole. An unreasonable finish.", SetupGlyph.Golf, 0);
        var titles = new TMPro.TextMeshProUGUI[TutorialPresentation.Bodies.Length]; var bodies = new TMPro.TextMeshProUGUI[titles.Length];
        for (int i = 0; i < titles.Length; i++) { titles[i] = Label(panel, 44, 0, 592, 18, TutorialPresentation.Headings[i], 14, null, true); bodies[i] = Label(panel, 44, 0, 592, 1, TutorialPresentation.Bodies[i], 12, Muted); bodies[i].richText = true; bodies[i].enableAutoSizing = false; }
        float size = 12; float total = 0;
        while (true) {
            // Each body's height is measured at the trial font size, plus 26 for its heading and
            // spacing. The font size drops by 0.5 until the total fits within 435, but never below
            // 10.
            total = 0; foreach (var body in bodies) { body.fontSize = size; total += body.GetPreferredValues(body.text, 592, float.PositiveInfinity).y + 26; }
            if (total <= 435 || size <= 10) break;
            size -= .5f;
        }
        float cursor = 193;
        for (int i = 0; i < bodies.Length; i++)
        {
            // The layout grows downward from 193: 19 for each heading, then the body's measured
            // height plus 7.
            titles[i].rectTransform.anchoredPosition = new Vector2(44, -cursor); cursor += 19;
            float height = bodies[i].GetPreferredValues(bodies[i].text, 592, float.PositiveInfinity).y;
            bodies[i].rectTransform.anchoredPosition = new Vector2(44, -cursor); bodies[i].rectTransform.sizeDelta = new Vector2(592, height + 1);
            cursor += height + 7;
        }
        SetupRule(panel, 634); Label(panel, 44, 640, 592, 32, "Make bad decisions, together.\n— Dalratia", 12, null, true).alignment = TMPro.TextAlignmentOptions.Center;
        SetupRule(panel, 674); Label(panel, 110, 679, 510, 18, "Arrows / D-pad: select  ·  Enter / A: use  ·  Esc / B: back", 11, Muted).alignment = TMPro.TextAlignmentOptions.Center;
    }
    void ConfigureVoting()
    {
        candidateCount = Config.Bind("Voting", "CandidateCount", RogueGolfDefaults.CandidateCards, new ConfigDescription("Maximum candidate count; smaller pools offer fewer cards.", new AcceptableValueRange<int>(2, 5)));
        voteSeconds = Config.Bind("Voting", "DurationSeconds", RogueGolfDefaults.VoteSeconds, new ConfigDescription("Host-authoritative voting deadline.", new AcceptableValueRange<float>(1, 120)));
        revealSeconds = Config.Bind("Voting", "RevealSeconds", RogueGolfDefaults.RevealSeconds, new ConfigDescription("Result display before next hole.", new AcceptableValueRange<float>(1, 15)));
        skipBudget = Config.Bind("Voting", "SharedSkips", RogueGolfDefaults.StartingSkips, new ConfigDescription("Soft skips per run; zero disables Skip.", new AcceptableValueRange<int>(0, 99)));
        voteChanges = Config.Bind("Voting", "AllowChanges", true, "Players may replace their vote until close.");
        earlyClose = Config.Bind("Voting", "CloseWhenAllVote", true, "Resolve once every eligible player has voted.");
        tieRule = Config.Bind("Voting", "TieRule", TieRule.Random, "Ties always use an equal-chance host random draw. Legacy values are reset to Random.");
        // TieRule is forced back to Random and saved, so the file always matches the behaviour:
        // ties are drawn at random whatever the stored value was.
        if (tieRule.Value != TieRule.Random) { tieRule.Value = TieRule.Random; Config.Save(); }
        seed = Config.Bind("Voting", "Seed", RogueGolfDefaults.Seed, "Zero chooses a seed each run; nonzero is reproducible.");
        ConfigureProgression();
        bridge = new NetworkBridge(this);
        PatchNetwork("OnStartServer", nameof(ServerStarted), false);
        PatchNetwork("OnStartClient", nameof(ClientStarted), false);
        PatchNetwork("OnClientSceneChanged", nameof(ClientSceneReady), false);
        PatchNetwork("OnServerDisconnect", nameof(ServerPeerLeft), true);
    }
    void PatchNetwork(string method, string hook, bool prefix)
    {
        // The lookup uses only methods declared on BNetworkManager itself. If the method is
        // missing, this fails at once instead of leaving the patch silently unapplied.
        var original = AccessTools.DeclaredMethod(typeof(BNetworkManager), method) ?? throw new MissingMethodException(method);
        var patch = new HarmonyMethod(typeof(RogueGolfPlugin), hook);
        // A prefix on OnServerDisconnect lets the bridge drop the peer while the connection is
        // still registered; the other hooks run as postfixes, after the native setup.
        harmony.Patch(original, prefix ? patch : null, prefix ? null : patch);
    }
    static void ServerStarted() => Instance?.NetworkAction(() => { Instance.bridge.StartServer(); Instance.customItems?.StartServer(); });
    static void ClientStarted() => Instance?.NetworkAction(() => { Instance.bridge.StartClient(); Instance.customItems?.StartClient(); });
    static void ClientSceneReady() => Instance?.QueuePeerSceneRefresh();
    /// <summary>
    /// __0 binds by position to the first argument of the patched method.
    /// </summary>
    static void ServerPeerLeft(NetworkConnectionToClient __0) => Instance?.bridge.Disconnect(__0.connectionId);
    /// <summary>
    /// Any networking exception marks the session as faulted. After that, BeginAuthoritativeRun
    /// refuses to start runs instead of running with half-started networking.
    /// </summary>
    void NetworkAction(Action action) { try { action(); } catch (Exception e) { networkFault = true; ShowNotice("RogueGolf networking unavailable; see log."); Logger.LogError(e); } }
    void ShowNotice(string message) { notice = message; noticeUntil = Time.realtimeSinceStartup + 8; }
    internal void NetLog(string message) => Logger.LogInfo("[NET] " + message);
    bool BeginAuthoritativeRun()
    {
        // Clients report success here because only the host starts an authoritative run.
        if (!NetworkServer.active) return true;
        EndRangeTesting(); if (Run.Active) return false;
        resetLiveSettings = null; customItems?.UseNextCourseSettings();
        // The config is reloaded so edits made between courses take effect. A file that cannot be
        // read blocks the start instead of falling back to stale values.
        try { Config.Reload(); } catch (Exception e) { ShowNotice("Cannot read RogueGolf config; course start blocked."); Logger.LogWarning(e); return false; }
        if (!enabledMode.Value) return true;
        // The default stage skips the bridge compatibility check. For any other stage, CanStart
        // writes its refusal reason into notice before it is shown.
        if (networkFault || stage.Value != default(PrototypeStage) && !bridge.CanStart(out notice)) { ShowNotice(notice); Logger.LogWarning("[RUN] Course start blocked: " + notice); return false; }
        // A zero seed draws from the current UTC ticks, truncated to 32 bits, so every run gets a
        // fresh seed; any nonzero config value is cast straight to uint, so a negative seed still
        // gives a fixed, reproducible run.
        runStage = stage.Value; notice = ""; lastWinnerVote = 0; var nextSeed = (uint)(seed.Value == 0 ? (int)(uint)DateTime.UtcNow.Ticks : seed.Value);
        try { BeginProgression(nextSeed); }
        catch (ArgumentException error) { ShowNotice("Invalid progression config: " + error.Message); Logger.LogWarning("[PROGRESSION] " + error.Message); return false; }
        // The same seed drives voting, progression and modifiers, but tie breaks always go through
        // SecureVoteRandom rather than the seeded draw.
        voting = new VoteCoordinator(new VoteSettings(candidateCount.Value, voteSeconds.Value, voteChanges.Value, earlyClose.Value, TieRule.Random, skipBudget.Value, revealSeconds.Value), nextSeed, runStage != PrototypeStage.Modifiers) { RandomChoice = SecureVoteRandom.Next };
        BeginModifiers(nextSeed);
        Logger.LogInfo("[MODIFIER] Run baseline=" + Physics.gravity.ToString("F4"));
        Run.Begin(Guid.NewGuid().ToString("N")); Logger.LogInfo("[RUN] seed=" + nextSeed + " stage=" + runStage);
        return true;
    }
    void OpenVote()
    {
        // Vote packets use the host's NetworkTime clock, not Unity realtime.
        if (runStage == PrototypeStage.Modifiers) PrepareProgressionVote(); else voting.Open(bridge.Eligible, NetworkTime.time);
        Run.Transition(RunState.PreparingVote, RunState.Voting, "VoteOpened"); Logger.LogInfo("[VOTE] Opened id=" + voting.Vote.Id + " candidates=" + string.Join(",", voting.Vote.Options.Select(o => o.Id)) + " eligible=" + voting.Vote.Eligible.Length + " skips=" + (runStage == PrototypeStage.Modifiers ? skipLedger.Shared : voting.Skips));
    }
    /// <summary>
    /// Candidates are drawn for the upcoming hole: the whole count for a vote or a Hybrid pick, one
    /// weighted draw for Random. Skip is offered while any eligible player can still pay for it;
    /// Random and Hybrid, or an empty pool ("none"), resolve at once.
    /// </summary>
    void PrepareProgressionVote()
    {
        var eligible = bridge.Eligible.ToArray(); votePlayers.Clear();
        foreach (var id in eligible) if (bridge.TryPlayerGuid(id, out var guid)) votePlayers[id] = guid;
        bossSelection = roundSelections.Boss;
        var candidates = ProgressionCandidates.Generate(modifiers, progression, Run.HoleIndex + 2, GameManager.CurrentCourse?.Holes?.Length ?? 9, bossSelection, progression.Selection == SelectionMode.Random ? 1 : voting.Settings.CandidateCount, selectionRandom);
        var skip = candidates.Length > 0 && eligible.Any(id => skipLedger.Remaining(SkipPayer(id)) > 0);
        var options = candidates.Length == 0 ? new[] { new VoteOption("none", "No eligible modifier", "Nothing left to add.") }
            : skip ? candidates.Append(new VoteOption("skip", "Skip", progression.SkipEffect == SkipBehavior.VanillaHole ? "Play the next hole without modifiers." : "Add no new modifier.")).ToArray() : candidates;
        voting.Open(eligible, NetworkTime.time, options);
        voting.Vote.MaySkip = id => skipLedger.Remaining(SkipPayer(id)) > 0;
        if (candidates.Length == 0 || progression.Selection != SelectionMode.Vote) voting.Vote.ResolveAutomatic(ProgressionCandidates.Automatic(candidates, progression, skip, selectionRandom));
    }
    /// <summary>
    /// A skip is paid by the players who voted for it, or by every eligible player who still has
    /// one when it was drawn automatically; Vanilla Hole also suspends the stack for the next hole.
    /// The latest 64 choices are kept for the scorecard.
    /// </summary>
    void ApplyProgressionWinner()
    {
        var vote = voting.Vote; var acquired = false;
        if (vote.Winner == "skip")
        {
            var payers = vote.Ballots.Where(b => b.Value == "skip").Select(b => SkipPayer(b.Key)).ToArray();
            if (payers.Length == 0) payers = vote.Eligible.Select(SkipPayer).Where(g => skipLedger.Remaining(g) > 0).ToArray();
            if (!skipLedger.Charge(payers)) Logger.LogWarning("[PROGRESSION] Skip could not be charged");
            else if (progression.SkipEffect == SkipBehavior.VanillaHole) modifiers.SuspendForHole(Run.HoleIndex + 1);
        }
        else if (vote.Winner != "none") { ActivateModifier(vote.Winner); acquired = true; }
        roundSelections.Resolve(acquired); selectionNumber++;
        runHistory.Add(new RunChoice(Run.HoleIndex + 2, vote.Winner, roundSelections.Boss, roundSelections.PickIndex, roundSelections.PickCount, roundSelections.AcquisitionOrdinal));
        if (runHistory.Count > 64) runHistory.RemoveAt(0);
    }
    ulong SkipPayer(int connection) => votePlayers.TryGetValue(connection, out var guid) || bridge.TryPlayerGuid(connection, out guid) ? guid : 0;
    Dictionary<int, int> PersonalSkipView() => skipLedger == null || bridge == null ? new Dictionary<int, int>() : bridge.Eligible.ToDictionary(id => id, id => skipLedger.Remaining(SkipPayer(id)));
    /// <summary>
    /// Twice a second: while the policy allows it, the rate limiters of verified players are swapped
    /// for relaxed copies; once it no longer does, the native ones are put back.
    /// </summary>
    void TickRateCompatibility()
    {
        if (Time.realtimeSinceStartup < nextRateReview) return; nextRateReview = Time.realtimeSinceStartup + .5;
        if (!CompatibilityPolicy.MayRelax(enabledMode.Value, NetworkServer.active, bridge != null && bridge.IsPrivateSession, bridge != null && NetworkServer.connections.Keys.Any(id => id != bridge.HostId && bridge.Verified(id)), Run.State == RunState.PlayingHole)) { RestoreRateCompatibility(true); return; }
        foreach (var pair in CompatibilityPolicy.Fields)
            foreach (var owner in FindObjectsByType(AccessTools.TypeByName(pair.Key), FindObjectsSortMode.None).OfType<NetworkBehaviour>())
            {
                if (rateOwners.ContainsKey(owner) || owner.connectionToClient == null || !bridge.Verified(owner.connectionToClient.connectionId)) continue;
                var leases = pair.Value.Select(name => AccessTools.Field(owner.GetType(), name)).Where(f => f?.GetValue(owner) is RateLimiter).Select(f => { var n = (RateLimiter)f.GetValue(owner); return new RateLease { Field = f, Native = n, Relaxed = new RateLimiter(CompatibilityPolicy.Interval(n.minInterval), CompatibilityPolicy.Suspicion(n.suspicionLimit), CompatibilityPolicy.Confirmation(n.confirmationLimit), CompatibilityPolicy.ResetGap(n.resetGap)) }; }).ToList();
                foreach (var lease in leases) { lease.Field.SetValue(owner, lease.Relaxed); lease.Applied = true; }
                rateOwners[owner] = leases; Logger.LogInfo("[RATE] Relaxed " + leases.Count + " limiters on " + owner.GetType().Name + " connection=" + owner.connectionToClient.connectionId);
            }
    }
    void RestoreRateCompatibility(bool logged)
    {
        foreach (var pair in rateOwners) if (pair.Key != null) foreach (var lease in pair.Value.Where(l => l.Applied)) { lease.Field.SetValue(pair.Key, lease.Native); lease.Applied = false; }
        if (logged && rateOwners.Count > 0) Logger.LogInfo("[RATE] Restored native limiters on " + rateOwners.Count + " components");
        rateOwners.Clear();
    }
    /// <summary>
    /// An intent is dropped unless its run id and vote id match the current ones, so late packets
    /// from an earlier vote are ignored. Only the host connection may break a tie with HostChoose.
    /// </summary>
    internal void AcceptIntent(int player, Packet packet) { if (!NetworkServer.active || !Run.Active || voting?.Vote == null || packet.RunId != Run.RunId || packet.VoteId != voting.Vote.Id) return; var changed = false; if (packet.Kind == PacketKind.Vote && Run.State == RunState.Voting) { if (runStage != PrototypeStage.Modifiers || progression.Selection == SelectionMode.Vote) changed = voting.Vote.Cast(player, packet.Option, NetworkTime.time); } if (packet.Kind == PacketKind.BreakTie && player == bridge.HostId) changed = voting.Vote.HostChoose(packet.Option, NetworkTime.time); if (changed) { Logger.LogInfo("[VOTE] Accepted connection=" + player + " option=" + packet.Option + " vote=" + packet.VoteId); TickVote(); Publish(); } }
    /// <summary>
    /// A host disconnect ends the whole run. A guest who leaves is removed from the vote, which may
    /// then resolve early.
    /// </summary>
    internal void PeerDisconnected(int id) { customItems?.PeerDisconnected(id); if (id == bridge.HostId) { ClearRunResources(); Run.Stop("HostDisconnect"); } else if (voting?.Vote != null && voting.Vote.Disconnect(id)) { TickVote(); Publish(); } }
    void TickVote()
    {
        // Votes advance only while the intermission gate is held.
        if (!gate.Held || !((runStage == PrototypeStage.Voting || runStage == PrototypeStage.Modifiers) && voting?.Vote != null)) return;
        var changed = voting.Tick(NetworkTime.time);
        if (voting.Vote.Closed && Run.State == RunState.Voting) Run.Transition(RunState.Voting, RunState.ResolvingVote, "VoteClosed");
        // lastWinnerVote ensures the winner is applied and revealed only once per vote, even
        // though Tick keeps running while the winner stays set.
        if (voting.Vote.Winner != "" && lastWinnerVote != voting.Vote.Id) {
            lastWinnerVote = voting.Vote.Id;
            if (runStage == PrototypeStage.Modifiers) ApplyProgressionWinner();
            Run.Transition(RunState.ResolvingVote, RunState.ApplyingModifier, runStage == PrototypeStage.Modifiers ? "ModifierWinnerReveal" : "DummyWinnerReveal");
            Logger.LogInfo("[VOTE] Winner=" + voting.Vote.Winner + " vote=" + lastWinnerVote + " skips=" + (runStage == PrototypeStage.Modifiers ? skipLedger.Shared : voting.Skips) + " effect=" + (modifiers == null ? "none" : string.Join(",", modifiers.Active.Select(e => e.Id))));
        }
        if (changed) Publish();
        if (voting.RevealUntil > 0 && NetworkTime.time >= voting.RevealUntil)
        {
            // In modifier mode, a round with several picks reopens a fresh vote after each reveal.
            // The intermission is released only after the last pick.
            if (runStage == PrototypeStage.Modifiers && roundSelections.Advance())
            {
                voting.ClearVote(); Run.Transition(RunState.ApplyingModifier, RunState.PreparingVote, "NextRoundPick"); OpenVote(); Publish();
            }
            else ReleaseIntermission();
        }
    }
    internal void Publish()
    {
        // Never publish from other clients.
        if (bridge == null || !NetworkServer.active || quitting) return;
        var vote = voting?.Vote;
        // Every snapshot gets a higher revision number so clients can order the snapshots they
        // receive. During range testing the state is reported as Playing.
        bridge.SendSnapshot(new RunSnapshot { Session = bridge.Session, Revision = ++snapshotRevision, RunId = EffectRunId, State = RangeTesting ? RunState.PlayingHole : Run.State, Hole = EffectHole, Density = density,
            RoundOrdinal = roundSelections.RoundOrdinal, AcquisitionOrdinal = roundSelections.AcquisitionOrdinal, CurrentRoundPickIndex = roundSelections.PickIndex, CurrentRoundPickCount = roundSelections.PickCount,
            Progression = progression, SelectionNumber = selectionNumber, BossSelection = bossSelection, SummaryComplete = summaryComplete,
            History = runHistory.ToArray(), PersonalSkips = PersonalSkipView(), ModifierMode = runStage == PrototypeStage.Modifiers, GravityBaseline = gravityBaseline,
            ModifierSettings = modifierSettings, PlayerShotFactors = new Dictionary<ulong, float>(playerShotFactors),
            AvailableModifiers = modifiers?.Available ?? new string[0], ActiveModifiers = modifiers?.Active ?? new ActiveModifier[0],
            Skips = runStage == PrototypeStage.Modifiers ? skipLedger?.Shared ?? 0 : voting?.Skips ?? 0, Seed = progressionSeed, Settings = voting?.Settings ?? new VoteSettings(RogueGolfDefaults.CandidateCards,RogueGolfDefaults.VoteSeconds,true,true,TieRule.Random,RogueGolfDefaults.StartingSkips,RogueGolfDefaults.RevealSeconds),
            Host = bridge.HostId, VoteId = vote?.Id ?? 0, Deadline = vote?.Deadline ?? releaseAt, TieDeadline = vote?.TieDeadline ?? 0, RevealUntil = voting?.RevealUntil ?? 0,
            NextCycleAt = EffectsPlaying ? nextWorldTick : 0, Winner = vote?.Winner ?? "", Options = vote?.Options ?? new VoteOption[0],
            Eligible = vote?.Eligible ?? new int[0], Ballots = vote == null ? new Dictionary<int,string>() : vote.Ballots.ToDictionary(x => x.Key, x => x.Value), Tied = vote?.Tied ?? new string[0], Notice = notice });
    }
    internal void SnapshotReceived(RunSnapshot snapshot) { ReceiveEffects(snapshot); Logger.LogInfo("[NET] Snapshot rev=" + snapshot.Revision + " state=" + snapshot.State + " vote=" + snapshot.VoteId + " ballots=" + snapshot.Ballots.Count + " skips=" + snapshot.Skips + " winner=" + snapshot.Winner); }
    void ClearRunResources()
    {
        RestoreRateCompatibility(false); resetLiveSettings = null; customItems?.UseNextCourseSettings(); customItems?.Cleanup("run resources cleared"); RemoveDummy(); testingRangeId = ""; CloseTestingMenu();
        // Only a round that was still pending or advancing is logged as cancelled before the
        // reset.
        if (roundSelections.Status == RoundSelectionStatus.Voting || roundSelections.Status == RoundSelectionStatus.Revealing) Logger.LogInfo("[DENSITY] Cancel pending round=" + roundSelections.RoundOrdinal + " pick=" + roundSelections.PickIndex + "/" + roundSelections.PickCount + " status=" + roundSelections.Status);
        roundSelections.Cancel(); gate.Cancel(); RestoreEffects(); modifiers = null; voting = null; lastWinnerVote = 0;
    }
    bool MatchSetupVisible => (InputManager.CurrentModeMask & InputMode.COURSE_SETUP_GUI) != 0 && (InputManager.CurrentMode == InputMode.COURSE_SETUP_GUI || setupOpen && uiFocus);
    RunSnapshot View => bridge?.Replica.Current;
    bool OverlayVisible => View is { State: RunState.Voting or RunState.ResolvingVote or RunState.ApplyingModifier or RunState.PreparingVote };
    bool Paused => !MatchSetupVisible && (InputManager.CurrentModeMask & InputMode.MENU_GUI) != 0 && (InputManager.CurrentMode == InputMode.MENU_GUI || uiFocus);
    bool NativeMenuFocused => InputManager.CurrentMode == InputMode.MENU_GUI || InputManager.CurrentMode == InputMode.COURSE_SETUP_GUI || InputManager.CurrentMode == InputMode.CONSOLE || InputManager.CurrentMode == InputMode.GUI;
    bool InputAvailable => Application.isFocused && !NativeMenuFocused && InputManager.CurrentMode != InputMode.HIDDEN_GAME && InputManager.CurrentMode != InputMode.HOLE_MAKER && InputManager.CurrentMode != InputMode.BAG;
    bool SummaryVisible => View is { SummaryComplete: true } && dismissedSummary != View.RunId && !NativeMenuFocused;
    /// <summary>
    /// The registry is rebuilt only when the snapshot's settings object changes identity. Fallback
    /// defaults are used when there is no snapshot yet.
    /// </summary>
    ModifierRegistry UiRegistry { get { if (!ReferenceEquals(hudSettings, View?.ModifierSettings) || hudRegistry == null) { hudSettings = View?.ModifierSettings ?? new ModifierSettings(RogueGolfDefaults.PowerSurge, RogueGolfDefaults.HeavyBall, RogueGolfDefaults.Featherweight, RogueGolfDefaults.LowGravity, RogueGolfDefaults.HighGravity, null); hudRegistry = ModifierRegistry.Create(hudSettings); } return hudRegistry; } }
    /// <summary>Skip is legal only while the player's own counter remains positive.</summary>
    bool CanChoose(RunSnapshot s, string option) { if (s.ModifierMode && s.Progression.Selection != SelectionMode.Vote) return false; if (s.State == RunState.ResolvingVote) return s.Recipient == s.Host && s.Tied.Contains(option) && s.Winner == ""; if (s.ModifierMode && option == "skip" && (!s.PersonalSkips.TryGetValue(s.Recipient, out var personal) || personal <= 0)) return false; return s.State == RunState.Voting && s.Eligible.Contains(s.Recipient) && (s.Settings.AllowChanges || !s.Ballots.ContainsKey(s.Recipient)); }
    void Choose(string option) { if (InputAvailable && View is { } s && CanChoose(s, option)) bridge.Vote(option, s.State == RunState.ResolvingVote); }
    void SetUiFocus(bool value)
    {
        // Focus is not taken if PLUGIN_GUI is already enabled by another holder.
        if (value && (InputManager.CurrentModeMask & InputMode.PLUGIN_GUI) != 0) return;
        if (uiFocus == value) return; uiFocus = value;
        // During quit the mode is left alone, so the input manager is not touched while it shuts
        // down.
        if (value) InputManager.EnableMode(InputMode.PLUGIN_GUI); else if (!quitting) InputManager.DisableMode(InputMode.PLUGIN_GUI);
        uiKey = "";
    }
}
