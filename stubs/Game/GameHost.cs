// Stand-in only (no counterpart in the game): what a host program calls to run the stand-in game: creates the managers, hosts or joins on a loopback port, starts a course, and lets a driver swing for the players.
using System.Collections.Generic;
using System.Linq;
using Core.Session;
using Course.Background;
using Mirror;
using Steamworks;
using UnityEngine;

public class GameHost
{
    public BNetworkManager Network { get; private set; }
    public CourseManager Course { get; private set; }
    public MatchSetupRules Rules { get; private set; }

    // Signs in as the given player and builds every manager (kept across scenes).
    public static GameHost Create(ulong steamId, string playerName)
    {
        SteamClient.Init(steamId, playerName);
        HoleBuilder.Hook();
        var host = new GameHost();
        var root = new GameObject("Game");
        Object.DontDestroyOnLoad(root);
        var gm = root.AddComponent<GameManager>();
        gm.layerSettings = ScriptableObject.CreateInstance<LayerSettings>();
        gm.golfSettings = ScriptableObject.CreateInstance<GolfSettings>();
        gm.playerMovementSettings = ScriptableObject.CreateInstance<PlayerMovementSettings>();
        gm.itemSettings = ScriptableObject.CreateInstance<ItemSettings>();
        gm.allItems = ItemCollection.CreateDefault();
        var camera = new GameObject("Main Camera");
        camera.transform.SetParent(root.transform, false);
        gm.mainCamera = camera.AddComponent<Camera>();
        host.Course = root.AddComponent<CourseManager>();
        var net = new GameObject("Network Manager");
        Object.DontDestroyOnLoad(net);
        host.Network = net.AddComponent<BNetworkManager>();
        host.Network.playerPrefab = PlayerInfo.Prefab;
        host.Network.spawnPrefabs.Add(GolfBall.Prefab);
        host.Network.spawnPrefabs.Add(gm.itemSettings.RocketPrefab.gameObject);
        var setup = UI.GameMenu<MatchSetupMenu>.Create("Match Setup");
        host.Rules = MatchSetupRules.Create(setup.gameObject);
        UI.GameMenu<PauseMenu>.Create("Pause Menu");
        NextMatchCountdown.Create();
        DevConsoleGui.Create();
        return host;
    }

    // Hosts on 127.0.0.1:port with a lobby of the given mode, in the driving range.
    public void Host(ushort port, LobbyMode mode = LobbyMode.Private)
    {
        Network.lobbyMode = mode;
        Network.networkAddress = "127.0.0.1";
        SetPort(port);
        Network.StartHost();
        Network.ServerChangeScene(HoleBuilder.DrivingRangeScene);
    }

    // Joins the host on 127.0.0.1:port (the client joins the host's lobby once connected).
    public void Join(ushort port)
    {
        Network.networkAddress = "127.0.0.1";
        SetPort(port);
        Network.StartClient();
    }

    static void SetPort(ushort port) => NetworkManager.Port = port;


    // Server: plays a course of `holes` holes from the first.
    public CourseData StartCourse(int holes, string name = "Meadow")
    {
        // The course is chosen (as in the match setup) before it starts.
        var course = CourseData.Create(name, holes);
        GameManager.SetCurrentCourse(course);
        Course.ServerStartCourse(course);
        return course;
    }

    public static IReadOnlyList<PlayerInfo> Players => GameManager.Players.ToList();
    public static PlayerInfo LocalPlayer => GameManager.LocalPlayerInfo;
    public static MatchState MatchState => CourseManager.MatchState;
    public static int HoleIndex => CourseManager.CurrentHoleCourseIndex;

    static readonly System.Random miss = new System.Random(7);
    // Server: one automatic shot for the player towards the cup: a putt rolled a little past it when a putt can reach,
    // else a lofted shot meant to carry and roll to the cup. Like a player, it misses a little in aim and strength
    // (up to 10 degrees and 35%). False when the player can't swing now.
    public static bool AutoSwing(PlayerInfo player)
    {
        if (!NetworkServer.active || player == null || MatchState != MatchState.Ongoing) return false;
        var golfer = player.AsGolfer;
        var ball = golfer.OwnBall;
        var hole = GolfHoleManager.MainHole;
        if (ball == null || hole == null || golfer.IsMatchResolved || ball.Rigidbody.linearVelocity.magnitude > .1f) return false;
        var to = hole.transform.position - ball.transform.position; to.y = 0;
        float distance = to.magnitude;
        var flat = distance > 1e-3f ? to / distance : player.transform.forward;
        flat = Quaternion.AngleAxis(Spread(10f), Vector3.up) * flat; float strength = 1f + Spread(.35f);
        var hittable = ball.AsEntity.AsHittable;
        float maxPower = 1f + GameManager.GolfSettings.MaxSwingOvercharge, damping = Mathf.Max(.02f, ball.RollingDamping), g = Mathf.Max(1f, -ball.AppliedGravity.y);
        // On the ground the ball travels about its speed / damping (the spin it picks up while skidding keeps it rolling).
        float puttSpeed = (distance + .5f) * damping * strength;
        float power = PowerFor(hittable, true, SwingType.Putt, puttSpeed);
        Vector3 direction;
        if (ball.IsGrounded && power <= maxPower) direction = flat;
        else
        {
            // Lofted ~22 degrees: carry v^2 sin(2a)/g plus the roll of the landing speed, aimed a little short.
            const float loft = .4f; float cos = 1f / Mathf.Sqrt(1f + loft * loft), sin = loft * cos;
            float a = 2f * sin * cos / g, b = cos / damping, c = -.85f * distance * strength;
            float speed = (-b + Mathf.Sqrt(b * b - 4f * a * c)) / (2f * a);
            direction = (flat + Vector3.up * loft).normalized;
            power = PowerFor(hittable, false, SwingType.Normal, speed);
        }
        golfer.ServerMoveToBall(flat);
        return golfer.ServerSwing(direction, Mathf.Clamp(power, 0f, maxPower));
    }

    static float Spread(float range) => ((float)miss.NextDouble() * 2f - 1f) * range;

    // The swing power that launches at the speed (the launch speed grows linearly with the power).
    static float PowerFor(Hittable ball, bool putt, SwingType type, float speed)
    {
        float low = ball.GetSwingHitSpeed(putt, type, 0f), high = ball.GetSwingHitSpeed(putt, type, 1f);
        return high > low ? (speed - low) / (high - low) : 1f;
    }

    // Stand-in only: opens/closes the game's screens as a player would.
    public static void OpenMatchSetup() { if (MatchSetupMenu.HasInstance) MatchSetupMenu.Instance.Open(); }
    public static void CloseMatchSetup() { if (MatchSetupMenu.HasInstance) MatchSetupMenu.Instance.Close(); }
    public static void SetConsole(bool open) { if (open) DevConsoleGui.Show(); else DevConsoleGui.Hide(); }

    public void Stop()
    {
        if (NetworkServer.active && NetworkClient.isConnected) Network.StopHost();
        else if (NetworkServer.active) Network.StopServer();
        else if (NetworkClient.active) Network.StopClient();
    }
}
