// Stand-in for the game's GolfBall: plain ball physics so RogueGolf's effects show; not the game's code.
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;

// The ball's Rigidbody has useGravity off: the ball adds gravity itself each fixed step (ApplyGravity), then damping
// (stronger while rolling on the ground), then decides whether it has come to rest.
public class GolfBall : NetworkBehaviour
{
    static GameObject prefab;
    Rigidbody rigidbody; SphereCollider collider; Entity entity;
    PlayerGolfer owner;
    bool isGrounded, isStationary; float stillTime; Vector3 lastRest, appliedGravity; float rollingDamping = -1f;
    public string CosmeticKey { get; private set; }

    public Rigidbody Rigidbody => rigidbody;
    public SphereCollider Collider => collider;
    public Entity AsEntity => entity;
    public PlayerGolfer Owner => owner;
    public PlayerGolfer NetworkOwner { get => owner; set => owner = value; }
    public bool IsGrounded => isGrounded;
    public bool IsStationary => isStationary;
    // Stand-in only, for the automatic golfer: the gravity the ball last fell with and the rate its roll last slowed at (patches included).
    public Vector3 AppliedGravity => appliedGravity;
    public float RollingDamping => rollingDamping >= 0f ? rollingDamping : GameManager.GolfSettings.BallGroundDamping;

    // A ball object built in code (the stand-in has no prefab assets): inactive template for Instantiate.
    public static GameObject Prefab
    {
        get
        {
            if (prefab != null) return prefab;
            var go = new GameObject("GolfBall"); go.SetActive(false);
            Object.DontDestroyOnLoad(go);
            var settings = GameManager.GolfSettings;
            go.layer = GameManager.LayerSettings.BallLayer;
            go.AddComponent<NetworkIdentity>();
            var body = go.AddComponent<Rigidbody>(); body.useGravity = false; body.mass = settings.BallMass; body.maxAngularVelocity = 1000f;
            var sphere = go.AddComponent<SphereCollider>(); sphere.radius = settings.BallRadius; sphere.hasModifiableContacts = true;
            sphere.sharedMaterial = new PhysicsMaterial("Golf Ball") { bounciness = .6f, dynamicFriction = .4f, staticFriction = .4f };
            go.AddComponent<Entity>(); go.AddComponent<Hittable>(); go.AddComponent<GolfBall>();
            var model = new GameObject("Model"); model.transform.SetParent(go.transform, false);
            model.AddComponent<MeshRenderer>();
            return prefab = go;
        }
    }

    void Awake()
    {
        rigidbody = GetComponent<Rigidbody>(); collider = GetComponent<SphereCollider>(); entity = GetComponent<Entity>();
        rigidbody.useGravity = false;
    }

    public void ServerInitialize(PlayerGolfer owner) { this.owner = owner; lastRest = transform.position; OnModelOverride(); }

    void FixedUpdate() => OnFixedBUpdate();
    void OnFixedBUpdate()
    {
        if (rigidbody == null || rigidbody.isKinematic) return;
        UpdateIsGrounded();
        var before = rigidbody.linearVelocity;
        ApplyGravity();
        appliedGravity = (rigidbody.linearVelocity - before) / Time.fixedDeltaTime;
        before = Flat(rigidbody.linearVelocity);
        ApplyLinearDamping();
        if (isGrounded && before.magnitude > .5f) rollingDamping = Mathf.Max(0f, 1f - Flat(rigidbody.linearVelocity).magnitude / before.magnitude) / Time.fixedDeltaTime;
        if (NetworkServer.active) ReturnIfOutOfBounds();
        UpdateIsStationary();
    }

    // A ball that lands outside the level or falls under the water goes back to where it last came to rest.
    void ReturnIfOutOfBounds()
    {
        var p = rigidbody.position;
        if (owner != null && owner.IsMatchResolved || BoundsManager.IsPointInLevelBoundsImmediate(p) || !isGrounded && p.y > MainOutOfBoundsHazard.Height) return;
        entity.InformWillTeleport();
        rigidbody.linearVelocity = rigidbody.angularVelocity = Vector3.zero;
        rigidbody.position = transform.position = lastRest;
        entity.InformTeleported();
    }

    static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

    void UpdateIsGrounded()
    {
        float r = collider != null ? collider.radius * Mathf.Abs(transform.lossyScale.y) : .1f;
        isGrounded = Physics.Raycast(rigidbody.position, Vector3.down, out var hit, r + .05f, GameManager.LayerSettings.BallGroundableMask, QueryTriggerInteraction.Ignore)
            && hit.collider != collider;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void ApplyGravity() => rigidbody.linearVelocity += Physics.gravity * Time.fixedDeltaTime;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void ApplyLinearDamping()
    {
        var s = GameManager.GolfSettings;
        float damping = isGrounded ? s.BallGroundDamping : s.BallAirDamping;
        var v = rigidbody.linearVelocity;
        if (isGrounded) { var flat = new Vector3(v.x, 0, v.z); flat *= Mathf.Max(0f, 1f - damping * Time.fixedDeltaTime); rigidbody.linearVelocity = new Vector3(flat.x, v.y, flat.z); }
        else rigidbody.linearVelocity = v * Mathf.Max(0f, 1f - damping * Time.fixedDeltaTime);
    }

    // At rest once slow and grounded for BallStationaryTime; a resting ball is stopped.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void UpdateIsStationary()
    {
        var s = GameManager.GolfSettings;
        if (isGrounded && rigidbody.linearVelocity.magnitude < s.BallStationarySpeed) { stillTime += Time.fixedDeltaTime; lastRest = rigidbody.position; } else stillTime = 0;
        bool now = stillTime >= s.BallStationaryTime;
        if (now && !isStationary) { rigidbody.linearVelocity = Vector3.zero; rigidbody.angularVelocity = Vector3.zero; }
        isStationary = now;
    }

    // Re-reads the owner's ball cosmetic and rebuilds the model under the ball.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnModelOverride()
    {
        var old = transform.Find("Model");
        if (old != null) { old.SetParent(null, false); Destroy(old.gameObject); }
        var model = new GameObject("Model"); model.transform.SetParent(transform, false);
        model.AddComponent<MeshRenderer>();
        CosmeticKey = owner != null && owner.PlayerInfo != null ? owner.PlayerInfo.Cosmetics.NetworkballCosmeticKey : null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnTeleported() { stillTime = 0; isStationary = false; }
    internal void InformTeleportedFromEntity() => OnTeleported();

    void OnCollisionEnter(Collision collision)
    {
        if (collision.relativeVelocity.magnitude > 1f) { stillTime = 0; isStationary = false; }
    }
}
