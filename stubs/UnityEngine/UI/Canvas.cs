// Stand-in for the Unity engine (Canvas, CanvasScaler, GraphicRaycaster): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public static event Action willRenderCanvases;
        float factor = 1f;
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        // The root canvas takes its factor from a CanvasScaler on the same object when there is one.
        public float scaleFactor { get => go?.GetComponent<UI.CanvasScaler>() is UI.CanvasScaler s && s.enabled ? s.Factor : factor; set => factor = value; }
        public static void ForceUpdateCanvases() => UI.Graphic.UpdateCanvases();
        internal static void RaiseWillRender() => willRenderCanvases?.Invoke();
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScaleMode uiScaleMode { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public ScreenMatchMode screenMatchMode { get; set; }
        public float matchWidthOrHeight { get; set; }
        internal float Factor
        {
            get
            {
                if (uiScaleMode == ScaleMode.ConstantPixelSize) return scaleFactor;
                // A Screen.dpi of 0 gives a factor of 0 in this stub, whereas Unity's CanvasScaler
                // falls back to its fallback screen DPI.
                if (uiScaleMode == ScaleMode.ConstantPhysicalSize) return Screen.dpi / 72f;
                var r = referenceResolution; float w = Screen.width / Math.Max(1f, r.x), h = Screen.height / Math.Max(1f, r.y);
                switch (screenMatchMode)
                {
                    case ScreenMatchMode.Expand: return Math.Min(w, h);
                    case ScreenMatchMode.Shrink: return Math.Max(w, h);
                    default: return Mathf.Pow(2f, Mathf.Lerp(Mathf.Log(w, 2f), Mathf.Log(h, 2f), matchWidthOrHeight));
                }
            }
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        // Hits are the raycast-target graphics under this canvas that contain the point, topmost (last drawn) first.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var found = new List<Graphic>();
            foreach (var g in GetComponentsInChildren<Graphic>())
                if (g.raycastTarget && g.isActiveAndEnabled && g.Raycast(eventData.position, null)) found.Add(g);
            for (int i = found.Count - 1; i >= 0; i--)
                resultAppendList.Add(new RaycastResult { gameObject = found[i].gameObject, module = this, screenPosition = eventData.position, depth = i });
        }
    }
}
