// Stand-in for the Mirror networking library (NetworkManager): plain replacement so RogueGolf runs without Mirror; starts and stops host, server and client and calls the game's callbacks when things happen.
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    public enum NetworkManagerMode { Offline, ServerOnly, ClientOnly, Host }

    [DisallowMultipleComponent]
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; internal set; }
        /// <summary>Stand-in only: the loopback TCP port a server listens on and a client connects to (0 lets the server pick one: NetworkServer.listenPort).</summary>
        public static int Port { get; set; } = 7777;
        public static string networkSceneName { get; protected set; } = "";

        public bool dontDestroyOnLoad = true;
        public string networkAddress = "localhost";
        public int maxConnections = 100;
        public GameObject playerPrefab;
        public bool autoCreatePlayer = true;
        public NetworkManagerMode mode { get; private set; }

        public virtual void Awake()
        {
            if (singleton && singleton != this) { Debug.LogWarning("Multiple NetworkManagers detected in the scene. Only one NetworkManager can exist at a time."); return; }
            singleton = this;
            if (dontDestroyOnLoad && transform.parent == null) DontDestroyOnLoad(gameObject);
        }

        public virtual void OnDestroy() { if (singleton == this) singleton = null; }

        /// <summary>Quitting stops the client and the server, so their stop callbacks run.</summary>
        public virtual void OnApplicationQuit()
        {
            if (NetworkClient.active) StopClient();
            if (NetworkServer.active) StopServer();
        }

        // ---- starting ----

        /// <summary>Connects to networkAddress (loopback only) at Port.</summary>
        public void StartClient()
        {
            if (NetworkClient.active) { Debug.LogWarning("Client already started."); return; }
            if (NetworkServer.active) { Debug.LogWarning("Server is active: use StartHost for a server with its own client."); return; }
            singleton ??= this;
            NetworkLoop.Ensure();
            NetworkClient.Connect(networkAddress);
            mode = NetworkManagerMode.ClientOnly;
            NetworkClient.OnConnectedEvent = OnClientConnectInternal;
            NetworkClient.OnDisconnectedEvent = OnClientDisconnectInternal;
            OnStartClient();
        }

        /// <summary>A server on Port plus this process's own client on the in-process connection 0.</summary>
        public void StartHost()
        {
            if (NetworkServer.active || NetworkClient.active) { Debug.LogWarning("Server or Client already started."); return; }
            mode = NetworkManagerMode.Host;
            try { SetupServer(); } catch { mode = NetworkManagerMode.Offline; throw; }
            NetworkClient.ConnectHost();
            NetworkClient.OnConnectedEvent = OnClientConnectInternal;
            NetworkClient.OnDisconnectedEvent = OnClientDisconnectInternal;
            OnStartClient();
            NetworkServer.SetLocalConnection(((LocalConnectionToServer)NetworkClient.connection).connectionToClient);
            NetworkClient.HostConnected();
            OnStartHost();
        }

        void SetupServer()
        {
            singleton ??= this;
            NetworkLoop.Ensure();
            NetworkServer.Listen(maxConnections);
            NetworkServer.OnConnectedEvent = OnServerConnectInternal;
            NetworkServer.OnDisconnectedEvent = OnServerDisconnect;
            OnStartServer();
        }

        // ---- stopping ----

        public void StopHost()
        {
            OnStopHost();
            StopClient();
            StopServer();
        }

        public void StopServer()
        {
            if (!NetworkServer.active) return;
            mode = mode == NetworkManagerMode.Host ? NetworkManagerMode.ClientOnly : NetworkManagerMode.Offline;
            OnStopServer();
            NetworkServer.Shutdown();
            networkSceneName = "";
        }

        /// <summary>Disconnects this process's client (for a host: its own client; the server keeps running).</summary>
        public void StopClient()
        {
            if (mode == NetworkManagerMode.Offline || mode == NetworkManagerMode.ServerOnly) return;
            mode = mode == NetworkManagerMode.Host ? NetworkManagerMode.ServerOnly : NetworkManagerMode.Offline;
            OnStopClient();
            NetworkClient.Disconnect();
            NetworkClient.Shutdown();
        }

        // ---- what happens ----

        void OnServerConnectInternal(NetworkConnectionToClient conn)
        {
            if (!(conn is LocalConnectionToClient) && !string.IsNullOrEmpty(networkSceneName)) conn.Send(new SceneMessage { sceneName = networkSceneName });
            OnServerConnect(conn);
        }

        void OnClientConnectInternal() => OnClientConnect();
        void OnClientDisconnectInternal() { if (mode == NetworkManagerMode.ClientOnly || mode == NetworkManagerMode.Host) OnClientDisconnect(); }

        /// <summary>Loads the scene on the server and on every client: clients become not ready, load it, and call OnClientSceneChanged.</summary>
        public virtual void ServerChangeScene(string newSceneName)
        {
            if (string.IsNullOrWhiteSpace(newSceneName)) { Debug.LogError("ServerChangeScene empty scene name"); return; }
            if (!NetworkServer.active) { Debug.LogError("ServerChangeScene can only be called on an active server."); return; }
            NetworkServer.SetAllClientsNotReady();
            networkSceneName = newSceneName;
            OnServerChangeScene(newSceneName);
            SceneManager.LoadScene(newSceneName);
            NetworkServer.SendToAll(new SceneMessage { sceneName = newSceneName });
            OnServerSceneChanged(newSceneName);
        }

        internal void ClientSceneMessage(string sceneName)
        {
            if (!NetworkClient.isConnected) return;
            if (!NetworkServer.active)
            {
                OnClientChangeScene(sceneName);
                networkSceneName = sceneName;
                SceneManager.LoadScene(sceneName);
            }
            OnClientSceneChanged();
        }

        // ---- the callbacks a game overrides ----

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnStartHost() { }
        public virtual void OnStopHost() { }

        /// <summary>A client connected (already authenticated).</summary>
        public virtual void OnServerConnect(NetworkConnectionToClient conn) { }
        /// <summary>A client left: its player and owned objects are destroyed.</summary>
        public virtual void OnServerDisconnect(NetworkConnectionToClient conn) => NetworkServer.DestroyPlayerForConnection(conn);
        /// <summary>A client said it is ready: it is marked ready and gets every spawned object.</summary>
        public virtual void OnServerReady(NetworkConnectionToClient conn) => NetworkServer.SetClientReady(conn);
        /// <summary>A client asked for its player: playerPrefab is instantiated and made the connection's player.</summary>
        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            if (!playerPrefab) { Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object."); return; }
            var player = Instantiate(playerPrefab);
            player.name = $"{playerPrefab.name} [connId={conn.connectionId}]";
            NetworkServer.AddPlayerForConnection(conn, player);
        }
        public virtual void OnServerChangeScene(string newSceneName) { }
        public virtual void OnServerSceneChanged(string sceneName) { }

        /// <summary>Connected to the server: becomes ready and asks for its player.</summary>
        public virtual void OnClientConnect()
        {
            if (!NetworkClient.ready) NetworkClient.Ready();
            if (autoCreatePlayer && NetworkClient.localPlayer == null) NetworkClient.AddPlayer();
        }
        /// <summary>The connection to the server was lost: the client stops.</summary>
        public virtual void OnClientDisconnect() => StopClient();
        public virtual void OnClientChangeScene(string newSceneName) { }
        /// <summary>The client loaded the server's scene: it becomes ready again and asks for a player if it has none.</summary>
        public virtual void OnClientSceneChanged()
        {
            if (NetworkClient.connection != null && NetworkClient.connection.isAuthenticated && !NetworkClient.ready) NetworkClient.Ready();
            if (autoCreatePlayer && NetworkClient.ready && NetworkClient.localPlayer == null) NetworkClient.AddPlayer();
        }
    }

    /// <summary>Runs the network on the engine's frame loop: queued connections, frames and disconnects are handled in Update on the main thread.</summary>
    internal sealed class NetworkLoop : MonoBehaviour
    {
        static NetworkLoop instance;
        internal static void Ensure()
        {
            if (instance) return;
            var go = new GameObject("Mirror stand-in network loop");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<NetworkLoop>();
        }
        void Update()
        {
            NetworkServer.NetworkUpdate();
            NetworkClient.NetworkUpdate();
        }
    }
}
