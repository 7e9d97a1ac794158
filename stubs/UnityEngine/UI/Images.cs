// Stand-in for the Unity engine (Image, RawImage, Mask, RectMask2D): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginHorizontal { Left, Right }
        Sprite spriteField; float fill = 1f;
        public Sprite sprite { get => spriteField; set { if (spriteField == value) return; spriteField = value; SetAllDirty(); } }
        public Sprite overrideSprite { get; set; }
        public Sprite activeSprite => overrideSprite ?? spriteField;
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public bool fillCenter { get; set; } = true;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public float fillAmount { get => fill; set { fill = Mathf.Clamp01(value); SetVerticesDirty(); } }
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
        public bool useSpriteMesh { get; set; }
        public override Texture mainTexture => activeSprite != null ? activeSprite.texture : base.mainTexture;
        public override void SetNativeSize() { if (activeSprite != null) rectTransform.sizeDelta = activeSprite.rect.size; }
        // Simple quad; a horizontal/vertical fill shortens it by fillAmount (other fill shapes are drawn as the full quad).
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect(); vh.Clear();
            if (type == Type.Filled && fillMethod == FillMethod.Horizontal) r.width *= fill;
            else if (type == Type.Filled && fillMethod == FillMethod.Vertical) r.height *= fill;
            if (type == Type.Filled && fill <= 0) return;
            Color32 c = color;
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector4(0, 0)); vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector4(0, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector4(1, 1)); vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector4(1, 0));
            vh.AddTriangle(0, 1, 2); vh.AddTriangle(2, 3, 0);
        }
    }

    public class RawImage : MaskableGraphic
    {
        Texture tex;
        public Texture texture { get => tex; set { if (tex == value) return; tex = value; SetVerticesDirty(); SetMaterialDirty(); } }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
        public override Texture mainTexture => tex != null ? tex : base.mainTexture;
        public override void SetNativeSize() { if (tex != null) rectTransform.sizeDelta = new Vector2(tex.width * uvRect.width, tex.height * uvRect.height); }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        bool show = true;
        public bool showMaskGraphic { get => show; set { show = value; if (graphic != null) graphic.SetMaterialDirty(); } }
        public Graphic graphic => GetComponent<Graphic>();
        public RectTransform rectTransform => transform as RectTransform;
        public virtual bool MaskEnabled() => IsActive() && graphic != null;
        // Points outside the mask's rect are clipped away for raycasts.
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
        public virtual Material GetModifiedMaterial(Material baseMaterial) => baseMaterial;
    }

    public class RectMask2D : UIBehaviour
    {
        public RectTransform rectTransform => transform as RectTransform;
        public Vector4 padding { get; set; }
        public Rect canvasRect => rectTransform.rect;
    }
}
