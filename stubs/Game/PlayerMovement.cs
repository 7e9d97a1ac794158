// Stand-in for the game's PlayerMovement: plain walking, jumping, diving, knockback and knockouts so RogueGolf's effects show; not the game's code.
using System.Runtime.CompilerServices;
using AntiCheat;
using Mirror;
using UnityEngine;

// The local player's copy simulates (each process moves its own player). The Rigidbody has useGravity off: gravity
// is added each fixed step as GetBaseGravitySpeedDelta(). Hits reach the player through its Hittable's
// WillApply...Physics events, which the local player's movement listens to.
public class PlayerMovement : NetworkBehaviour
{
    RateLimiter serverKnockoutBlockedCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverInformKnockedOutCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverJumboBurgerGrowEffectsCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverInformGroundedCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverSpringBootsLandingCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverJumboBurgerLandingEffectsCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverInformTeleportedCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverSpeedBoostEffectCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverCollisionKnockoutEffectsCommandRateLimiter = new RateLimiter(.05f);
    float gravityFactor = 1f;
    Vector2 moveVector2d;
    Vector3 initialPosition;
    KnockoutState knockoutState; DivingState divingState; StatusEffect statusEffects; bool isVisible = true; Vector3 syncedVelocity;
    double knockoutEndTime, recoveryEndTime, knockoutImmunityEndTime, respawnEndTime, speedBoostEndTime, immuneEffectEndTime;
    bool isRespawning, isDrowning, isGrounded, groundContact, subscribed;
    PlayerInfo playerInfo; Rigidbody body; Collider[] colliders;

    public PlayerInfo PlayerInfo => playerInfo != null ? playerInfo : playerInfo = GetComponent<PlayerInfo>();
    Rigidbody Body => body != null ? body : body = GetComponent<Rigidbody>();
    static PlayerMovementSettings Settings => GameManager.PlayerMovementSettings;
    public bool IsGrounded => isGrounded;
    public KnockoutState KnockoutState => knockoutState;
    public DivingState DivingState => divingState;
    public bool IsKnockedOutOrRecovering => knockoutState != KnockoutState.NotKnockedOut;
    public bool IsRespawning => isRespawning;
    public bool IsRespawningOrDrowning => isRespawning || isDrowning;
    public bool IsVisible => isVisible;
    public bool HasKnockoutImmunity => NetworkTime.time < knockoutImmunityEndTime || (statusEffects & StatusEffect.KnockoutImmune) != 0;
    public bool NetworkisVisible { get => isVisible; set => isVisible = value; }
    public StatusEffect NetworkstatusEffects { get => statusEffects; set => statusEffects = value; }
    public Vector3 NetworksyncedVelocity { get => syncedVelocity; set => syncedVelocity = value; }

    // Stand-in entry points for whoever drives a player (keyboard or an automatic player).
    public void SetMoveInput(Vector2 input) => moveVector2d = Vector2.ClampMagnitude(input, 1f);
    public void ServerSetInitialPosition(Vector3 position) => initialPosition = position;

    public override void OnStartLocalPlayer() => Subscribe();
    void OnDestroy() => Unsubscribe();
    void Subscribe()
    {
        if (subscribed) return;
        var h = PlayerInfo.AsHittable; subscribed = true;
        h.WillApplyGolfSwingHitPhysics += OnLocalPlayerWillApplyGolfSwingHitPhysics;
        h.WillApplySwingProjectileHitPhysics += OnLocalPlayerWillApplySwingProjectileHitPhysics;
        h.WillApplyDiveHitPhysics += OnLocalPlayerWillApplyDiveHitPhysics;
        h.WillApplyItemHitPhysics += OnLocalPlayerWillApplyItemHitPhysics;
        h.WillApplyRocketLauncherBackBlastHitPhysics += OnLocalPlayerWillApplyRocketLauncherBackBlastHitPhysics;
        h.WillApplyRocketDriverSwingPostHitSpinHitPhysics += OnLocalPlayerWillWillApplyRocketDriverSwingPostHitSpinHitPhysics;
        h.WillApplyReturnedBallHitPhysics += OnLocalPlayerWillApplyReturnedBallHitPhysics;
        h.WillApplyJumpPadPhysics += OnLocalPlayerWillApplyJumpPadPhysics;
        h.FrozenStateChanged += OnLocalPlayerFrozenStateChanged;
    }
    void Unsubscribe()
    {
        if (!subscribed || PlayerInfo == null || PlayerInfo.AsHittable == null) return;
        var h = PlayerInfo.AsHittable; subscribed = false;
        h.WillApplyGolfSwingHitPhysics -= OnLocalPlayerWillApplyGolfSwingHitPhysics;
        h.WillApplySwingProjectileHitPhysics -= OnLocalPlayerWillApplySwingProjectileHitPhysics;
        h.WillApplyDiveHitPhysics -= OnLocalPlayerWillApplyDiveHitPhysics;
        h.WillApplyItemHitPhysics -= OnLocalPlayerWillApplyItemHitPhysics;
        h.WillApplyRocketLauncherBackBlastHitPhysics -= OnLocalPlayerWillApplyRocketLauncherBackBlastHitPhysics;
        h.WillApplyRocketDriverSwingPostHitSpinHitPhysics -= OnLocalPlayerWillWillApplyRocketDriverSwingPostHitSpinHitPhysics;
        h.WillApplyReturnedBallHitPhysics -= OnLocalPlayerWillApplyReturnedBallHitPhysics;
        h.WillApplyJumpPadPhysics -= OnLocalPlayerWillApplyJumpPadPhysics;
        h.FrozenStateChanged -= OnLocalPlayerFrozenStateChanged;
    }

