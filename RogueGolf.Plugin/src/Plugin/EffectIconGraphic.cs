/*
 * Builds a UI icon for an effect symbol as flat coloured triangles instead of a texture. On each
 * mesh rebuild, OnPopulateMesh clears the helper, keeps it in a field, and picks drawing steps by
 * the symbol's glyph. Those steps go through Path, Box and Circle down to Line and AddVert,
 * working in a 0–100 grid that Point maps onto the rect. The symbol's variant then changes the
 * ring size or mark, or adds dots below.
 */
namespace RogueGolf.Plugin;

using RogueGolf.Core;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Vector mesh icons for effect symbols: variants change ring size or mark, or add dots below.</summary>
public sealed class EffectIconGraphic : MaskableGraphic
{
    /// <summary>
    /// Assigning this field does not by itself mark the graphic dirty, so a new symbol shows only
    /// at the next mesh rebuild.
    /// </summary>
    public EffectSymbol Symbol;
    /// <summary>
    /// Holds the helper passed to OnPopulateMesh so the drawing helpers can add to it; it is only
    /// meaningful during that call.
    /// </summary>
    VertexHelper mesh;

    /// <summary>
    /// Maps grid units to local rect space with y growing downward. For example, a rect with xMin
    /// -50, yMax 50 and size 100×100 maps (25, 10) to (-25, 40).
    /// </summary>
    Vector2 Point(float x, float y)
    {
        var r = rectTransform.rect;
        return new(r.xMin + x * r.width / 100f, r.yMax - y * r.height / 100f);
    }

    void Line(float x, float y, float x2, float y2, float width = 5f)
    {
        var a = Point(x, y);
        var b = Point(x2, y2);
        // The perpendicular is scaled to half the stroke, so the quad is width percent of the rect
        // width thick: width 5 on a 100-wide rect gives an offset of 2.5 on each side. A
        // zero-length segment normalizes to zero and yields a flat, invisible quad.
        var n = new Vector2(a.y - b.y, b.x - a.x).normalized * rectTransform.rect.width * width / 200f;
        var i = mesh.currentVertCount;
        foreach (var v in new[] { a - n, a + n, b + n, b - n }) mesh.AddVert(v, color, Vector2.zero);
        // The two triangles share the diagonal i to i+2 and together cover the quad.
        mesh.AddTriangle(i, i + 1, i + 2);
        mesh.AddTriangle(i, i + 2, i + 3);
    }

    /// <summary>
    /// Joins each point to the next; closed outlines repeat their first point at the end, and fewer
    /// than four values draw nothing.
    /// </summary>
    void Path(params float[] xy)
    { for (var i = 0; i < xy.Length - 2; i += 2) Line(xy[i], xy[i + 1], xy[i + 2], xy[i + 3]); }

    void Circle(float x, float y, float radius, bool fill = false)
    {
        if (fill)
        {
            const int Segments = 24;
            // Index of the centre vertex, which the fan triangles below reference alongside the 24
            // rim vertices that follow it.
            var c = mesh.currentVertCount;
            mesh.AddVert(Point(x, y), color, Vector2.zero);
            for (var i = 0; i < Segments; i++)
            {
                var a = i * Mathf.PI * 2f / Segments;
                mesh.AddVert(Point(x + Mathf.Cos(a) * radius, y + Mathf.Sin(a) * radius), color, Vector2.zero);
            }
            // The modulo wraps the last triangle back to the first rim vertex, closing the disc.
            for (var i = 0; i < Segments; i++) mesh.AddTriangle(c, c + 1 + i, c + 1 + (i + 1) % Segments);
            return;
        }

        // Each outline segment is its own width-4 quad, so the joins are not mitered. Since x and
        // y scale separately, a non-square rect draws an ellipse.
        const int Count = 24;
        for (var i = 0; i < Count; i++)
        {
            var a = i * Mathf.PI * 2f / Count;
            var b = (i + 1) * Mathf.PI * 2f / Count;
            Line(x + Mathf.Cos(a) * radius, y + Mathf.Sin(a) * radius, x + Mathf.Cos(b) * radius, y + Mathf.Sin(b) * radius, 4f);
        }
    }

    void Box(float x, float y, float w, float h) => Path(x, y, x + w, y, x + w, y + h, x, y + h, x, y);

