// Stand-in for the Mirror networking library (NetworkMessage, NetworkMessages, Channels and its own system messages): plain replacement so RogueGolf runs without Mirror.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public interface NetworkMessage { }

    public static class Channels
    {
        public const int Reliable = 0;
    }

    /// <summary>Message ids: a stable 16-bit hash of the message type's full name, the same in every process.</summary>
    public static class NetworkMessages
    {
        /// <summary>Message types seen so far (handled or sent), by id.</summary>
        public static readonly Dictionary<ushort, Type> Lookup = new Dictionary<ushort, Type>();

        public static ushort GetId<T>() where T : struct, NetworkMessage => Id(typeof(T));

        internal static ushort Id(Type type)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in type.FullName) { hash ^= c; hash *= 16777619; }
                return (ushort)(hash ^ (hash >> 16));
            }
        }

        internal static ushort Register<T>() where T : struct, NetworkMessage
        {
            var id = GetId<T>();
            if (Lookup.TryGetValue(id, out var known) && known != typeof(T))
                throw new InvalidOperationException($"Message id {id} of {typeof(T).FullName} collides with {known.FullName}");
            Lookup[id] = typeof(T);
            return id;
        }

        // One line for a log: the exception, its message and where it was thrown.
        internal static string Reason(Exception e)
        {
            var at = e.StackTrace?.Split('\n')[0].Trim();
            return $"{e.GetType().Name}: {e.Message}" + (string.IsNullOrEmpty(at) ? "" : " (" + at + ")");
        }

        /// <summary>The frame of a message: ushort id, then the message through Writer&lt;T&gt;.</summary>
        internal static byte[] Pack<T>(T message) where T : struct, NetworkMessage
        {
            var w = new NetworkWriter();
            w.WriteUShort(Register<T>());
            w.Write(message);
            return w.ToArray();
        }
    }

    // Mirror's own messages for readiness, players, scenes, spawning and the clock.
    public struct ReadyMessage : NetworkMessage { }
    public struct NotReadyMessage : NetworkMessage { }
    public struct AddPlayerMessage : NetworkMessage { }
    public struct SceneMessage : NetworkMessage { public string sceneName; }
    public struct SpawnMessage : NetworkMessage
    {
        public uint netId; public bool isLocalPlayer; public bool isOwner; public uint assetId;
        public Vector3 position; public Quaternion rotation; public Vector3 scale;
        public byte[] payload;
    }
    public struct ObjectDestroyMessage : NetworkMessage { public uint netId; }
    public struct EntityStateMessage : NetworkMessage { public uint netId; public byte[] payload; }
    public struct TimeSnapshotMessage : NetworkMessage { public double serverTime; }
    /// <summary>Stand-in only (stands in for NetworkTransform components): a spawned object's world pose and body velocity as the server has it.</summary>
    public struct TransformStateMessage : NetworkMessage { public uint netId; public Vector3 position; public Quaternion rotation; public Vector3 velocity; public Vector3 angularVelocity; }
}
