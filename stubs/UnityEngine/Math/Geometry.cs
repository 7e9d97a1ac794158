// Stand-in for the Unity engine (Rect, Bounds, Ray): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Rect, Bounds and Ray are plain value types. Bounds stores a centre and half-size, so min,
    /// max and size are derived on every read.
    /// </summary>
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        float mx, my, mw, mh;
        public Rect(float x, float y, float width, float height) { mx = x; my = y; mw = width; mh = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }
        public float x { get => mx; set => mx = value; }
        public float y { get => my; set => my = value; }
        public float width { get => mw; set => mw = value; }
        public float height { get => mh; set => mh = value; }
        public Vector2 position { get => new Vector2(mx, my); set { mx = value.x; my = value.y; } }
        public Vector2 size { get => new Vector2(mw, mh); set { mw = value.x; mh = value.y; } }
        public Vector2 center { get => new Vector2(mx + mw / 2f, my + mh / 2f); set { mx = value.x - mw / 2f; my = value.y - mh / 2f; } }
        public Vector2 max { get => new Vector2(xMax, yMax); set { xMax = value.x; yMax = value.y; } }
        /// <summary>
        /// With a negative width, the getters here return the smaller and larger edge. For x 10 and
        /// width -4, xMin is 6 and xMax is 10. Unity returns x and x plus width, which gives 10 and
        /// 6.
        /// </summary>
        public float xMin { get => Math.Min(mx, mx + mw); set { float old = xMax; mx = value; mw = old - mx; } }
        public float yMin { get => Math.Min(my, my + mh); set { float old = yMax; my = value; mh = old - my; } }
        public float xMax { get => Math.Max(mx, mx + mw); set => mw = value - mx; }
        public float yMax { get => Math.Max(my, my + mh); set => mh = value - my; }
        public static bool operator ==(Rect a, Rect b) => a.mx == b.mx && a.my == b.my && a.mw == b.mw && a.mh == b.mh;
        public static bool operator !=(Rect a, Rect b) => !(a == b);
        public bool Equals(Rect o) => this == o;
        public override bool Equals(object o) => o is Rect r && this == r;
        public override int GetHashCode() => mx.GetHashCode() ^ (mw.GetHashCode() << 2) ^ (my.GetHashCode() >> 2) ^ (mh.GetHashCode() >> 1);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", mx, my, mw, mh);
    }

    [Serializable]
    public struct Bounds : IEquatable<Bounds>
    {
        Vector3 c, e;
        public Bounds(Vector3 center, Vector3 size) { c = center; e = size * 0.5f; }
        public Vector3 center { get => c; set => c = value; }
        public Vector3 size { get => e * 2f; set => e = value * 0.5f; }
        public Vector3 extents { get => e; set => e = value; }
        public Vector3 min { get => c - e; set => SetMinMax(value, max); }
        public Vector3 max { get => c + e; set => SetMinMax(min, value); }
        public void SetMinMax(Vector3 min, Vector3 max) { e = (max - min) * 0.5f; c = min + e; }
        public void Encapsulate(Vector3 p) => SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p));
        public void Encapsulate(Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }
        public void Expand(float amount) => e += Vector3.one * (amount * 0.5f);
        public bool Intersects(Bounds b) => min.x <= b.max.x && max.x >= b.min.x && min.y <= b.max.y && max.y >= b.min.y && min.z <= b.max.z && max.z >= b.min.z;
        public Vector3 ClosestPoint(Vector3 p) => Vector3.Min(Vector3.Max(p, min), max);
        public float SqrDistance(Vector3 p) => (ClosestPoint(p) - p).sqrMagnitude;
        // Slab test; distance is 0 when the origin is inside.
        public bool IntersectRay(Ray ray, out float distance)
        {
            float tmin = 0f, tmax = float.PositiveInfinity; distance = 0f;
            Vector3 o = ray.origin, d = ray.direction, lo = min, hi = max;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f) { if (o[i] < lo[i] || o[i] > hi[i]) return false; continue; }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                tmin = Math.Max(tmin, t1); tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            distance = tmin; return true;
        }
        public static bool operator ==(Bounds a, Bounds b) => a.c == b.c && a.e == b.e;
        public static bool operator !=(Bounds a, Bounds b) => !(a == b);
        public bool Equals(Bounds o) => c.Equals(o.c) && e.Equals(o.e);
        public override bool Equals(object o) => o is Bounds b && Equals(b);
        public override int GetHashCode() => c.GetHashCode() ^ (e.GetHashCode() << 2);
        public override string ToString() => $"Center: {c}, Extents: {e}";
    }

    public struct Ray
    {
        Vector3 o, d;
        public Ray(Vector3 origin, Vector3 direction) { o = origin; d = direction.normalized; }
        public Vector3 origin { get => o; set => o = value; }
        public Vector3 direction { get => d; set => d = value.normalized; }
        public override string ToString() => $"Origin: {o}, Dir: {d}";
    }
}
