// Stand-in for the game's match rules (MatchSetupRules): rule values, presets and the item spawn-chance sliders of the match setup screen; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Mirror;
using TMPro;
using UI.Buttons;
using UnityEngine;
using UnityEngine.UI;

public class MatchSetupRules : SingletonBehaviour<MatchSetupRules>
{
    public enum Rule { CartSpeed, KnockbackImmunity, ConsoleCommands, HoleTimeLimit, ItemsEnabled }
    public enum Preset { Default, Custom }

    static readonly Dictionary<Rule, float> defaults = new Dictionary<Rule, float>
    { [Rule.CartSpeed] = 1f, [Rule.KnockbackImmunity] = 2f, [Rule.ConsoleCommands] = 0f, [Rule.HoleTimeLimit] = 240f, [Rule.ItemsEnabled] = 1f };

    public ItemSpawnerSettings itemSpawnerSettings, mobilityItemSpawnerSettings;
    public Button resetItemSpawnChancesButton;
    public RectTransform itemsParent;
    public GridLayoutGroup itemGridLayout;
    public GameObject itemPrefab;
    public ItemType[] itemOrder = new ItemType[0];
    readonly Dictionary<Rule, float> values = new Dictionary<Rule, float>(defaults);
    Preset preset = Preset.Default;
    List<SliderOption> spawnChanceSliders = new List<SliderOption>();
    bool isInitialized;
    GridNavigationGroup gridNavigationGroup;
    int currentItemPoolIndex;
    HashSet<int> serverEnsureItemPoolSpawnChanceNonZeroQueue = new HashSet<int>();
    List<(ItemType item, float weight)>[] defaultWeights = new List<(ItemType, float)>[0];

    public Preset CurrentPreset => preset;
    public int ItemPoolCount => itemSpawnerSettings != null ? itemSpawnerSettings.ItemPools.Count : 0;
    public int CurrentItemPoolIndex => currentItemPoolIndex;
    public IReadOnlyList<SliderOption> SpawnChanceSliders => spawnChanceSliders;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static float GetValue(Rule rule) => HasInstance && Instance.values.TryGetValue(rule, out var v) ? v : defaults.TryGetValue(rule, out var d) ? d : 0f;
    public static bool IsCheatsEnabled() => GetValue(Rule.ConsoleCommands) > 0f;
    public void SetValue(Rule rule, float value) { values[rule] = value; preset = Preset.Custom; }

    public void SetPreset(Preset value)
    {
        preset = value;
        if (value != Preset.Default) return;
        foreach (var pair in defaults) values[pair.Key] = pair.Value;
        for (int i = 0; i < defaultWeights.Length; i++) RestoreDefaultWeights(i);
        RefreshSliders();
    }

    ItemPool PoolAt(int index) => itemSpawnerSettings.ItemPools[Mathf.Clamp(index, 0, ItemPoolCount - 1)].pool;
    ItemPool GetCurrentItemPool() => ItemPoolCount > 0 ? PoolAt(currentItemPoolIndex) : null;
    public float GetItemPoolTotalWeight(int poolIndex) => ItemPoolCount > 0 ? PoolAt(poolIndex).SpawnChances.Sum(c => Mathf.Max(0f, c.spawnChanceWeight)) : 0f;
    public float GetWeight(int poolIndex, ItemType item) => ItemPoolCount > 0 ? PoolAt(poolIndex).SpawnChances.Where(c => c.item == item).Sum(c => c.spawnChanceWeight) : 0f;

    // Host edits: the pool is queued so Update makes sure it keeps some weight.
    public void SetWeight(int poolIndex, ItemType item, float weight)
    {
        var pool = PoolAt(poolIndex);
        var entry = pool.SpawnChances.FirstOrDefault(c => c.item == item);
        if (entry == null) pool.SpawnChances.Add(entry = new ItemPool.ItemSpawnChance(item, 0f));
        entry.spawnChanceWeight = Mathf.Max(0f, weight);
        preset = Preset.Custom;
        serverEnsureItemPoolSpawnChanceNonZeroQueue.Add(Mathf.Clamp(poolIndex, 0, ItemPoolCount - 1));
    }

    public void SelectItemPool(int index) { currentItemPoolIndex = Mathf.Clamp(index, 0, Mathf.Max(0, ItemPoolCount - 1)); RefreshSliders(); }

