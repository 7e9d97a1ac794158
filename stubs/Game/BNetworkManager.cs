// Stand-in for the game's network manager (a Mirror NetworkManager): Steam identity and lobby of the session, player spawning, course state and scene changes to clients; not the game's code.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Core.Session;
using Course.Event;
using Manager;
using Mirror;
using SharedAssembly;
using Steamworks;
using Steamworks.Data;
using UnityEngine;

public class BNetworkManager : NetworkManager
{
    public const string LobbyModeKey = "sbg_lobbyMode";
    public static event Action WillChangeScene;
    public LobbyMode lobbyMode = LobbyMode.Private;
    static Lobby lobby;
    static bool hasLobby;
    readonly Dictionary<int, ulong> steamGuidPerConnectionId = new Dictionary<int, ulong>();
    // Templates the server spawns from (besides playerPrefab); each gets an asset id from its name so both processes agree.
    public readonly List<GameObject> spawnPrefabs = new List<GameObject>();

    // The lobby this process hosts or has joined.
    public static bool TryGetSteamLobby(out Lobby steamLobby) { steamLobby = lobby; return hasLobby && lobby.Exists; }

    public bool TryGetSteamPlayerGuid(NetworkConnectionToClient connection, out ulong guid)
    {
        guid = 0;
        if (connection == null) return false;
        if (connection == NetworkServer.localConnection) { guid = SteamClient.IsValid ? SteamClient.SteamId.Value : 0; return guid != 0; }
        return steamGuidPerConnectionId.TryGetValue(connection.connectionId, out guid);
    }

    void ApplyLobbyMode()
    {
        if (lobbyMode == LobbyMode.Private) lobby.SetPrivate(); else if (lobbyMode == LobbyMode.FriendsOnly) lobby.SetFriendsOnly(); else lobby.SetPublic();
        lobby.SetData(LobbyModeKey, LobbyModes.ToLobbyData(lobbyMode));
    }
    static void LeaveLobby() { if (hasLobby && SteamClient.IsValid) lobby.Leave(); hasLobby = false; }

    // ---- server ----
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnStartServer()
    {
        base.OnStartServer();
        RegisterSerializers();
        RegisterSpawnPrefabs();
        NetworkServer.RegisterHandler<SteamIdentityMessage>(OnSteamIdentity, false);
        if (SteamClient.IsValid) { lobby = Lobby.Create(); hasLobby = true; ApplyLobbyMode(); lobby.SetData("sbg_version", GameVersion.Current); }
        // A player is in the host's lobby before its connection does anything else (Steam joins the lobby first), so the
        // lobby goes out ahead of the game's own connect handling.
        var connected = NetworkServer.OnConnectedEvent;
        NetworkServer.OnConnectedEvent = conn => { if (hasLobby && conn != NetworkServer.localConnection) conn.Send(new SteamLobbyMessage { lobbyId = lobby.Id.Value }); connected?.Invoke(conn); };
    }

    public override void OnStopServer() { LeaveLobby(); steamGuidPerConnectionId.Clear(); base.OnStopServer(); }

