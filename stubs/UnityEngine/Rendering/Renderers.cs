// Stand-in for the Unity engine (Renderer, MeshRenderer, SkinnedMeshRenderer, LineRenderer, MeshFilter): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    // Renderers only hold their settings; nothing is drawn.
    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        MaterialPropertyBlock block;
        bool enabledField = true;
        internal override void OnCloned() { mats = (Material[])mats.Clone(); if (block != null) { var b = new MaterialPropertyBlock(); b.CopyFrom(block); block = b; } }
        public bool enabled { get => enabledField; set => enabledField = value; }
        /// <summary>
        /// isVisible here is just enabled and active in the hierarchy, whereas Unity reports
        /// whether any camera currently sees the renderer.
        /// </summary>
        public bool isVisible => enabledField && go.activeInHierarchy;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public Material sharedMaterial { get => mats.Length > 0 ? mats[0] : null; set { if (mats.Length == 0) mats = new[] { value }; else mats[0] = value; } }
        public void SetPropertyBlock(MaterialPropertyBlock properties) { if (properties == null) { block = null; return; } block ??= new MaterialPropertyBlock(); block.CopyFrom(properties); }
        public virtual Bounds bounds => LocalMesh() is Mesh m ? WorldOf(m.bounds) : new Bounds(transform.position, Vector3.zero);
        internal virtual Mesh LocalMesh() => GetComponent<MeshFilter>()?.sharedMesh;
        internal Bounds WorldOf(Bounds local)
        {
            var b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                var e = local.extents; b.Encapsulate(transform.TransformPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            }
            return b;
        }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        internal override Mesh LocalMesh() => sharedMesh;
    }
    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];
        internal override void OnCloned() { base.OnCloned(); points = (Vector3[])points.Clone(); }
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public int positionCount { get => points.Length; set { var p = new Vector3[Math.Max(0, value)]; Array.Copy(points, p, Math.Min(points.Length, p.Length)); points = p; } }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        /// <summary>
        /// These bounds cover the points alone and ignore startWidth and endWidth, while Unity's
        /// bounds enclose the rendered line with its width.
        /// </summary>
        public override Bounds bounds
        {
            get
            {
                if (points.Length == 0) return new Bounds(transform.position, Vector3.zero);
                var w = points.Select(p => useWorldSpace ? p : transform.TransformPoint(p)).ToArray();
                var b = new Bounds(w[0], Vector3.zero); foreach (var p in w) b.Encapsulate(p); return b;
            }
        }
    }

    public class RuntimeAnimatorController : Object { }
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
    }

    public static class Resources
    {
        // Everything loaded: every live object of the type, active or not (assets included).
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None);
    }

    /// <summary>
    /// Camera has no members in this stub, unlike Unity's, which carries projection, viewport and
    /// culling settings.
    /// </summary>
    public sealed class Camera : Behaviour
    {
    }
}
