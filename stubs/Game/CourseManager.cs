// Stand-in for the game's CourseManager: server-side course flow (course start, hole load, countdown, play, hole over, next match, course end) and the leaderboard; not the game's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Core.Settings;
using Course.Event;
using Mirror;
using UnityEngine;

// Flow (server): ServerStartCourse -> ServerLoadHole -> (scene built) ServerOnHoleLoaded -> ServerStartMatch [Countdown]
// -> ServerBeginPlay [Ongoing] -> ServerEndMatch [MatchOver] -> (after NextMatchDelaySeconds) ServerStartNextMatch -> ServerLoadHole ... -> ServerEndCourse [CourseOver].
public class CourseManager : SingletonNetworkBehaviour<CourseManager>
{
    public MatchTimingSettings Timing;
    MatchState matchState;
    int currentHoleCourseIndex = -1;
    double stateEndTime;
    bool nextMatchRequested;
    HashSet<PlayerGolfer> matchParticipants = new HashSet<PlayerGolfer>();
    readonly Dictionary<ulong, PlayerState> playerStates = new Dictionary<ulong, PlayerState>();

    public static int CurrentHoleCourseIndex => HasInstance ? Instance.currentHoleCourseIndex : -1;
    public static MatchState MatchState => HasInstance ? Instance.matchState : MatchState.None;
    public static event Action<MatchState> MatchStateChanged;

    protected override void Awake() { base.Awake(); if (Timing == null) Timing = MatchTimingSettings.CreateDefault(); }

    // Best first: fewest strokes over the course, then most holes scored.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static PlayerState[] GetSortedPlayerStates()
        => HasInstance ? Instance.playerStates.Values.OrderBy(s => s.isInSpectatorMode).ThenBy(s => s.score).ThenByDescending(s => s.holesScored).ThenBy(s => s.playerName).ToArray() : Array.Empty<PlayerState>();

    public static bool TryGetPlayerState(ulong guid, out PlayerState state) { state = null; return HasInstance && Instance.playerStates.TryGetValue(guid, out state); }