    void OnSteamIdentity(NetworkConnectionToClient connection, SteamIdentityMessage message)
    {
        if (message.steamId == 0 || !GameVersion.IsCompatible(message.gameVersion)) { Debug.LogWarning($"[Net] Refused connection {connection.connectionId}: version '{message.gameVersion}'"); connection.Disconnect(); return; }
        steamGuidPerConnectionId[connection.connectionId] = message.steamId;
        PlayerId.RememberName(message.steamId, message.playerName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnServerConnect(NetworkConnectionToClient conn) => base.OnServerConnect(conn);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnServerReady(NetworkConnectionToClient conn)
    {
        base.OnServerReady(conn);
        if (CourseManager.HasInstance) conn.Send(CourseManager.Instance.CurrentStateMessage());
    }

    // Each connection's player starts on the tee (the course places it again when a hole starts).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnServerAddPlayer(NetworkConnectionToClient conn)
    {
        if (conn.identity != null) return;
        var tee = GolfTeeingPlatform.Main;
        int slot = NetworkServer.connections.Count - 1;
        var position = tee != null ? tee.GetSpawnPosition(slot) : Vector3.up;
        var rotation = tee != null ? tee.transform.rotation : Quaternion.identity;
        ulong guid = TryGetSteamPlayerGuid(conn, out var g) ? g : 1000UL + (ulong)conn.connectionId;
        var player = PlayerInfo.Create(guid, new Friend(guid).Name, position, rotation);
        NetworkServer.AddPlayerForConnection(conn, player.gameObject);
        // In the driving range each player gets a ball to hit right away.
        if (DrivingRangeManager.HasInstance) player.AsGolfer.ServerSpawnBall(position + rotation * Vector3.forward * .8f + Vector3.down * .8f, rotation);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnServerDisconnect(NetworkConnectionToClient conn)
    {
        if (CourseManager.HasInstance) CourseManager.Instance.ServerOnDisconnected(conn.connectionId);
        GameManager.ServerForgetConnection(conn.connectionId);
        steamGuidPerConnectionId.Remove(conn.connectionId);
        base.OnServerDisconnect(conn);
    }

    public override void ServerChangeScene(string newSceneName)
    {
        WillChangeScene?.Invoke();
        base.ServerChangeScene(newSceneName);
    }

    // ---- client ----
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnStartClient()
    {
        base.OnStartClient();
        RegisterSerializers();
        RegisterSpawnPrefabs();
        NetworkClient.RegisterHandler<SteamLobbyMessage>(OnSteamLobby, false);
        NetworkClient.RegisterHandler<CourseStateMessage>(OnCourseState, false);
        var connected = NetworkClient.OnConnectedEvent;
        NetworkClient.OnConnectedEvent = () => { SendIdentity(); connected?.Invoke(); };
    }

    public override void OnStopClient() { if (!NetworkServer.active) LeaveLobby(); base.OnStopClient(); }

    // Sent as soon as the transport connects (before the game's own connect handling, which may be held).
    void SendIdentity()
    {
        if (NetworkServer.active || !SteamClient.IsValid) return;
        NetworkClient.Send(new SteamIdentityMessage { steamId = SteamClient.SteamId.Value, playerName = SteamClient.Name, gameVersion = GameVersion.Current });
    }

    void OnSteamLobby(SteamLobbyMessage message)
    {
        if (NetworkServer.active || !SteamClient.IsValid) return;
        if (Lobby.TryJoin(message.lobbyId, out var joined)) { lobby = joined; hasLobby = true; }
        else Debug.LogWarning("[Net] Could not join the host's lobby " + message.lobbyId);
    }

    void OnCourseState(CourseStateMessage message) { if (CourseManager.HasInstance) CourseManager.Instance.ClientApply(message); }

    public override void OnClientChangeScene(string newSceneName) { WillChangeScene?.Invoke(); base.OnClientChangeScene(newSceneName); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnClientConnect() => base.OnClientConnect();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnClientSceneChanged() => base.OnClientSceneChanged();

    static void RegisterSerializers() { SessionMessages.RegisterSerializers(); CourseStateMessage.RegisterSerializers(); }

    void RegisterSpawnPrefabs()
    {
        foreach (var prefab in new List<GameObject>(spawnPrefabs) { playerPrefab })
        {
            var identity = prefab != null ? prefab.GetComponent<NetworkIdentity>() : null;
            if (identity == null) continue;
            if (identity.assetId == 0) identity.assetId = AssetIdFor(prefab.name);
            NetworkClient.RegisterPrefab(prefab);
        }
        // Objects the game builds in code (no template): a client builds its copy the same way; the server's state follows.
        NetworkClient.RegisterSpawnHandler(AssetIdFor("TrafficCart"), m => GolfCartMovement.Create(m.position, m.rotation, true).gameObject, null);
        NetworkClient.RegisterSpawnHandler(AssetIdFor("GolfCart"), m => GolfCartMovement.Create(m.position, m.rotation, false).gameObject, null);
        NetworkClient.RegisterSpawnHandler(AssetIdFor("Thunderstorm"), m => Built<Thunderstorm>("Thunderstorm", ThunderstormManager.EnsureInstance().transform), null);
        NetworkClient.RegisterSpawnHandler(AssetIdFor("LightningStrike"), m => Built<ThunderstormLightningStrike>("LightningStrike", null), null);
    }

    static GameObject Built<T>(string name, Transform parent) where T : NetworkBehaviour
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.AddComponent<NetworkIdentity>().assetId = AssetIdFor(name);
        go.AddComponent<T>();
        return go;
    }

    // FNV-1a of the template's name (never 0).
    public static uint AssetIdFor(string name)
    {
        uint hash = 2166136261;
        foreach (char c in name) { hash ^= c; hash *= 16777619; }
        return hash == 0 ? 1u : hash;
    }
}
