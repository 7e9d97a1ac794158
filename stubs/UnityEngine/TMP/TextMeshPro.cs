// Stand-in for TextMesh Pro (TMPro): text components that hold their text and settings; nothing is laid out or rendered.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }
    public enum TextWrappingModes { NoWrap, Normal, PreserveWhitespace, PreserveWhitespaceNoWrap }
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, TopFlush = 272, TopGeoAligned = 288,
        Left = 513, Center = 514, Right = 516, Justified = 520, Flush = 528, CenterGeoAligned = 544,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196, Converted = 65535
    }

    public abstract class TMP_Asset : ScriptableObject { }
    public class TMP_FontAsset : TMP_Asset
    {
        internal TMP_FontAsset Named(string n) { name = n; return this; }
    }
    public class TMP_Settings : ScriptableObject
    {
        static TMP_FontAsset fallback;
        // The stand-in ships one default font asset, as a fresh project does.
        public static TMP_FontAsset defaultFontAsset => fallback != null ? fallback : fallback = ScriptableObject.CreateInstance<TMP_FontAsset>().Named("LiberationSans SDF");
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        string textField = "";
        float size = 36f;
        public virtual string text { get => textField; set { value ??= ""; if (textField == value) return; textField = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get => size; set { size = value; SetVerticesDirty(); } }
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        /// <summary>
        /// fontStyle, alignment, overflowMode, richText and the auto-sizing settings are only
        /// stored in this stub, and rich-text tags are measured as ordinary characters; TextMesh
        /// Pro applies all of these when it lays out the text.
        /// </summary>
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextOverflowModes overflowMode { get; set; }
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public bool enableWordWrapping { get => textWrappingMode != TextWrappingModes.NoWrap; set => textWrappingMode = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap; }
        public bool richText { get; set; } = true;
        public float lineSpacing { get; set; }
        public float characterSpacing { get; set; }
        public Vector4 margin { get; set; }
        // No glyph metrics in the stand-in: sizes are estimated from an average glyph width of half the font size and a line height of 1.2 font sizes, wrapping on words.
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            float glyph = size * 0.5f + characterSpacing * size / 100f, lineHeight = size * 1.2f + lineSpacing * size / 100f;
            float widest = 0; int lines = 0;
            foreach (var paragraph in (text ?? "").Split('\n'))
            {
                float line = 0; lines++;
                foreach (var word in paragraph.Split(' '))
                {
                    float w = word.Length * glyph, add = line > 0 ? glyph + w : w;
                    if (enableWordWrapping && line > 0 && line + add > width) { widest = Math.Max(widest, line); line = w; lines++; }
                    else line += add;
                }
                widest = Math.Max(widest, line);
            }
            return new Vector2(widest + margin.x + margin.z, lines * lineHeight + margin.y + margin.w);
        }
        // One quad per visible (non-space) character stands in for the glyph mesh.
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear(); var r = GetPixelAdjustedRect(); float glyph = size * 0.5f; int n = 0; Color32 c = color;
            foreach (var ch in text)
            {
                if (char.IsWhiteSpace(ch)) continue;
                float x = r.xMin + (n % Math.Max(1, (int)(r.width / Math.Max(glyph, 1e-3f)))) * glyph; int i = vh.currentVertCount;
                vh.AddVert(new Vector3(x, r.yMax - size), c, Vector4.zero); vh.AddVert(new Vector3(x, r.yMax), c, Vector4.zero);
                vh.AddVert(new Vector3(x + glyph, r.yMax), c, Vector4.zero); vh.AddVert(new Vector3(x + glyph, r.yMax - size), c, Vector4.zero);
                vh.AddTriangle(i, i + 1, i + 2); vh.AddTriangle(i + 2, i + 3, i); n++;
            }
        }
    }
    public class TextMeshProUGUI : TMP_Text { }
}

namespace UnityEngine
{
}
