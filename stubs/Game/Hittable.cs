// Stand-in for the game's Hittable (anything swings, dives, items and projectiles can hit): plain replacement so RogueGolf runs without the game; not the game's code.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;

// Every hit raises its WillApply...Physics event with the velocity change it carries. A player's own PlayerMovement
// listens to those events and applies them; anything else (balls, or a player no movement listens for) gets the
// velocity change applied here.
public class Hittable : NetworkBehaviour
{
    public event Action<PlayerGolfer, Vector3, float, SwingType> WillApplyGolfSwingHitPhysics;
    public event Action<Hittable, Vector3, float> WillApplySwingProjectileHitPhysics;
    public event Action<PlayerMovement, Vector3> WillApplyDiveHitPhysics;
    public event Action<PlayerInventory, ItemType, ItemUseId, Vector3, float, Vector3, bool, bool, ProtectiveState> WillApplyItemHitPhysics;
    public event Action<PlayerInventory, Vector3> WillApplyRocketLauncherBackBlastHitPhysics;
    public event Action<PlayerGolfer, Vector3> WillApplyRocketDriverSwingPostHitSpinHitPhysics;
    public event Action<Hittable, Vector3> WillApplyReturnedBallHitPhysics;
    public event Action<Vector3> WillApplyJumpPadPhysics;
    public event Action<FrozenState, FrozenState> FrozenStateChanged;

    static SwingSettings defaultSwingSettings;
    [SerializeField] SwingSettings swingSettings;
    Entity entity;
    FrozenState frozenState; float sideSpin; Vector3 swingHitPosition;
    Hittable homingTargetHittable; PlayerGolfer responsibleSwingProjectilePlayer; bool isSwingProjectile, isReturnedBall;
    Vector3 previousVelocity;

    public Entity AsEntity => entity != null ? entity : entity = GetComponent<Entity>();
    public SwingSettings SwingSettings => swingSettings != null ? swingSettings : swingSettings = defaultSwingSettings != null ? defaultSwingSettings : defaultSwingSettings = ScriptableObject.CreateInstance<SwingSettings>();
    public FrozenState FrozenState => frozenState;
    public FrozenState NetworkfrozenState { get => frozenState; set { if (frozenState == value) return; var old = frozenState; frozenState = value; FrozenStateChanged?.Invoke(old, value); } }
    public float NetworksideSpin { get => sideSpin; set => sideSpin = value; }
    public Vector3 NetworkswingHitPosition { get => swingHitPosition; set => swingHitPosition = value; }
    public bool HasHomingTargetHittable => homingTargetHittable != null;
    public PlayerGolfer ResponsibleSwingProjectilePlayer => isSwingProjectile ? responsibleSwingProjectilePlayer : null;

    void FixedUpdate()
    {
        var body = AsEntity != null ? AsEntity.Rigidbody : null;
        if (body == null) return;
        if (isSwingProjectile)
        {
            if (homingTargetHittable != null && !body.isKinematic)
            {
                var to = homingTargetHittable.transform.position + Vector3.up * .5f - body.position;
                body.linearVelocity = Vector3.RotateTowards(body.linearVelocity, to.normalized * body.linearVelocity.magnitude, 4f * Time.fixedDeltaTime, 0f);
            }
            if (body.linearVelocity.sqrMagnitude < 1f) EndSwingProjectile();
        }
        previousVelocity = body.linearVelocity;
    }

    internal void ResetMotionHistory() { var body = AsEntity != null ? AsEntity.Rigidbody : null; previousVelocity = body != null ? body.linearVelocity : Vector3.zero; }

    // Launch speed of a swing: from MinSwingHitSpeed at no power to MaxPowerSwingHitSpeed at full power, on up to the overcharge.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetSwingHitSpeed(bool isPutt, SwingType swingType, float normalizedPower)
    {
        var s = SwingSettings;
        float power = Mathf.Clamp(normalizedPower, 0f, 1f + GameManager.GolfSettings.MaxSwingOvercharge);
        float speed = s.MinSwingHitSpeed + (s.MaxPowerSwingHitSpeed - s.MinSwingHitSpeed) * power;
        if (isPutt || swingType == SwingType.Putt) speed *= s.PuttSpeedFactor;
        if (swingType == SwingType.LightTap) speed *= s.LightTapSpeedFactor;
        return speed;
    }

