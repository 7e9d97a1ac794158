// Stand-in for the game's ItemUseId: plain replacement so RogueGolf runs without the game; not the game's code.
using System;

public readonly struct ItemUseId : IEquatable<ItemUseId>
{
    public static readonly ItemUseId Invalid = default;
    static int next;
    public readonly uint ownerNetId; public readonly int index;
    public ItemUseId(uint ownerNetId, int index) { this.ownerNetId = ownerNetId; this.index = index; }
    public bool IsValid => index != 0;
    public static ItemUseId Next(uint ownerNetId) => new ItemUseId(ownerNetId, System.Threading.Interlocked.Increment(ref next));
    public bool Equals(ItemUseId other) => ownerNetId == other.ownerNetId && index == other.index;
    public override bool Equals(object obj) => obj is ItemUseId o && Equals(o);
    public override int GetHashCode() => (int)ownerNetId * 397 ^ index;
    public static bool operator ==(ItemUseId a, ItemUseId b) => a.Equals(b);
    public static bool operator !=(ItemUseId a, ItemUseId b) => !a.Equals(b);
    public override string ToString() => IsValid ? ownerNetId + ":" + index : "Invalid";
}
