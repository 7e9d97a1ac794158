// Stand-in for the Mirror networking library (NetworkClient): plain replacement so RogueGolf runs without Mirror; connects over loopback TCP, or in-process for the host's own client.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace Mirror
{
    public enum ConnectState { None, Connecting, Connected, Disconnecting, Disconnected }

    public delegate GameObject SpawnHandlerDelegate(SpawnMessage msg);
    public delegate void UnSpawnDelegate(GameObject spawned);

    public static class NetworkClient
    {
        static readonly ConcurrentQueue<NetEvent> inbox = new ConcurrentQueue<NetEvent>();
        static readonly Dictionary<ushort, Action<NetworkReader>> handlers = new Dictionary<ushort, Action<NetworkReader>>();
        static readonly Dictionary<uint, GameObject> prefabs = new Dictionary<uint, GameObject>();
        static readonly Dictionary<uint, (SpawnHandlerDelegate spawn, UnSpawnDelegate unspawn)> spawnHandlers = new Dictionary<uint, (SpawnHandlerDelegate, UnSpawnDelegate)>();

        public static ConnectState connectState { get; private set; }
        public static bool active => connectState == ConnectState.Connecting || connectState == ConnectState.Connected;
        public static bool isConnected => connectState == ConnectState.Connected;
        public static bool ready { get; internal set; }
        public static NetworkConnectionToServer connection { get; private set; }
        public static NetworkIdentity localPlayer { get; internal set; }
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();

        public static Action OnConnectedEvent;
        public static Action OnDisconnectedEvent;

        /// <summary>Connects to a server on this machine at NetworkManager.Port; address must be "localhost" or a loopback IP.</summary>
        public static void Connect(string address)
        {
            if (active) { Debug.LogWarning("NetworkClient.Connect: already connecting or connected."); return; }
            var ip = TcpPeer.Loopback(address);
            int port = NetworkManager.Port;
            RegisterSystemHandlers();
            var conn = new NetworkConnectionToServer();
            connection = conn; connectState = ConnectState.Connecting; ready = false;
            // Unlike Mirror, which hands the address to the active Transport, this stub opens a
            // plain TcpClient to the address given by TcpPeer.Loopback at NetworkManager.Port on a
            // background thread, and NetworkUpdate finishes the connect from the queued event.
            new Thread(() =>
            {
                try
                {
                    var client = new TcpClient(); client.Connect(ip, port);
                    inbox.Enqueue(new NetEvent { Kind = NetEventKind.Connected, Connection = conn, Peer = new TcpPeer(client) });
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"NetworkClient: cannot connect to {ip}:{port}: {e.Message}");
                    inbox.Enqueue(new NetEvent { Kind = NetEventKind.Disconnected, Connection = conn });
                }
            }) { IsBackground = true, Name = "Mirror stand-in connect" }.Start();
        }

        // The host's own client: a local connection pair, connected at once.
        internal static void ConnectHost()
        {
            RegisterSystemHandlers();
            var toServer = new LocalConnectionToServer();
            var toClient = new LocalConnectionToClient { connectionToServer = toServer };
            toServer.connectionToClient = toClient;
            connection = toServer; connectState = ConnectState.Connected; ready = false;
            toServer.isAuthenticated = true;
        }
        internal static void HostConnected() => OnConnectedEvent?.Invoke();

        static void RegisterSystemHandlers()
        {
            ReplaceHandler<NotReadyMessage>(_ => ready = false, false);
            ReplaceHandler<SceneMessage>(m => { if (NetworkManager.singleton) NetworkManager.singleton.ClientSceneMessage(m.sceneName); }, true);
            ReplaceHandler<SpawnMessage>(OnSpawn, true);
            ReplaceHandler<ObjectDestroyMessage>(m => { if (spawned.TryGetValue(m.netId, out var identity)) Unspawn(identity, true); }, true);
            ReplaceHandler<EntityStateMessage>(m => { if (spawned.TryGetValue(m.netId, out var identity) && identity) identity.Deserialize(m.payload, false); }, true);
            ReplaceHandler<TimeSnapshotMessage>(m => NetworkTime.OnServerTime(m.serverTime), false);
            ReplaceHandler<TransformStateMessage>(m => { if (spawned.TryGetValue(m.netId, out var identity) && identity && !identity.isServer) identity.ApplyTransform(m); }, true);
        }

        public static void RegisterHandler<T>(Action<T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
        {
            var id = NetworkMessages.Register<T>();
            if (handlers.ContainsKey(id)) Debug.LogWarning($"NetworkClient.RegisterHandler replacing handler for {typeof(T).FullName}, id={id}.");
            handlers[id] = Wrap(handler, requireAuthentication);
        }
        public static void ReplaceHandler<T>(Action<T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
            => handlers[NetworkMessages.Register<T>()] = Wrap(handler, requireAuthentication);
        public static bool UnregisterHandler<T>() where T : struct, NetworkMessage => handlers.Remove(NetworkMessages.GetId<T>());

        static Action<NetworkReader> Wrap<T>(Action<T> handler, bool requireAuthentication) where T : struct, NetworkMessage
            => reader =>
            {
                var conn = connection;
                if (requireAuthentication && (conn == null || !conn.isAuthenticated)) { Debug.LogWarning($"Disconnecting from the server: {typeof(T).Name} before authentication."); conn?.Disconnect(); return; }
                T message;
                try { message = reader.Read<T>(); }
                catch (Exception e) { Debug.LogWarning($"Disconnecting from the server: cannot read {typeof(T).Name}: {NetworkMessages.Reason(e)}"); conn?.Disconnect(); return; }
                try { handler(message); }
                catch (Exception e) { Debug.LogWarning($"Disconnecting from the server after an exception in the {typeof(T).Name} handler: {NetworkMessages.Reason(e)}"); conn?.Disconnect(); }
            };

        public static void Send<T>(T message, int channelId = Channels.Reliable) where T : struct, NetworkMessage
        {
            if (connection == null) { Debug.LogError("NetworkClient Send with no connection"); return; }
            if (connectState != ConnectState.Connected) { Debug.LogError("NetworkClient Send when not connected to a server"); return; }
            connection.Send(message, channelId);
        }

        /// <summary>Tells the server this client has loaded its scene and can receive objects.</summary>
        public static bool Ready()
        {
            if (ready) { Debug.LogError("NetworkClient is already ready. It shouldn't be called twice."); return false; }
            if (connection == null || !isConnected) { Debug.LogError("Ready() called with invalid connection object: conn=null"); return false; }
            ready = true; connection.isReady = true;
            connection.Send(new ReadyMessage());
            return true;
        }
        public static bool AddPlayer()
        {
            if (connection == null || !ready) { Debug.LogError("AddPlayer requires a ready NetworkClient."); return false; }
            connection.Send(new AddPlayerMessage());
            return true;
        }

        public static void RegisterPrefab(GameObject prefab)
        {
            var identity = prefab.GetComponent<NetworkIdentity>();
            if (!identity || identity.assetId == 0) { Debug.LogError($"RegisterPrefab: {prefab.name} needs a NetworkIdentity with an assetId."); return; }
            prefabs[identity.assetId] = prefab;
        }
        public static void RegisterSpawnHandler(uint assetId, SpawnHandlerDelegate spawnHandler, UnSpawnDelegate unspawnHandler) => spawnHandlers[assetId] = (spawnHandler, unspawnHandler);

        /// <summary>Closes the connection; the disconnect is handled on the next network update.</summary>
        public static void Disconnect()
        {
            if (connectState != ConnectState.Connecting && connectState != ConnectState.Connected) return;
            connectState = ConnectState.Disconnecting; ready = false;
            connection?.Disconnect();
        }

        /// <summary>Forgets the connection, handlers and spawned objects (remote objects are destroyed).</summary>
        public static void Shutdown()
        {
            if (connection != null && connectState != ConnectState.Disconnected) { var c = connection; connectState = ConnectState.Disconnecting; c.Disconnect(); }
            foreach (var identity in spawned.Values.ToArray()) if (identity) Unspawn(identity, !identity.isServer);
            spawned.Clear(); handlers.Clear();
            while (inbox.TryDequeue(out _)) { }
            connection = null; connectState = ConnectState.None; ready = false; localPlayer = null;
            OnConnectedEvent = null; OnDisconnectedEvent = null;
            NetworkTime.ResetClient();
        }

        internal static void Enqueue(NetEvent e) => inbox.Enqueue(e);
        internal static void QueueDisconnect(NetworkConnectionToServer conn) => inbox.Enqueue(new NetEvent { Kind = NetEventKind.Disconnected, Connection = conn });

        // Main thread, once a frame after the server.
        internal static void NetworkUpdate()
        {
            while (inbox.TryDequeue(out var e))
            {
                if (e.Connection != connection || connection == null) { e.Peer?.Close(); continue; }
                switch (e.Kind)
                {
                    case NetEventKind.Connected:
                        if (connectState != ConnectState.Connecting) { e.Peer.Close(); break; }
                        var conn = connection; conn.peer = e.Peer;
                        e.Peer.StartReading(frame => inbox.Enqueue(new NetEvent { Kind = NetEventKind.Data, Connection = conn, Frame = frame }),
                            () => inbox.Enqueue(new NetEvent { Kind = NetEventKind.Disconnected, Connection = conn }));
                        connectState = ConnectState.Connected;
                        // Mirror runs a NetworkAuthenticator, when one is set, before it marks the
                        // connection authenticated; this stub marks every connection authenticated
                        // as soon as it connects and has no authenticator step.
                        conn.isAuthenticated = true;
                        OnConnectedEvent?.Invoke();
                        break;
                    case NetEventKind.Data:
                        if (connectState == ConnectState.Connected) Dispatch(e.Frame);
                        break;
                    case NetEventKind.Disconnected:
                        if (connectState == ConnectState.Disconnected || connectState == ConnectState.None) break;
                        connectState = ConnectState.Disconnected; ready = false;
                        connection.isReady = false;
                        if (connection.peer?.Error is string why) Debug.LogWarning($"NetworkClient: dropped the connection to the server: {why}");
                        else if (connection.peer != null && connection.peer.RemoteClosed) Debug.Log("NetworkClient: the server closed the connection");
                        OnDisconnectedEvent?.Invoke();
                        break;
                }
            }
        }

        static void Dispatch(byte[] frame)
        {
            var reader = new NetworkReader(frame);
            ushort id;
            try { id = reader.ReadUShort(); } catch (Exception) { Debug.LogWarning("Disconnecting from the server: frame without a message id."); connection.Disconnect(); return; }
            connection.lastMessageTime = NetworkTime.time;
            if (handlers.TryGetValue(id, out var handler)) handler(reader);
            else { Debug.LogWarning($"Disconnecting from the server: unknown message id {id}."); connection.Disconnect(); }
        }

        // ---- spawned objects ----

        internal static void HostSpawn(NetworkIdentity identity, bool isOwner, bool isLocalPlayer)
        {
            if (!(connection is LocalConnectionToServer) || spawned.ContainsKey(identity.netId)) return;
            Started(identity, isOwner, isLocalPlayer);
        }

        internal static void HostUnspawn(NetworkIdentity identity)
        {
            if (connection is LocalConnectionToServer && spawned.TryGetValue(identity.netId, out var known) && known == identity) Unspawn(identity, false);
        }

        internal static void Forget(NetworkIdentity identity) => Unspawn(identity, false);

        static void OnSpawn(SpawnMessage m)
        {
            if (spawned.TryGetValue(m.netId, out var existing) && existing) { existing.Deserialize(m.payload, true); return; }
            GameObject obj = null;
            if (spawnHandlers.TryGetValue(m.assetId, out var h)) obj = h.spawn(m);
            else if (prefabs.TryGetValue(m.assetId, out var prefab)) obj = UnityEngine.Object.Instantiate(prefab);
            if (!obj) { Debug.LogWarning($"Spawn: no prefab or spawn handler for assetId={m.assetId} (netId={m.netId})."); return; }
            var identity = obj.GetComponent<NetworkIdentity>();
            if (!identity) { Debug.LogError($"Spawn: object for assetId={m.assetId} has no NetworkIdentity."); UnityEngine.Object.Destroy(obj); return; }
            identity.netId = m.netId; identity.assetId = m.assetId; identity.isServer = false;
            obj.transform.SetPositionAndRotation(m.position, m.rotation); obj.transform.localScale = m.scale;
            identity.Deserialize(m.payload, true);
            if (!obj.activeSelf) obj.SetActive(true);
            Started(identity, m.isOwner, m.isLocalPlayer);
        }

        static void Started(NetworkIdentity identity, bool isOwner, bool isLocalPlayer)
        {
            spawned[identity.netId] = identity;
            identity.isClient = true; identity.isOwned = isOwner;
            if (isLocalPlayer) localPlayer = identity;
            identity.InvokeStartClient();
            if (isOwner) identity.InvokeStartAuthority();
            if (isLocalPlayer) identity.InvokeStartLocalPlayer();
        }

        static void Unspawn(NetworkIdentity identity, bool destroyObject)
        {
            spawned.Remove(identity.netId);
            if (localPlayer == identity) { identity.InvokeStopLocalPlayer(); localPlayer = null; }
            identity.InvokeStopClient();
            identity.ResetClientState();
            if (!destroyObject) return;
            if (spawnHandlers.TryGetValue(identity.assetId, out var h) && h.unspawn != null) h.unspawn(identity.gameObject);
            else UnityEngine.Object.Destroy(identity.gameObject);
        }
    }
}
