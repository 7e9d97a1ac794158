// Stand-in for the Unity engine (RectTransform, RectTransformUtility): plain replacement so RogueGolf runs without the engine; nothing is rendered.
// A rect is computed from the parent's rect and the anchors; a root overlay canvas covers the screen (scaled by its CanvasScaler), so world x/y are screen pixels.
using UnityEngine.UI;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        Vector2 aMin = new Vector2(.5f, .5f), aMax = new Vector2(.5f, .5f), anchored, delta = new Vector2(100, 100), piv = new Vector2(.5f, .5f);
        float z;

        public Vector2 anchorMin { get => aMin; set => aMin = value; }
        public Vector2 anchorMax { get => aMax; set => aMax = value; }
        public Vector2 anchoredPosition { get => anchored; set => anchored = value; }
        public Vector2 sizeDelta { get => delta; set => delta = value; }
        public Vector2 pivot { get => piv; set => piv = value; }
        public Vector2 offsetMin
        {
            get => anchored - Vector2.Scale(delta, piv);
            set { var d = value - offsetMin; delta -= d; anchored += Vector2.Scale(d, Vector2.one - piv); }
        }
        public Vector2 offsetMax
        {
            get => anchored + Vector2.Scale(delta, Vector2.one - piv);
            set { var d = value - offsetMax; delta += d; anchored += Vector2.Scale(d, piv); }
        }
        public Rect rect { get { var s = Size; return new Rect(-piv.x * s.x, -piv.y * s.y, s.x, s.y); } }
        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax); corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] corners) { GetLocalCorners(corners); for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]); }

        Canvas RootCanvas => parentField is RectTransform ? null : go?.GetComponent<Canvas>() is Canvas c && c.renderMode != RenderMode.WorldSpace ? c : null;
        Vector2 ParentSize => parentField is RectTransform p ? p.rect.size : Vector2.zero;
        Vector2 Size
        {
            get
            {
                var canvas = RootCanvas;
                if (canvas != null) { float f = canvas.scaleFactor; return new Vector2(Screen.width / f, Screen.height / f); }
                var p = ParentSize; return new Vector2(p.x * (aMax.x - aMin.x) + delta.x, p.y * (aMax.y - aMin.y) + delta.y);
            }
        }
        Vector2 AnchorReference
        {
            get
            {
                var pr = ((RectTransform)parentField).rect;
                return new Vector2(pr.xMin + pr.width * Mathf.Lerp(aMin.x, aMax.x, piv.x), pr.yMin + pr.height * Mathf.Lerp(aMin.y, aMax.y, piv.y));
            }
        }
        internal override Vector3 LocalPosRead
        {
            get
            {
                if (RootCanvas != null) return new Vector3(Screen.width * piv.x, Screen.height * piv.y, 0);
                if (parentField is RectTransform) { var a = AnchorReference + anchored; return new Vector3(a.x, a.y, z); }
                return base.LocalPosRead;
            }
        }
        internal override void WriteLocalPos(Vector3 v)
        {
            if (parentField is RectTransform) { anchored = (Vector2)v - AnchorReference; z = v.z; }
            base.WriteLocalPos(v);
        }
        internal override Vector3 LocalScaleRead => RootCanvas is Canvas c ? Vector3.one * c.scaleFactor : base.LocalScaleRead;
    }

    public static class RectTransformUtility
    {
        // Screen-space overlay: world x/y are screen pixels, so no camera is needed (a camera, if given, is not used).
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null) return false;
            // Unity intersects a ray along the view direction with the rect's plane, so for a rect
            // tilted about x or y this stub's answer can differ.
            var local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            var r = rect.rect;
            return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
        }
    }
}
