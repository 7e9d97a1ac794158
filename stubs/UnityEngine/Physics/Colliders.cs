// Stand-in for the Unity engine (Collider, SphereCollider, BoxCollider, CapsuleCollider, MeshCollider, TerrainCollider): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal static readonly List<Collider> All = new List<Collider>();
        bool enabledField = true;
        public bool enabled { get => enabledField; set => enabledField = value; }
        public bool isTrigger { get; set; }
        public bool hasModifiableContacts { get; set; }
        public PhysicsMaterial sharedMaterial { get; set; }
        public Rigidbody attachedRigidbody => go == null ? null : go.GetComponentInParent<Rigidbody>(true);
        /// <summary>
        /// This stub always computes the bounds, whereas Unity's Collider.bounds is an empty box
        /// when the collider is disabled or its object is inactive.
        /// </summary>
        public Bounds bounds => WorldBounds();
        internal bool Active => Alive(this) && enabledField && go.activeInHierarchy;
        internal PhysicsMaterial Mat => sharedMaterial ?? PhysicsMaterial.Default;

        internal bool registered;
        internal override void OnCloned() { registered = false; }
        internal override void RefreshActive() { if (!registered && !destroyed) { registered = true; All.Add(this); } }
        internal override void OnDestroying(bool wasActive) { registered = false; All.Remove(this); PhysicsWorld.Forget(this); }

        internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);
        // Sphere (world centre p, radius r) against this collider: contact point on the surface, normal pointing to the sphere, depth.
        internal virtual bool Contact(Vector3 p, float r, out Vector3 point, out Vector3 normal, out float depth) { point = p; normal = Vector3.up; depth = 0; return false; }
        // Sweep of a sphere of radius r (0 for a ray) along a unit direction; the default marches over the bounds.
        internal virtual bool Cast(Vector3 origin, Vector3 dir, float r, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            var b = WorldBounds(); b.Expand(2 * r + 0.01f);
            if (!b.IntersectRay(new Ray(origin, dir), out float enter) || enter > maxDistance) return false;
            float leave = enter + b.size.magnitude, step = Math.Max(0.005f, Math.Min(0.05f, Math.Max(r, 0.01f) * 0.5f));
            for (float t = enter; t <= Math.Min(leave, maxDistance); t += step)
                if (Contact(origin + dir * t, Math.Max(r, 0.001f), out var pt, out var n, out _))
                {
                    float lo = Math.Max(enter, t - step), hi = t;
                    for (int i = 0; i < 12; i++) { float mid = (lo + hi) / 2; if (Contact(origin + dir * mid, Math.Max(r, 0.001f), out pt, out n, out _)) hi = mid; else lo = mid; }
                    Contact(origin + dir * hi, Math.Max(r, 0.001f), out pt, out n, out _);
                    hit = new RaycastHit { hitCollider = this, point = pt, normal = n, distance = hi };
                    return true;
                }
            return false;
        }
        internal float ScaleMax { get { var s = transform.lossyScale; return Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal Vector3 WorldCenter => transform.TransformPoint(center);
        internal float WorldRadius => radius * ScaleMax;
        internal override Bounds WorldBounds() => new Bounds(WorldCenter, Vector3.one * (2 * WorldRadius));
        internal override bool Contact(Vector3 p, float r, out Vector3 point, out Vector3 normal, out float depth)
        {
            var c = WorldCenter; float R = WorldRadius; var d = p - c; float dist = d.magnitude;
            normal = dist > 1e-6f ? d / dist : Vector3.up; point = c + normal * R; depth = r + R - dist;
            return depth > 0;
        }
        internal override bool Cast(Vector3 origin, Vector3 dir, float r, float maxDistance, out RaycastHit hit)
        {
            hit = default; var c = WorldCenter; float R = WorldRadius + r;
            var m = origin - c; float b = Vector3.Dot(m, dir), cc = Vector3.Dot(m, m) - R * R;
            if (cc > 0 && b > 0) return false;
            float disc = b * b - cc; if (disc < 0) return false;
            float t = Math.Max(0, -b - (float)Math.Sqrt(disc)); if (t > maxDistance) return false;
            var at = origin + dir * t; var n = (at - c).normalized;
            hit = new RaycastHit { hitCollider = this, point = c + n * WorldRadius, normal = n, distance = t };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds WorldBounds()
        {
            var h = size * 0.5f; var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++) b.Encapsulate(transform.TransformPoint(center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z)));
            return b;
        }
        internal override bool Contact(Vector3 p, float r, out Vector3 point, out Vector3 normal, out float depth)
        {
            var h = size * 0.5f; var local = transform.InverseTransformPoint(p) - center;
            var cl = new Vector3(Mathf.Clamp(local.x, -h.x, h.x), Mathf.Clamp(local.y, -h.y, h.y), Mathf.Clamp(local.z, -h.z, h.z));
            if (cl == local)
            {
                // Inside: push out through the nearest face (measured in world units).
                var s = transform.lossyScale; int axis = 0; float best = float.MaxValue; float sign = 1;
                for (int i = 0; i < 3; i++)
                {
                    float sc = Math.Abs(s[i]); float dPos = (h[i] - local[i]) * sc, dNeg = (local[i] + h[i]) * sc;
                    if (dPos < best) { best = dPos; axis = i; sign = 1; }
                    if (dNeg < best) { best = dNeg; axis = i; sign = -1; }
                }
                var face = local; face[axis] = sign * h[axis];
                var ln = Vector3.zero; ln[axis] = sign;
                normal = transform.TransformDirection(ln).normalized; point = transform.TransformPoint(face + center); depth = r + best;
                return true;
            }
            point = transform.TransformPoint(cl + center); var d = p - point; float dist = d.magnitude;
            normal = dist > 1e-6f ? d / dist : Vector3.up; depth = r - dist;
            return depth > 0;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal void Segment(out Vector3 a, out Vector3 b, out float r)
        {
            var s = transform.lossyScale; var axis = Vector3.zero; axis[direction] = 1;
            float rs = Math.Max(Math.Abs(s[(direction + 1) % 3]), Math.Abs(s[(direction + 2) % 3]));
            r = radius * rs;
            float half = Math.Max(0, height * 0.5f * Math.Abs(s[direction]) - r);
            var c = transform.TransformPoint(center); var dir = transform.TransformDirection(axis).normalized;
            a = c - dir * half; b = c + dir * half;
        }
        internal override Bounds WorldBounds()
        {
            Segment(out var a, out var b, out var r); var bb = new Bounds(a, Vector3.one * 2 * r); bb.Encapsulate(new Bounds(b, Vector3.one * 2 * r)); return bb;
        }
        internal override bool Contact(Vector3 p, float r, out Vector3 point, out Vector3 normal, out float depth)
        {
            Segment(out var a, out var b, out var R);
            var c = PhysicsWorld.ClosestOnSegment(a, b, p); var d = p - c; float dist = d.magnitude;
            normal = dist > 1e-6f ? d / dist : Vector3.up; point = c + normal * R; depth = r + R - dist;
            return depth > 0;
        }
    }

    public class MeshCollider : Collider
    {
        Mesh mesh; Vector3[] world; int[] tris; Matrix4x4 cachedMatrix; int cachedVersion = -1; Bounds cachedBounds;
        public Mesh sharedMesh { get => mesh; set { mesh = value; cachedVersion = -1; } }
        internal override void OnCloned() { base.OnCloned(); cachedVersion = -1; world = null; }
        void Refresh()
        {
            var m = transform.localToWorldMatrix;
            if (mesh == null) { world = Array.Empty<Vector3>(); tris = Array.Empty<int>(); cachedBounds = new Bounds(transform.position, Vector3.zero); return; }
            // A new mesh version rebuilds the cache, so later edits to the assigned mesh take
            // effect in this stub. Unity bakes the mesh when sharedMesh is set and ignores later
            // edits until it is assigned again.
            if (cachedVersion == mesh.version && m == cachedMatrix && world != null) return;
            var v = mesh.vertices; world = new Vector3[v.Length];
            for (int i = 0; i < v.Length; i++) world[i] = m.MultiplyPoint3x4(v[i]);
            tris = mesh.triangles; cachedMatrix = m; cachedVersion = mesh.version;
            cachedBounds = new Bounds(world.Length > 0 ? world[0] : transform.position, Vector3.zero);
            foreach (var w in world) cachedBounds.Encapsulate(w);
        }
        internal override Bounds WorldBounds() { Refresh(); return cachedBounds; }
        internal override bool Contact(Vector3 p, float r, out Vector3 point, out Vector3 normal, out float depth)
        {
            Refresh(); point = p; normal = Vector3.up; depth = 0;
            if (tris.Length == 0 || cachedBounds.SqrDistance(p) > r * r) return false;
            float best = float.MaxValue;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = world[tris[i]], b = world[tris[i + 1]], c = world[tris[i + 2]];
                var q = PhysicsWorld.ClosestOnTriangle(p, a, b, c); float d2 = (p - q).sqrMagnitude;
                if (d2 < best)
                {
                    best = d2; point = q;
                    var d = p - q; float dist = (float)Math.Sqrt(d2);
                    normal = dist > 1e-5f ? d / dist : Vector3.Cross(b - a, c - a).normalized;
                }
            }
            depth = r - (float)Math.Sqrt(best);
            return depth > 0;
        }
        internal override bool Cast(Vector3 origin, Vector3 dir, float r, float maxDistance, out RaycastHit hit)
        {
            Refresh(); hit = default;
            var b = cachedBounds; b.Expand(2 * r + 0.01f);
            if (tris.Length == 0 || !b.IntersectRay(new Ray(origin, dir), out float enter) || enter > maxDistance) return false;
            if (r > 0 && Contact(origin, r, out var p0, out var n0, out _)) { hit = new RaycastHit { hitCollider = this, point = p0, normal = n0, distance = 0 }; return true; }
            float bestT = float.MaxValue; int bestTri = -1; Vector3 bestN = Vector3.up;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = world[tris[i]], bb = world[tris[i + 1]], c = world[tris[i + 2]];
                var n = Vector3.Cross(bb - a, c - a).normalized; if (n == Vector3.zero) continue;
                if (Vector3.Dot(n, dir) > 0) n = -n;
                var off = n * r;
                if (PhysicsWorld.RayTriangle(origin, dir, a + off, bb + off, c + off, out float t) && t <= maxDistance && t < bestT) { bestT = t; bestTri = i / 3; bestN = n; }
            }
            if (bestTri < 0) return r > 0 && base.Cast(origin, dir, r, maxDistance, out hit);
            hit = new RaycastHit { hitCollider = this, point = origin + dir * bestT - bestN * r, normal = bestN, distance = bestT, triangleIndex = bestTri };
            return true;
        }
    }

    public class TerrainCollider : Collider
    {
        public TerrainData terrainData { get; set; }
        internal override Bounds WorldBounds()
        {
            if (terrainData == null) return new Bounds(transform.position, Vector3.zero);
            // The ground is solid a little under the surface too (contacts reach 2 m below it).
            var s = terrainData.size; var b = new Bounds(transform.position + s * 0.5f, s); b.min -= Vector3.up * 2f; return b;
        }
        internal bool Surface(Vector3 p, out float height, out Vector3 normal)
        {
            height = 0; normal = Vector3.up;
            if (terrainData == null) return false;
            var o = transform.position; var s = terrainData.size;
            float u = (p.x - o.x) / s.x, v = (p.z - o.z) / s.z;
            if (u < 0 || v < 0 || u > 1 || v > 1 || terrainData.IsHoleAt(u, v)) return false;
            height = o.y + terrainData.GetInterpolatedHeight(u, v); normal = terrainData.GetInterpolatedNormal(u, v);
            return true;
        }
        internal override bool Contact(Vector3 p, float r, out Vector3 point, out Vector3 normal, out float depth)
        {
            point = p; depth = 0;
            if (!Surface(p, out float h, out normal)) return false;
            float above = (p.y - h) * normal.y;
            point = new Vector3(p.x, h, p.z); depth = r - above;
            return depth > 0 && above > -2f;
        }
        internal override bool Cast(Vector3 origin, Vector3 dir, float r, float maxDistance, out RaycastHit hit)
        {
            hit = default; if (terrainData == null) return false;
            var b = WorldBounds(); b.Expand(2 * r + 0.01f);
            if (!b.IntersectRay(new Ray(origin, dir), out float enter) || enter > maxDistance) return false;
            float cell = Math.Max(0.05f, Math.Min(terrainData.size.x, terrainData.size.z) / Math.Max(1, terrainData.heightmapResolution - 1) * 0.25f);
            float end = Math.Min(maxDistance, enter + b.size.magnitude), prev = enter;
            for (float t = enter; t <= end + cell; t += cell)
            {
                float tt = Math.Min(t, end); var p = origin + dir * tt;
                if (Surface(p, out float h, out _) && p.y - r <= h)
                {
                    float lo = prev, hi = tt;
                    for (int i = 0; i < 20; i++) { float mid = (lo + hi) / 2; var q = origin + dir * mid; if (Surface(q, out float hq, out _) && q.y - r <= hq) hi = mid; else lo = mid; }
                    var at = origin + dir * hi; Surface(at, out float hh, out var n);
                    hit = new RaycastHit { hitCollider = this, point = new Vector3(at.x, hh, at.z), normal = n, distance = hi };
                    return true;
                }
                prev = tt; if (tt >= end) break;
            }
            return false;
        }
    }
}
