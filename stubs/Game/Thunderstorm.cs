// Stand-in for the game's thunderstorms (orbital laser item): a cloud that strikes lightning at the nearest targetable; plain replacement so RogueGolf runs without the game; not the game's code.
using System.Linq;
using Mirror;
using UnityEngine;

public class ThunderstormManager : SingletonBehaviour<ThunderstormManager>
{
    // Stand-in only: the hole builder (or the first storm) makes one manager per scene.
    public static ThunderstormManager EnsureInstance() => HasInstance ? Instance : new GameObject("ThunderstormManager").AddComponent<ThunderstormManager>();

    // A storm over the position, credited to the inventory's player (none for null); parented under the manager.
    public static Thunderstorm ServerCreateThunderstorm(Vector3 position, PlayerInventory inventory, ItemUseId itemUseId)
    {
        var manager = EnsureInstance();
        var go = new GameObject("Thunderstorm");
        go.transform.SetParent(manager.transform, false);
        go.AddComponent<NetworkIdentity>().assetId = BNetworkManager.AssetIdFor(go.name);
        var storm = go.AddComponent<Thunderstorm>();
        storm.ServerInitialize(position, inventory, itemUseId);
        if (NetworkServer.active) NetworkServer.Spawn(go);
        return storm;
    }
}

public class Thunderstorm : NetworkBehaviour
{
    Vector3 aimPoint, cloudPosition; PlayerInventory owner; ItemUseId itemUseId;
    double endTime, nextStrikeTime; bool ending;
    static readonly System.Random random = new System.Random();
    public Vector3 NetworkaimPoint { get => aimPoint; set => aimPoint = value; }
    public Vector3 NetworkcloudPosition { get => cloudPosition; set => cloudPosition = value; }
    public PlayerInventory Owner => owner;
    public ItemUseId ItemUseId => itemUseId;

    public void ServerInitialize(Vector3 position, PlayerInventory inventory, ItemUseId itemUseId)
    {
        var s = GameManager.ItemSettings;
        aimPoint = position; cloudPosition = position + Vector3.up * s.ThunderstormCloudHeight; owner = inventory; this.itemUseId = itemUseId;
        transform.position = cloudPosition;
        endTime = NetworkTime.time + s.ThunderstormDuration; nextStrikeTime = NetworkTime.time + NextInterval();
    }
    static float NextInterval()
    {
        var s = GameManager.ItemSettings;
        return s.ThunderstormMinTimeBetweenLightningStrikes + (float)random.NextDouble() * (s.ThunderstormMaxTimeBetweenLightningStrikes - s.ThunderstormMinTimeBetweenLightningStrikes);
    }

    void Update()
    {
        if (!NetworkServer.active) return;
        var now = NetworkTime.time; var s = GameManager.ItemSettings;
        if (!ending && now >= endTime) { ending = true; endTime = now + s.ThunderstormDespawnDuration; return; }
        if (ending) { if (now >= endTime) NetworkServer.Destroy(gameObject); return; }
        if (now < nextStrikeTime) return;
        nextStrikeTime = now + NextInterval();
        ThunderstormLightningStrike.ServerCreate(this, PickTarget());
    }

    // The nearest visible player or ball within the storm's radius; otherwise a random spot under the cloud.
    Vector3 PickTarget()
    {
        float radius = GameManager.ItemSettings.ThunderstormRadius;
        var targets = FindObjectsByType<Hittable>(FindObjectsSortMode.None)
            .Where(h => h != null && h.AsEntity != null && (h.AsEntity.IsGolfBall || h.AsEntity.IsPlayer && h.AsEntity.PlayerInfo.Movement.IsVisible))
            .Select(h => h.transform.position).Where(p => new Vector2(p.x - aimPoint.x, p.z - aimPoint.z).magnitude <= radius).ToArray();
        if (targets.Length > 0) return targets.OrderBy(p => (p - aimPoint).sqrMagnitude).First();
        var angle = (float)(random.NextDouble() * Mathf.PI * 2); var r = radius * Mathf.Sqrt((float)random.NextDouble());
        var spot = aimPoint + new Vector3(Mathf.Cos(angle) * r, 0, Mathf.Sin(angle) * r);
        return Physics.Raycast(spot + Vector3.up * 50f, Vector3.down, out var hit, 120f, GameManager.LayerSettings.ThunderstormTargetablesMask, QueryTriggerInteraction.Ignore) ? hit.point : spot;
    }
}

// One bolt: marked for the anticipation time, then strikes everything hittable within LightningStrikeRange.
public class ThunderstormLightningStrike : NetworkBehaviour
{
    Thunderstorm owningThunderstorm; double strikeTime, despawnTime; bool struck;
    public Thunderstorm NetworkowningThunderstorm { get => owningThunderstorm; set => owningThunderstorm = value; }
    public bool HasStruck => struck;

    public static ThunderstormLightningStrike ServerCreate(Thunderstorm storm, Vector3 point)
    {
        var go = new GameObject("LightningStrike"); go.transform.position = point;
        go.AddComponent<NetworkIdentity>().assetId = BNetworkManager.AssetIdFor(go.name);
        var strike = go.AddComponent<ThunderstormLightningStrike>();
        strike.owningThunderstorm = storm; strike.strikeTime = NetworkTime.time + GameManager.ItemSettings.ThunderstormLightningStrikeAnticipationDuration;
        if (NetworkServer.active) NetworkServer.Spawn(go);
        return strike;
    }

    void Update()
    {
        if (!NetworkServer.active) return;
        var now = NetworkTime.time;
        if (!struck && now >= strikeTime) Strike();
        else if (struck && now >= despawnTime) NetworkServer.Destroy(gameObject);
    }

    void Strike()
    {
        struck = true; despawnTime = NetworkTime.time + GameManager.ItemSettings.ThunderstormLightningStrikedPostStrikeDespawnDelay;
        float range = GameManager.ItemSettings.LightningStrikeRange;
        var owner = owningThunderstorm != null ? owningThunderstorm.Owner : null; var useId = owningThunderstorm != null ? owningThunderstorm.ItemUseId : ItemUseId.Invalid;
        foreach (var target in FindObjectsByType<Hittable>(FindObjectsSortMode.None).ToArray())
        {
            var to = target.transform.position - transform.position;
            if (to.magnitude > range) continue;
            target.HitWithItem(ItemType.OrbitalLaser, useId, transform.position, new Vector3(to.x, 0, to.z) + Vector3.up, owner, true);
        }
    }
}
