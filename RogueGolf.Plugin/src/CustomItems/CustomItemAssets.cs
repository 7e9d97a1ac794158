using UnityEngine;

namespace RogueGolf.CustomItems;
internal static class CustomItemDefaults
{
    /// <summary>
    /// Master defaults to off, so no custom item registers until the host turns the switch on,
    /// while each item on its own defaults to allowed.
    /// </summary>
    internal const bool Master = false, ItemEnabled = true;
    internal const int BlowerWeight = 12, ProtectorWeight = 10, CaptureWeight = 3, GravityWeight = 8;
    internal const float BlowerRange = 10f, BlowerAcceleration = 22f, GreenRadius = 9f, GreenWarning = 1.2f, GreenDuration = 7f, CaptureDuration = 3.5f, CaptureImmunity = 2.5f, GravityWarning = 1.7f, GravityDuration = 5f, ExtremeChance = .12f;
    /// <summary>
    /// A property rather than a field, so every read builds a fresh array and a caller that changes
    /// it cannot affect later readers.
    /// </summary>
    internal static float[] GravityRanges => new[] { .55f, .8f, .2f, .4f, 1.4f, 2f, 3f, 5f };
}

/// <summary>Native item rows, animation sources and equipped mounting. One record per new Item.</summary>
internal sealed class CustomItemDefinition
{
    internal readonly string Id, Name;
    internal readonly ItemType Type, AnimationSource;
    internal readonly int Uses;
    internal readonly Vector3 GripPoint;
    internal readonly Quaternion HeldRotation;
    internal readonly BepInEx.Configuration.ConfigEntry<bool> Enabled;
    internal readonly BepInEx.Configuration.ConfigEntry<int> Weight;
    internal ItemData Data;
    internal CustomItemDefinition(BepInEx.Configuration.ConfigFile config, string id, string name, int number, int uses, int weight, Vector3 gripPoint, ItemType animationSource = ItemType.BASIC_GOLF_CLUB, float heldYaw = 180f)
    {
        // The number is cast straight to ItemType and becomes the item's identity in byType and in
        // the game's item dictionary. HeldRotation is a yaw-only turn, and the default of 180
        // faces the model backwards in the hand.
        Id = id; Name = name; Type = (ItemType)number; Uses = uses; GripPoint = gripPoint; HeldRotation = Quaternion.Euler(0f, heldYaw, 0f); AnimationSource = animationSource;
        Enabled = config.Bind("CustomItems." + id, "Enabled", CustomItemDefaults.ItemEnabled, $"Host: allow {name}.");
        // AcceptableValueRange limits the configured weight to 0 through 1000.
        Weight = config.Bind("CustomItems." + id, "Weight", weight, new BepInEx.Configuration.ConfigDescription("Relative weight in native item pools; 0 excludes.", new BepInEx.Configuration.AcceptableValueRange<int>(0, 1000)));
    }
    internal void Mount(Transform model, Transform hand)
    {
        model.SetParent(hand, false);
        model.localRotation = HeldRotation;
        // Places the model so that its grip point sits on the hand's origin. For the leaf blower
        // with yaw 180, grip (0, .245, .06) rotates to (0, .245, -.06), which gives a local
        // position of (0, -.245, .06).
        model.localPosition = -(HeldRotation * GripPoint);
        // The pose component repeats this offset every frame, so it still holds once an aim
        // direction replaces the idle rotation.
        model.gameObject.AddComponent<HeldItemPose>().Initialize(GripPoint, HeldRotation);
    }
}

