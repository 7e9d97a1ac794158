// Stand-in for the Unity engine (RectTransform, RectTransformUtility): plain replacement so RogueGolf runs without the engine; nothing is rendered.
// A rect is computed from the parent's rect and the anchors; a root overlay canvas covers the screen (scaled by its CanvasScaler), so world x/y are screen pixels.
using UnityEngine.UI;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }
        public enum Axis { Horizontal, Vertical }
        Vector2 aMin = new Vector2(.5f, .5f), aMax = new Vector2(.5f, .5f), anchored, delta = new Vector2(100, 100), piv = new Vector2(.5f, .5f);
        float z;

        public Vector2 anchorMin { get => aMin; set => aMin = value; }
        public Vector2 anchorMax { get => aMax; set => aMax = value; }
        public Vector2 anchoredPosition { get => anchored; set => anchored = value; }
        public Vector3 anchoredPosition3D { get => new Vector3(anchored.x, anchored.y, z); set { anchored = value; z = value.z; } }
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
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var p = ParentSize; int i = (int)axis;
            var d = delta; d[i] = size - p[i] * (aMax[i] - aMin[i]); delta = d;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0; bool end = edge == Edge.Top || edge == Edge.Right;
            var mn = aMin; var mx = aMax; mn[axis] = mx[axis] = end ? 1 : 0; aMin = mn; aMax = mx;
            var d = delta; d[axis] = size; delta = d;
            var a = anchored; a[axis] = end ? -inset - size * (1 - piv[axis]) : inset + size * piv[axis]; anchored = a;
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax); corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] corners) { GetLocalCorners(corners); for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]); }
        public void ForceUpdateRectTransforms() { }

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
            var local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            var r = rect.rect;
            return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
        }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            return true;
        }
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
        public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas) => rectTransform.rect;
    }
}
