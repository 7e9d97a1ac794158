// Stand-in for TextMesh Pro (TMPro): text components that hold their text and settings; nothing is laid out or rendered.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }
    public enum FontWeight { Thin = 100, ExtraLight = 200, Light = 300, Regular = 400, Medium = 500, SemiBold = 600, Bold = 700, Heavy = 800, Black = 900 }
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
    public enum HorizontalAlignmentOptions { Left = 1, Center = 2, Right = 4, Justified = 8, Flush = 16, Geometry = 32 }
    public enum VerticalAlignmentOptions { Top = 256, Middle = 512, Bottom = 1024, Baseline = 2048, Geometry = 4096, Capline = 8192 }

    public abstract class TMP_Asset : ScriptableObject { public int hashCode { get; set; } public Material material { get; set; } }
    public class TMP_FontAsset : TMP_Asset
    {
        public List<TMP_FontAsset> fallbackFontAssetTable { get; set; } = new List<TMP_FontAsset>();
        public static TMP_FontAsset CreateFontAsset(Font font) => CreateInstance<TMP_FontAsset>().Named(font?.name ?? "Font");
        internal TMP_FontAsset Named(string n) { name = n; return this; }
        public bool HasCharacter(char c) => true;
    }
    public class TMP_SpriteAsset : TMP_Asset { }
    public class TMP_Settings : ScriptableObject
    {
        static TMP_FontAsset fallback;
        // The stand-in ships one default font asset, as a fresh project does.
        public static TMP_FontAsset defaultFontAsset => fallback != null ? fallback : fallback = ScriptableObject.CreateInstance<TMP_FontAsset>().Named("LiberationSans SDF");
        public static float defaultFontSize => 36f;
        public static bool enableWordWrapping => true;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        string textField = "";
        float size = 36f;
        public virtual string text { get => textField; set { value ??= ""; if (textField == value) return; textField = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public void SetText(string sourceText) => text = sourceText;
        public void SetText(string sourceText, float arg0) => text = sourceText.Replace("{0}", arg0.ToString());
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public Material fontMaterial { get => fontSharedMaterial; set => fontSharedMaterial = value; }
        public float fontSize { get => size; set { size = value; SetVerticesDirty(); } }
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; }
        public FontWeight fontWeight { get; set; } = FontWeight.Regular;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public HorizontalAlignmentOptions horizontalAlignment { get => (HorizontalAlignmentOptions)((int)alignment & 0xFF); set => alignment = (TextAlignmentOptions)(((int)alignment & 0xFF00) | (int)value); }
        public VerticalAlignmentOptions verticalAlignment { get => (VerticalAlignmentOptions)((int)alignment & 0xFF00); set => alignment = (TextAlignmentOptions)(((int)alignment & 0xFF) | (int)value); }
        public TextOverflowModes overflowMode { get; set; }
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public bool enableWordWrapping { get => textWrappingMode != TextWrappingModes.NoWrap; set => textWrappingMode = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap; }
        public bool richText { get; set; } = true;
        public bool parseCtrlCharacters { get; set; } = true;
        public bool isRightToLeftText { get; set; }
        public float lineSpacing { get; set; }
        public float characterSpacing { get; set; }
        public float wordSpacing { get; set; }
        public float paragraphSpacing { get; set; }
        public Vector4 margin { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;
        public int maxVisibleLines { get; set; } = 99999;
        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
        public float outlineWidth { get; set; }
        public bool isTextObjectScaleStatic { get; set; }
        public bool extraPadding { get; set; }
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) => SetVerticesDirty();

        // No glyph metrics in the stand-in: sizes are estimated from an average glyph width of half the font size and a line height of 1.2 font sizes, wrapping on words.
        public Vector2 GetPreferredValues() => GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity);
        public Vector2 GetPreferredValues(string text) => GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity);
        public Vector2 GetPreferredValues(float width, float height) => GetPreferredValues(text, width, height);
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
        public float preferredWidth => GetPreferredValues().x;
        public float preferredHeight => GetPreferredValues(text, rectTransform != null ? rectTransform.rect.width : float.PositiveInfinity, float.PositiveInfinity).y;
        public Vector2 renderedSize => GetPreferredValues(text, rectTransform != null ? rectTransform.rect.width : float.PositiveInfinity, float.PositiveInfinity);
        public float renderedWidth => renderedSize.x;
        public float renderedHeight => renderedSize.y;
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
    public class TextMeshPro : TMP_Text { }
    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        public string text { get; set; } = "";
        public TMP_Text textComponent { get; set; }
        public bool isFocused { get; set; }
    }
}

namespace UnityEngine
{
    public sealed class Font : Object { public Font() { } public Font(string name) { this.name = name; } }
}
