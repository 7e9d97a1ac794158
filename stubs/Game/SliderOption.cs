// Stand-in for the game's labelled slider row and its grid navigation (SliderOption, GridNavigationGroup): plain UI state; nothing is rendered.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SliderOption : MonoBehaviour
{
    public Slider Slider;
    public TMP_Text label; // the value shown beside the slider
    public TMP_Text title; // the row's name
    Action onValueChanged;

    public float value { get => Slider.value; set => Slider.value = value; }
    public float valueWithoutNotify { get => Slider.value; set => Slider.SetValueWithoutNotify(value); }

    public void Initialize(Action onValueChanged, float initialValue)
    {
        Slider.onValueChanged.RemoveListener(Changed);
        this.onValueChanged = onValueChanged;
        Slider.SetValueWithoutNotify(initialValue);
        Slider.onValueChanged.AddListener(Changed);
    }
    void Changed(float _) => onValueChanged?.Invoke();
    public void SetLimits(float min, float max) { Slider.minValue = min; Slider.maxValue = max; }
    public void SetValueText(string text) { if (label != null) label.text = text; }

    // A row: name, slider, value label.
    public static SliderOption Create(Transform parent, string labelText)
    {
        var root = new GameObject(labelText, typeof(RectTransform));
        root.transform.SetParent(parent, false);
        var option = root.AddComponent<SliderOption>();
        option.title = Child(root.transform, "Name").AddComponent<TextMeshProUGUI>();
        option.title.text = labelText;
        option.Slider = Child(root.transform, "Slider").AddComponent<Slider>();
        option.Slider.minValue = 0; option.Slider.maxValue = 1;
        option.label = Child(root.transform, "Value").AddComponent<TextMeshProUGUI>();
        return option;
    }
    static GameObject Child(Transform parent, string name) { var go = new GameObject(name, typeof(RectTransform)); go.transform.SetParent(parent, false); return go; }
}

// Rows of selectables; UpdateNavigation links each to its neighbours (left/right in a row, up/down to the nearest column).
public class GridNavigationGroup : MonoBehaviour
{
    [Serializable] public class Element { public Selectable selectable; }
    [Serializable] public class Row { public List<Element> elements = new List<Element>(); public static Row CreateBlankRow() => new Row(); }
    public struct Links { public Selectable left, right, up, down; }

    public List<Row> rows = new List<Row>();
    readonly Dictionary<Selectable, Links> links = new Dictionary<Selectable, Links>();

    public void UpdateNavigation()
    {
        links.Clear();
        for (int r = 0; r < rows.Count; r++)
        {
            var row = rows[r].elements;
            for (int c = 0; c < row.Count; c++)
            {
                if (row[c].selectable == null) continue;
                links[row[c].selectable] = new Links
                {
                    left = c > 0 ? row[c - 1].selectable : null,
                    right = c + 1 < row.Count ? row[c + 1].selectable : null,
                    up = r > 0 && rows[r - 1].elements.Count > 0 ? rows[r - 1].elements[Math.Min(c, rows[r - 1].elements.Count - 1)].selectable : null,
                    down = r + 1 < rows.Count && rows[r + 1].elements.Count > 0 ? rows[r + 1].elements[Math.Min(c, rows[r + 1].elements.Count - 1)].selectable : null,
                };
            }
        }
    }
    public bool TryGetLinks(Selectable selectable, out Links result) => links.TryGetValue(selectable, out result);
}
