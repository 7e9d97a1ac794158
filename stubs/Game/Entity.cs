// Stand-in for the game's Entity (any physical thing: player, ball, rocket, cart): plain replacement so RogueGolf runs without the game; not the game's code.
using UnityEngine;

public class Entity : MonoBehaviour
{
    Rigidbody body; PlayerInfo playerInfo; GolfBall golfBall; Hittable hittable;
    public Rigidbody Rigidbody => body != null ? body : body = GetComponent<Rigidbody>();
    public PlayerInfo PlayerInfo => playerInfo != null ? playerInfo : playerInfo = GetComponent<PlayerInfo>();
    public GolfBall AsGolfBall => golfBall != null ? golfBall : golfBall = GetComponent<GolfBall>();
    public Hittable AsHittable => hittable != null ? hittable : hittable = GetComponent<Hittable>();
    public bool IsPlayer => PlayerInfo != null;
    public bool IsGolfBall => AsGolfBall != null;
    public bool IsTeleporting { get; private set; }

    public Vector3 GetNetworkedVelocity() =>
        IsPlayer ? PlayerInfo.Movement.NetworksyncedVelocity : Rigidbody != null ? Rigidbody.linearVelocity : Vector3.zero;

    // Callers move the body between these two calls; the ball forgets its motion history on the second.
    public void InformWillTeleport() { IsTeleporting = true; }
    public void InformTeleported()
    {
        IsTeleporting = false;
        if (AsHittable != null) AsHittable.ResetMotionHistory();
        if (IsGolfBall) AsGolfBall.InformTeleportedFromEntity();
    }
}
