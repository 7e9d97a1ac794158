// Stand-in for the game's cup and green (GolfHole, GolfHoleManager, GolfHoleTrigger, GolfHoleGreenTrigger): plain trigger checks that tell the course who holed out; not the game's code.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;

public class GolfHole : MonoBehaviour
{
    Collider cupCollider;
    public Collider Collider => cupCollider != null ? cupCollider : cupCollider = GetComponent<Collider>();

    // A ball (its owner) or a player fell into this cup: the owner has finished the hole.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ServerInformFellIn(Entity entity)
    {
        if (!NetworkServer.active || entity == null) return;
        PlayerGolfer golfer = entity.IsGolfBall ? entity.AsGolfBall.Owner : entity.IsPlayer ? entity.PlayerInfo.AsGolfer : null;
        if (golfer == null || golfer.IsMatchResolved) return;
        if (DrivingRangeManager.HasInstance)
        {
            // On the range a holed ball goes back to the tee.
            var tee = GolfTeeingPlatform.Main;
            if (entity.IsGolfBall && tee != null && entity.Rigidbody != null) { entity.InformWillTeleport(); entity.Rigidbody.linearVelocity = Vector3.zero; entity.Rigidbody.position = entity.transform.position = tee.transform.position + Vector3.up * .3f; entity.InformTeleported(); }
            return;
        }
        if (CourseManager.MatchState != MatchState.Ongoing) return;
        if (entity.IsGolfBall && entity.Rigidbody != null) { entity.Rigidbody.linearVelocity = Vector3.zero; entity.Rigidbody.position = transform.position + Vector3.down * .2f; }
        golfer.ServerFinishHole(PlayerMatchResolution.Scored);
    }
}

public class GolfHoleManager : SingletonBehaviour<GolfHoleManager>
{
    [SerializeField] GolfHole mainHole;
    public static GolfHole MainHole => HasInstance && Instance.mainHole != null ? Instance.mainHole : null;
    internal void SetMainHole(GolfHole hole) => mainHole = hole;
}

// The cup's scoring trigger: a ball entering it slowly enough drops in.
public class GolfHoleTrigger : MonoBehaviour
{
    [SerializeField] Collider ballTrigger;
    [SerializeField] float maxEntrySpeed = 2f;
    internal void Setup(Collider trigger) => ballTrigger = trigger;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active || other == null) return;
        var ball = other.GetComponentInParent<GolfBall>();
        if (ball == null || ball.Rigidbody == null || ball.Rigidbody.linearVelocity.magnitude > maxEntrySpeed) return;
        var hole = GetComponentInParent<GolfHole>();
        if (hole != null) hole.ServerInformFellIn(ball.AsEntity);
    }
}

// The green around the cup: keeps the balls that are on it.
public class GolfHoleGreenTrigger : MonoBehaviour
{
    readonly HashSet<GolfBall> ballsOnGreen = new HashSet<GolfBall>();
    public IReadOnlyCollection<GolfBall> BallsOnGreen { get { ballsOnGreen.RemoveWhere(b => b == null); return ballsOnGreen; } }
    void OnTriggerEnter(Collider other) { var ball = other.GetComponentInParent<GolfBall>(); if (ball != null) ballsOnGreen.Add(ball); }
    void OnTriggerExit(Collider other) { var ball = other.GetComponentInParent<GolfBall>(); if (ball != null) ballsOnGreen.Remove(ball); }
}
