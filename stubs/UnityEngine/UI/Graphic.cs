// Stand-in for the Unity engine (UnityEngine.UI Graphic, MaskableGraphic, VertexHelper, UIVertex): plain replacement so RogueGolf runs without the engine; nothing is rendered.
// A dirty graphic under a canvas gets OnPopulateMesh called in the canvas update at the end of the frame's LateUpdate; the resulting mesh is kept.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout, Layout, PostLayout, PreRender, LatePreRender }

    public struct UIVertex
    {
        public Vector3 position, normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0, uv1, uv2, uv3;
    }

    public class VertexHelper : IDisposable
    {
        readonly List<UIVertex> verts = new List<UIVertex>();
        readonly List<int> indices = new List<int>();
        public VertexHelper() { }
        public int currentVertCount => verts.Count;
        public void Clear() { verts.Clear(); indices.Clear(); }
        public void Dispose() => Clear();
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) => AddVert(position, color, uv0, Vector4.zero, Vector3.back, new Vector4(1, 0, 0, -1));
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector3 normal, Vector4 tangent)
            => verts.Add(new UIVertex { position = position, color = color, uv0 = uv0, uv1 = uv1, normal = normal, tangent = tangent });
        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            if (idx0 < 0 || idx1 < 0 || idx2 < 0) throw new ArgumentOutOfRangeException("index");
            indices.Add(idx0); indices.Add(idx1); indices.Add(idx2);
        }
        public void FillMesh(Mesh mesh)
        {
            mesh.Clear();
            var p = new Vector3[verts.Count]; var c = new Color[verts.Count]; var uv = new Vector2[verts.Count];
            for (int i = 0; i < verts.Count; i++) { p[i] = verts[i].position; c[i] = verts[i].color; uv[i] = verts[i].uv0; }
            mesh.vertices = p; mesh.colors = c; mesh.uv = uv; mesh.SetTriangles(indices, 0); mesh.RecalculateBounds();
        }
    }

    public interface ICanvasElement { void Rebuild(CanvasUpdate executing); Transform transform { get; } }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        static readonly List<Graphic> live = new List<Graphic>();
        Color col = Color.white;
        bool vertsDirty = true, materialDirty = true, layoutDirty = true;
        Rect lastRect;
        Mesh builtMesh;
        public virtual Color color { get => col; set { if (col == value) return; col = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get; set; } = true;
        public virtual Texture mainTexture => Texture2D.whiteTexture;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        /// <summary>Stand-in only: the mesh built by the last OnPopulateMesh (vertices and triangles), or null before the first canvas update.</summary>
        public Mesh StandInMesh => builtMesh;
        /// <summary>Stand-in only: how many times OnPopulateMesh ran.</summary>
        public int StandInRebuildCount { get; private set; }
        internal override void OnCloned() { base.OnCloned(); listed = false; builtMesh = null; vertsDirty = materialDirty = layoutDirty = true; StandInRebuildCount = 0; }

        // Registration follows the enabled state directly, so subclasses that override OnEnable without calling base still rebuild.
        bool listed;
        internal override void RefreshActive()
        {
            bool was = enabledState; base.RefreshActive();
            if (enabledState && !listed) { listed = true; live.Add(this); }
            else if (!enabledState && listed) { listed = false; live.Remove(this); }
            if (enabledState && !was) SetAllDirty();
        }
        internal override void OnDestroying(bool wasActive) { base.OnDestroying(wasActive); listed = false; live.Remove(this); }
        protected override void OnRectTransformDimensionsChange() => SetVerticesDirty();

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty() => layoutDirty = true;
        public virtual void SetVerticesDirty() => vertsDirty = true;
        public virtual void SetMaterialDirty() => materialDirty = true;
        public virtual void Rebuild(CanvasUpdate update)
        {
            if (update != CanvasUpdate.PreRender) return;
            if (vertsDirty) { UpdateGeometry(); vertsDirty = false; }
            // The material flag is only cleared here, whereas Unity calls UpdateMaterial to push
            // the material and mainTexture to the canvas renderer.
            if (materialDirty) materialDirty = false;
        }
        protected virtual void UpdateGeometry()
        {
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            builtMesh ??= new Mesh { name = "Graphic mesh" };
            vh.FillMesh(builtMesh);
            StandInRebuildCount++;
            lastRect = rectTransform != null ? rectTransform.rect : default;
        }
        // Default: one quad covering the rect in the graphic's colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect(); vh.Clear();
            Color32 c = color;
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector4(0, 0)); vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector4(0, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector4(1, 1)); vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector4(1, 0));
            vh.AddTriangle(0, 1, 2); vh.AddTriangle(2, 3, 0);
        }
        /// <summary>
        /// Unlike Unity, there is no pixel snapping for pixel-perfect canvases; this always returns
        /// the plain rect.
        /// </summary>
        public Rect GetPixelAdjustedRect() => rectTransform != null ? rectTransform.rect : default;
        /// <summary>
        /// In Unity, GraphicRaycaster does the rect test and Graphic.Raycast only asks the
        /// ICanvasRaycastFilter components up the hierarchy. This stub does the rect test here and
        /// asks no filters, so masks and CanvasGroups never block a hit.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) => isActiveAndEnabled && RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
        public virtual void SetNativeSize() { }

        // The canvas update: every active, dirty graphic under a canvas (or whose rect changed) is rebuilt.
        internal static void UpdateCanvases()
        {
            Canvas.RaiseWillRender();
            LayoutRebuilder.ApplyAll();
            foreach (var g in live.ToArray())
            {
                if (!g || !g.isActiveAndEnabled || g.canvas == null) continue;
                if (g.rectTransform != null && g.rectTransform.rect != g.lastRect) g.vertsDirty = true;
                if (g.vertsDirty || g.materialDirty) g.Rebuild(CanvasUpdate.PreRender);
            }
        }
        internal static void ResetAll() => live.Clear();
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
