/*
 * Draws flat vector icons straight into a UI graphic's mesh instead of using sprites.
 * OnPopulateMesh stores the VertexHelper in a field and then calls the shape helpers: Point, Poly,
 * Box and Disc. Those helpers all write through that field, so they only work during a populate
 * pass. Glyph shapes use a 0–100 grid measured from the rect's top-left corner, so each icon
 * scales with its RectTransform. Stripes works in pixel units instead and clips its bands to the
 * panel itself. Each vertex colour is the shape's tint multiplied by the graphic's own color.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RogueGolf.Plugin;
internal enum SetupGlyph { Flag, Skips, Crown, Golf, Info, Question, Spark, Left, Right, Minus, Plus, Burst, Clock, Gear, Stripes }

internal sealed class SetupArtwork : MaskableGraphic
{
    internal SetupGlyph Glyph;
    internal Color Accent = new Color32(101, 166, 66, 255);
    Color ink = new Color32(48, 58, 37, 255);
    VertexHelper mesh;

    /// <summary>
    /// Maps grid coordinates into the rect, with y counting downward from the top. For example,
    /// (0,0) lands on the top-left corner and (50,50) on the centre.
    /// </summary>
    Vector2 Point(float x, float y) { Rect r = rectTransform.rect; return new Vector2(r.xMin + x * r.width / 100f, r.yMax - y * r.height / 100f); }
    /// <summary>
    /// Adds one vertex per (x,y) pair and fans triangles out from the first vertex, so shapes must
    /// be convex. Four points give the triangles (0,1,2) and (0,2,3); fewer than three points add
    /// vertices but no triangles.
    /// </summary>
    void Poly(Color tint, params float[] xy)
    {
        int start = mesh.currentVertCount;
        for (int i = 0; i < xy.Length; i += 2) mesh.AddVert(Point(xy[i], xy[i + 1]), tint * color, Vector2.zero);
        for (int i = 1; i < xy.Length / 2 - 1; i++) mesh.AddTriangle(start, start + i, start + i + 1);
    }
    void Box(Color tint, float x, float y, float w, float h) => Poly(tint, x, y, x + w, y, x + w, y + h, x, y + h);
    void Disc(Color tint, float x, float y, float radius)
    {
        var p = new float[64];
        // Thirty-two steps of π/16 cover the full circle, giving a 32-sided polygon. The radius is
        // in grid units, so on a non-square rect the disc stretches into an ellipse.
        for (int i = 0; i < 32; i++) { float a = i * Mathf.PI / 16f; p[i * 2] = x + (float)Math.Cos(a) * radius; p[i * 2 + 1] = y + (float)Math.Sin(a) * radius; }
        Poly(tint, p);
    }
    protected override void OnPopulateMesh(VertexHelper helper)
    {
        // Clearing first discards the previous mesh. The field must be set before any helper runs,
        // because every helper writes through it.
        helper.Clear(); mesh = helper;
        var green = new Color32(101, 166, 66, 255); var sky = new Color32(51, 157, 204, 255); var purple = new Color32(136, 77, 198, 255); var gold = new Color32(252, 204, 68, 255);
        // Shapes within a case are added in order, so later ones layer over earlier ones; for
        // example, Clock's hands are drawn on top of its face discs.
        switch (Glyph)
        {
            case SetupGlyph.Minus: Box(ink, 28, 43, 44, 14); break;
            case SetupGlyph.Plus: Box(ink, 28, 43, 44, 14); Box(ink, 43, 28, 14, 44); break;
            case SetupGlyph.Left: Poly(ink, 65, 22, 35, 50, 65, 78); break;
            case SetupGlyph.Right: Poly(ink, 35, 22, 65, 50, 35, 78); break;
            case SetupGlyph.Flag:
                Disc(new Color32(75, 136, 50, 255), 34, 88, 15); Box(new Color32(112, 105, 76, 255), 31, 17, 7, 69);
                Poly(Accent, 38, 16, 84, 29, 38, 49); Poly(Color.Lerp(Accent, Color.white, .3f), 38, 16, 84, 29, 63, 29); break;
            case SetupGlyph.Skips:
            { var a = new Color32(34, 107, 148, 255); Poly(a, 15, 14, 51, 51, 15, 88); Poly(sky, 9, 9, 45, 46, 9, 83); Poly(a, 53, 14, 89, 51, 53, 88); Poly(new Color32(71, 183, 220, 255), 47, 9, 83, 46, 47, 83); break; }
            case SetupGlyph.Crown:
            { var crown = new Color32(88, 48, 140, 255); Poly(crown, 24, 64, 77, 64, 77, 80, 24, 80); Poly(purple, 9, 30, 22, 72, 40, 72); Poly(purple, 28, 64, 46, 13, 66, 64); Poly(purple, 86, 26, 75, 72, 60, 72); Box(purple, 22, 60, 53, 12); Box(new Color32(166, 109, 219, 255), 24, 64, 49, 8); break; }
            case SetupGlyph.Info: Disc(new Color32(108, 120, 91, 255), 50, 50, 43); Disc(Color.white, 50, 28, 5); Box(Color.white, 45, 41, 10, 34); break;
            case SetupGlyph.Question: Disc(new Color32(108, 120, 91, 255), 50, 50, 43); break;
            case SetupGlyph.Spark: Poly(gold, 50, 2, 98, 50, 50, 98, 2, 50); break;
            case SetupGlyph.Burst: Poly(gold, 43, 13, 51, 3, 65, 7, 58, 25); Poly(gold, 67, 40, 86, 28, 93, 43, 70, 52); Poly(gold, 67, 66, 91, 71, 85, 89, 65, 80); break;
            case SetupGlyph.Clock: Disc(new Color32(161, 137, 60, 255), 50, 55, 39); Disc(gold, 50, 52, 35); Disc(new Color32(255, 248, 206, 255), 50, 52, 28); Box(ink, 47, 29, 6, 25); Box(ink, 48, 50, 22, 6); Box(ink, 43, 6, 14, 9); break;
            // Eight teeth sit every 45° on a circle of radius 31 around the centre. The body disc
            // covers their inner halves, and a light hub disc is drawn last.
            case SetupGlyph.Gear: for (int i = 0; i < 8; i++) { float a = i * Mathf.PI / 4f; Disc(ink, 50 + (float)Math.Cos(a) * 31, 50 + (float)Math.Sin(a) * 31, 12); } Disc(ink, 50, 50, 32); Disc(new Color32(229, 235, 197, 255), 50, 50, 13); break;
            case SetupGlyph.Golf:
                // The 4×4 dimple grid skips its four corners, leaving 12 dots spaced 12 units
                // apart from (42,27).
                Box(green, 9, 85, 83, 6); Poly(green, 25, 78, 32, 66, 39, 85, 13, 85, 17, 63); Poly(green, 77, 79, 88, 67, 85, 85, 62, 85, 73, 65); Disc(green, 60, 46, 34); Disc(new Color32(252, 251, 224, 255), 60, 45, 29); for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) { if ((i == 0 || i == 3) && (j == 0 || j == 3)) continue; Disc(new Color32(148, 162, 119, 255), 42 + i * 12, 27 + j * 12, 3); } Poly(green, 8, 26, 22, 17, 32, 32, 13, 35); Poly(green, 1, 51, 21, 41, 28, 58, 6, 64); break;
            case SetupGlyph.Stripes:
            {
                // Repeating diagonal stripes clipped against the panel.
                Rect r = rectTransform.rect; float w = r.width, h = r.height;
                // Each band is a 4-pixel-wide parallelogram slanting at 45°: it spans x = d..d+4
                // at the top and x = d+h..d+h+4 at the bottom. Starting d at −h includes bands
                // that begin left of the panel but reach into it lower down. Bands repeat every 12
                // pixels.
                for (float d = -h; d < w; d += 12f)
                {
                    // Clip the stripe band (d..d+4) to the panel rectangle using Sutherland-Hodgman.
                    var poly = new List<Vector2> { new Vector2(d, 0), new Vector2(d + 4, 0), new Vector2(d + 4 + h, h), new Vector2(d + h, h) };
                    for (int edge = 0; edge < 4; edge++)
                    {
                        // Each pass clips the polygon against one edge: 0 is left (x ≥ 0), 1 is
                        // right (x ≤ w), 2 is top (y ≥ 0) and 3 is bottom (y ≤ h). An emptied
                        // polygon stops the passes early.
                        var input = poly; poly = new List<Vector2>();
                        if (input.Count == 0) break;
                        Vector2 prev = input[input.Count - 1];
                        foreach (Vector2 cur in input)
                        {
                            bool inside(Vector2 p) => edge == 0 ? p.x >= 0 : edge == 1 ? p.x <= w : edge == 2 ? p.y >= 0 : p.y <= h;
                            // cross is only called when one endpoint is inside and the other
                            // outside, so the coordinate difference it divides by is never zero on
                            // that axis.
                            Vector2 cross(Vector2 a, Vector2 b) { float t = edge < 2 ? ((edge == 0 ? 0 : w) - a.x) / (b.x - a.x) : ((edge == 2 ? 0 : h) - a.y) / (b.y - a.y); return a + (b - a) * t; }
                            // A segment entering the region adds the crossing point and then cur;
                            // a segment leaving adds only the crossing; a segment fully outside
                            // adds nothing.
                            if (inside(cur)) { if (!inside(prev)) poly.Add(cross(prev, cur)); poly.Add(cur); } else if (inside(prev)) poly.Add(cross(prev, cur));
                            prev = cur;
                        }
                    }
                    // Bands clipped to nothing, or to fewer than three points, are skipped.
                    if (poly.Count < 3) continue;
                    // Converts back to rect space by flipping y, the pixel-unit counterpart of
                    // Point.
                    int start = mesh.currentVertCount; foreach (Vector2 p in poly) mesh.AddVert(new Vector2(r.xMin + p.x, r.yMax - p.y), new Color32(229, 216, 173, 255) * color, Vector2.zero);
                    for (int i = 1; i < poly.Count - 1; i++) mesh.AddTriangle(start, start + i, start + i + 1);
                }
                break;
            }
        }
    }
}