    void OnLocalPlayerWillApplyGolfSwingHitPhysics(PlayerGolfer hitter, Vector3 velocityChange, float power, SwingType swingType) => ApplyKnockback(velocityChange, KnockoutType.Swing);
    void OnLocalPlayerWillApplySwingProjectileHitPhysics(Hittable hitter, Vector3 velocityChange, float normalizedHitSpeed) => ApplyKnockback(velocityChange, KnockoutType.Swing);
    void OnLocalPlayerWillApplyDiveHitPhysics(PlayerMovement hitter, Vector3 velocityChange) => ApplyKnockback(velocityChange, KnockoutType.Dive);
    void OnLocalPlayerWillApplyItemHitPhysics(PlayerInventory itemUser, ItemType itemType, ItemUseId itemUseId, Vector3 hitPoint, float distance, Vector3 velocityChange, bool isReflected, bool isExplosion, ProtectiveState protectiveState) =>
        ApplyKnockback(velocityChange, isExplosion ? KnockoutType.Explosion : KnockoutType.Item);
    void OnLocalPlayerWillApplyRocketLauncherBackBlastHitPhysics(PlayerInventory itemUser, Vector3 velocityChange) => ApplyKnockback(velocityChange, KnockoutType.Explosion);
    void OnLocalPlayerWillWillApplyRocketDriverSwingPostHitSpinHitPhysics(PlayerGolfer hitter, Vector3 velocityChange) => ApplyKnockback(velocityChange, KnockoutType.Swing);
    void OnLocalPlayerWillApplyReturnedBallHitPhysics(Hittable ball, Vector3 velocityChange) => ApplyKnockback(velocityChange, KnockoutType.Swing);
    void OnLocalPlayerWillApplyJumpPadPhysics(Vector3 velocityChange) { if (Body.linearVelocity.y < 0) Body.linearVelocity = new Vector3(Body.linearVelocity.x, 0, Body.linearVelocity.z); Body.linearVelocity += velocityChange; }
    void OnLocalPlayerFrozenStateChanged(FrozenState previous, FrozenState current)
    {
        Body.isKinematic = current == FrozenState.Frozen;
        if (current == FrozenState.Frozen) { Body.linearVelocity = Vector3.zero; SetDivingState(DivingState.NotDiving); }
    }

    // A velocity change from a hit; a hard enough one knocks the player out unless protected.
    public void ApplyKnockback(Vector3 velocityChange, KnockoutType knockoutType)
    {
        if (Body.isKinematic || isRespawning || PlayerInfo.AsHittable.FrozenState == FrozenState.Frozen) return;
        Body.linearVelocity += velocityChange; Body.WakeUp();
        if (velocityChange.magnitude < Settings.KnockoutSpeed) return;
        if (HasKnockoutImmunity) { serverKnockoutBlockedCommandRateLimiter.TryAct(); return; }
        KnockOut(knockoutType);
    }

    public void KnockOut(KnockoutType knockoutType)
    {
        if (IsKnockedOutOrRecovering) return;
        SetDivingState(DivingState.NotDiving);
        SetKnockOutState(KnockoutState.KnockedOut);
        PlayerInfo.AsGolfer.CancelAllActions();
        if (NetworkServer.active && serverInformKnockedOutCommandRateLimiter.TryAct())
        {
            bool knockoutCounted = true;
            CourseManager.InformPlayerKnockedOut(this, knockoutType, ref knockoutCounted);
        }
    }

