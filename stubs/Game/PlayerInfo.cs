// Stand-in for the game's PlayerInfo (the hub of a player object): plain replacement so RogueGolf runs without the game; not the game's code.
// Stand-in-only entry points:
//   PlayerInfo.Prefab            -> the inactive player template (use as BNetworkManager.playerPrefab).
//   PlayerInfo.Create(ulong guid, string name, Vector3 position, Quaternion rotation) -> instantiates the template, sets the
//                                   guid and name; the caller then hands it to NetworkServer.AddPlayerForConnection.
//   PlayerGolfer.ServerSpawnBall(position, rotation) -> the golfer's ball at the tee (call when a hole starts).
//   PlayerGolfer.ServerSwing(Vector3 direction, float power01) -> one swing of the own ball (counts a stroke).
//   PlayerGolfer.ServerMoveToBall(Vector3 facing) -> stand-in only: puts an automatic golfer beside its ball.
//   PlayerGolfer.TryStartChargingSwing() + TryReleaseSwing(direction) -> the same swing, charged over time.
//   PlayerMovement.SetMoveInput(Vector2) / TryTriggerJump() / TryDive() -> walking input for a driven player.
//   Items: ItemSpawner.Create(position, settings, parent) gives an item to a player who walks within ItemSettings.PickupRange;
//   PlayerInventory.TrySelectItemSlot(i) then TryUseItem(false, out _) uses one charge of the equipped item.
//   PlayerGolfer.ServerFinishHole(PlayerMatchResolution) -> ball holed (from GolfHole.ServerInformFellIn), strokes in Strokes.
//   PlayerGolfer.ServerResetForHole() -> clears the resolution/strokes before a new hole.
//   PlayerInfo.AllPlayers        -> live players. Players call GameManager.RegisterPlayer(this) on start.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;

// The seat a player occupies in a golf cart (invalid when walking).
public struct GolfCartSeat
{
    public GolfCartMovement cart; public int seatIndex;
    public GolfCartSeat(GolfCartMovement cart, int seatIndex) { this.cart = cart; this.seatIndex = seatIndex; }
    public bool IsValid() => cart != null && seatIndex >= 0;
    public static GolfCartSeat None => new GolfCartSeat(null, -1);
}

// The right hand's equipment mount (held items are parented here).
public class EquipmentSwitcher : MonoBehaviour { public ItemType equipped; }

public class PlayerInfo : NetworkBehaviour
{
    static readonly List<PlayerInfo> all = new List<PlayerInfo>();
    static GameObject prefab;
    public static IReadOnlyList<PlayerInfo> AllPlayers => all;

    PlayerId playerId; PlayerMovement movement; PlayerGolfer golfer; PlayerInventory inventory; Hittable hittable; Entity entity;
    PlayerCosmetics cosmetics; PlayerSpectator spectator; PlayerAudio audio; EquipmentSwitcher rightHand;
    GolfCartSeat activeGolfCartSeat = GolfCartSeat.None;
    ItemUseType currentItemUse; int equippedItemIndex = -1; bool isAimingItem;

    // Resolved on first use so a fresh (not yet active) copy of the template already answers.
    T Get<T>(ref T field) where T : Component => field != null ? field : field = GetComponent<T>();
    public PlayerId PlayerId => Get(ref playerId); public PlayerMovement Movement => Get(ref movement); public PlayerGolfer AsGolfer => Get(ref golfer);
    public PlayerInventory Inventory => Get(ref inventory); public Hittable AsHittable => Get(ref hittable); public Entity AsEntity => Get(ref entity);
    public PlayerCosmetics Cosmetics => Get(ref cosmetics); public PlayerSpectator AsSpectator => Get(ref spectator); public PlayerAudio Audio => Get(ref audio);
    public EquipmentSwitcher RightHandEquipmentSwitcher => rightHand != null ? rightHand : rightHand = GetComponentInChildren<EquipmentSwitcher>(true);
    public GolfCartSeat ActiveGolfCartSeat => activeGolfCartSeat;
    public ItemUseType NetworkedCurrentItemUse { get => currentItemUse; set => currentItemUse = value; }
    public int NetworkedEquippedItemIndex { get => equippedItemIndex; set => equippedItemIndex = value; }
    public bool NetworkedIsAimingItem { get => isAimingItem; set => isAimingItem = value; }