    // ---- course flow (server) ----
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ServerStartCourse(CourseData course)
    {
        if (!NetworkServer.active) throw new InvalidOperationException("Only the server starts a course.");
        if (course == null || course.Holes.Length == 0) throw new ArgumentException("A course needs holes.", nameof(course));
        GameManager.SetCurrentCourse(course);
        foreach (var s in playerStates.Values) { s.strokes = s.courseStrokes = s.holesScored = s.knockouts = s.eliminations = 0; s.resolution = PlayerMatchResolution.None; }
        Debug.Log($"[Course] Start '{course.DisplayName}' with {course.Holes.Length} holes");
        ServerLoadHole(0);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ServerLoadHole(int holeIndex)
    {
        var course = GameManager.CurrentCourse;
        currentHoleCourseIndex = holeIndex;
        matchParticipants.Clear();
        nextMatchRequested = false;
        SetState(MatchState.Loading, 0);
        Debug.Log($"[Course] Loading hole {holeIndex + 1}/{course.Holes.Length}: {course.Holes[holeIndex].Scene.Name}");
        ((BNetworkManager)NetworkManager.singleton).ServerChangeScene(course.Holes[holeIndex].Scene.Name);
    }

    // The hole builder calls this on the server once the hole's scene and objects exist.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ServerOnHoleLoaded()
    {
        if (!NetworkServer.active || matchState != MatchState.Loading) return;
        ServerStartMatch();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ServerStartMatch()
    {
        foreach (var s in playerStates.Values) { s.strokes = 0; s.resolution = PlayerMatchResolution.None; }
        foreach (var player in GameManager.Players.ToArray()) ServerAddToMatch(player);
        SetState(MatchState.Countdown, NetworkTime.time + Timing.CountdownSeconds);
        Debug.Log($"[Course] Hole {currentHoleCourseIndex + 1} countdown, participants={matchParticipants.Count}");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ServerBeginPlay()
    {
        SetState(MatchState.Ongoing, NetworkTime.time + MatchSetupRules.GetValue(MatchSetupRules.Rule.HoleTimeLimit));
        Debug.Log($"[Course] Hole {currentHoleCourseIndex + 1} tee off");
    }

    // Hole over: unfinished participants get the penalty, strokes go into the course total.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ServerEndMatch()
    {
        foreach (var golfer in matchParticipants.Where(g => g != null).ToArray())
        {
            if (!golfer.IsMatchResolved) golfer.ServerSetMatchResolution(PlayerMatchResolution.Unknown);
            if (StateOf(golfer.PlayerInfo) is PlayerState s) { s.strokes = golfer.Strokes; s.resolution = golfer.MatchResolution; }
        }
        foreach (var s in playerStates.Values.Where(s => !s.isInSpectatorMode))
        {
            if (s.resolution != PlayerMatchResolution.Scored) s.strokes += Mathf.RoundToInt(Timing.StrokePenaltyUnfinished);
            s.courseStrokes += s.strokes;
        }
        SetState(MatchState.MatchOver, NetworkTime.time + Timing.NextMatchDelaySeconds);
        NextMatchCountdown.Show(stateEndTime);
        Debug.Log($"[Course] Hole {currentHoleCourseIndex + 1} over: " + string.Join(", ", GetSortedPlayerStates().Select(s => s.playerName + "=" + s.courseStrokes)));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ServerStartNextMatch(bool skipInventories)
    {
        if (!NetworkServer.active) return;
        NextMatchCountdown.Hide();
        if (!skipInventories) foreach (var player in GameManager.Players) ClearInventory(player.Inventory);
        var course = GameManager.CurrentCourse;
        if (course == null || currentHoleCourseIndex + 1 >= course.Holes.Length) ServerEndCourse();
        else ServerLoadHole(currentHoleCourseIndex + 1);
    }

    static void ClearInventory(PlayerInventory inventory)
    {
        if (inventory == null) return;
        inventory.TryDeselectItem(false, true);
        for (int i = 0; i < inventory.slots.Count; i++) inventory.slots[i] = new InventorySlot(ItemType.None, 0);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ServerEndCourse()
    {
        SetState(MatchState.CourseOver, 0);
        Debug.Log("[Course] Course over: " + string.Join(", ", GetSortedPlayerStates().Select(s => s.playerName + "=" + s.courseStrokes)));
    }

    void Update()
    {
        if (!NetworkServer.active) return;
        double now = NetworkTime.time;
        switch (matchState)
        {
            case MatchState.Countdown when now >= stateEndTime: ServerBeginPlay(); break;
            case MatchState.Ongoing when now >= stateEndTime || matchParticipants.Count > 0 && matchParticipants.All(g => g == null || g.IsMatchResolved): ServerEndMatch(); break;
            case MatchState.MatchOver when !nextMatchRequested && now >= stateEndTime: nextMatchRequested = true; ServerStartNextMatch(false); break;
        }
    }

    // ---- players (server) ----
    // Called by GameManager.RegisterPlayer on the server for every player that spawns.
    // A golfer gets a scoreboard entry when it joins a hole; registering again marks an entry reconnected.
    internal void ServerOnPlayerRegistered(PlayerInfo player)
    {
        var state = player.PlayerId != null && playerStates.ContainsKey(player.PlayerId.Guid) ? StateOf(player) : null;
        if (state != null) { state.isConnected = true; state.connectionId = player.connectionToClient?.connectionId ?? -1; }
        if (matchState == MatchState.Countdown || matchState == MatchState.Ongoing) ServerAddToMatch(player);
    }

    void ServerAddToMatch(PlayerInfo player)
    {
        if (player == null) return;
        var golfer = player.AsGolfer;
        RegisterMatchParticipant(golfer);
        if (!matchParticipants.Contains(golfer)) return;
        var tee = GolfTeeingPlatform.Main;
        int slot = matchParticipants.Count - 1;
        var position = tee != null ? tee.GetSpawnPosition(slot) : Vector3.up;
        var rotation = tee != null ? tee.transform.rotation : Quaternion.identity;
        golfer.ServerResetForHole();
        player.Movement.Teleport(position, rotation, true);
        golfer.ServerSpawnBall(position + rotation * Vector3.forward * .8f + Vector3.down * .8f, rotation);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void RegisterMatchParticipant(PlayerGolfer participant)
    {
        if (!HasInstance || participant == null || !Instance.matchParticipants.Add(participant)) return;
        var state = Instance.StateOf(participant.PlayerInfo);
        if (state != null) { state.resolution = PlayerMatchResolution.None; state.isInSpectatorMode = false; }
    }

    // A golfer's hole ended (holed out, or another resolution the golfer set).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void InformPlayerFinishedHole(PlayerGolfer golfer)
    {
        if (!HasInstance || golfer == null || !(Instance.StateOf(golfer.PlayerInfo) is PlayerState state)) return;
        state.strokes = golfer.Strokes; state.resolution = golfer.MatchResolution;
        if (state.resolution == PlayerMatchResolution.Scored) state.holesScored++;
        Debug.Log($"[Course] {state.playerName} finished hole {CurrentHoleCourseIndex + 1}: {state.resolution} in {state.strokes} strokes");
    }

    // A player was knocked out; the knockout counts when the player takes part in the running hole.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void InformPlayerKnockedOut(PlayerMovement knockedOutPlayer, KnockoutType knockoutType, ref bool knockoutCounted)
    {
        knockoutCounted = false;
        if (!HasInstance || !NetworkServer.active || knockedOutPlayer == null) return;
        var golfer = knockedOutPlayer.PlayerInfo.AsGolfer;
        if (!Instance.matchParticipants.Contains(golfer) || MatchState != MatchState.Ongoing) return;
        if (Instance.StateOf(knockedOutPlayer.PlayerInfo) is PlayerState state) state.knockouts++;
        knockoutCounted = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void InformPlayerEliminated(PlayerGolfer eliminatedPlayer)
    {
        if (!HasInstance || eliminatedPlayer == null) return;
        if (Instance.StateOf(eliminatedPlayer.PlayerInfo) is PlayerState state) { state.eliminations++; state.resolution = PlayerMatchResolution.Eliminated; }
    }

    internal void ServerOnDisconnected(int connectionId)
    {
        foreach (var s in playerStates.Values.Where(s => s.connectionId == connectionId)) { s.isConnected = false; s.resolution = PlayerMatchResolution.Disconnected; }
        matchParticipants.RemoveWhere(g => g == null || g.PlayerInfo.connectionToClient?.connectionId == connectionId);
    }

    PlayerState StateOf(PlayerInfo player)
    {
        if (player == null || player.PlayerId == null) return null;
        ulong guid = player.PlayerId.Guid;
        if (!playerStates.TryGetValue(guid, out var state))
            playerStates[guid] = state = new PlayerState { playerGuid = guid, playerName = player.name, connectionId = player.connectionToClient?.connectionId ?? -1 };
        state.isInSpectatorMode = player.AsSpectator != null && player.AsSpectator.IsSpectating;
        return state;
    }

    // ---- state sync ----
    void SetState(MatchState state, double endTime)
    {
        matchState = state; stateEndTime = endTime;
        if (NetworkServer.active) NetworkServer.SendToAll(CurrentStateMessage());
        MatchStateChanged?.Invoke(state);
    }

    internal CourseStateMessage CurrentStateMessage()
    {
        var course = GameManager.CurrentCourse;
        return new CourseStateMessage { courseName = course != null ? course.DisplayName : "", holeCount = course != null ? course.Holes.Length : 0, holeIndex = currentHoleCourseIndex, matchState = matchState, stateEndTime = stateEndTime };
    }

    // Client side (not the host): mirror the server's state.
    internal void ClientApply(CourseStateMessage message)
    {
        if (NetworkServer.active) return;
        if (message.holeCount > 0 && (GameManager.CurrentCourse == null || GameManager.CurrentCourse.DisplayName != message.courseName || GameManager.CurrentCourse.Holes.Length != message.holeCount))
            GameManager.SetCurrentCourse(CourseData.Create(message.courseName, message.holeCount));
        currentHoleCourseIndex = message.holeIndex; matchState = message.matchState; stateEndTime = message.stateEndTime;
        if (matchState == MatchState.MatchOver) NextMatchCountdown.Show(stateEndTime); else NextMatchCountdown.Hide();
        MatchStateChanged?.Invoke(matchState);
    }
}