    bool KnockoutImmune => AsEntity != null && AsEntity.IsPlayer && AsEntity.PlayerInfo.Movement.HasKnockoutImmunity;
    // Players protected after a knockout take a quarter of the knockback.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Vector3 ApplyDefaultKnockbackReduction(Vector3 knockback) => KnockoutImmune ? knockback * .25f : knockback;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Vector3 ApplyVehicleHitKnockbackReduction(Vector3 knockback) => knockback * (KnockoutImmune ? .4f : .8f);

    bool MovementListens(Delegate ev) => ev != null && ev.GetInvocationList().Any(d => d.Target is PlayerMovement);
    void Deliver(Delegate ev, Vector3 velocityChange, KnockoutType knockoutType)
    {
        if (AsEntity == null || MovementListens(ev)) return;
        if (AsEntity.IsPlayer) { AsEntity.PlayerInfo.Movement.ApplyKnockback(velocityChange, knockoutType); return; }
        var body = AsEntity.Rigidbody;
        if (body != null && !body.isKinematic && frozenState != FrozenState.Frozen) { body.linearVelocity += velocityChange; body.WakeUp(); }
    }

    // Golf swing: a ball is launched at the swing speed, a player is knocked back.
    public void HitWithGolfSwing(PlayerGolfer hitter, Vector3 direction, float power, SwingType swingType = SwingType.Normal) =>
        HitWithGolfSwingInternal(direction, power, swingType, hitter);
    void HitWithGolfSwingInternal(Vector3 direction, float power, SwingType swingType, PlayerGolfer hitter)
    {
        direction = direction.normalized;
        if (AsEntity != null && AsEntity.IsGolfBall)
        {
            var body = AsEntity.Rigidbody;
            var velocity = direction * GetSwingHitSpeed(swingType == SwingType.Putt, swingType, power);
            WillApplyGolfSwingHitPhysics?.Invoke(hitter, velocity, power, swingType);
            body.linearVelocity = velocity; body.angularVelocity = Vector3.zero; body.WakeUp();
            NetworkswingHitPosition = transform.position; NetworksideSpin = 0;
            BecomeSwingProjectile(hitter, false);
            return;
        }
        var knock = ApplyDefaultKnockbackReduction((direction + Vector3.up * .3f) * (GameManager.GolfSettings.PlayerSwingKnockbackSpeed * Mathf.Max(.2f, power)));
        WillApplyGolfSwingHitPhysics?.Invoke(hitter, knock, power, swingType);
        Deliver(WillApplyGolfSwingHitPhysics, knock, KnockoutType.Swing);
    }

    public void HitWithDive(PlayerMovement hitter, Vector3 direction) => HitWithDiveInternal(direction, hitter);
    void HitWithDiveInternal(Vector3 direction, PlayerMovement hitter)
    {
        var knock = ApplyDefaultKnockbackReduction((direction.normalized + Vector3.up * .2f) * GameManager.PlayerMovementSettings.DiveSpeed);
        WillApplyDiveHitPhysics?.Invoke(hitter, knock);
        Deliver(WillApplyDiveHitPhysics, knock, KnockoutType.Dive);
    }

    // A flying swung ball (or other swing projectile) striking this.
    public void HitWithSwingProjectile(Hittable hitter, Vector3 direction, float normalizedHitSpeed, PlayerGolfer responsiblePlayer) =>
        HitWithSwingProjectileInternal(hitter, direction, normalizedHitSpeed, responsiblePlayer);
    void HitWithSwingProjectileInternal(Hittable hitter, Vector3 direction, float normalizedHitSpeed, PlayerGolfer responsiblePlayer)
    {
        var knock = ApplyDefaultKnockbackReduction(direction.normalized * (GameManager.PlayerMovementSettings.KnockoutSpeed * 1.2f * Mathf.Clamp01(normalizedHitSpeed)));
        WillApplySwingProjectileHitPhysics?.Invoke(hitter, knock, normalizedHitSpeed);
        Deliver(WillApplySwingProjectileHitPhysics, knock, KnockoutType.Swing);
    }

