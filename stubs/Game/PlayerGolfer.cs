// Stand-in for the game's PlayerGolfer (the player's golf: ball, swing, strokes, hole result): plain replacement so RogueGolf runs without the game; not the game's code.
using System.Runtime.CompilerServices;
using AntiCheat;
using Mirror;
using UnityEngine;

public class PlayerGolfer : NetworkBehaviour
{
    RateLimiter serverSwingVfxCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverRocketDriverPostHitSpinEffectsCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverRocketDriverMissVfxCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverHitOwnBallCommandRateLimiter = new RateLimiter(.2f);

    bool isInitialized; GolfBall ownBall; uint ownBallNetId; PlayerMatchResolution matchResolution; int strokes;
    bool isChargingSwing; double chargeStartTime;
    PlayerGolfer potentialEliminator; ItemUseId potentialEliminationItemUse; EliminationReason potentialEliminationReason;
    PlayerInfo playerInfo;

    public PlayerInfo PlayerInfo => playerInfo != null ? playerInfo : playerInfo = GetComponent<PlayerInfo>();
    public bool NetworkisInitialized { get => isInitialized; set => isInitialized = value; }
    public bool IsInitialized => isInitialized;
    public GolfBall OwnBall => isServer || ownBallNetId == 0 ? ownBall : ClientBall();
    public GolfBall NetworkownBall { get => OwnBall; set { ownBall = value; SetDirty(); } }
    public PlayerMatchResolution MatchResolution => matchResolution;
    public bool IsMatchResolved => matchResolution != PlayerMatchResolution.None;
    public int Strokes => strokes;
    public bool IsChargingSwing => isChargingSwing;
    // Charge builds over a second and a half, past full into the overcharge.
    public float SwingCharge => isChargingSwing ? Mathf.Min(1f + GameManager.GolfSettings.MaxSwingOvercharge, (float)(NetworkTime.time - chargeStartTime) / 1.5f) : 0f;
    public PlayerGolfer PotentialEliminator => potentialEliminator;
    public EliminationReason PotentialEliminationReason => potentialEliminationReason;

    void Start() { if (NetworkServer.active) isInitialized = true; }

