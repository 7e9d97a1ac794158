/*
 * Builds procedural item meshes (rounded and bevelled boxes, lathed shells, sphere patches, a
 * torus and a flat pennant) by emitting polygons into a Builder. Each polygon gets its own
 * vertices, so shading is flat unless the caller passes per-corner normals. Polygons are
 * fan-triangulated from their first point, and Finish packs the collected lists into a named Mesh
 * with zeroed UVs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RogueGolf.CustomItems.Assets
{
    internal static class ItemMeshes
    {
        internal static Mesh RoundedBox(Vector3 size, float radius)
        {
            Builder builder = new Builder();
            Vector3 half = size * .5f;
            // Radius is capped at 90% of the smallest half-extent. Size (2,1,1) with radius 0.5
            // gives half (1,0.5,0.5) and radius 0.45, which leaves an inner box of
            // (0.55,0.05,0.05).
            radius = Mathf.Min(radius, Mathf.Min(half.x, Mathf.Min(half.y, half.z)) * .9f);
            Vector3 inner = half - Vector3.one * radius;
            Vector3[] axes = { Vector3.right, Vector3.up, Vector3.forward };
            for (int axis = 0; axis < 3; axis++)
            for (int side = -1; side <= 1; side += 2)
            {
                // u and v are the two axes spanning the current face, taken cyclically after the
                // face axis.
                int u = (axis + 1) % 3, v = (axis + 2) % 3;
                float[] us = RoundedCoordinates(half[u], radius), vs = RoundedCoordinates(half[v], radius);
                for (int ui = 0; ui < us.Length - 1; ui++)
                for (int vi = 0; vi < vs.Length - 1; vi++)
                {
                    Vector3[] points = new Vector3[4], normals = new Vector3[4];
                    int[] uu = {ui,ui+1,ui+1,ui}, vv = {vi,vi,vi+1,vi+1};
                    for (int i = 0; i < 4; i++)
                    {
                        // Each grid point on the flat face is clamped to the inner box and pushed
                        // out by the radius along the offset, so points near the edges wrap onto
                        // the rounded corners.
                        Vector3 outside = axes[axis]*half[axis]*side + axes[u]*us[uu[i]] + axes[v]*vs[vv[i]];
                        Vector3 core = new Vector3(Mathf.Clamp(outside.x,-inner.x,inner.x),Mathf.Clamp(outside.y,-inner.y,inner.y),Mathf.Clamp(outside.z,-inner.z,inner.z));
                        normals[i] = (outside - core).normalized;
                        points[i] = core + normals[i] * radius;
                    }
                    // Quads wound against their normals are reversed so each face's front side
                    // points outward.
                    if (Vector3.Dot(Vector3.Cross(points[1]-points[0],points[2]-points[0]),normals[0])<0){Array.Reverse(points);Array.Reverse(normals);}
                    builder.Face(points,normals);
                }
            }
            return builder.Finish("CustomItems rounded engineered casing");
        }
        private static float[] RoundedCoordinates(float half, float radius)
        {
            // Nine coordinates give eight cells, with three small cells inside the radius at each
            // end to round the corners and two wide cells meeting at the center.
            return new[] { -half, -half+radius*.25f, -half+radius*.6f, -half+radius, 0f, half-radius, half-radius*.6f, half-radius*.25f, half };
        }
        internal static Mesh Box(Vector3 size, float bevel)
        {
            Builder builder = new Builder();
            float w = size.x / 2, h = size.y / 2, l = size.z / 2;
            // Bevel is capped at half the smallest half-extent.
            bevel = Mathf.Min(bevel, Mathf.Min(w, Mathf.Min(h, l)) * .5f);
            Vector3[][] rings = new Vector3[4][];
            for (int ring = 0; ring < 4; ring++)
            {
                float inset = ring == 0 || ring == 3 ? bevel : 0f;
                // The rings run from the back cap, inset by the bevel, through full-size rings one
                // bevel in from each end, to the front cap, inset again. Each ring is an octagon
                // with its corners cut by 0.6 of the bevel.
                float x = w - inset, y = h - inset, z = ring == 2 ? l - bevel : ring == 1 ? -l + bevel : ring == 0 ? -l : l;
                float cut = bevel * .6f;
                rings[ring] = new[] { new Vector3(-x+cut,-y,z), new Vector3(x-cut,-y,z), new Vector3(x,-y+cut,z), new Vector3(x,y-cut,z), new Vector3(x-cut,y,z), new Vector3(-x+cut,y,z), new Vector3(-x,y-cut,z), new Vector3(-x,-y+cut,z) };
            }
            // The rear cap is reversed so it faces the opposite way from the front cap.
            Vector3[] rear = (Vector3[])rings[0].Clone(); Array.Reverse(rear);
            builder.Face(rear); builder.Face(rings[3]);
            // Three bands of eight quads join consecutive rings, and the modulo closes each band.
            for (int ring = 0; ring < 3; ring++)
            for (int point = 0; point < 8; point++)
            {
                int next = (point + 1) % 8;
                builder.Face(rings[ring][point], rings[ring][next], rings[ring + 1][next], rings[ring + 1][point]);
            }
            return builder.Finish("CustomItems bevel casing");
        }
        /// <summary>
        /// Profile points are (radius, height) pairs, revolved around the Y axis in equal slices.
        /// </summary>
        internal static Mesh Lathe(Vector2[] profile, int sides = 32)
        {
            Builder builder = new Builder();
            for (int segment = 0; segment < profile.Length - 1; segment++)
            for (int side = 0; side < sides; side++)
            {
                float start = side * Mathf.PI * 2 / sides, end = (side + 1) * Mathf.PI * 2 / sides;
                // Each end uses this segment's normal unless the neighboring segment bends gently,
                // in which case the shared average smooths the seam.
                Vector2 startNormal = ProfileNormal(profile, segment, segment);
                Vector2 endNormal = ProfileNormal(profile, segment + 1, segment);
                builder.Face(
                    new[]{new Vector3(Mathf.Cos(start)*profile[segment].x,profile[segment].y,Mathf.Sin(start)*profile[segment].x),new Vector3(Mathf.Cos(start)*profile[segment+1].x,profile[segment+1].y,Mathf.Sin(start)*profile[segment+1].x),new Vector3(Mathf.Cos(end)*profile[segment+1].x,profile[segment+1].y,Mathf.Sin(end)*profile[segment+1].x),new Vector3(Mathf.Cos(end)*profile[segment].x,profile[segment].y,Mathf.Sin(end)*profile[segment].x)},
                    new[]{RadialNormal(startNormal,start),RadialNormal(endNormal,start),RadialNormal(endNormal,end),RadialNormal(startNormal,end)});
            }
            return builder.Finish("CustomItems smooth radial shell");
        }
        private static Vector2 ProfileNormal(Vector2[] profile, int at, int segment)
        {
            Vector2 delta = profile[segment+1]-profile[segment];
            // The 2D normal (dy, -dx) points to the right of the profile's direction of travel.
            Vector2 segmentNormal = new Vector2(delta.y,-delta.x).normalized;
            if (at==0 || at==profile.Length-1) return segmentNormal;
            Vector2 incoming=profile[at]-profile[at-1], outgoing=profile[at+1]-profile[at];
            Vector2 before=new Vector2(incoming.y,-incoming.x).normalized, after=new Vector2(outgoing.y,-outgoing.x).normalized;
            // Adjacent segments are smoothed when their normals lie within about 57 degrees of
            // each other (dot above 0.55); sharper bends keep the segment's own normal, so the
            // crease stays hard.
            return Vector2.Dot(before,after)>.55f ? (before+after).normalized : segmentNormal;
        }
        /// <summary>
        /// Rotates the profile normal about Y to the given angle, the same way the profile points
        /// are revolved.
        /// </summary>
        private static Vector3 RadialNormal(Vector2 n, float angle) { return new Vector3(Mathf.Cos(angle)*n.x,n.y,Mathf.Sin(angle)*n.x); }
        internal static Mesh Sphere(float radius, int sides = 48, int bands = 24)
        { return SpherePatch(radius, -90, 90, 0, 360, sides, bands); }
        /// <summary>
        /// Angles are in degrees, and elevation from -90 to 90 spans pole to pole. The unit
        /// direction serves as the normal and, scaled by the radius, as the position.
        /// </summary>
        internal static Mesh SpherePatch(float radius, float bottom, float top, float start = 0, float end = 360, int sides = 48, int bands = 16)
        {
            Builder builder = new Builder();
            for (int side = 0; side < sides; side++) for (int band = 0; band < bands; band++)
            {
                int[] s = {side,side,side+1,side+1}, b = {band,band+1,band+1,band};
                Vector3[] points = new Vector3[4], normals = new Vector3[4];
                for(int i=0;i<4;i++)
                {
                    float azimuth = Mathf.Lerp(start,end,(float)s[i]/sides)*Mathf.Deg2Rad;
                    float elevation = Mathf.Lerp(bottom,top,(float)b[i]/bands)*Mathf.Deg2Rad;
                    normals[i]=new Vector3(Mathf.Cos(azimuth)*Mathf.Cos(elevation),Mathf.Sin(elevation),Mathf.Sin(azimuth)*Mathf.Cos(elevation));
                    points[i]=normals[i]*radius;
                }
                builder.Face(points,normals);
            }
            return builder.Finish("CustomItems smooth spherical surface");
        }
        internal static Mesh Torus(float radius, float thickness, int sides=64, int section=12)
        {
            Builder builder = new Builder();
            for (int side=0; side<sides; side++) for(int round=0; round<section; round++)
            {
                Vector3[] points=new Vector3[4], normals=new Vector3[4];
                int[] s={side,side,side+1,side+1}, r={round,round+1,round+1,round};
                for(int i=0;i<4;i++)
                {
                    float a=s[i]*Mathf.PI*2/sides, b=r[i]*Mathf.PI*2/section;
                    // distance is how far the tube point lies from the Y axis, and b sweeps around
                    // the tube's cross-section of radius thickness.
                    float distance=radius+Mathf.Cos(b)*thickness;
                    points[i]=new Vector3(Mathf.Cos(a)*distance,Mathf.Sin(b)*thickness,Mathf.Sin(a)*distance);
                    normals[i]=new Vector3(Mathf.Cos(a)*Mathf.Cos(b),Mathf.Sin(b),Mathf.Sin(a)*Mathf.Cos(b));
                }
                builder.Face(points,normals);
            }
            return builder.Finish("CustomItems machined ring");
        }
        internal static Mesh Pennant(float width, float height)
        {
            Builder builder=new Builder();
            Vector3 top=new Vector3(0,height/2,0), tip=new Vector3(width,0,0), bottom=new Vector3(0,-height/2,0);
            // The same triangle is emitted with both windings so the flag shows from either side.
            builder.Face(top,tip,bottom); builder.Face(bottom,tip,top);
            return builder.Finish("CustomItems miniature pin flag");
        }
        private sealed class Builder
        {
            private readonly List<Vector3> vertices = new List<Vector3>();
            private readonly List<int> triangles = new List<int>();
            private readonly List<Vector3> normals = new List<Vector3>();

            /// <summary>
            /// Faces built this way get one flat normal computed from their corners.
            /// </summary>
            internal void Face(params Vector3[] points) { Face(points, null); }
            internal void Face(Vector3[] points, Vector3[] smoothNormals)
            {
                int first = vertices.Count;
                vertices.AddRange(points);
                Vector3 facet = Vector3.zero;
                // Walks the fan triangles until one has non-zero area, so leading collinear or
                // repeated points don't zero the normal; if none has area, the normal stays zero.
                for (int index = 1; index < points.Length - 1 && facet.sqrMagnitude < 1e-12f; index++)
                    {
                        Vector3 cross = Vector3.Cross(points[index]-points[0],points[index+1]-points[0]);
                        float length = cross.magnitude;
                        facet = length>1e-12f ? cross/length : Vector3.zero;
                    }
                for(int index=0;index<points.Length;index++) normals.Add(smoothNormals==null ? facet : smoothNormals[index]);
                // n points give n-2 triangles that all share the first point, which suits convex
                // polygons.
                for (int tri = 1; tri < points.Length - 1; tri++)
                { triangles.Add(first); triangles.Add(first + tri); triangles.Add(first + tri + 1); }
            }
            internal Mesh Finish(string name)
            {
                Mesh mesh = new Mesh { name = name };
                mesh.SetVertices(vertices); mesh.SetTriangles(triangles, 0); mesh.SetNormals(normals); mesh.RecalculateBounds();
                // UVs are all zero and sized to the vertex count.
                mesh.uv = new Vector2[vertices.Count];
                return mesh;
            }
        }
    }
}