    // Item hits. A hit needs a user unless canHitWithNoUser (explosions from nobody, lightning).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HitWithItem(ItemType itemType, ItemUseId itemUseId, Vector3 hitPoint, Vector3 direction, PlayerInventory itemUser, bool canHitWithNoUser = false)
    {
        if (itemUser == null && !canHitWithNoUser) return false;
        HitWithItemInternal(itemType, itemUseId, hitPoint, direction, hitPoint - transform.position, Vector3.Distance(hitPoint, transform.position),
            itemUser, false, itemType == ItemType.Rocket || itemType == ItemType.RocketLauncher || itemType == ItemType.FireRocketLauncher, canHitWithNoUser, NetworkTime.time);
        return true;
    }
    void HitWithItemInternal(ItemType itemType, ItemUseId itemUseId, Vector3 worldHitPoint, Vector3 direction, Vector3 localHitPoint, float distance,
        PlayerInventory itemUser, bool isReflected, bool isExplosion, bool canHitWithNoUser, double timestamp)
    {
        if (itemUser == null && !canHitWithNoUser) return;
        var s = GameManager.ItemSettings;
        float speed;
        switch (itemType)
        {
            case ItemType.RocketLauncher: case ItemType.FireRocketLauncher: case ItemType.Rocket:
                speed = s.RocketExplosionKnockbackSpeed * Mathf.Clamp01(1f - distance / Mathf.Max(.01f, s.RocketExplosionRange) * .5f); break;
            case ItemType.Airhorn: speed = s.AirhornKnockbackSpeed; break;
            case ItemType.OrbitalLaser: speed = s.LightningKnockbackSpeed; break;
            case ItemType.Wrench: case ItemType.Locator: case ItemType.MagicWand: case ItemType.Teleportball: case ItemType.FastBall: speed = 0f; break;
            default: speed = s.HitscanKnockbackSpeed; break;
        }
        var dir = direction.sqrMagnitude > 1e-6f ? direction.normalized : Vector3.up;
        var knock = ApplyDefaultKnockbackReduction((dir + Vector3.up * .25f) * speed);
        var protection = KnockoutImmune ? ProtectiveState.KnockoutImmune : ProtectiveState.None;
        // A launcher's hits are made by its rocket, so listeners hear of the rocket.
        var hitBy = itemType == ItemType.RocketLauncher || itemType == ItemType.FireRocketLauncher ? ItemType.Rocket : itemType;
        WillApplyItemHitPhysics?.Invoke(itemUser, hitBy, itemUseId, worldHitPoint, distance, knock, isReflected, isExplosion, protection);
        Deliver(WillApplyItemHitPhysics, knock, isExplosion ? KnockoutType.Explosion : KnockoutType.Item);
    }

    public void HitWithRocketLauncherBackBlast(PlayerInventory itemUser, Vector3 direction)
    {
        var knock = ApplyDefaultKnockbackReduction(direction.normalized * GameManager.ItemSettings.HitscanKnockbackSpeed);
        WillApplyRocketLauncherBackBlastHitPhysics?.Invoke(itemUser, knock);
        Deliver(WillApplyRocketLauncherBackBlastHitPhysics, knock, KnockoutType.Explosion);
    }
    public void HitWithReturnedBall(Hittable ball, Vector3 velocityChange)
    {
        WillApplyReturnedBallHitPhysics?.Invoke(ball, velocityChange);
        Deliver(WillApplyReturnedBallHitPhysics, velocityChange, KnockoutType.Swing);
    }

    // A swung object flies as a projectile (credited to its swinger) until it slows down.
    void BecomeSwingProjectile(PlayerGolfer responsiblePlayer, bool isReturned)
    {
        isSwingProjectile = true; isReturnedBall = isReturned; responsibleSwingProjectilePlayer = responsiblePlayer;
        var body = AsEntity != null ? AsEntity.Rigidbody : null;
        if (body != null) previousVelocity = body.linearVelocity;
    }
    void EndSwingProjectile() { isSwingProjectile = isReturnedBall = false; homingTargetHittable = null; }
    void ServerSetHomingTargetHittable(Hittable target) => homingTargetHittable = target;

    void OnCollisionEnter(Collision collision)
    {
        if (!isSwingProjectile || !NetworkServer.active) return;
        var other = collision.collider != null ? collision.collider.GetComponentInParent<Hittable>() : null;
        if (other == null || other == this || !other.AsEntity.IsPlayer) return;
        if (responsibleSwingProjectilePlayer != null && other.AsEntity.PlayerInfo == responsibleSwingProjectilePlayer.PlayerInfo && !isReturnedBall) return;
        float normalized = previousVelocity.magnitude / Mathf.Max(.01f, SwingSettings.MaxPowerSwingHitSpeed);
        var direction = previousVelocity.sqrMagnitude > 1e-6f ? previousVelocity : other.transform.position - transform.position;
        if (isReturnedBall) other.HitWithReturnedBall(this, direction.normalized * previousVelocity.magnitude * .3f);
        else other.HitWithSwingProjectile(this, direction, normalized, responsibleSwingProjectilePlayer);
        EndSwingProjectile();
    }
}