    public static GameObject Prefab
    {
        get
        {
            if (prefab != null) return prefab;
            var go = new GameObject("Player"); go.SetActive(false);
            Object.DontDestroyOnLoad(go);
            go.layer = GameManager.LayerSettings.PlayerLayer;
            go.AddComponent<NetworkIdentity>();
            var body = go.AddComponent<Rigidbody>(); body.useGravity = false; body.mass = 70f;
            body.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
            var capsule = go.AddComponent<CapsuleCollider>(); capsule.center = new Vector3(0, .9f, 0); capsule.height = 1.8f; capsule.radius = .35f;
            go.AddComponent<Entity>(); go.AddComponent<Hittable>();
            go.AddComponent<PlayerId>(); go.AddComponent<PlayerCosmetics>(); go.AddComponent<PlayerSpectator>(); go.AddComponent<PlayerAudio>();
            go.AddComponent<PlayerMovement>(); go.AddComponent<PlayerInventory>(); go.AddComponent<PlayerGolfer>();
            var hand = new GameObject("RightHand"); hand.transform.SetParent(go.transform, false); hand.transform.localPosition = new Vector3(.3f, 1.1f, .2f);
            hand.AddComponent<EquipmentSwitcher>();
            go.AddComponent<PlayerInfo>();
            return prefab = go;
        }
    }

    public static PlayerInfo Create(ulong guid, string name, Vector3 position, Quaternion rotation)
    {
        // The template is kept inactive (the stand-in has no prefab assets), so the copy is switched on here.
        var go = Instantiate(Prefab, position, rotation);
        go.name = "Player " + name;
        var info = go.GetComponent<PlayerInfo>();
        global::PlayerId.RememberName(guid, name);
        info.PlayerId.ServerSetGuid(guid);
        info.Movement.ServerSetInitialPosition(position);
        go.SetActive(true);
        return info;
    }

    void Awake()
    {
        if (!all.Contains(this)) all.Add(this);
    }
    void Start() => GameManager.RegisterPlayer(this);
    void OnDestroy() { all.Remove(this); if (activeGolfCartSeat.IsValid()) activeGolfCartSeat.cart.RemovePassenger(this); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanEnterGolfCart(GolfCartMovement cart) =>
        cart != null && !activeGolfCartSeat.IsValid() && !AsGolfer.IsMatchResolved && !Movement.IsKnockedOutOrRecovering && !Movement.IsRespawningOrDrowning && cart.HasFreeSeat;

    public bool TryEnterGolfCart(GolfCartMovement cart)
    {
        if (!CanEnterGolfCart(cart)) return false;
        int seat = cart.AddPassenger(this); if (seat < 0) return false;
        activeGolfCartSeat = new GolfCartSeat(cart, seat);
        AsEntity.Rigidbody.isKinematic = true; Movement.UpdateEnabledColliders();
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ExitGolfCart()
    {
        if (!activeGolfCartSeat.IsValid()) return;
        var cart = activeGolfCartSeat.cart; activeGolfCartSeat = GolfCartSeat.None;
        cart.RemovePassenger(this);
        AsEntity.Rigidbody.isKinematic = false; Movement.UpdateEnabledColliders();
        Movement.Teleport(cart.transform.position + cart.transform.right * 1.5f + Vector3.up * .2f, transform.rotation, false);
    }

    void LateUpdate()
    {
        if (activeGolfCartSeat.IsValid())
        {
            var seat = activeGolfCartSeat.cart.SeatPosition(activeGolfCartSeat.seatIndex);
            AsEntity.Rigidbody.position = seat; transform.position = seat;
        }
    }
}