    public void SetLabelGreyedOut(GameObject row, bool greyedOut)
    {
        foreach (var text in row.GetComponentsInChildren<TMP_Text>(true)) { var c = text.color; c.a = greyedOut ? .5f : 1f; text.color = c; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Update()
    {
        if (!isInitialized) { if (itemSpawnerSettings == null || itemsParent == null || itemPrefab == null) return; Initialize(); }
        if (NetworkServer.active && serverEnsureItemPoolSpawnChanceNonZeroQueue.Count > 0)
        {
            foreach (int pool in serverEnsureItemPoolSpawnChanceNonZeroQueue) if (pool < ItemPoolCount && GetItemPoolTotalWeight(pool) <= 0f) RestoreDefaultWeights(pool);
            serverEnsureItemPoolSpawnChanceNonZeroQueue.Clear();
            RefreshSliders();
        }
        RefreshValueTexts();
    }

    void Initialize()
    {
        defaultWeights = itemSpawnerSettings.ItemPools.Select(e => e.pool.SpawnChances.Select(c => (c.item, c.spawnChanceWeight)).ToList()).ToArray();
        itemOrder = itemSpawnerSettings.ItemPools.SelectMany(e => e.pool.SpawnChances).Select(c => c.item).Where(i => i != ItemType.None).Distinct().OrderBy(i => (int)i).ToArray();
        gridNavigationGroup.rows.Clear();
        gridNavigationGroup.rows.Add(new GridNavigationGroup.Row { elements = { new GridNavigationGroup.Element { selectable = resetItemSpawnChancesButton } } });
        int columns = itemGridLayout.constraint == GridLayoutGroup.Constraint.FixedColumnCount ? Mathf.Max(1, itemGridLayout.constraintCount) : 2;
        GridNavigationGroup.Row row = null;
        for (int i = 0; i < itemOrder.Length; i++)
        {
            var go = Instantiate(itemPrefab, itemsParent, false);
            go.name = "Item " + itemOrder[i];
            var option = go.GetComponentInChildren<SliderOption>(true);
            option.title.text = itemOrder[i].ToString();
            int index = i;
            option.Initialize(() => SliderChanged(index), 0f);
            spawnChanceSliders.Add(option);
            if (i % columns == 0) gridNavigationGroup.rows.Add(row = GridNavigationGroup.Row.CreateBlankRow());
            row.elements.Add(new GridNavigationGroup.Element { selectable = option.Slider });
        }
        gridNavigationGroup.UpdateNavigation();
        resetItemSpawnChancesButton.onClick.AddListener(ResetItemSpawnChances);
        isInitialized = true;
        RefreshSliders();
    }

    void SliderChanged(int sliderIndex)
    {
        if (!NetworkServer.active) { RefreshSliders(); return; }
        SetWeight(currentItemPoolIndex, itemOrder[sliderIndex], spawnChanceSliders[sliderIndex].value);
    }

    void ResetItemSpawnChances() { if (!NetworkServer.active) return; for (int i = 0; i < defaultWeights.Length; i++) RestoreDefaultWeights(i); preset = Preset.Custom; RefreshSliders(); }

    void RestoreDefaultWeights(int poolIndex)
    {
        if (poolIndex >= defaultWeights.Length || poolIndex >= ItemPoolCount) return;
        var pool = PoolAt(poolIndex);
        pool.SpawnChances.Clear();
        foreach (var (item, weight) in defaultWeights[poolIndex]) pool.SpawnChances.Add(new ItemPool.ItemSpawnChance(item, weight));
    }

    void RefreshSliders()
    {
        if (!isInitialized) return;
        for (int i = 0; i < spawnChanceSliders.Count; i++)
        {
            float weight = GetWeight(currentItemPoolIndex, itemOrder[i]);
            spawnChanceSliders[i].SetLimits(0f, Mathf.Max(10f, weight));
            spawnChanceSliders[i].valueWithoutNotify = weight;
            spawnChanceSliders[i].Slider.interactable = NetworkServer.active;
            SetLabelGreyedOut(spawnChanceSliders[i].gameObject, weight <= 0f);
        }
    }

    void RefreshValueTexts()
    {
        float total = GetItemPoolTotalWeight(currentItemPoolIndex);
        for (int i = 0; i < spawnChanceSliders.Count; i++)
            spawnChanceSliders[i].SetValueText((total > 0 ? GetWeight(currentItemPoolIndex, itemOrder[i]) / total * 100f : 0f).ToString("0.#") + "%");
    }

    // Builds the rules with the match's item settings and the sliders' layout on the given object.
    public static MatchSetupRules Create(GameObject host)
    {
        var prefabs = new GameObject("MatchSetupRules Prefabs");
        prefabs.SetActive(false);
        prefabs.transform.SetParent(host.transform, false);
        var prefab = SliderOption.Create(prefabs.transform, "Item").gameObject;
        var items = new GameObject("Items", typeof(RectTransform));
        items.transform.SetParent(host.transform, false);
        var grid = items.AddComponent<GridLayoutGroup>();
        grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount; grid.constraintCount = 2;
        var rules = host.AddComponent<MatchSetupRules>();
        rules.gridNavigationGroup = host.AddComponent<GridNavigationGroup>();
        rules.itemPrefab = prefab; rules.itemsParent = (RectTransform)items.transform; rules.itemGridLayout = grid;
        rules.resetItemSpawnChancesButton = MenuButton.Create(host.transform, "Reset Item Chances");
        rules.itemSpawnerSettings = ItemSpawnerSettings.CreateDefault();
        rules.mobilityItemSpawnerSettings = ItemSpawnerSettings.CreateMobility();
        return rules;
    }
}