    void SetKnockOutState(KnockoutState state)
    {
        knockoutState = state;
        if (state == KnockoutState.KnockedOut) knockoutEndTime = NetworkTime.time + Settings.KnockoutDuration;
        else if (state == KnockoutState.Recovering) recoveryEndTime = NetworkTime.time + Settings.RecoveryDuration;
    }
    void SetDivingState(DivingState state) => divingState = state;
    void CancelKnockoutImmunity() => knockoutImmunityEndTime = 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    float GetBaseGravitySpeedDelta() => Physics.gravity.y * Settings.BaseGravityFactor * gravityFactor * Time.fixedDeltaTime;

    public void FixedUpdate()
    {
        if (!isLocalPlayer) return;
        var now = NetworkTime.time;
        UpdateTimers(now);
        if (Body.isKinematic) { NetworksyncedVelocity = Vector3.zero; return; }
        UpdateGrounded();
        var v = Body.linearVelocity;
        v.y += GetBaseGravitySpeedDelta();
        // Walking steers only while the player gives input; a standing player is slowed by ground friction alone, so a push
        // from outside carries.
        if (CanWalk && moveVector2d != Vector2.zero)
        {
            var wish = new Vector3(moveVector2d.x, 0, moveVector2d.y) * (Settings.MoveSpeed * ((statusEffects & StatusEffect.SpeedBoost) != 0 ? Settings.SpeedBoostFactor : 1f));
            var flat = Vector3.MoveTowards(new Vector3(v.x, 0, v.z), wish, Settings.Acceleration * Time.fixedDeltaTime * (isGrounded ? 1f : .3f));
            v = new Vector3(flat.x, v.y, flat.z);
            if (wish.sqrMagnitude > .01f) transform.rotation = Quaternion.LookRotation(wish.normalized, Vector3.up);
        }
        Body.linearVelocity = v;
        if (divingState == DivingState.Diving && isGrounded && v.y <= 0) SetDivingState(DivingState.Landed);
        else if (divingState == DivingState.Landed && new Vector2(v.x, v.z).magnitude < 1f) SetDivingState(DivingState.NotDiving);
        UpdateOutOfBounds();
        NetworksyncedVelocity = Body.linearVelocity;
    }

    bool CanWalk => !IsKnockedOutOrRecovering && divingState == DivingState.NotDiving && !isRespawning && PlayerInfo.AsHittable.FrozenState != FrozenState.Frozen && !PlayerInfo.ActiveGolfCartSeat.IsValid();

    void UpdateTimers(double now)
    {
        if (knockoutState == KnockoutState.KnockedOut && now >= knockoutEndTime) SetKnockOutState(KnockoutState.Recovering);
        else if (knockoutState == KnockoutState.Recovering && now >= recoveryEndTime)
        {
            SetKnockOutState(KnockoutState.NotKnockedOut);
            // Protection after a knockout lasts as long as the match's knockback-immunity rule says.
            knockoutImmunityEndTime = now + MatchSetupRules.GetValue(MatchSetupRules.Rule.KnockbackImmunity);
        }
        if ((statusEffects & StatusEffect.SpeedBoost) != 0 && now >= speedBoostEndTime) RemoveStatusEffect(StatusEffect.SpeedBoost);
        if ((statusEffects & StatusEffect.KnockoutImmune) != 0 && now >= immuneEffectEndTime) RemoveStatusEffect(StatusEffect.KnockoutImmune);
        if (isRespawning && now >= respawnEndTime) FinishRespawn();
    }

    void UpdateGrounded()
    {
        bool ray = Physics.Raycast(Body.position + Vector3.up * .1f, Vector3.down, out var hit, .25f, GameManager.LayerSettings.PlayerGroundableMask, QueryTriggerInteraction.Ignore)
            && !hit.collider.transform.IsChildOf(transform);
        bool was = isGrounded; isGrounded = ray || groundContact; groundContact = false;
        if (isGrounded && !was && NetworkServer.active) serverInformGroundedCommandRateLimiter.TryAct();
    }

    void LateUpdate()
    {
        if (!isLocalPlayer) return;
        LocalPlayerUpdateVisibility();
    }

    // Hidden while respawning, spectating or after finishing the hole.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void LocalPlayerUpdateVisibility()
    {
        bool visible = !isRespawning && !PlayerInfo.AsSpectator.IsSpectating && !PlayerInfo.AsGolfer.IsMatchResolved;
        if (visible != isVisible) { isVisible = visible; UpdateEnabledColliders(); }
    }

