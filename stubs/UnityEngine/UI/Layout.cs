// Stand-in for the Unity engine (LayoutRebuilder, LayoutGroup, GridLayoutGroup, RectOffset): plain replacement so RogueGolf runs without the engine; nothing is rendered.
// The only layout worked out is the grid: a GridLayoutGroup places its active children in cells; other layout is not modelled.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public int left { get; set; } public int right { get; set; } public int top { get; set; }
        public RectOffset() { }
        public int horizontal => left + right;
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutGroup : ILayoutController { }

    public static class LayoutRebuilder
    {
        // Applies the layout groups at and under the given rect at once (only grids are laid out in the stand-in).
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            foreach (var g in layoutRoot.GetComponentsInChildren<LayoutGroup>()) g.Arrange();
        }
        internal static void ApplyAll() { foreach (var g in Object.FindObjectsByType<LayoutGroup>(FindObjectsSortMode.None)) if (g.isActiveAndEnabled) g.Arrange(); }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutGroup
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public RectTransform rectTransform => transform as RectTransform;
        protected List<RectTransform> rectChildren => transform.Cast<Transform>().OfType<RectTransform>().Where(t => t.gameObject.activeInHierarchy && !(t.GetComponent<LayoutElement>()?.ignoreLayout ?? false)).ToList();
        internal virtual void Arrange() { }
        public virtual void SetLayoutHorizontal() => Arrange();
        public virtual void SetLayoutVertical() => Arrange();
    }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }
        public enum Axis { Horizontal, Vertical }
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Corner startCorner { get; set; }
        public Axis startAxis { get; set; }
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;
        internal override void Arrange()
        {
            var kids = rectChildren; if (kids.Count == 0) return;
            var r = rectTransform.rect;
            int cols, rows;
            if (constraint == Constraint.FixedColumnCount) { cols = Math.Max(1, constraintCount); rows = (kids.Count + cols - 1) / cols; }
            else if (constraint == Constraint.FixedRowCount) { rows = Math.Max(1, constraintCount); cols = (kids.Count + rows - 1) / rows; }
            else { cols = Math.Max(1, (int)((r.width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x))); rows = (kids.Count + cols - 1) / cols; }
            for (int i = 0; i < kids.Count; i++)
            {
                int cx = startAxis == Axis.Horizontal ? i % cols : i / rows, cy = startAxis == Axis.Horizontal ? i / cols : i % rows;
                if (startCorner == Corner.UpperRight || startCorner == Corner.LowerRight) cx = cols - 1 - cx;
                if (startCorner == Corner.LowerLeft || startCorner == Corner.LowerRight) cy = rows - 1 - cy;
                var k = kids[i];
                k.anchorMin = k.anchorMax = new Vector2(0, 1);
                k.sizeDelta = cellSize;
                // Cells start at the padded top-left corner, whereas Unity's grid also shifts the
                // whole block by its childAlignment, which this stub does not have.
                float x = padding.left + cx * (cellSize.x + spacing.x), y = padding.top + cy * (cellSize.y + spacing.y);
                k.anchoredPosition = new Vector2(x + cellSize.x * k.pivot.x, -(y + cellSize.y * (1 - k.pivot.y)));
            }
        }
    }
}
