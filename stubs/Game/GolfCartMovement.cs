// Stand-in for the game's golf carts and traffic: plain vehicles that drive so RogueGolf's effects show; not the game's code.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;

// A cart with two seats. Driven by input (seat 0) or, as traffic, straight ahead at baseSpeed times the match's cart-speed rule.
// Gravity is the cart's own (its Rigidbody has useGravity off), scaled by gravityScale.
public class GolfCartMovement : NetworkBehaviour
{
    public const int SeatCount = 2;
    readonly PlayerInfo[] seats = new PlayerInfo[SeatCount];
    Rigidbody body; public float gravityScale = 1f, baseSpeed = 10f; public Vector2 driveInput; public bool isTraffic;
    Rigidbody Body => body != null ? body : body = GetComponent<Rigidbody>();
    public bool HasFreeSeat { get { foreach (var s in seats) if (s == null) return true; return false; } }
    public IReadOnlyList<PlayerInfo> Passengers => seats;

    public static GolfCartMovement Create(Vector3 position, Quaternion rotation, bool isTraffic)
    {
        var go = new GameObject(isTraffic ? "TrafficCart" : "GolfCart");
        go.transform.SetPositionAndRotation(position, rotation);
        go.layer = GameManager.LayerSettings.VehicleLayer;
        go.AddComponent<NetworkIdentity>().assetId = BNetworkManager.AssetIdFor(go.name); // clients build it with the handler BNetworkManager registers
        var rb = go.AddComponent<Rigidbody>(); rb.useGravity = false; rb.mass = 400f;
        rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        var box = go.AddComponent<BoxCollider>(); box.size = new Vector3(1.4f, 1.2f, 2.4f); box.center = new Vector3(0, .6f, 0);
        go.AddComponent<Entity>();
        var cart = go.AddComponent<GolfCartMovement>(); cart.isTraffic = isTraffic;
        return cart;
    }

    public int AddPassenger(PlayerInfo player) { for (int i = 0; i < seats.Length; i++) if (seats[i] == null) { seats[i] = player; return i; } return -1; }
    public void RemovePassenger(PlayerInfo player) { for (int i = 0; i < seats.Length; i++) if (seats[i] == player) seats[i] = null; }
    public Vector3 SeatPosition(int index) => transform.TransformPoint(new Vector3(index == 0 ? -.35f : .35f, .5f, 0));

    void FixedUpdate() => OnFixedBUpdate();
    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnFixedBUpdate()
    {
        if (Body == null || Body.isKinematic) return;
        bool driven = isTraffic || seats[0] != null;
        if (driven)
        {
            float speed = baseSpeed * MatchSetupRules.GetValue(MatchSetupRules.Rule.CartSpeed);
            float throttle = isTraffic ? 1f : Mathf.Clamp(driveInput.y, -1f, 1f);
            if (!isTraffic && Mathf.Abs(driveInput.x) > .01f) transform.Rotate(0, driveInput.x * 90f * Time.fixedDeltaTime, 0);
            var forward = transform.forward * (speed * throttle);
            var v = Body.linearVelocity;
            var flat = Vector3.MoveTowards(new Vector3(v.x, 0, v.z), new Vector3(forward.x, 0, forward.z), 12f * Time.fixedDeltaTime);
            Body.linearVelocity = new Vector3(flat.x, v.y, flat.z);
        }
        ApplyGravity();

        void ApplyGravity() => Body.linearVelocity += Physics.gravity * (gravityScale * Time.fixedDeltaTime);
    }

    void OnDestroy() { foreach (var p in seats) if (p != null) p.ExitGolfCart(); }
}

// Sends a traffic cart along its forward direction every spawnDelay seconds; each cart is removed after travelDistance.
public class TrafficSpawner : MonoBehaviour
{
    [SerializeField] float spawnDelay = 6f;
    public float travelDistance = 120f;
    float timer;
    readonly List<(GolfCartMovement cart, Vector3 start)> cars = new List<(GolfCartMovement, Vector3)>();
    public int LiveCars => cars.Count;
    public float SpawnDelay { get => spawnDelay; set => spawnDelay = value; }

    // Cars start at from and drive towards to; each is removed once it has covered the distance.
    public static TrafficSpawner Create(Vector3 from, Vector3 to, Transform parent = null)
    {
        var go = new GameObject("TrafficSpawner"); go.transform.SetParent(parent, false);
        var flat = new Vector3(to.x - from.x, 0, to.z - from.z);
        go.transform.SetPositionAndRotation(from, flat.sqrMagnitude > 1e-6f ? Quaternion.LookRotation(flat.normalized, Vector3.up) : Quaternion.identity);
        var s = go.AddComponent<TrafficSpawner>(); s.travelDistance = Mathf.Max(1f, (to - from).magnitude); return s;
    }

    void Update() => OnBUpdate();
    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnBUpdate()
    {
        if (!NetworkServer.active) return;
        for (int i = cars.Count - 1; i >= 0; i--)
        {
            var (cart, start) = cars[i];
            if (cart == null) { cars.RemoveAt(i); continue; }
            if ((cart.transform.position - start).magnitude >= travelDistance) { NetworkServer.Destroy(cart.gameObject); cars.RemoveAt(i); }
        }
        timer += Time.deltaTime;
        if (timer < spawnDelay) return;
        timer = 0;
        var car = GolfCartMovement.Create(transform.position, transform.rotation, true);
        NetworkServer.Spawn(car.gameObject);
        cars.Add((car, transform.position));
    }
}
