// Stand-in for the Unity engine (Mesh, CombineInstance): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    namespace Rendering { }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] verts = Array.Empty<Vector3>(), norms = Array.Empty<Vector3>();
        Vector4[] tangs = Array.Empty<Vector4>();
        Vector2[] uvs = Array.Empty<Vector2>(), uv2s = Array.Empty<Vector2>();
        Color[] cols = Array.Empty<Color>();
        List<int[]> subMeshes = new List<int[]> { Array.Empty<int>() };
        internal int version;
        public Mesh() { }
        internal override void OnCloned() { subMeshes = subMeshes.Select(s => (int[])s.Clone()).ToList(); verts = (Vector3[])verts.Clone(); }
        void Changed() => version++;

        public Bounds bounds { get; set; }
        public int vertexCount => verts.Length;
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone(); Changed(); } }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone(); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = (Vector2[])(value ?? Array.Empty<Vector2>()).Clone(); }
        public Color[] colors { get => (Color[])cols.Clone(); set => cols = (Color[])(value ?? Array.Empty<Color>()).Clone(); }
        public int[] triangles
        {
            get => subMeshes.SelectMany(s => s).ToArray();
            // Setting triangles here leaves bounds untouched, unlike Unity, which recalculates the
            // bounding volume whenever a triangle array is assigned; call RecalculateBounds or
            // SetTriangles with calculateBounds true to get fresh bounds.
            set { Check(value); subMeshes = new List<int[]> { (int[])value.Clone() }; Changed(); }
        }
        public int subMeshCount
        {
            get => subMeshes.Count;
            set { while (subMeshes.Count < value) subMeshes.Add(Array.Empty<int>()); if (value >= 1 && subMeshes.Count > value) subMeshes.RemoveRange(value, subMeshes.Count - value); Changed(); }
        }
        void Check(int[] indices)
        {
            if (indices.Length % 3 != 0) throw new ArgumentException("Mesh.triangles: the number of indices must be a multiple of 3.");
            foreach (var i in indices) if (i < 0 || i >= verts.Length) throw new ArgumentException("Mesh.triangles: some indices reference out of bounds vertices.");
        }
        public void SetTriangles(int[] tris, int submesh, bool calculateBounds)
        {
            Check(tris); if (submesh >= subMeshes.Count) subMeshCount = submesh + 1;
            subMeshes[submesh] = (int[])tris.Clone(); Changed();
            if (calculateBounds) RecalculateBounds();
        }
        public void SetTriangles(List<int> tris, int submesh) => SetTriangles(tris.ToArray(), submesh, true);
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetNormals(List<Vector3> n) => normals = n.ToArray();
        public void SetColors(List<Color> c) => colors = c.ToArray();
        public void Clear() => Clear(true);
        /// <summary>
        /// keepVertexLayout is ignored in this stub: every vertex channel is emptied either way.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            verts = Array.Empty<Vector3>(); norms = Array.Empty<Vector3>(); tangs = Array.Empty<Vector4>(); uvs = Array.Empty<Vector2>(); uv2s = Array.Empty<Vector2>(); cols = Array.Empty<Color>();
            subMeshes = new List<int[]> { Array.Empty<int>() }; bounds = default; Changed();
        }
        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero); foreach (var v in verts) b.Encapsulate(v); bounds = b;
        }
        // Area-weighted smooth normals per vertex index.
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            foreach (var s in subMeshes)
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    var f = Vector3.Cross(verts[s[i + 1]] - verts[s[i]], verts[s[i + 2]] - verts[s[i]]);
                    n[s[i]] += f; n[s[i + 1]] += f; n[s[i + 2]] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }
        /// <summary>
        /// Only positions, normals, first UVs and colours are combined in this stub; Unity also
        /// merges the other vertex channels, such as tangents and the further UV sets.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var uvl = new List<Vector2>(); var c = new List<Color>(); var subs = new List<int[]>();
            foreach (var ci in combine)
            {
                if (ci.mesh == null) continue;
                var m = useMatrices ? ci.transform : Matrix4x4.identity; int offset = v.Count; var src = ci.mesh;
                v.AddRange(src.verts.Select(p => m.MultiplyPoint3x4(p)));
                n.AddRange(src.norms.Length == src.verts.Length ? src.norms.Select(x => m.MultiplyVector(x).normalized) : new Vector3[src.verts.Length]);
                uvl.AddRange(src.uvs.Length == src.verts.Length ? src.uvs : new Vector2[src.verts.Length]);
                c.AddRange(src.cols.Length == src.verts.Length ? src.cols : Enumerable.Repeat(Color.white, src.verts.Length));
                subs.Add(src.subMeshes[Math.Min(ci.subMeshIndex, src.subMeshes.Count - 1)].Select(i => i + offset).ToArray());
            }
            verts = v.ToArray(); norms = n.ToArray(); uvs = uvl.ToArray(); cols = c.ToArray();
            subMeshes = mergeSubMeshes ? new List<int[]> { subs.SelectMany(s => s).ToArray() } : subs.Count > 0 ? subs : new List<int[]> { Array.Empty<int>() };
            Changed(); RecalculateBounds();
        }
    }
}
