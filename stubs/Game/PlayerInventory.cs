// Stand-in for the game's PlayerInventory and InventorySlot: plain replacement so RogueGolf runs without the game; not the game's code.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using AntiCheat;
using Mirror;
using UnityEngine;

public struct InventorySlot
{
    public ItemType itemType; public int remainingUses;
    public InventorySlot(ItemType itemType, int remainingUses) { this.itemType = itemType; this.remainingUses = remainingUses; }
    // Ties a use request to what the slot held when the client pressed (item and use count).
    public int GetUsageValidationHash(int usesOverride = -1) => ((int)itemType * 397) ^ (usesOverride >= 0 ? usesOverride : remainingUses);
}

// Slots of items. TryUseItem spends one use of the equipped item and does its effect (server side): rockets fly and
// explode, hit-scan items hit the first hittable in front, the airhorn pushes everyone near, the orbital laser calls a
// thunderstorm at the aim point, coffee and spring boots act on the user. An item with no uses left leaves its slot.
public class PlayerInventory : NetworkBehaviour
{
    public const int SlotCount = 4;
    RateLimiter serverItemFlourishVfxCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverSpringBootsActivationCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverDropItemCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverRemoveItemCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverGolfCartBriefcaseEffectsCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverSpawnLandmineCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverActivateOrbitalLaserCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverThunderstormUseEffectsCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverCreateThunderstormCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverJumboBurgerEatEffectsCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverThrowUsedItemCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverInformInterruptedPlayerWithAirhornRateLimiter = new RateLimiter(.05f);
    RateLimiter serverInformShotRocketCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverInformShotFreezeBombCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverActivateElectromagnetCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverActivatedOrbitalLaserCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverDecrementItemUseCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverAirhornCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverFlashCameraCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverCancelAirhornVfxCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverPlayRailgunChargeCancellationEffectsCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverPlayRailgunShotEffectsCommandRateLimiter = new RateLimiter(.05f);
    public List<InventorySlot> slots = new List<InventorySlot>();
    int equippedItemIndex = -1;
    PlayerInfo playerInfo;
    public PlayerInfo PlayerInfo => playerInfo != null ? playerInfo : playerInfo = GetComponent<PlayerInfo>();
    public int EquippedItemIndex => equippedItemIndex;

    int sentState;
    void Awake() { while (slots.Count < SlotCount) slots.Add(default); }

    // The local player's use button (or the swing button while an item is held) uses the equipped item.
    void Update()
    {
        if (!isLocalPlayer || !InputManager.GameplayInputAllowed || GetEffectivelyEquippedItem() == ItemType.None) return;
        var input = PlayerInput.Controls.Gameplay;
        if (input.UseItem.WasPressedThisFrame() || input.Swing.WasPressedThisFrame()) TryUseItem(false, out _);
    }

