// Stand-in for Steam (Facepunch.Steamworks, SteamClient/SteamId/Friend): plain replacement so RogueGolf runs without Steam; no sign-in, the host program names the player.
using System;
using System.Collections.Concurrent;

namespace Steamworks
{
    public static class SteamClient
    {
        internal static readonly ConcurrentDictionary<ulong, string> Names = new ConcurrentDictionary<ulong, string>();
        public static bool IsValid { get; private set; }
        public static SteamId SteamId { get; private set; }
        public static string Name { get; private set; } = "";

        /// <summary>Stand-in only: signs this process in as the given player (no Steam involved).</summary>
        public static void Init(ulong id, string name)
        {
            if (id == 0) throw new ArgumentException("A Steam id is never 0.", nameof(id));
            SteamId = id; Name = name ?? ""; IsValid = true; Names[id] = Name;
        }

        public static void Shutdown() { IsValid = false; SteamId = default; Name = ""; }
    }

    public struct SteamId : IEquatable<SteamId>
    {
        public ulong Value;
        public static implicit operator ulong(SteamId id) => id.Value;
        public static implicit operator SteamId(ulong value) => new SteamId { Value = value };
        public bool IsValid => Value != 0;
        public bool Equals(SteamId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is SteamId other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public static bool operator ==(SteamId a, SteamId b) => a.Value == b.Value;
        public static bool operator !=(SteamId a, SteamId b) => a.Value != b.Value;
        public override string ToString() => Value.ToString();
    }

    public struct Friend
    {
        public SteamId Id;
        public Friend(SteamId steamid) { Id = steamid; }
        /// <summary>The name the player gave Init, as seen directly or through a lobby both processes share; else the id.</summary>
        public string Name => SteamClient.Names.TryGetValue(Id.Value, out var name) ? name : Id.ToString();
        public bool IsMe => SteamClient.IsValid && Id == SteamClient.SteamId;
        public override string ToString() => Name + " (" + Id + ")";
    }
}
