// Stand-in for the Unity engine (Color, Color32): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public static Color red => new Color(1, 0, 0, 1);
        public static Color green => new Color(0, 1, 0, 1);
        public static Color blue => new Color(0, 0, 1, 1);
        public static Color white => new Color(1, 1, 1, 1);
        public static Color black => new Color(0, 0, 0, 1);
        public static Color yellow => new Color(1, 0.921568632f, 0.0156862754f, 1);
        public static Color cyan => new Color(0, 1, 1, 1);
        public static Color magenta => new Color(1, 0, 1, 1);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1);
        public static Color grey => gray;
        public static Color clear => new Color(0, 0, 0, 0);
        public float this[int i]
        {
            get => i == 0 ? r : i == 1 ? g : i == 2 ? b : i == 3 ? a : throw new IndexOutOfRangeException();
            set { if (i == 0) r = value; else if (i == 1) g = value; else if (i == 2) b = value; else if (i == 3) a = value; else throw new IndexOutOfRangeException(); }
        }
        public float grayscale => 0.299f * r + 0.587f * g + 0.114f * b;
        public float maxColorComponent => Math.Max(r, Math.Max(g, b));
        public Color linear => new Color(Mathf.GammaToLinearSpace(r), Mathf.GammaToLinearSpace(g), Mathf.GammaToLinearSpace(b), a);
        public Color gamma => new Color(Mathf.LinearToGammaSpace(r), Mathf.LinearToGammaSpace(g), Mathf.LinearToGammaSpace(b), a);
        public static Color Lerp(Color a, Color b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
        public static Color LerpUnclamped(Color a, Color b, float t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        public static Color HSVToRGB(float H, float S, float V) => HSVToRGB(H, S, V, true);
        public static Color HSVToRGB(float H, float S, float V, bool hdr)
        {
            if (S == 0f) return new Color(V, V, V, 1);
            float h = (H - (float)Math.Floor(H)) * 6f; int i = (int)Math.Floor(h); float f = h - i;
            float p = V * (1 - S), q = V * (1 - S * f), t = V * (1 - S * (1 - f));
            Color c;
            switch (i % 6)
            {
                case 0: c = new Color(V, t, p); break;
                case 1: c = new Color(q, V, p); break;
                case 2: c = new Color(p, V, t); break;
                case 3: c = new Color(p, q, V); break;
                case 4: c = new Color(t, p, V); break;
                default: c = new Color(V, p, q); break;
            }
            if (!hdr) { c.r = Mathf.Clamp01(c.r); c.g = Mathf.Clamp01(c.g); c.b = Mathf.Clamp01(c.b); }
            return c;
        }
        public static void RGBToHSV(Color c, out float H, out float S, out float V)
        {
            float max = Math.Max(c.r, Math.Max(c.g, c.b)), min = Math.Min(c.r, Math.Min(c.g, c.b)), d = max - min;
            V = max; S = max > 0 ? d / max : 0;
            if (d == 0) { H = 0; return; }
            float h = max == c.r ? (c.g - c.b) / d + (c.g < c.b ? 6 : 0) : max == c.g ? (c.b - c.r) / d + 2 : (c.r - c.g) / d + 4;
            H = h / 6f;
        }
        public static Color operator +(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
        public static Color operator -(Color a, Color b) => new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a);
        public static Color operator *(Color a, Color b) => new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
        public static Color operator *(Color a, float f) => new Color(a.r * f, a.g * f, a.b * f, a.a * f);
        public static Color operator *(float f, Color a) => a * f;
        public static Color operator /(Color a, float f) => new Color(a.r / f, a.g / f, a.b / f, a.a / f);
        public static bool operator ==(Color a, Color b) => ((Vector4)a - (Vector4)b).sqrMagnitude < 9.99999944E-11f;
        public static bool operator !=(Color a, Color b) => !(a == b);
        public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);
        public static implicit operator Color(Vector4 v) => new Color(v.x, v.y, v.z, v.w);
        public bool Equals(Color o) => r == o.r && g == o.g && b == o.b && a == o.a;
        public override bool Equals(object o) => o is Color c && Equals(c);
        public override int GetHashCode() => ((Vector4)this).GetHashCode();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    [Serializable]
    public struct Color32 : IEquatable<Color32>
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        static byte B(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);
        public static implicit operator Color32(Color c) => new Color32(B(c.r), B(c.g), B(c.b), B(c.a));
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public static Color32 Lerp(Color32 a, Color32 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color32((byte)(a.r + (b.r - a.r) * t), (byte)(a.g + (b.g - a.g) * t), (byte)(a.b + (b.b - a.b) * t), (byte)(a.a + (b.a - a.a) * t));
        }
        public bool Equals(Color32 o) => r == o.r && g == o.g && b == o.b && a == o.a;
        public override bool Equals(object o) => o is Color32 c && Equals(c);
        public override int GetHashCode() => r | g << 8 | b << 16 | a << 24;
        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }
}
