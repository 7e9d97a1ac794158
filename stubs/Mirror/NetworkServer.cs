// Stand-in for the Mirror networking library (NetworkServer): plain replacement so RogueGolf runs without Mirror; remote clients over loopback TCP, the host's own client in-process.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mirror
{
    public static class NetworkServer
    {
        static readonly ConcurrentQueue<NetEvent> inbox = new ConcurrentQueue<NetEvent>();
        static readonly Dictionary<ushort, Action<NetworkConnectionToClient, NetworkReader>> handlers = new Dictionary<ushort, Action<NetworkConnectionToClient, NetworkReader>>();
        static TcpServer listener;
        static int nextConnectionId = 1;
        static uint nextNetId = 1;
        static double nextTimeSnapshot, nextTransformSync;
        const double TransformSyncInterval = .05;

        public static bool active { get; private set; }
        public static int maxConnections;
        public static LocalConnectionToClient localConnection { get; private set; }
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        /// <summary>Stand-in only: the port actually listened on (NetworkManager.Port, or the one the system chose for port 0).</summary>
        public static int listenPort => listener?.Port ?? 0;

        public static Action<NetworkConnectionToClient> OnConnectedEvent;
        public static Action<NetworkConnectionToClient> OnDisconnectedEvent;

        internal static double Now => Time.unscaledTimeAsDouble;

        /// <summary>Starts the server: a loopback TCP listener on NetworkManager.Port (throws when the port is taken).</summary>
        public static void Listen(int maxConns)
        {
            if (active) return;
            maxConnections = maxConns;
            // Mirror starts the active Transport here; this stub ignores any Transport and always
            // opens its own TCP listener on NetworkManager.Port.
            listener = new TcpServer(NetworkManager.Port, inbox);
            nextTimeSnapshot = nextTransformSync = 0;
            RegisterSystemHandlers();
            active = true;
        }

        static void RegisterSystemHandlers()
        {
            ReplaceHandler<ReadyMessage>((conn, _) => { if (NetworkManager.singleton) NetworkManager.singleton.OnServerReady(conn); else SetClientReady(conn); });
            ReplaceHandler<AddPlayerMessage>((conn, _) => { if (NetworkManager.singleton) NetworkManager.singleton.OnServerAddPlayer(conn); });
        }

        public static void RegisterHandler<T>(Action<NetworkConnectionToClient, T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
        {
            var id = NetworkMessages.Register<T>();
            if (handlers.ContainsKey(id)) Debug.LogWarning($"NetworkServer.RegisterHandler replacing handler for {typeof(T).FullName}, id={id}.");
            handlers[id] = Wrap(handler, requireAuthentication);
        }
        public static void ReplaceHandler<T>(Action<NetworkConnectionToClient, T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
            => handlers[NetworkMessages.Register<T>()] = Wrap(handler, requireAuthentication);
        public static bool UnregisterHandler<T>() where T : struct, NetworkMessage => handlers.Remove(NetworkMessages.GetId<T>());

        static Action<NetworkConnectionToClient, NetworkReader> Wrap<T>(Action<NetworkConnectionToClient, T> handler, bool requireAuthentication) where T : struct, NetworkMessage
            => (conn, reader) =>
            {
                if (requireAuthentication && !conn.isAuthenticated) { Debug.LogWarning($"Disconnecting {conn}: {typeof(T).Name} before authentication."); conn.Disconnect(); return; }
                T message;
                try { message = reader.Read<T>(); }
                catch (Exception e) { Debug.LogWarning($"Disconnecting {conn}: cannot read {typeof(T).Name}: {NetworkMessages.Reason(e)}"); conn.Disconnect(); return; }
                try { handler(conn, message); }
                catch (Exception e) { Debug.LogWarning($"Disconnecting {conn} after an exception in the {typeof(T).Name} handler: {NetworkMessages.Reason(e)}"); conn.Disconnect(); }
            };

        public static void SendToAll<T>(T message, int channelId = Channels.Reliable, bool sendToReadyOnly = false) where T : struct, NetworkMessage
        {
            if (!active) { Debug.LogWarning("Can not send using NetworkServer.SendToAll<T>(T msg) because NetworkServer is not active"); return; }
            var frame = NetworkMessages.Pack(message);
            foreach (var c in connections.Values.ToArray()) if (!sendToReadyOnly || c.isReady) c.SendFrame(frame);
        }

        public static void DisconnectAll()
        {
            foreach (var c in connections.Values.ToArray())
            {
                c.isReady = false;
                if (c is LocalConnectionToClient local) { NetworkClient.QueueDisconnect(local.connectionToServer); connections.Remove(c.connectionId); continue; }
                c.peer?.Close();
                Remove(c);
            }
            localConnection = null;
        }

        /// <summary>Disconnects everyone, stops listening, forgets handlers and destroys the spawned objects.</summary>
        public static void Shutdown()
        {
            if (active) DisconnectAll();
            listener?.Stop(); listener = null;
            foreach (var identity in spawned.Values.ToArray()) if (identity) { identity.InvokeStopServer(); identity.ResetServerState(); UnityEngine.Object.Destroy(identity.gameObject); }
            spawned.Clear(); handlers.Clear();
            while (inbox.TryDequeue(out _)) { }
            active = false; localConnection = null; nextConnectionId = 1; nextNetId = 1;
            OnConnectedEvent = null; OnDisconnectedEvent = null;
        }

        // The host's own client: connection 0, connected at once (NetworkManager.StartHost).
        internal static void SetLocalConnection(LocalConnectionToClient conn)
        {
            localConnection = conn;
            Accept(conn);
        }

        static void Accept(NetworkConnectionToClient conn)
        {
            connections[conn.connectionId] = conn;
            // Mirror waits for a NetworkAuthenticator, when one is set, before it marks a client
            // authenticated; this stub authenticates every accepted connection at once.
            conn.isAuthenticated = true;
            if (conn.peer != null) conn.Send(new TimeSnapshotMessage { serverTime = Now });
            OnConnectedEvent?.Invoke(conn);
        }

        static void Remove(NetworkConnectionToClient conn)
        {
            if (!connections.TryGetValue(conn.connectionId, out var known) || known != conn) return;
            connections.Remove(conn.connectionId);
            if (conn.peer?.Error is string why) Debug.LogWarning($"NetworkServer: dropped {conn}: {why}");
            else if (conn.peer != null && conn.peer.RemoteClosed) Debug.Log($"NetworkServer: {conn} closed by the client");
            if (conn == localConnection) localConnection = null;
            conn.isReady = false;
            if (OnDisconnectedEvent != null) OnDisconnectedEvent(conn); else DestroyPlayerForConnection(conn);
        }

        internal static void Enqueue(NetEvent e) => inbox.Enqueue(e);
        internal static void QueueDisconnect(NetworkConnectionToClient conn) => inbox.Enqueue(new NetEvent { Kind = NetEventKind.Disconnected, Connection = conn });

        // Main thread, once a frame: new connections, frames, disconnects, then dirty objects and the clock.
        internal static void NetworkUpdate()
        {
            if (!active) return;
            while (inbox.TryDequeue(out var e))
            {
                switch (e.Kind)
                {
                    case NetEventKind.Connected:
                        if (connections.Count >= maxConnections) { e.Peer.Close(); break; }
                        var conn = new NetworkConnectionToClient(nextConnectionId++) { peer = e.Peer };
                        e.Peer.StartReading(frame => inbox.Enqueue(new NetEvent { Kind = NetEventKind.Data, Connection = conn, Frame = frame }),
                            () => inbox.Enqueue(new NetEvent { Kind = NetEventKind.Disconnected, Connection = conn }));
                        Accept(conn);
                        break;
                    case NetEventKind.Data:
                        var from = (NetworkConnectionToClient)e.Connection;
                        if (connections.TryGetValue(from.connectionId, out var c) && c == from) Dispatch(from, e.Frame);
                        break;
                    case NetEventKind.Disconnected:
                        Remove((NetworkConnectionToClient)e.Connection);
                        break;
                }
                if (!active) return;
            }
            SendDirtyStates();
            // Mirror leaves pose syncing to NetworkTransform components; this stub itself sends
            // the changed transform of every spawned object to ready remote clients, at most once
            // every TransformSyncInterval seconds.
            if (Now >= nextTransformSync) { nextTransformSync = Now + TransformSyncInterval; SendTransforms(); }
            if (Now >= nextTimeSnapshot)
            {
                nextTimeSnapshot = Now + 0.25;
                foreach (var c in connections.Values.ToArray()) if (c.peer != null && c.isAuthenticated) c.Send(new TimeSnapshotMessage { serverTime = Now });
            }
        }

        static void Dispatch(NetworkConnectionToClient conn, byte[] frame)
        {
            var reader = new NetworkReader(frame);
            ushort id;
            try { id = reader.ReadUShort(); } catch (Exception) { Debug.LogWarning($"Disconnecting {conn}: frame without a message id."); conn.Disconnect(); return; }
            conn.lastMessageTime = Now;
            if (handlers.TryGetValue(id, out var handler)) handler(conn, reader);
            else { Debug.LogWarning($"Disconnecting {conn}: unknown message id {id}."); conn.Disconnect(); }
        }

        // ---- readiness, players and spawned objects ----

        /// <summary>Marks the connection ready and sends it every spawned object.</summary>
        public static void SetClientReady(NetworkConnectionToClient conn)
        {
            conn.isReady = true;
            foreach (var identity in spawned.Values.ToArray()) if (identity) SendSpawn(identity, conn);
        }
        public static void SetClientNotReady(NetworkConnectionToClient conn)
        {
            if (!conn.isReady) return;
            conn.isReady = false;
            conn.Send(new NotReadyMessage());
        }
        public static void SetAllClientsNotReady() { foreach (var c in connections.Values.ToArray()) SetClientNotReady(c); }

        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            var identity = player.GetComponent<NetworkIdentity>();
            if (!identity) { Debug.LogWarning($"AddPlayer: {player.name} has no NetworkIdentity."); return false; }
            if (conn.identity) { Debug.Log("AddPlayer: the connection already has a player."); return false; }
            conn.identity = identity;
            identity.connectionToClient = conn;
            if (!conn.isReady) SetClientReady(conn);
            Spawn(player, conn);
            return true;
        }

        /// <summary>Gives the object a netId (switching it on if it is inactive), runs OnStartServer and sends it to every ready client.</summary>
        public static void Spawn(GameObject obj, NetworkConnection ownerConnection = null)
        {
            if (!active) { Debug.LogError($"SpawnObject for {obj}, NetworkServer is not active. Cannot spawn objects without an active server."); return; }
            var identity = obj.GetComponent<NetworkIdentity>();
            if (!identity) { Debug.LogError($"SpawnObject {obj} has no NetworkIdentity. Please add a NetworkIdentity to {obj}"); return; }
            if (identity.netId != 0 && spawned.TryGetValue(identity.netId, out var known) && known == identity) return;
            if (identity.assetId == 0) Debug.LogWarning($"SpawnObject {obj.name} has no assetId: remote clients cannot create it (register it as a spawnable template or with a spawn handler).");
            if (!obj.activeSelf) obj.SetActive(true);
            identity.netId = nextNetId++;
            identity.isServer = true;
            if (ownerConnection is NetworkConnectionToClient owner) { identity.connectionToClient = owner; owner.owned.Add(identity); }
            spawned[identity.netId] = identity;
            identity.InvokeStartServer();
            foreach (var c in connections.Values.ToArray()) if (c.isReady) SendSpawn(identity, c);
        }

        // The host's own client shares the server's objects; a remote client gets a SpawnMessage.
        static void SendSpawn(NetworkIdentity identity, NetworkConnectionToClient c)
        {
            if (c is LocalConnectionToClient) NetworkClient.HostSpawn(identity, identity.connectionToClient == c, c.identity == identity);
            else c.Send(SpawnMessageFor(identity, c));
        }

        public static void Destroy(GameObject obj)
        {
            var identity = obj ? obj.GetComponent<NetworkIdentity>() : null;
            if (identity && identity.isServer && spawned.TryGetValue(identity.netId, out var known) && known == identity)
            {
                spawned.Remove(identity.netId);
                foreach (var c in connections.Values.ToArray()) if (c.isReady && c.peer != null) c.Send(new ObjectDestroyMessage { netId = identity.netId });
                NetworkClient.HostUnspawn(identity);
                identity.connectionToClient?.owned.Remove(identity);
                if (identity.connectionToClient != null && identity.connectionToClient.identity == identity) identity.connectionToClient.identity = null;
                identity.InvokeStopServer();
                identity.ResetServerState();
            }
            if (obj) UnityEngine.Object.Destroy(obj);
        }

        /// <summary>Destroys the connection's player and every object it owns.</summary>
        public static void DestroyPlayerForConnection(NetworkConnectionToClient conn)
        {
            foreach (var identity in conn.owned.ToArray()) if (identity) Destroy(identity.gameObject);
            conn.owned.Clear();
            if (conn.identity) Destroy(conn.identity.gameObject);
            conn.identity = null;
        }

        internal static SpawnMessage SpawnMessageFor(NetworkIdentity identity, NetworkConnectionToClient conn)
        {
            var t = identity.transform;
            return new SpawnMessage
            {
                netId = identity.netId, assetId = identity.assetId,
                isOwner = identity.connectionToClient == conn, isLocalPlayer = conn.identity == identity,
                position = t.position, rotation = t.rotation, scale = t.localScale,
                payload = identity.Serialize(true)
            };
        }

        // Remote clients follow the server's poses (the host's own client shares the objects).
        static void SendTransforms()
        {
            var remote = connections.Values.Where(c => c.isReady && c.peer != null).ToArray();
            if (remote.Length == 0) return;
            foreach (var identity in spawned.Values.ToArray())
            {
                if (!identity || !identity.TransformChanged(out var state)) continue;
                foreach (var c in remote) c.Send(state);
            }
        }

        static void SendDirtyStates()
        {
            foreach (var identity in spawned.Values.ToArray())
            {
                if (!identity || !identity.IsDirty) continue;
                var message = new EntityStateMessage { netId = identity.netId, payload = identity.Serialize(false) };
                foreach (var c in connections.Values.ToArray()) if (c.isReady && c.peer != null) c.Send(message);
            }
        }
    }
}
