// Stand-in for Unity Splines (UnityEngine.Splines): knots joined by straight segments; evaluation is linear along the knot list.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    [Serializable]
    public struct BezierKnot
    {
        public float3 Position;
        public float3 TangentIn, TangentOut;
        public quaternion Rotation;
        public BezierKnot(float3 position) { Position = position; TangentIn = TangentOut = default; Rotation = quaternion.identity; }
        public BezierKnot(float3 position, float3 tangentIn, float3 tangentOut, quaternion rotation) { Position = position; TangentIn = tangentIn; TangentOut = tangentOut; Rotation = rotation; }
    }

    [Serializable]
    public class Spline : IEnumerable<BezierKnot>
    {
        readonly List<BezierKnot> knots = new List<BezierKnot>();
        public Spline() { }
        public bool Closed { get; set; }
        public void Add(BezierKnot knot) => knots.Add(knot);
        public void Add(float3 position) => knots.Add(new BezierKnot(position));
        // t in 0..1 is spread evenly over the segments (including the closing one when Closed).
        internal float3 Evaluate(float t)
        {
            if (knots.Count == 0) return default;
            if (knots.Count == 1) return knots[0].Position;
            int segments = Closed ? knots.Count : knots.Count - 1;
            // In this stub each segment gets an equal share of t whatever its length, while Unity
            // Splines maps t by curve length. For knots at x 0, 1 and 10, t = 0.5 gives x 1 here
            // instead of x 5.
            float f = (Closed ? t - (float)Math.Floor(t) : Mathf.Clamp01(t)) * segments;
            int i = Math.Min((int)f, segments - 1);
            return Vector3.Lerp(knots[i].Position, knots[(i + 1) % knots.Count].Position, f - i);
        }
        public IEnumerator<BezierKnot> GetEnumerator() => knots.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SplineContainer : MonoBehaviour
    {
        readonly List<Spline> splines = new List<Spline> { new Spline() };
        internal override void OnCloned() { }
        public IReadOnlyList<Spline> Splines { get => splines; set { splines.Clear(); splines.AddRange(value); } }
        public Spline Spline { get => splines.FirstOrDefault(); set { if (splines.Count == 0) splines.Add(value); else splines[0] = value; } }
    }

    public static class SplineUtility
    {
        // Local-space position on the spline.
        public static float3 EvaluatePosition(Spline spline, float t) => spline.Evaluate(t);
    }
}