    // The server's slots and selection reach every client (as a synced list would): any change is sent on the next update.
    int State() { int h = equippedItemIndex; foreach (var s in slots) h = h * 31 + s.GetUsageValidationHash(); return h; }
    void LateUpdate() { if (isServer && State() != sentState) { sentState = State(); SetDirty(); } }
    public override void OnSerialize(NetworkWriter writer, bool initialState)
    {
        writer.WriteInt(equippedItemIndex); writer.WriteInt(slots.Count);
        foreach (var s in slots) { writer.WriteInt((int)s.itemType); writer.WriteInt(s.remainingUses); }
    }
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        int equipped = reader.ReadInt(); slots.Clear();
        for (int n = reader.ReadInt(); n > 0; n--) slots.Add(new InventorySlot((ItemType)reader.ReadInt(), reader.ReadInt()));
        SetEquipped(equipped);
    }

    public ItemType GetEffectivelyEquippedItem(bool ignoreEmpty = true)
    {
        if (equippedItemIndex < 0 || equippedItemIndex >= slots.Count) return ItemType.None;
        var slot = slots[equippedItemIndex];
        return ignoreEmpty && slot.remainingUses <= 0 ? ItemType.None : slot.itemType;
    }

    public bool HasSpaceForItem(out int slotIndex)
    {
        slotIndex = slots.FindIndex(s => s.itemType == ItemType.None);
        return slotIndex >= 0;
    }

    public bool ServerTryAddItem(ItemType itemType, int remainingUses)
    {
        if (itemType == ItemType.None || !HasSpaceForItem(out int index)) return false;
        slots[index] = new InventorySlot(itemType, remainingUses);
        if (equippedItemIndex < 0) SetEquipped(index);
        return true;
    }

    void SetEquipped(int index)
    {
        equippedItemIndex = index; PlayerInfo.NetworkedEquippedItemIndex = index;
        var hand = PlayerInfo.RightHandEquipmentSwitcher; if (hand != null) hand.equipped = GetEffectivelyEquippedItem();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TrySelectItemSlot(int index, bool playEffects = true)
    {
        if (index < 0 || index >= slots.Count || slots[index].itemType == ItemType.None || index == equippedItemIndex) return false;
        if (PlayerInfo.AsGolfer.IsMatchResolved || PlayerInfo.Movement.IsKnockedOutOrRecovering) return false;
        SetEquipped(index);
        if (playEffects && NetworkServer.active) serverItemFlourishVfxCommandRateLimiter.TryAct();
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryDeselectItem(bool playEffects = true, bool force = false)
    {
        if (equippedItemIndex < 0) return false;
        if (!force && PlayerInfo.NetworkedIsAimingItem) return false;
        SetEquipped(-1); PlayerInfo.NetworkedIsAimingItem = false;
        return true;
    }

    // Throws the equipped item away (it is lost).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropItem()
    {
        if (equippedItemIndex < 0 || slots[equippedItemIndex].itemType == ItemType.None) return;
        if (NetworkServer.active && !serverDropItemCommandRateLimiter.TryAct()) return;
        RemoveItemAt(equippedItemIndex, true, false);
    }

    void RemoveItemAt(int index, bool playEffects, bool keepSelection)
    {
        if (index < 0 || index >= slots.Count) return;
        if (NetworkServer.active && playEffects) serverRemoveItemCommandRateLimiter.TryAct();
        slots[index] = default;
        if (index == equippedItemIndex && !keepSelection) { SetEquipped(-1); PlayerInfo.NetworkedCurrentItemUse = ItemUseType.None; PlayerInfo.NetworkedIsAimingItem = false; }
    }

    public bool ServerValidateItemUse(int usageValidationHash) => FindSlotFor(usageValidationHash) >= 0;
    public bool ServerValidateAndConsumeItemUse(int usageValidationHash)
    {
        int index = FindSlotFor(usageValidationHash);
        if (index < 0 || (NetworkServer.active && !serverDecrementItemUseCommandRateLimiter.TryAct())) return false;
        ConsumeUse(index); return true;
    }
    int FindSlotFor(int hash)
    {
        if (equippedItemIndex >= 0 && equippedItemIndex < slots.Count && slots[equippedItemIndex].remainingUses > 0 && slots[equippedItemIndex].GetUsageValidationHash() == hash) return equippedItemIndex;
        return slots.FindIndex(s => s.itemType != ItemType.None && s.remainingUses > 0 && s.GetUsageValidationHash() == hash);
    }
    void ConsumeUse(int index)
    {
        var slot = slots[index]; slot.remainingUses--;
        if (slot.remainingUses <= 0) RemoveItemAt(index, false, false); else slots[index] = slot;
    }

    // One press of the use button. shouldEatInput tells the caller the press was taken by the item.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryUseItem(bool isAirhornReaction, out bool shouldEatInput)
    {
        shouldEatInput = false;
        var item = GetEffectivelyEquippedItem();
        if (item == ItemType.None) return false;
        shouldEatInput = true;
        var info = PlayerInfo;
        if (info.AsGolfer.IsMatchResolved || info.Movement.IsKnockedOutOrRecovering || info.Movement.IsRespawningOrDrowning || info.AsHittable.FrozenState == FrozenState.Frozen) return false;
        if (isAirhornReaction && item != ItemType.Airhorn) return false;
        if (NetworkServer.active && !serverItemFlourishVfxCommandRateLimiter.TryAct()) return false;
        int index = equippedItemIndex;
        var useId = ItemUseId.Next(info.netId);
        info.NetworkedCurrentItemUse = ItemUseType.Regular;
        bool used = ServerUseItem(item, useId, AimDirection());
        info.NetworkedCurrentItemUse = ItemUseType.None;
        if (!used) return false;
        if (info.Audio != null) info.Audio.CmdPlayItemUse(item);
        ConsumeUse(index);
        return true;
    }

    public Vector3 AimDirection()
    {
        var forward = transform.forward; return forward.sqrMagnitude > 1e-6f ? forward.normalized : Vector3.forward;
    }

    bool ServerUseItem(ItemType item, ItemUseId useId, Vector3 direction)
    {
        var s = GameManager.ItemSettings;
        var origin = transform.position + Vector3.up * 1.2f;
        var movement = PlayerInfo.Movement;
        switch (item)
        {
            case ItemType.RocketLauncher: case ItemType.FireRocketLauncher: case ItemType.Rocket:
                if (!serverInformShotRocketCommandRateLimiter.TryAct()) return false;
                var rocket = Instantiate(s.RocketPrefab, origin + direction * .8f, Quaternion.LookRotation(direction));
                rocket.gameObject.SetActive(true);
                rocket.ServerInitialize(PlayerInfo, this, useId);
                if (NetworkServer.active) NetworkServer.Spawn(rocket.gameObject);
                rocket.Launch(direction * s.RocketSpeed);
                foreach (var other in PlayerInfo.AllPlayers)
                    if (other != PlayerInfo && other != null && (other.transform.position - (transform.position - direction * 1.5f)).sqrMagnitude < 2.25f)
                        other.AsHittable.HitWithRocketLauncherBackBlast(this, -direction);
                return true;
            case ItemType.OrbitalLaser:
                if (!serverActivateOrbitalLaserCommandRateLimiter.TryAct() || !serverCreateThunderstormCommandRateLimiter.TryAct()) return false;
                var aim = Physics.Raycast(origin, direction, out var aimHit, 80f, GameManager.LayerSettings.ThunderstormTargetablesMask, QueryTriggerInteraction.Ignore) ? aimHit.point : origin + direction * 30f;
                return ThunderstormManager.ServerCreateThunderstorm(aim, this, useId) != null;
            case ItemType.Airhorn:
                if (!serverAirhornCommandRateLimiter.TryAct()) return false;
                foreach (var other in PlayerInfo.AllPlayers)
                {
                    if (other == null || other == PlayerInfo) continue;
                    var to = other.transform.position - transform.position;
                    if (to.magnitude <= s.AirhornRange) { other.AsHittable.HitWithItem(item, useId, other.transform.position, to, this); serverInformInterruptedPlayerWithAirhornRateLimiter.TryAct(); }
                }
                return true;
            case ItemType.Coffee:
                movement.AddStatusEffect(StatusEffect.SpeedBoost, GameManager.PlayerMovementSettings.SpeedBoostDuration); return true;
            case ItemType.SpringBoots:
                if (!serverSpringBootsActivationCommandRateLimiter.TryAct()) return false;
                return movement.Launch(Vector3.up * s.SpringBootsJumpSpeed);
            case ItemType.Landmine:
                if (!serverSpawnLandmineCommandRateLimiter.TryAct()) return false;
                Landmine.Create(transform.position - direction * .8f, this, useId); return true;
            case ItemType.ElectromagnetShield:
                if (!serverActivateElectromagnetCommandRateLimiter.TryAct()) return false;
                movement.AddStatusEffect(StatusEffect.KnockoutImmune, 6f); return true;
            default:
                // Hit-scan: the first hittable along the aim within range.
                var hits = Physics.RaycastAll(origin, direction, s.HitscanRange, ~0, QueryTriggerInteraction.Ignore);
                foreach (var h in hits.OrderBy(h => h.distance))
                {
                    if (h.collider == null || h.collider.transform.IsChildOf(transform)) continue;
                    var target = h.collider.GetComponentInParent<Hittable>();
                    if (target == null) return true;
                    target.HitWithItem(item, useId, h.point, direction, this);
                    return true;
                }
                return true;
        }
    }
}
