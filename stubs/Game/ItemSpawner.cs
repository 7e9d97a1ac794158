// Stand-in for the game's item dispenser: plain replacement so RogueGolf runs without the game; not the game's code.
using Mirror;
using UnityEngine;

// A pickup: on the server, the first player within pickup range who has inventory space gets a random item from the
// settings' pool; the dispenser is then empty for RespawnTime seconds.
public class ItemSpawner : MonoBehaviour
{
    [SerializeField] ItemSpawnerSettings settings;
    double readyAt;
    public bool HasItem => NetworkTime.time >= readyAt;
    public ItemSpawnerSettings Settings => settings;

    public static ItemSpawner Create(Vector3 position, ItemSpawnerSettings settings, Transform parent = null)
    {
        var go = new GameObject("ItemSpawner");
        go.transform.SetParent(parent, false); go.transform.position = position;
        var s = go.AddComponent<ItemSpawner>(); s.settings = settings; return s;
    }

    void FixedUpdate()
    {
        if (!NetworkServer.active || settings == null || !HasItem) return;
        float range = GameManager.ItemSettings.PickupRange;
        foreach (var player in PlayerInfo.AllPlayers)
        {
            if (player == null || !player.Movement.IsVisible || player.AsGolfer.IsMatchResolved) continue;
            if ((player.transform.position - transform.position).sqrMagnitude > range * range) continue;
            if (TryGiveTo(player)) return;
        }
    }

    public bool TryGiveTo(PlayerInfo player)
    {
        if (!player.Inventory.HasSpaceForItem(out _)) return false;
        var item = settings.GetRandomItemFor(player);
        if (item == ItemType.None || !GameManager.AllItems.TryGetItemData(item, out var data)) return false;
        if (!player.Inventory.ServerTryAddItem(item, data.MaxUses)) return false;
        readyAt = NetworkTime.time + settings.RespawnTime;
        return true;
    }
}
