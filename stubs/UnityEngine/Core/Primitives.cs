// Stand-in for the Unity engine (GameObject.CreatePrimitive): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    static class Primitives
    {
        // Primitive meshes are built once; each primitive gets a filter, a renderer and the matching collider.
        static readonly Dictionary<PrimitiveType, Mesh> meshes = new Dictionary<PrimitiveType, Mesh>();
        internal static GameObject Create(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = MeshOf(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                default: go.AddComponent<MeshCollider>().sharedMesh = MeshOf(type); break;
            }
            return go;
        }
        static Mesh MeshOf(PrimitiveType type)
        {
            if (meshes.TryGetValue(type, out var m) && m) return m;
            var v = new List<Vector3>(); var t = new List<int>();
            void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d) { int i = v.Count; v.Add(a); v.Add(b); v.Add(c); v.Add(d); t.AddRange(new[] { i, i + 1, i + 2, i, i + 2, i + 3 }); }
            switch (type)
            {
                case PrimitiveType.Plane: Quad(new Vector3(-5, 0, -5), new Vector3(-5, 0, 5), new Vector3(5, 0, 5), new Vector3(5, 0, -5)); break;
                case PrimitiveType.Quad: Quad(new Vector3(-.5f, -.5f), new Vector3(-.5f, .5f), new Vector3(.5f, .5f), new Vector3(.5f, -.5f)); break;
                case PrimitiveType.Cube:
                    for (int axis = 0; axis < 3; axis++)
                        for (int s = -1; s <= 1; s += 2)
                        {
                            Vector3 n = Vector3.zero, u = Vector3.zero, w = Vector3.zero; n[axis] = s * .5f; u[(axis + 1) % 3] = .5f; w[(axis + 2) % 3] = .5f;
                            if (s > 0) Quad(n - u - w, n - u + w, n + u + w, n + u - w); else Quad(n - u - w, n + u - w, n + u + w, n - u + w);
                        }
                    break;
                default:
                    {
                        // Sphere-like (sphere, capsule, cylinder): latitude/longitude grid, stretched to height 2 for capsule and cylinder.
                        int rings = 12, sectors = 24; float hy = type == PrimitiveType.Sphere ? .5f : 1f;
                        for (int r = 0; r <= rings; r++)
                            for (int s = 0; s <= sectors; s++)
                            {
                                float lat = Mathf.PI * r / rings - Mathf.PI / 2, lon = 2 * Mathf.PI * s / sectors;
                                v.Add(new Vector3(Mathf.Cos(lat) * Mathf.Cos(lon) * .5f, Mathf.Sin(lat) * hy, Mathf.Cos(lat) * Mathf.Sin(lon) * .5f));
                                if (r < rings && s < sectors) { int i = r * (sectors + 1) + s, n = i + sectors + 1; t.AddRange(new[] { i, n, i + 1, i + 1, n, n + 1 }); }
                            }
                        break;
                    }
            }
            m = new Mesh { name = type.ToString() }; m.SetVertices(v); m.SetTriangles(t, 0); m.RecalculateNormals(); m.RecalculateBounds();
            return meshes[type] = m;
        }
    }
}
