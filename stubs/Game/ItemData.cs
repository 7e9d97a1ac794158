// Stand-in for the game's item data and item collection: plain replacement so RogueGolf runs without the game; not the game's code.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ItemData
{
    public ItemType Type { [MethodImpl(MethodImplOptions.NoInlining)] get; private set; }
    public int MaxUses { [MethodImpl(MethodImplOptions.NoInlining)] get; private set; }
    public Sprite Icon { get; private set; }
    public GameObject Prefab { get; private set; }
    public AnimatorOverrideController AnimatorOverrideController { get; private set; }
    public AnimatorItemUseOnlyOverrideController AnimatorItemUseOnlyOverrideController { get; private set; }
    string name;
    public string Name { [MethodImpl(MethodImplOptions.NoInlining)] get => name ?? Type.ToString(); }
    public ItemData() { }
    public ItemData(ItemType type, int maxUses) { Type = type; MaxUses = maxUses; Initialize(); }
    // Derives the display name from the type ("DuelingPistol" -> "Dueling Pistol").
    public void Initialize()
    {
        var s = Type.ToString(); var b = new System.Text.StringBuilder();
        for (int i = 0; i < s.Length; i++) { if (i > 0 && char.IsUpper(s[i]) && char.IsLower(s[i - 1])) b.Append(' '); b.Append(s[i] == '_' ? ' ' : s[i]); }
        name = b.ToString();
    }
}

// The use-only animation override: a plain Animator override holder.
public class AnimatorItemUseOnlyOverrideController : AnimatorOverrideController { }

public class ItemCollection : ScriptableObject
{
    Dictionary<ItemType, ItemData> allItemData = new Dictionary<ItemType, ItemData>();
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryGetItemData(ItemType itemType, out ItemData itemData) => allItemData.TryGetValue(itemType, out itemData);
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Sprite GetItemIcon(ItemType itemType) => TryGetItemData(itemType, out var data) ? data.Icon : null;
    public IEnumerable<ItemData> All => allItemData.Values;
    public void Add(ItemData data) => allItemData[data.Type] = data;
    // The game's items with their use counts (the stand-in has no asset files).
    public static ItemCollection CreateDefault()
    {
        var c = CreateInstance<ItemCollection>();
        foreach (var (type, uses) in new[] {
            (ItemType.Coffee, 1), (ItemType.DuelingPistol, 2), (ItemType.Airhorn, 3), (ItemType.SpringBoots, 3), (ItemType.Pistol, 6),
            (ItemType.Blunderbuss, 2), (ItemType.RocketLauncher, 2), (ItemType.FireRocketLauncher, 1), (ItemType.OrbitalLaser, 1),
            (ItemType.Landmine, 2), (ItemType.Taser, 3), (ItemType.Stick, 5), (ItemType.Wrench, 3), (ItemType.Locator, 1),
            (ItemType.MagicWand, 2), (ItemType.Teleportball, 1), (ItemType.FastBall, 1), (ItemType.BlackHole, 1), (ItemType.GravityHole, 1),
            (ItemType.Tractorbeam, 3), (ItemType.TrafficMachinegun, 20), (ItemType.Hook, 3), (ItemType.RubberHarpoon, 2),
            (ItemType.ElectromagnetShield, 1), (ItemType.SlingShotTrick, 2), (ItemType.Car, 1), (ItemType.Boulder, 1) })
            c.Add(new ItemData(type, uses));
        return c;
    }
}