    // Clients learn which spawned ball is this golfer's; the ball may arrive after the player, so it is looked up each frame and on use.
    public override void OnSerialize(NetworkWriter writer, bool initialState) => writer.WriteUInt(ownBall != null ? ownBall.netId : 0);
    public override void OnDeserialize(NetworkReader reader, bool initialState) { ownBallNetId = reader.ReadUInt(); if (ownBallNetId == 0) ownBall = null; }
    void Update() { if (!isServer && ownBallNetId != 0) ClientBall(); }
    GolfBall ClientBall()
    {
        if (ownBall != null && ownBall.netId == ownBallNetId) return ownBall;
        ownBall = NetworkClient.spawned.TryGetValue(ownBallNetId, out var identity) && identity ? identity.GetComponent<GolfBall>() : null;
        if (ownBall != null) ownBall.NetworkOwner = this;
        return ownBall;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanMove()
    {
        var m = PlayerInfo.Movement;
        return !IsMatchResolved && !m.IsKnockedOutOrRecovering && !m.IsRespawningOrDrowning && PlayerInfo.AsHittable.FrozenState != FrozenState.Frozen;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    bool CanAimSwing() => CanMove() && OwnBall != null && !PlayerInfo.ActiveGolfCartSeat.IsValid() && PlayerInfo.Movement.IsVisible
        && (OwnBall.transform.position - transform.position).magnitude <= GameManager.GolfSettings.SwingReach;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryStartChargingSwing()
    {
        if (isChargingSwing || !CanAimSwing()) return false;
        isChargingSwing = true; chargeStartTime = NetworkTime.time;
        return true;
    }

    // Lets go of a charged swing towards the direction.
    public bool TryReleaseSwing(Vector3 direction)
    {
        if (!isChargingSwing) return false;
        float power = SwingCharge; isChargingSwing = false;
        return ServerSwing(direction, power);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CancelAllActions()
    {
        isChargingSwing = false;
        PlayerInfo.NetworkedIsAimingItem = false; PlayerInfo.NetworkedCurrentItemUse = ItemUseType.None;
    }

    // One swing: the own ball, when within reach, flies at Hittable.GetSwingHitSpeed for the power towards the direction
    // and a stroke is counted; other players within reach in front are knocked back.
    public bool ServerSwing(Vector3 direction, float power01)
    {
        if (!CanAimSwing()) return false;
        if (NetworkServer.active && !serverHitOwnBallCommandRateLimiter.TryAct()) return false;
        isChargingSwing = false;
        direction = direction.sqrMagnitude > 1e-6f ? direction.normalized : transform.forward;
        float power = Mathf.Clamp(power01, 0f, 1f + GameManager.GolfSettings.MaxSwingOvercharge);
        var flat = new Vector3(direction.x, 0, direction.z);
        if (flat.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(flat.normalized, Vector3.up);
        // A level swing at a ball on the ground is a putt.
        bool putt = ownBall.IsGrounded && direction.y < .05f;
        ownBall.AsEntity.AsHittable.HitWithGolfSwing(this, direction, power, putt ? SwingType.Putt : SwingType.Normal);
        strokes++;
        if (NetworkServer.active) serverSwingVfxCommandRateLimiter.TryAct();
        if (PlayerInfo.Audio != null) PlayerInfo.Audio.CmdPlaySwing(power > 1f);
        float reach = GameManager.GolfSettings.SwingReach;
        foreach (var other in PlayerInfo.AllPlayers)
        {
            if (other == null || other == PlayerInfo || !other.Movement.IsVisible) continue;
            var to = other.transform.position - transform.position;
            if (to.magnitude <= reach && Vector3.Dot(to.normalized, flat.normalized) > .3f)
                other.AsHittable.HitWithGolfSwing(this, to, power, SwingType.Normal);
        }
        return true;
    }

    // Stand-in only: an automatic golfer steps up beside its ball, facing the direction it will play.
    public void ServerMoveToBall(Vector3 facing)
    {
        if (ownBall == null) return;
        var flat = new Vector3(facing.x, 0, facing.z); if (flat.sqrMagnitude < 1e-6f) flat = Vector3.forward;
        var spot = ownBall.transform.position - flat.normalized * .7f;
        PlayerInfo.Movement.Teleport(spot, Quaternion.LookRotation(flat.normalized, Vector3.up), true);
    }

    public GolfBall ServerSpawnBall(Vector3 position, Quaternion rotation)
    {
        var ball = Instantiate(GolfBall.Prefab, position, rotation).GetComponent<GolfBall>();
        ball.gameObject.name = "GolfBall " + (PlayerInfo.PlayerId != null ? PlayerInfo.PlayerId.PlayerName : "");
        ball.gameObject.SetActive(true);
        ball.ServerInitialize(this);
        if (NetworkServer.active) NetworkServer.Spawn(ball.gameObject);
        ownBall = ball; SetDirty();
        return ball;
    }

    public void ServerResetForHole()
    {
        matchResolution = PlayerMatchResolution.None; strokes = 0; isChargingSwing = false;
        potentialEliminator = null; potentialEliminationReason = EliminationReason.None; potentialEliminationItemUse = ItemUseId.Invalid;
        if (ownBall != null) { if (NetworkServer.active) NetworkServer.Destroy(ownBall.gameObject); else Destroy(ownBall.gameObject); ownBall = null; SetDirty(); }
    }

    public void ServerSetMatchResolution(PlayerMatchResolution resolution) => matchResolution = resolution;

    // The ball went in: the hole is done for this golfer.
    public void ServerFinishHole(PlayerMatchResolution resolution = PlayerMatchResolution.Scored)
    {
        if (IsMatchResolved) return;
        matchResolution = resolution; CancelAllActions();
        CourseManager.InformPlayerFinishedHole(this);
    }
    void CmdFinishHole() => ServerFinishHole(PlayerMatchResolution.Scored);

    // Remembers who would be credited if this golfer is eliminated soon.
    public void ServerSetPotentialEliminationReason(PlayerGolfer responsiblePlayer, ItemUseId itemUseId, EliminationReason reason)
    { potentialEliminator = responsiblePlayer; potentialEliminationItemUse = itemUseId; potentialEliminationReason = reason; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ServerEliminate(EliminationReason reason)
    {
        if (IsMatchResolved) return;
        matchResolution = PlayerMatchResolution.Eliminated; potentialEliminationReason = reason;
        CancelAllActions();
        PlayerInfo.Movement.NetworkisVisible = false; PlayerInfo.Movement.UpdateEnabledColliders();
        if (PlayerInfo.ActiveGolfCartSeat.IsValid()) PlayerInfo.ExitGolfCart();
        CourseManager.InformPlayerEliminated(this);
    }
}
