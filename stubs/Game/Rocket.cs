// Stand-in for the game's rocket and landmine: plain projectiles that fly and explode so RogueGolf's effects show; not the game's code.
using System.Linq;
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;

// Flies straight (or homes on a target) from its launcher; sweeps its path each fixed step and explodes on the first
// thing it meets or when its lifetime ends. The explosion hits every hittable within ItemSettings.RocketExplosionRange.
public class Rocket : NetworkBehaviour
{
    static GameObject prefab;
    PlayerInfo launcher; PlayerInventory launcherInventory; ItemUseId itemUseId;
    Hittable homingTargetHittable;
    Vector3 previousPosition; float collisionRadius = .25f; [SerializeField] Collider shootCollider;
    double launchOrReflectionTimestamp; bool isReflected, exploded;
    Entity entity;

    public PlayerInfo Launcher => launcher;
    public PlayerInfo Networklauncher { get => launcher; set => launcher = value; }
    public Hittable NetworkhomingTargetHittable { get => homingTargetHittable; set => homingTargetHittable = value; }
    public bool IsReflected => isReflected;
    Rigidbody Body => (entity != null ? entity : entity = GetComponent<Entity>()).Rigidbody;

    public static Rocket CreatePrefab()
    {
        if (prefab == null)
        {
            var go = new GameObject("Rocket"); go.SetActive(false); Object.DontDestroyOnLoad(go);
            go.AddComponent<NetworkIdentity>();
            var body = go.AddComponent<Rigidbody>(); body.useGravity = false;
            var shoot = go.AddComponent<SphereCollider>(); shoot.radius = .3f; shoot.isTrigger = true;
            go.AddComponent<Entity>();
            go.AddComponent<Rocket>().shootCollider = shoot;
            prefab = go;
        }
        return prefab.GetComponent<Rocket>();
    }

    public void ServerInitialize(PlayerInfo launcher, PlayerInventory inventory, ItemUseId itemUseId)
    {
        this.launcher = launcher; launcherInventory = inventory; this.itemUseId = itemUseId;
        previousPosition = transform.position; launchOrReflectionTimestamp = Time.timeAsDouble;
    }

    public void Launch(Vector3 velocity) { Body.position = transform.position; Body.linearVelocity = velocity; previousPosition = transform.position; launchOrReflectionTimestamp = Time.timeAsDouble; }

    void FixedUpdate() => OnFixedBUpdate();
    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnFixedBUpdate()
    {
        if (!isServer && !NetworkServer.active || exploded) return;
        var body = Body;
        if (homingTargetHittable != null)
            body.linearVelocity = Vector3.RotateTowards(body.linearVelocity, (homingTargetHittable.transform.position + Vector3.up * .8f - body.position).normalized * body.linearVelocity.magnitude, 3f * Time.fixedDeltaTime, 0f);
        var travel = body.position - previousPosition; float distance = travel.magnitude;
        if (distance > 1e-4f)
        {
            foreach (var h in Physics.SphereCastAll(previousPosition, collisionRadius, travel / distance, distance, GameManager.LayerSettings.RocketHittablesMask, QueryTriggerInteraction.Ignore).OrderBy(h => h.distance))
            {
                if (h.collider == null || h.collider.transform.IsChildOf(transform) || h.collider == shootCollider) continue;
                if (launcher != null && Time.timeAsDouble - launchOrReflectionTimestamp < .25 && h.collider.GetComponentInParent<PlayerInfo>() == launcher) continue;
                ServerExplode(h.point); return;
            }
        }
        previousPosition = body.position;
        if (Time.timeAsDouble - launchOrReflectionTimestamp > GameManager.ItemSettings.RocketLifetime) ServerExplode(body.position);
    }

    void ServerExplode(Vector3 position)
    {
        if (exploded) return;
        exploded = true;
        float range = GameManager.ItemSettings.RocketExplosionRange;
        foreach (var target in FindObjectsByType<Hittable>(FindObjectsSortMode.None).ToArray())
        {
            if (target == null || target.gameObject == gameObject) continue;
            var center = target.transform.position + (target.AsEntity != null && target.AsEntity.IsPlayer ? Vector3.up * .9f : Vector3.zero);
            var to = center - position;
            if (to.magnitude > range) continue;
            target.HitWithItem(ItemType.Rocket, itemUseId, center, to.sqrMagnitude > 1e-6f ? to : Vector3.up, launcherInventory, true);
        }
        if (NetworkServer.active && netIdentity != null && netId != 0) NetworkServer.Destroy(gameObject); else Destroy(gameObject);
    }
}

// A mine left on the ground: the first player other than its owner (or the owner after a grace second) to step on it
// sets it off; every hittable within 2.5 m is hit.
public class Landmine : MonoBehaviour
{
    PlayerInventory owner; ItemUseId itemUseId; double armedAt;
    public static Landmine Create(Vector3 position, PlayerInventory owner, ItemUseId itemUseId)
    {
        var go = new GameObject("Landmine"); go.transform.position = position;
        var mine = go.AddComponent<Landmine>(); mine.owner = owner; mine.itemUseId = itemUseId; mine.armedAt = NetworkTime.time + 1.5;
        return mine;
    }
    void FixedUpdate()
    {
        if (!NetworkServer.active || NetworkTime.time < armedAt) return;
        foreach (var p in PlayerInfo.AllPlayers)
            if (p != null && p.Movement.IsVisible && (p.transform.position - transform.position).sqrMagnitude < 1f) { Explode(); return; }
    }
    void Explode()
    {
        foreach (var target in FindObjectsByType<Hittable>(FindObjectsSortMode.None).ToArray())
        {
            var to = target.transform.position - transform.position;
            if (to.magnitude <= 2.5f) target.HitWithItem(ItemType.Landmine, itemUseId, target.transform.position, to + Vector3.up, owner, true);
        }
        Destroy(gameObject);
    }
}
