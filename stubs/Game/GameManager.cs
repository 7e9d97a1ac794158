// Stand-in for the game's GameManager: holds the game's settings assets, the current course, the camera and the registry of spawned players; not the game's code.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;

public class GameManager : SingletonBehaviour<GameManager>
{
    public ItemCollection allItems;
    public GolfSettings golfSettings;
    public ItemSettings itemSettings;
    public LayerSettings layerSettings;
    public PlayerMovementSettings playerMovementSettings;
    public Camera mainCamera;
    CourseData currentCourse;
    PlayerInfo localPlayerInfo;
    readonly List<PlayerInfo> players = new List<PlayerInfo>();
    Dictionary<int, PlayerInfo> remotePlayerPerconnectionId = new Dictionary<int, PlayerInfo>();

    public static ItemCollection AllItems => HasInstance ? Instance.allItems : null;
    public static GolfSettings GolfSettings => HasInstance ? Instance.golfSettings : null;
    public static ItemSettings ItemSettings => HasInstance ? Instance.itemSettings : null;
    public static LayerSettings LayerSettings => HasInstance ? Instance.layerSettings : null;
    public static PlayerMovementSettings PlayerMovementSettings => HasInstance ? Instance.playerMovementSettings : null;
    public static Camera Camera => HasInstance ? Instance.mainCamera : null;
    public static CourseData CurrentCourse => HasInstance ? Instance.currentCourse : null;
    public static PlayerInfo LocalPlayerInfo => HasInstance && Instance.localPlayerInfo != null ? Instance.localPlayerInfo : null;
    public static PlayerId LocalPlayerId => LocalPlayerInfo != null ? LocalPlayerInfo.PlayerId : null;
    // Live players (this process's view), in spawn order.
    public static IEnumerable<PlayerInfo> Players { get { if (!HasInstance) yield break; Instance.players.RemoveAll(p => p == null); foreach (var p in Instance.players.ToArray()) yield return p; } }

    internal static void SetCurrentCourse(CourseData course) { if (HasInstance) Instance.currentCourse = course; }

    // Called by each player when it spawns (server and clients).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void RegisterPlayer(PlayerInfo playerInfo)
    {
        if (!HasInstance || playerInfo == null) return;
        var self = Instance;
        if (!self.players.Contains(playerInfo)) self.players.Add(playerInfo);
        DontDestroyOnLoad(playerInfo.gameObject); // players stay across holes
        if (playerInfo.isLocalPlayer) { self.localPlayerInfo = playerInfo; InputManager.UpdateCursor(); }
        else if (NetworkServer.active && playerInfo.connectionToClient != null) self.remotePlayerPerconnectionId[playerInfo.connectionToClient.connectionId] = playerInfo;
        if (NetworkServer.active && CourseManager.HasInstance) CourseManager.Instance.ServerOnPlayerRegistered(playerInfo);
    }

    internal static void ServerForgetConnection(int connectionId) { if (HasInstance) Instance.remotePlayerPerconnectionId.Remove(connectionId); }

    // The camera trails the local player.
    void LateUpdate()
    {
        var player = LocalPlayerInfo;
        if (mainCamera == null || player == null) return;
        var forward = player.transform.forward; forward.y = 0;
        if (forward.sqrMagnitude < 1e-4f) forward = Vector3.forward;
        forward.Normalize();
        mainCamera.transform.position = player.transform.position - forward * 6f + Vector3.up * 3f;
        mainCamera.transform.rotation = Quaternion.LookRotation(player.transform.position + forward * 4f - mainCamera.transform.position, Vector3.up);
    }
}
