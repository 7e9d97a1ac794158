// Stand-in for the game's green outline splines (namespace Course.Splines): a closed spline around the cup; not the game's code.
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;

namespace Course.Splines
{
    public static class GreenContour
    {
        // An ellipse of radii (radiusX, radiusZ) around the container's origin, as a closed spline of `points` knots.
        public static SplineContainer Create(Transform parent, Vector3 center, float radiusX, float radiusZ, int points = 16)
        {
            var go = new GameObject("Green Bounds");
            go.transform.SetParent(parent, false);
            go.transform.position = center;
            var container = go.AddComponent<SplineContainer>();
            var spline = container.Spline;
            for (int i = 0; i < points; i++)
            {
                float a = i * Mathf.PI * 2f / points;
                spline.Add(new BezierKnot(new float3(Mathf.Cos(a) * radiusX, 0f, Mathf.Sin(a) * radiusZ)));
            }
            spline.Closed = true;
            return container;
        }
    }
}
