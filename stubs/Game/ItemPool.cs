// Stand-in for the game's item pools and item spawner settings: plain replacement so RogueGolf runs without the game; not the game's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ItemPool : ScriptableObject
{
    [Serializable] public class ItemSpawnChance { public ItemType item; public float spawnChanceWeight; public ItemSpawnChance() { } public ItemSpawnChance(ItemType item, float weight) { this.item = item; spawnChanceWeight = weight; } }
    static readonly System.Random random = new System.Random();
    public List<ItemSpawnChance> SpawnChances = new List<ItemSpawnChance>();
    public float TotalWeight => SpawnChances.Sum(c => Mathf.Max(0, c.spawnChanceWeight));
    // Each entry is drawn with probability weight / total weight; None when nothing has weight.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ItemType GetWeightedRandomItem()
    {
        double roll = random.NextDouble() * TotalWeight;
        foreach (var c in SpawnChances) { if (c.spawnChanceWeight <= 0) continue; roll -= c.spawnChanceWeight; if (roll < 0) return c.item; }
        return SpawnChances.LastOrDefault(c => c.spawnChanceWeight > 0)?.item ?? ItemType.None;
    }
    public static ItemPool Create(params (ItemType item, float weight)[] chances)
    {
        var p = CreateInstance<ItemPool>();
        foreach (var (item, weight) in chances) p.SpawnChances.Add(new ItemSpawnChance(item, weight));
        return p;
    }
}

// A pool used for players at most maxDistanceToHole metres from the hole (the last entry catches everyone further out).
[Serializable] public class ItemPoolEntry { public ItemPool pool; public float maxDistanceToHole = float.PositiveInfinity; }

public class ItemSpawnerSettings : ScriptableObject
{
    [SerializeField] float respawnTime = 10f;
    public List<ItemPoolEntry> ItemPools = new List<ItemPoolEntry>();
    public float RespawnTime { [MethodImpl(MethodImplOptions.NoInlining)] get => respawnTime; set => respawnTime = value; }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ItemType GetRandomItemFor(PlayerInfo player)
    {
        if (ItemPools.Count == 0) return ItemType.None;
        float distance = float.PositiveInfinity;
        var hole = GolfHoleManager.MainHole;
        if (player != null && hole != null) distance = Vector3.Distance(player.transform.position, hole.transform.position);
        var entry = ItemPools.FirstOrDefault(e => e.pool != null && distance <= e.maxDistanceToHole) ?? ItemPools.Last(e => e.pool != null);
        return entry.pool.GetWeightedRandomItem();
    }
    public static ItemSpawnerSettings Create(float respawnTime, params ItemPoolEntry[] pools)
    { var s = CreateInstance<ItemSpawnerSettings>(); s.respawnTime = respawnTime; s.ItemPools.AddRange(pools); return s; }
    // The match's usual dispensers: close to the hole mostly light items, far away the strong ones join.
    public static ItemSpawnerSettings CreateDefault() => Create(10f,
        new ItemPoolEntry { pool = ItemPool.Create((ItemType.Coffee, 3), (ItemType.Airhorn, 3), (ItemType.Pistol, 2), (ItemType.Stick, 2), (ItemType.SpringBoots, 2), (ItemType.Wrench, 1)), maxDistanceToHole = 25 },
        new ItemPoolEntry { pool = ItemPool.Create((ItemType.Coffee, 2), (ItemType.DuelingPistol, 2), (ItemType.Pistol, 2), (ItemType.RocketLauncher, 2), (ItemType.Landmine, 1),
            (ItemType.Blunderbuss, 1), (ItemType.OrbitalLaser, 1), (ItemType.Taser, 1), (ItemType.SpringBoots, 2), (ItemType.Hook, 1), (ItemType.ElectromagnetShield, 1), (ItemType.FireRocketLauncher, .5f)) });
    public static ItemSpawnerSettings CreateMobility() => Create(8f,
        new ItemPoolEntry { pool = ItemPool.Create((ItemType.SpringBoots, 3), (ItemType.Coffee, 3), (ItemType.Taser, 1), (ItemType.Airhorn, 1)) });
}
