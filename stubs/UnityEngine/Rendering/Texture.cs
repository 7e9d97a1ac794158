// Stand-in for the Unity engine (Texture, Texture2D, Sprite, ImageConversion): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBAHalf = 17, RGBAFloat = 20, BGRA32 = 14, R8 = 63 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Pixels are always stored as Color32 whatever the format, so they are never reduced to
        /// the format's channels as Unity does, where R8, for example, keeps only red.
        /// </summary>
        Color32[] pixels;
        public TextureFormat format { get; private set; }
        public int updateCount { get; private set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// mipChain and linear are accepted but ignored here: no mip levels exist and colour space
        /// has no effect.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) { format = textureFormat; Reinitialize(width, height); }
        internal override void OnCloned() { pixels = (Color32[])pixels.Clone(); }

        static Texture2D white, black, gray;
        static Texture2D Solid(Color c, string n) { var t = new Texture2D(4, 4) { name = n }; t.SetPixels(Fill(c, 16)); t.Apply(); return t; }
        static Color[] Fill(Color c, int n) { var a = new Color[n]; for (int i = 0; i < n; i++) a[i] = c; return a; }
        public static Texture2D whiteTexture => Alive(white) ? white : white = Solid(Color.white, "White");
        public static Texture2D blackTexture => Alive(black) ? black : black = Solid(Color.black, "Black");

        public bool Reinitialize(int w, int h) { base.width = Math.Max(1, w); base.height = Math.Max(1, h); pixels = new Color32[base.width * base.height]; return true; }
        public Color[] GetPixels() { var r = new Color[pixels.Length]; for (int i = 0; i < r.Length; i++) r[i] = pixels[i]; return r; }
        public void SetPixels(Color[] colors) { if (colors.Length != pixels.Length) throw new ArgumentException("Array size must be at least width*height"); for (int i = 0; i < pixels.Length; i++) pixels[i] = colors[i]; }
        public void SetPixels32(Color32[] colors) { if (colors.Length != pixels.Length) throw new ArgumentException("Array size must be at least width*height"); Array.Copy(colors, pixels, pixels.Length); }
        public void Apply() => updateCount++;
        /// <summary>
        /// Both arguments are ignored in this stub, so after makeNoLongerReadable true, GetPixels
        /// still works, whereas Unity makes the texture unreadable on the CPU.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) => Apply();
        internal void SetAll(int w, int h, Color32[] p) { base.width = w; base.height = h; pixels = p; }
    }

    // PNG reading (8-bit, non-interlaced: grey, RGB, palette, grey+alpha, RGBA).
    public static class ImageConversion
    {
        /// <summary>
        /// markNonReadable is ignored here, as it is in Apply.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            try
            {
                // Only PNG data is accepted here; JPEG bytes, which Unity's LoadImage also
                // decodes, give false.
                if (data == null || data.Length < 33 || data[0] != 0x89 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
                int pos = 8, w = 0, h = 0, depth = 0, type = 0, interlace = 0; byte[] palette = null, trns = null; var idat = new MemoryStream();
                while (pos + 8 <= data.Length)
                {
                    int len = BE(data, pos); string kind = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4); int start = pos + 8;
                    if (kind == "IHDR") { w = BE(data, start); h = BE(data, start + 4); depth = data[start + 8]; type = data[start + 9]; interlace = data[start + 12]; }
                    else if (kind == "PLTE") palette = Slice(data, start, len);
                    else if (kind == "tRNS") trns = Slice(data, start, len);
                    else if (kind == "IDAT") idat.Write(data, start, len);
                    else if (kind == "IEND") break;
                    pos = start + len + 4;
                }
                if (w <= 0 || h <= 0) return false;
                int channels = type == 0 ? 1 : type == 2 ? 3 : type == 3 ? 1 : type == 4 ? 2 : type == 6 ? 4 : 0;
                var result = new Color32[w * h];
                // Images of other bit depths, or interlaced ones, still return true here, leaving
                // a texture of the header's width and height filled with zeroed pixels, whereas
                // Unity decodes them.
                if (depth == 8 && interlace == 0 && channels > 0)
                {
                    int stride = w * channels; var raw = new byte[(stride + 1) * h];
                    idat.Position = 2;
                    using (var z = new DeflateStream(idat, CompressionMode.Decompress)) { int read = 0, n; while (read < raw.Length && (n = z.Read(raw, read, raw.Length - read)) > 0) read += n; }
                    var prev = new byte[stride]; var cur = new byte[stride];
                    for (int y = 0; y < h; y++)
                    {
                        int f = raw[y * (stride + 1)]; Array.Copy(raw, y * (stride + 1) + 1, cur, 0, stride);
                        for (int i = 0; i < stride; i++)
                        {
                            int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                            int p = f == 1 ? a : f == 2 ? b : f == 3 ? (a + b) / 2 : f == 4 ? Paeth(a, b, c) : 0;
                            cur[i] = (byte)(cur[i] + p);
                        }
                        for (int x = 0; x < w; x++)
                        {
                            int o = x * channels; Color32 px;
                            switch (type)
                            {
                                case 0: px = new Color32(cur[o], cur[o], cur[o], 255); break;
                                case 2: px = new Color32(cur[o], cur[o + 1], cur[o + 2], 255); break;
                                case 3: int k = cur[o]; px = new Color32(palette[k * 3], palette[k * 3 + 1], palette[k * 3 + 2], trns != null && k < trns.Length ? trns[k] : (byte)255); break;
                                case 4: px = new Color32(cur[o], cur[o], cur[o], cur[o + 1]); break;
                                default: px = new Color32(cur[o], cur[o + 1], cur[o + 2], cur[o + 3]); break;
                            }
                            result[(h - 1 - y) * w + x] = px;
                        }
                        (prev, cur) = (cur, prev);
                    }
                }
                tex.SetAll(w, h, result);
                return true;
            }
            catch (Exception) { return false; }
        }
        static int Paeth(int a, int b, int c) { int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c); return pa <= pb && pa <= pc ? a : pb <= pc ? b : c; }
        static int BE(byte[] d, int i) => d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3];
        static byte[] Slice(byte[] d, int s, int n) { var r = new byte[n]; Array.Copy(d, s, r, 0, n); return r; }
    }

    public enum SpriteMeshType { FullRect, Tight }
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) return null;
            // pivot is given relative to the rect (0..1); it is kept in pixels like the engine does.
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border, name = texture.name };
        }
    }
}
