// Stand-in for the Mirror networking library (NetworkIdentity, NetworkBehaviour): plain replacement so RogueGolf runs without Mirror.
using System;
using UnityEngine;

namespace Mirror
{
    /// <summary>A networked object: its id, where it lives (server, client, both for the host) and who owns it.</summary>
    [DisallowMultipleComponent]
    public sealed class NetworkIdentity : MonoBehaviour
    {
        public uint netId { get; internal set; }
        /// <summary>Key of the prefab or spawn handler a remote client creates this object from (NetworkClient.RegisterPrefab / RegisterSpawnHandler).</summary>
        public uint assetId { get; set; }
        public bool isServer { get; internal set; }
        public bool isClient { get; internal set; }
        public bool isLocalPlayer => NetworkClient.localPlayer == this;
        public bool isOwned { get; internal set; }
        public NetworkConnectionToClient connectionToClient { get; internal set; }
        public NetworkBehaviour[] NetworkBehaviours => GetComponentsInChildren<NetworkBehaviour>(true);

        internal bool IsDirty { get { foreach (var b in NetworkBehaviours) if (b.dirty) return true; return false; } }

        // Every behaviour's state as [int length][bytes], in component order.
        internal byte[] Serialize(bool initialState)
        {
            var w = new NetworkWriter();
            foreach (var b in NetworkBehaviours)
            {
                var part = new NetworkWriter();
                b.OnSerialize(part, initialState);
                b.dirty = false;
                w.WriteBytesAndSize(part.ToArray());
            }
            return w.ToArray();
        }

        internal void Deserialize(byte[] payload, bool initialState)
        {
            if (payload == null) return;
            var r = new NetworkReader(payload);
            foreach (var b in NetworkBehaviours)
            {
                if (r.Remaining == 0) break;
                var part = r.ReadBytesAndSize();
                if (part == null || part.Length == 0) continue;
                try { b.OnDeserialize(new NetworkReader(part), initialState); }
                catch (Exception e) { Debug.LogError($"OnDeserialize failed for {b.GetType().Name} on {name}: {e.Message}"); }
            }
        }

        // The server sends an object's pose when it moved since the last send; a client puts it (and its body's velocity) there.
        TransformStateMessage lastSent; bool sentOnce;
        internal bool TransformChanged(out TransformStateMessage state)
        {
            var body = GetComponent<Rigidbody>();
            bool moving = body != null && !body.isKinematic;
            state = new TransformStateMessage
            {
                netId = netId, position = transform.position, rotation = transform.rotation,
                velocity = moving ? body.linearVelocity : Vector3.zero, angularVelocity = moving ? body.angularVelocity : Vector3.zero
            };
            if (sentOnce && (state.position - lastSent.position).sqrMagnitude < 1e-6f && Quaternion.Angle(state.rotation, lastSent.rotation) < .05f
                && (state.velocity - lastSent.velocity).sqrMagnitude < 1e-4f && (state.angularVelocity - lastSent.angularVelocity).sqrMagnitude < 1e-4f) return false;
            lastSent = state; sentOnce = true;
            return true;
        }
        internal void ApplyTransform(TransformStateMessage state)
        {
            var body = GetComponent<Rigidbody>();
            transform.SetPositionAndRotation(state.position, state.rotation);
            if (body == null || body.isKinematic) return;
            body.linearVelocity = state.velocity; body.angularVelocity = state.angularVelocity;
        }

        void Each(Action<NetworkBehaviour> call) { foreach (var b in NetworkBehaviours) { try { call(b); } catch (Exception e) { Debug.LogException(e); } } }
        internal void InvokeStartServer() => Each(b => b.OnStartServer());
        internal void InvokeStopServer() => Each(b => b.OnStopServer());
        internal void InvokeStartClient() => Each(b => b.OnStartClient());
        internal void InvokeStopClient() => Each(b => b.OnStopClient());
        internal void InvokeStartAuthority() => Each(b => b.OnStartAuthority());
        internal void InvokeStartLocalPlayer() => Each(b => b.OnStartLocalPlayer());
        internal void InvokeStopLocalPlayer() => Each(b => b.OnStopLocalPlayer());

        // Destroyed without NetworkServer.Destroy (a scene load, Object.Destroy): forget it on both sides.
        void OnDestroy()
        {
            if (isServer && NetworkServer.active && NetworkServer.spawned.TryGetValue(netId, out var s) && s == this) NetworkServer.Destroy(gameObject);
            if (isClient && NetworkClient.spawned.TryGetValue(netId, out var c) && c == this) NetworkClient.Forget(this);
        }

        internal void ResetServerState() { isServer = false; connectionToClient = null; sentOnce = false; if (!isClient) netId = 0; }
        internal void ResetClientState() { isClient = false; isOwned = false; if (!isServer) netId = 0; }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        NetworkIdentity identity;
        internal bool dirty;

        /// <summary>The NetworkIdentity on this object or its nearest parent.</summary>
        public NetworkIdentity netIdentity => identity ? identity : identity = GetComponentInParent<NetworkIdentity>(true);
        public uint netId => netIdentity ? netIdentity.netId : 0;
        public bool isServer => netIdentity && netIdentity.isServer;
        public bool isLocalPlayer => netIdentity && netIdentity.isLocalPlayer;
        public bool isOwned => netIdentity && netIdentity.isOwned;
        public NetworkConnectionToClient connectionToClient => netIdentity ? netIdentity.connectionToClient : null;

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual void OnStopLocalPlayer() { }
        public virtual void OnStartAuthority() { }

        /// <summary>Writes this behaviour's state; initialState for a new observer, else a change since the last send.</summary>
        public virtual void OnSerialize(NetworkWriter writer, bool initialState) { }
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
        /// <summary>Stand-in only (Mirror marks sync variables dirty): state is sent to remote clients on the next network update.</summary>
        public void SetDirty() => dirty = true;
    }
}
