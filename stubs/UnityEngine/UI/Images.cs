// Stand-in for the Unity engine (RawImage, Mask): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Imitates a textured UI image and a mask.
    /// </summary>
    public class RawImage : MaskableGraphic
    {
        Texture tex;
        public Texture texture { get => tex; set { if (tex == value) return; tex = value; SetVerticesDirty(); SetMaterialDirty(); } }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
        public override Texture mainTexture => tex != null ? tex : base.mainTexture;
        /// <summary>
        /// Stub skips Unity's rounding and anchor collapse.
        /// </summary>
        public override void SetNativeSize() { if (tex != null) rectTransform.sizeDelta = new Vector2(tex.width * uvRect.width, tex.height * uvRect.height); }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        bool show = true;
        public bool showMaskGraphic { get => show; set { show = value; if (graphic != null) graphic.SetMaterialDirty(); } }
        public Graphic graphic => GetComponent<Graphic>();
    }
}