/// <summary>Registers canonical ItemData for the custom items in the game's item collection and removes it again on dispose.</summary>
internal sealed class CustomItemRegistry : System.IDisposable
{
    internal readonly BepInEx.Configuration.ConfigEntry<bool> Master;
    internal readonly CustomItemDefinition[] Items;
    internal readonly RogueGolf.CustomItems.Assets.ItemAssets Assets = new();
    private readonly System.Collections.Generic.Dictionary<ItemType, CustomItemDefinition> byType;
    private ItemCollection collection;
    internal CustomItemRegistry(BepInEx.Configuration.ConfigFile config)
    {
        Master = config.Bind("CustomItems", "Enabled", CustomItemDefaults.Master, "Host-authoritative Custom Items master switch. OFF by default.");
        Items = new[] { new CustomItemDefinition(config, "leaf_blower", "Leaf Blower", 1396834561, 40, CustomItemDefaults.BlowerWeight, new Vector3(0, .245f, .06f), ItemType.USEABLE_ITEM),
            new CustomItemDefinition(config, "green_protector", "Green Protector", 1396834562, 1, CustomItemDefaults.ProtectorWeight, new Vector3(0, -.07f, 0)), new CustomItemDefinition(config, "capture_ball", "Capture Ball", 1396834563, 1, CustomItemDefaults.CaptureWeight, new Vector3(0, -.1f, -.04f)),
            new CustomItemDefinition(config, "gravity_swapper", "Gravity Swapper", 1396834564, 1, CustomItemDefaults.GravityWeight, new Vector3(0, -.215f, 0), ItemType.PUTT_BUMPER) };
        // ToDictionary throws on a duplicate Type, so the item numbers must stay distinct.
        byType = System.Linq.Enumerable.ToDictionary(Items, x => x.Type);
    }
    /// <summary>
    /// Both lookups return null for an unknown type or id.
    /// </summary>
    internal CustomItemDefinition Get(ItemType type) => byType.TryGetValue(type, out var value) ? value : null;
    internal CustomItemDefinition Get(string id) => System.Linq.Enumerable.FirstOrDefault(Items, x => x.Id == id);
    internal void EnsureRegistered()
    {
        var candidate = GameManager.AllItems;
        // Stops early when there is no collection yet or this one is already filled. A new
        // collection instance gets filled again.
        if (candidate == null || candidate == collection) return;
        // Reads the collection's private dictionary by reflection so the entries can be added in
        // place.
        var values = (System.Collections.Generic.Dictionary<ItemType, ItemData>)HarmonyLib.AccessTools.Field(typeof(ItemCollection), "allItemData").GetValue(candidate);
        foreach (var item in Items)
        {
            // An entry for this type that is not this registry's own ItemData counts as a clash.
            // Entries this registry wrote earlier are accepted.
            if (values.TryGetValue(item.Type, out var existing) && existing != item.Data) throw new System.InvalidOperationException($"Custom item ID collision: {item.Id}");
            // ItemData is built only once per definition and then reused for every later
            // collection.
            if (item.Data == null)
            {
                item.Data = new ItemData(); Set(item.Data, nameof(ItemData.Type), item.Type); Set(item.Data, nameof(ItemData.MaxUses), item.Uses); Set(item.Data, nameof(ItemData.Icon), Assets.Icon(item.Id));
                Set(item.Data, nameof(ItemData.Prefab), Assets.Template(item.Id));
                // Borrows the animator overrides of the source item type so the custom item plays
                // its animations. If the source is missing, they stay unset.
                if (candidate.TryGetItemData(item.AnimationSource, out var source)) { Set(item.Data, nameof(ItemData.AnimatorOverrideController), source.AnimatorOverrideController); Set(item.Data, nameof(ItemData.AnimatorItemUseOnlyOverrideController), source.AnimatorItemUseOnlyOverrideController); }
                item.Data.Initialize();
            }
            values[item.Type] = item.Data;
            var table = UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.GetTable("Data");
            // The key concatenates the enum value. A number with no named member prints as digits.
            if (table != null) table.AddEntry("ITEM_" + item.Type, item.Name);
        }
        // Recorded only after every item succeeds, so a throw leaves the old value and the next
        // call tries again.
        collection = candidate;
    }
    private static void Set(object target, string property, object value)
    {
        // Writes the auto-property's backing field directly, which lets get-only ItemData
        // properties be filled.
        HarmonyLib.AccessTools.Field(target.GetType(), $"<{property}>k__BackingField").SetValue(target, value);
    }
    public void Dispose()
    {
        // Removes only the entries that still hold this registry's data, so an entry someone else
        // put there is left in place.
        if (collection != null) { var values = (System.Collections.Generic.Dictionary<ItemType, ItemData>)HarmonyLib.AccessTools.Field(typeof(ItemCollection), "allItemData").GetValue(collection); foreach (var item in Items) if (values.TryGetValue(item.Type, out var actual) && actual == item.Data) values.Remove(item.Type); }
        // Clearing collection makes a later EnsureRegistered register the items again.
        Assets.Dispose(); collection = null;
    }
}
/// <summary>Keeps the held model pointing along its aim direction, or at its idle rotation when there is no aim.</summary>
internal sealed class HeldItemPose : MonoBehaviour
{
    private Vector3 grip, aim;
    private Quaternion idle;
    internal void Initialize(Vector3 gripPoint, Quaternion idleRotation) { grip = gripPoint; idle = idleRotation; }
    internal void SetAim(Vector3 direction) { aim = direction; }
    private void LateUpdate()
    {
        // Does nothing until the model is parented, for example to a hand by Mount.
        if (transform.parent == null) return;
        // Aim is a world direction, so the world rotation is set. An aim shorter than about 0.03
        // falls back to the local idle rotation.
        if (aim.sqrMagnitude > .001f) transform.rotation = Quaternion.LookRotation(aim, Vector3.up);
        else transform.localRotation = idle;
        // Recomputed from the current local rotation so the grip point stays on the parent's
        // origin.
        transform.localPosition = -(transform.localRotation * grip);
    }
}