    // Below the level's floor or outside its bounds: the player disappears and respawns at its start point.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void UpdateOutOfBounds()
    {
        if (isRespawning) return;
        var p = Body.position;
        bool outside = p.y < Settings.OutOfBoundsHeight || (BoundsManager.HasInstance && !BoundsManager.IsPointInLevelBoundsImmediate(p));
        if (!outside) return;
        isRespawning = true; respawnEndTime = NetworkTime.time + Settings.RespawnDelay;
        Body.linearVelocity = Vector3.zero; Body.isKinematic = true;
        isVisible = false; UpdateEnabledColliders();
    }

    void FinishRespawn()
    {
        isRespawning = false; Body.isKinematic = false;
        SetKnockOutState(KnockoutState.NotKnockedOut); SetDivingState(DivingState.NotDiving);
        Teleport(initialPosition, transform.rotation, true);
        isVisible = true; UpdateEnabledColliders();
    }

    void OnCollisionEnter(Collision collision)
    {
        if (!isLocalPlayer) return;
        var other = collision.collider != null ? collision.collider.GetComponentInParent<Hittable>() : null;
        if (divingState == DivingState.Diving && other != null && other != PlayerInfo.AsHittable && other.AsEntity.IsPlayer)
        {
            other.HitWithDive(this, transform.forward);
            SetDivingState(DivingState.Landed);
            return;
        }
        var cart = collision.collider != null ? collision.collider.GetComponentInParent<GolfCartMovement>() : null;
        if (cart != null && !PlayerInfo.ActiveGolfCartSeat.IsValid() && collision.relativeVelocity.magnitude > 6f)
        {
            if (NetworkServer.active) serverCollisionKnockoutEffectsCommandRateLimiter.TryAct();
            ApplyKnockback(PlayerInfo.AsHittable.ApplyVehicleHitKnockbackReduction(-collision.relativeVelocity + Vector3.up * 3f), KnockoutType.Vehicle);
        }
    }

    void OnCollisionStay(Collision collision)
    {
        if (!isLocalPlayer) return;
        for (int i = 0; i < collision.contactCount; i++) if (collision.GetContact(i).normal.y > .6f) { groundContact = true; return; }
    }

    public void AddStatusEffect(StatusEffect effect, float duration)
    {
        statusEffects |= effect;
        if (effect == StatusEffect.SpeedBoost) { speedBoostEndTime = NetworkTime.time + duration; if (NetworkServer.active) serverSpeedBoostEffectCommandRateLimiter.TryAct(); }
        if (effect == StatusEffect.KnockoutImmune) immuneEffectEndTime = NetworkTime.time + duration;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void RemoveStatusEffect(StatusEffect effect)
    {
        if (!isLocalPlayer && !NetworkServer.active) return;
        statusEffects &= ~effect;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryTriggerJump()
    {
        if (!isGrounded || !CanWalk || !PlayerInfo.AsGolfer.CanMove()) return false;
        var v = Body.linearVelocity; Body.linearVelocity = new Vector3(v.x, Settings.JumpSpeed, v.z); isGrounded = false;
        if (PlayerInfo.Audio != null) PlayerInfo.Audio.CmdPlayJump();
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryDive()
    {
        if (!CanWalk || !PlayerInfo.AsGolfer.CanMove()) return false;
        SetDivingState(DivingState.Diving);
        var forward = transform.forward; forward.y = 0;
        Body.linearVelocity = forward.normalized * Settings.DiveSpeed + Vector3.up * 2.5f;
        return true;
    }

    // An upward/outward push the player causes itself (spring boots).
    public bool Launch(Vector3 velocityChange)
    {
        if (Body.isKinematic || IsKnockedOutOrRecovering) return false;
        Body.linearVelocity += velocityChange; isGrounded = false;
        if (NetworkServer.active) serverSpringBootsLandingCommandRateLimiter.TryAct();
        return true;
    }

    public void Teleport(Vector3 position, Quaternion rotation, bool resetVelocity)
    {
        var entity = PlayerInfo.AsEntity;
        entity.InformWillTeleport();
        Body.position = position; Body.rotation = rotation; transform.SetPositionAndRotation(position, rotation);
        if (resetVelocity) { Body.linearVelocity = Vector3.zero; Body.angularVelocity = Vector3.zero; NetworksyncedVelocity = Vector3.zero; }
        entity.InformTeleported();
        if (NetworkServer.active) serverInformTeleportedCommandRateLimiter.TryAct();
    }

    // Colliders are on only while the player is visible and walking (not seated in a cart).
    public void UpdateEnabledColliders()
    {
        if (colliders == null || colliders.Length == 0) colliders = GetComponentsInChildren<Collider>(true);
        bool on = isVisible && !PlayerInfo.ActiveGolfCartSeat.IsValid();
        foreach (var c in colliders) if (c != null) c.enabled = on;
    }
}
