// Stand-in for the Unity engine (Renderer, MeshRenderer, SkinnedMeshRenderer, LineRenderer, MeshFilter): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LineAlignment { View, TransformZ }
    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment }

    // Renderers only hold their settings; nothing is drawn.
    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        MaterialPropertyBlock block;
        bool enabledField = true;
        internal override void OnCloned() { mats = (Material[])mats.Clone(); if (block != null) { var b = new MaterialPropertyBlock(); b.CopyFrom(block); block = b; } }
        public bool enabled { get => enabledField; set => enabledField = value; }
        public bool isVisible => enabledField && go.activeInHierarchy;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public uint renderingLayerMask { get; set; } = 1;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public bool allowOcclusionWhenDynamic { get; set; } = true;
        public Material sharedMaterial { get => mats.Length > 0 ? mats[0] : null; set { if (mats.Length == 0) mats = new[] { value }; else mats[0] = value; } }
        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = (Material[])(value ?? new Material[0]).Clone(); }
        // Reading material gives this renderer its own copy, as the engine does.
        public Material material
        {
            get { if (mats.Length == 0) return null; if (!ownedFirst && mats[0] != null) { mats[0] = new Material(mats[0]) { name = mats[0].name + " (Instance)" }; ownedFirst = true; } return mats[0]; }
            set { sharedMaterial = value; ownedFirst = true; }
        }
        bool ownedFirst;
        public Material[] materials
        {
            get { for (int i = 0; i < mats.Length; i++) if (mats[i] != null && !mats[i].name.EndsWith(" (Instance)")) mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)" }; ownedFirst = true; return (Material[])mats.Clone(); }
            set => sharedMaterials = value;
        }
        public void SetPropertyBlock(MaterialPropertyBlock properties) { if (properties == null) { block = null; return; } block ??= new MaterialPropertyBlock(); block.CopyFrom(properties); }
        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.Clear(); if (block != null) dest.CopyFrom(block); }
        public bool HasPropertyBlock() => block != null && !block.isEmpty;
        public virtual Bounds bounds => LocalMesh() is Mesh m ? WorldOf(m.bounds) : new Bounds(transform.position, Vector3.zero);
        public Bounds localBounds => LocalMesh()?.bounds ?? default;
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
        public Transform rootBone { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public bool updateWhenOffscreen { get; set; }
        internal override Mesh LocalMesh() => sharedMesh;
        public void BakeMesh(Mesh mesh) { mesh.Clear(); if (sharedMesh != null) { mesh.vertices = sharedMesh.vertices; mesh.triangles = sharedMesh.triangles; mesh.normals = sharedMesh.normals; } }
    }
    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        // Reading mesh gives this filter its own copy, as the engine does.
        public Mesh mesh
        {
            get { if (sharedMesh != null && !own) { sharedMesh = Instantiate(sharedMesh); own = true; } return sharedMesh; }
            set { sharedMesh = value; own = true; }
        }
        bool own;
    }
    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];
        internal override void OnCloned() { base.OnCloned(); points = (Vector3[])points.Clone(); }
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int numCornerVertices { get; set; }
        public int numCapVertices { get; set; }
        public LineAlignment alignment { get; set; }
        public LineTextureMode textureMode { get; set; }
        public int positionCount { get => points.Length; set { var p = new Vector3[Math.Max(0, value)]; Array.Copy(points, p, Math.Min(points.Length, p.Length)); points = p; } }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
        public void SetPositions(Vector3[] positions) { positionCount = positions.Length; Array.Copy(positions, points, positions.Length); }
        public int GetPositions(Vector3[] positions) { int n = Math.Min(positions.Length, points.Length); Array.Copy(points, positions, n); return n; }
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

    public class AnimationCurve
    {
        public Keyframe[] keys { get; set; }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        // Piecewise linear between keys (tangents are not modelled).
        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time) return Mathf.Lerp(keys[i - 1].value, keys[i].value, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, time));
            return keys[keys.Length - 1].value;
        }
    }
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
    }

    public class RuntimeAnimatorController : Object { public AnimationClip[] animationClips { get; set; } = new AnimationClip[0]; }
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
    }
    public class AnimationClip : Object { public float length { get; set; } }

    public static class Resources
    {
        // Everything loaded: every live object of the type, active or not (assets included).
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        public static Object[] FindObjectsOfTypeAll(Type type) => Object.FindObjectsByType(type, FindObjectsInactive.Include, FindObjectsSortMode.None);
        // The stand-in has no resource folders; a driver may register objects under a path.
        public static readonly System.Collections.Generic.Dictionary<string, Object> Registered = new System.Collections.Generic.Dictionary<string, Object>();
        public static T Load<T>(string path) where T : Object => Registered.TryGetValue(path, out var o) ? o as T : null;
        public static Object Load(string path) => Registered.TryGetValue(path, out var o) ? o : null;
        public static void UnloadUnusedAssets() { }
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public sealed class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault(c => c.CompareTag("MainCamera"));
        public static Camera current => main;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float aspect => Screen.width / (float)Screen.height;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var local = transform.InverseTransformPoint(p);
            float f = Screen.height * 0.5f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return local.z == 0 ? new Vector3(Screen.width / 2f, Screen.height / 2f, 0) : new Vector3(Screen.width / 2f + local.x / local.z * f, Screen.height / 2f + local.y / local.z * f, local.z);
        }
        public Ray ScreenPointToRay(Vector3 s)
        {
            float f = Screen.height * 0.5f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var dir = new Vector3((s.x - Screen.width / 2f) / f, (s.y - Screen.height / 2f) / f, 1f);
            return new Ray(transform.position, transform.TransformDirection(dir));
        }
    }
}