    protected override void OnPopulateMesh(VertexHelper helper)
    {
        // Clearing first stops vertices from an earlier symbol from staying in the rebuilt mesh.
        helper.Clear();
        mesh = helper;
        var variant = Symbol.Variant;
        switch (Symbol.Glyph)
        {
            case EffectGlyph.Bolt: Path(56, 13, 26, 54, 48, 54, 39, 87, 77, 41, 55, 41, 56, 13); break;
            case EffectGlyph.Weight: Circle(50, 24, 10); Path(28, 37, 72, 37, 84, 80, 16, 80, 28, 37); Line(50, 50, 50, 68); break;
            case EffectGlyph.Feather: Path(21, 81, 70, 23, 82, 18, 81, 39, 65, 65, 40, 72, 27, 83); Line(41, 62, 39, 44); Line(51, 51, 69, 48); break;
            // Ring radius comes from the variant: 1→21, 2→27, 3→15, 4→32, 5→10, and any other
            // value →36.
            case EffectGlyph.Ball: Circle(50, 48, variant == 5 ? 10 : variant == 3 ? 15 : variant == 4 ? 32 : variant == 2 ? 27 : variant == 1 ? 21 : 36); Circle(44, 42, 2, true); Circle(54, 48, 2, true); Circle(44, 54, 2, true); Line(17, 88, 83, 88, 3); break;
            case EffectGlyph.Bounce: Path(14, 66, 30, 83, 52, 33, 70, 68, 86, 30); Circle(86, 20, 7); Line(15, 90, 87, 90, 3); break;
            case EffectGlyph.Ice: Line(50, 16, 50, 78); Line(23, 31, 77, 64); Line(23, 64, 77, 31); Path(39, 20, 50, 30, 61, 20); Path(39, 75, 50, 65, 61, 75); Line(14, 88, 83, 88, 3); break;
            case EffectGlyph.Glue: Path(39, 16, 61, 16, 61, 31, 71, 43, 71, 77, 29, 77, 29, 43, 39, 31, 39, 16); Line(31, 54, 69, 54); Circle(50, 66, 4, true); Line(20, 88, 80, 88); break;
            case EffectGlyph.Gift: Box(21, 39, 58, 43); Box(17, 31, 66, 12); Line(50, 31, 50, 82); Path(50, 30, 30, 27, 26, 15, 39, 15, 50, 30, 61, 15, 74, 15, 70, 27, 50, 30); break;
            case EffectGlyph.Fist: Path(24, 53, 24, 33, 37, 33, 37, 23, 50, 23, 50, 20, 63, 20, 63, 28, 76, 28, 76, 62, 63, 80, 32, 80, 18, 61, 18, 49, 33, 49, 44, 60); Line(37, 35, 37, 48); Line(50, 29, 50, 48); Line(63, 32, 63, 49); break;
            // Variants 2 and 4 draw the zigzag mark inside the outline; every other variant draws
            // the check mark.
            case EffectGlyph.Shield: Path(50, 13, 81, 25, 76, 60, 64, 77, 50, 88, 36, 77, 24, 60, 19, 25, 50, 13); if (variant == 2 || variant == 4) Path(55, 24, 43, 46, 58, 52, 44, 75); else Path(34, 50, 46, 63, 68, 37); break;
            case EffectGlyph.Ammo: Path(21, 80, 21, 31, 31, 15, 41, 31, 41, 80, 21, 80); Line(21, 66, 41, 66); Path(57, 80, 57, 31, 67, 15, 77, 31, 77, 80, 57, 80); Line(57, 66, 77, 66); break;
            case EffectGlyph.Orbit: Circle(50, 50, 20); Path(14, 65, 21, 41, 45, 20, 73, 13, 87, 24, 79, 50, 53, 75, 26, 87, 14, 76, 14, 65); Circle(79, 27, 7, true); break;
            // Three pips are drawn by default; a variant above 1 adds the other two corners, for
            // five in total.
            case EffectGlyph.Dice: Box(20, 20, 60, 60); Circle(34, 34, 5, true); Circle(66, 66, 5, true); Circle(50, 50, 5, true); if (variant > 1) { Circle(34, 66, 5, true); Circle(66, 34, 5, true); } break;
            case EffectGlyph.Peace: Circle(50, 50, 34); Line(50, 16, 50, 84); Path(23, 72, 50, 47, 77, 72); break;
            case EffectGlyph.Crown: Path(19, 30, 34, 48, 50, 20, 66, 48, 82, 30, 73, 74, 27, 74, 19, 30); Line(28, 84, 73, 84); break;
            case EffectGlyph.Flag: Line(28, 87, 28, 16); Path(29, 18, 77, 18, 61, 35, 77, 51, 29, 51); Circle(29, 87, 8); break;
            case EffectGlyph.Clock: Circle(50, 53, 31); Line(50, 53, 50, 30); Line(50, 53, 68, 61); Line(40, 11, 60, 11); Line(50, 11, 50, 22); break;
            case EffectGlyph.Explosion: Path(50, 10, 60, 35, 82, 20, 72, 44, 94, 50, 70, 60, 83, 83, 58, 72, 50, 94, 40, 71, 17, 84, 29, 60, 7, 50, 30, 40, 18, 17, 42, 29, 50, 10); Circle(50, 51, 9); break;
            case EffectGlyph.Swap: Path(16, 34, 80, 34, 64, 19); Line(80, 34, 64, 49); Path(84, 67, 20, 67, 36, 52); Line(20, 67, 36, 82); break;
            case EffectGlyph.Car: Path(17, 67, 17, 47, 28, 45, 38, 27, 67, 27, 77, 45, 86, 47, 86, 67, 17, 67); Line(30, 45, 74, 45); Circle(32, 71, 10); Circle(72, 71, 10); break;
            case EffectGlyph.World: Circle(50, 50, 35); Path(50, 15, 36, 32, 32, 52, 39, 73, 50, 85, 62, 68, 68, 50, 61, 29, 50, 15); Line(18, 40, 83, 40); Line(18, 62, 83, 62); break;
            case EffectGlyph.Infinity: Path(50, 50, 32, 27, 18, 30, 10, 48, 19, 68, 33, 72, 50, 50, 67, 28, 82, 29, 91, 48, 82, 69, 66, 70, 50, 50); break;
            case EffectGlyph.Storm: Path(18, 49, 12, 39, 20, 27, 34, 27, 39, 16, 57, 14, 69, 28, 82, 27, 91, 39, 84, 50, 18, 49); Path(54, 51, 34, 70, 50, 70, 43, 89, 71, 62, 55, 62); break;
            // A glyph with no case of its own falls back to a plain ring.
            default: Circle(50, 50, 28); break;
        }
        // Ball shows its variant as ring size, so it gets no dots; other glyphs get variant - 1
        // dots, e.g. variant 3 draws two dots at x = 32 and 42.
        if (Symbol.Glyph != EffectGlyph.Ball && variant > 1)
            for (var i = 0; i < variant - 1; i++) Circle(32 + i * 10, 95, 2.5f, true);
    }
}
