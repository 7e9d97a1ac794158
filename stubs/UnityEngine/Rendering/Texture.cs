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
        public int anisoLevel { get; set; } = 1;
        public int mipmapCount => 1;
        public bool isReadable => true;
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        public TextureFormat format { get; private set; }
        public bool alphaIsTransparency { get; set; }
        public int updateCount { get; private set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) { format = textureFormat; Reinitialize(width, height); }
        internal override void OnCloned() { pixels = (Color32[])pixels.Clone(); }

        static Texture2D white, black, gray;
        static Texture2D Solid(Color c, string n) { var t = new Texture2D(4, 4) { name = n }; t.SetPixels(Fill(c, 16)); t.Apply(); return t; }
        static Color[] Fill(Color c, int n) { var a = new Color[n]; for (int i = 0; i < n; i++) a[i] = c; return a; }
        public static Texture2D whiteTexture => Alive(white) ? white : white = Solid(Color.white, "White");
        public static Texture2D blackTexture => Alive(black) ? black : black = Solid(Color.black, "Black");
        public static Texture2D grayTexture => Alive(gray) ? gray : gray = Solid(Color.gray, "Gray");

        public bool Reinitialize(int w, int h) { base.width = Math.Max(1, w); base.height = Math.Max(1, h); pixels = new Color32[base.width * base.height]; return true; }
        public bool Reinitialize(int w, int h, TextureFormat f, bool mip) { format = f; return Reinitialize(w, h); }
        public bool Resize(int w, int h) => Reinitialize(w, h);
        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat) { x = ((x % width) + width) % width; y = ((y % height) + height) % height; }
            else { x = Mathf.Clamp(x, 0, width - 1); y = Mathf.Clamp(y, 0, height - 1); }
            return y * width + x;
        }
        public Color GetPixel(int x, int y) => pixels[Index(x, y)];
        public Color GetPixelBilinear(float u, float v) => GetPixel(Mathf.FloorToInt(u * width), Mathf.FloorToInt(v * height));
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public Color[] GetPixels() { var r = new Color[pixels.Length]; for (int i = 0; i < r.Length; i++) r[i] = pixels[i]; return r; }
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        public void SetPixels(Color[] colors) { if (colors.Length != pixels.Length) throw new ArgumentException("Array size must be at least width*height"); for (int i = 0; i < pixels.Length; i++) pixels[i] = colors[i]; }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public void SetPixels32(Color32[] colors) { if (colors.Length != pixels.Length) throw new ArgumentException("Array size must be at least width*height"); Array.Copy(colors, pixels, pixels.Length); }
        public void Apply() => updateCount++;
        public void Apply(bool updateMipmaps) => Apply();
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) => Apply();
        public byte[] GetRawTextureData()
        {
            var b = new byte[pixels.Length * 4];
            for (int i = 0; i < pixels.Length; i++) { b[i * 4] = pixels[i].r; b[i * 4 + 1] = pixels[i].g; b[i * 4 + 2] = pixels[i].b; b[i * 4 + 3] = pixels[i].a; }
            return b;
        }
        public void LoadRawTextureData(byte[] data)
        {
            for (int i = 0; i < pixels.Length && i * 4 + 3 < data.Length; i++) pixels[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
        }
        internal void SetAll(int w, int h, Color32[] p) { base.width = w; base.height = h; pixels = p; }
    }

    // PNG reading (8-bit, non-interlaced: grey, RGB, palette, grey+alpha, RGBA) and writing (RGBA, stored with zlib deflate).
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            try
            {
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

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            int w = tex.width, h = tex.height; var px = tex.GetPixels32();
            var raw = new MemoryStream();
            for (int y = h - 1; y >= 0; y--) { raw.WriteByte(0); for (int x = 0; x < w; x++) { var c = px[y * w + x]; raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a); } }
            var bytes = raw.ToArray(); var z = new MemoryStream(); z.WriteByte(0x78); z.WriteByte(0x9C);
            using (var d = new DeflateStream(z, CompressionLevel.Optimal, true)) d.Write(bytes, 0, bytes.Length);
            uint s1 = 1, s2 = 0; foreach (var b in bytes) { s1 = (s1 + b) % 65521; s2 = (s2 + s1) % 65521; }
            WriteBE(z, (int)(s2 << 16 | s1));
            var png = new MemoryStream(); png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
            var ihdr = new MemoryStream(); WriteBE(ihdr, w); WriteBE(ihdr, h); ihdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(png, "IHDR", ihdr.ToArray()); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
        static void WriteBE(Stream s, int v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
        static void Chunk(Stream s, string kind, byte[] body)
        {
            var k = System.Text.Encoding.ASCII.GetBytes(kind); WriteBE(s, body.Length); s.Write(k, 0, 4); s.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFF;
            foreach (var b in Concat(k, body)) { crc ^= b; for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1; }
            WriteBE(s, (int)~crc);
        }
        static byte[] Concat(byte[] a, byte[] b) { var r = new byte[a.Length + b.Length]; a.CopyTo(r, 0); b.CopyTo(r, a.Length); return r; }
    }

    public enum SpriteMeshType { FullRect, Tight }
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }
        public Bounds bounds => new Bounds(new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) return null;
            // pivot is given relative to the rect (0..1); it is kept in pixels like the engine does.
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border, name = texture.name };
        }
    }
}
