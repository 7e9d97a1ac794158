// Stand-in for the Unity engine (Canvas, CanvasScaler, GraphicRaycaster, CanvasGroup): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    [Flags] public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public static event Action willRenderCanvases;
        float factor = 1f;
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool pixelPerfect { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public int targetDisplay { get; set; }
        public Camera worldCamera { get; set; }
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
        // The root canvas takes its factor from a CanvasScaler on the same object when there is one.
        public float scaleFactor { get => go?.GetComponent<UI.CanvasScaler>() is UI.CanvasScaler s && s.enabled ? s.Factor : factor; set => factor = value; }
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas { get { Canvas c = this; for (var t = transform.parent; t != null; t = t.parent) if (t.GetComponent<Canvas>() is Canvas p) c = p; return c; } }
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
        public static void ForceUpdateCanvases() => UI.Graphic.UpdateCanvases();
        internal static void RaiseWillRender() => willRenderCanvases?.Invoke();
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        public bool cull { get; set; }
        public int absoluteDepth => 0;
        float a = 1f; Color c = Color.white;
        public void SetAlpha(float alpha) => a = alpha;
        public float GetAlpha() => a;
        public void SetColor(Color color) => c = color;
        public Color GetColor() => c;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public enum Unit { Centimeters, Millimeters, Inches, Points, Picas }
        public ScaleMode uiScaleMode { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public ScreenMatchMode screenMatchMode { get; set; }
        public float matchWidthOrHeight { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100f;
        public Unit physicalUnit { get; set; } = Unit.Points;
        public float fallbackScreenDPI { get; set; } = 96f;
        public float defaultSpriteDPI { get; set; } = 96f;
        internal float Factor
        {
            get
            {
                if (uiScaleMode == ScaleMode.ConstantPixelSize) return scaleFactor;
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
        public enum BlockingObjects { None, TwoD, ThreeD, All }
        public bool ignoreReversedGraphics { get; set; } = true;
        public BlockingObjects blockingObjects { get; set; }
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
