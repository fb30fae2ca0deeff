// Stand-in for the Unity engine: Texture, Texture2D (real pixels), RenderTexture, Graphics, ImageConversion (PNG), ScreenCapture.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity textures on the CPU: a Texture2D holds one Color per pixel, and a
    /// RenderTexture holds either one fill colour or its own pixel array. The pixel array appears
    /// once Graphics.Blit copies a texture with pixels into it, and ReadPixels and EncodeToPNG read
    /// those pixels back.
    /// </summary>
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, DefaultHDR = 9 }

    public class Texture : Object
    {
        internal int w, h;
        internal Texture() { }
        public virtual int width => w;
        public virtual int height => h;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
        public virtual int mipmapCount => 1;

        // The texel at (x, y), bottom row first; (0,0,0,0) outside or when nothing was written.
        internal virtual Color Texel(int x, int y) => new Color(0f, 0f, 0f, 0f);
        internal virtual bool HasData => false;
        internal virtual Color Fill => new Color(0f, 0f, 0f, 0f);
    }

    public class Texture2D : Texture
    {
        internal Color[] px;
        readonly bool mips;
        internal readonly TextureFormat format;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height, textureFormat, mipChain, false) { }

        /// <summary>
        /// The linear flag is ignored here, while Unity uses it to choose whether the texture's
        /// data is treated as linear or sRGB.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("Texture2D size must be positive");
            w = width; h = height; format = textureFormat; mips = mipChain; name = "";
            px = new Color[w * h];
        }

        static Texture2D white;
        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                    for (int i = 0; i < white.px.Length; i++) white.px[i] = Color.white;
                }
                return white;
            }
        }

        public override int mipmapCount
        {
            get { if (!mips) return 1; int n = 1, s = Math.Max(w, h); while (s > 1) { s >>= 1; n++; } return n; }
        }

        internal override Color Texel(int x, int y) => x >= 0 && y >= 0 && x < w && y < h ? px[y * w + x] : new Color(0f, 0f, 0f, 0f);
        internal override bool HasData => true;

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < w && y < h) px[y * w + x] = color;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            if (colors.Length < px.Length) throw new ArgumentException("SetPixels: array size must be at least width*height");
            Array.Copy(colors, px, px.Length);
        }

        public Color[] GetPixels() => (Color[])px.Clone();

        // Mip level m: each level halves the one above with a box filter.
        public Color[] GetPixels(int miplevel)
        {
            // Unity returns the mip data stored at the last Apply; here each level is computed
            // from the base pixels on every call, so it shows SetPixel changes without Apply.
            if (miplevel < 0 || miplevel >= mipmapCount) throw new ArgumentException("GetPixels: invalid mip level " + miplevel);
            Color[] cur = px; int cw = w, ch = h;
            for (int m = 0; m < miplevel; m++)
            {
                int nw = Math.Max(1, cw / 2), nh = Math.Max(1, ch / 2);
                var next = new Color[nw * nh];
                for (int y = 0; y < nh; y++)
                    for (int x = 0; x < nw; x++)
                    {
                        float r = 0, g = 0, b = 0, a = 0; int k = 0;
                        for (int dy = 0; dy < 2; dy++)
                            for (int dx = 0; dx < 2; dx++)
                            {
                                int sx = Math.Min(cw - 1, x * 2 + dx), sy = Math.Min(ch - 1, y * 2 + dy);
                                var c = cur[sy * cw + sx]; r += c.r; g += c.g; b += c.b; a += c.a; k++;
                            }
                        next[y * nw + x] = new Color(r / k, g / k, b / k, a / k);
                    }
                cur = next; cw = nw; ch = nh;
            }
            return cur == px ? (Color[])px.Clone() : cur;
        }

        /// <summary>
        /// Both overloads are empty here: Unity's Apply uploads SetPixel and SetPixels changes to
        /// the GPU and rebuilds mipmaps unless updateMipmaps is false. Here those changes are
        /// already seen by GetPixels, Blit and EncodeToPNG.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }

        // Copies from the active RenderTexture (blank when none, or when nothing was drawn to it).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // With no active RenderTexture, Unity reads from the screen; this stub writes
            // transparent black instead.
            var src = RenderTexture.active;
            int sx0 = (int)source.x, sy0 = (int)source.y, rw = (int)source.width, rh = (int)source.height;
            for (int y = 0; y < rh; y++)
                for (int x = 0; x < rw; x++)
                {
                    int dx = destX + x, dy = destY + y;
                    if (dx < 0 || dy < 0 || dx >= w || dy >= h) continue;
                    px[dy * w + dx] = (object)src == null ? new Color(0f, 0f, 0f, 0f) : src.Texel(sx0 + x, sy0 + y);
                }
        }
    }

    public class RenderTexture : Texture
    {
        Color[] data;           // allocated only when something with pixels is copied in
        Color fill = new Color(0f, 0f, 0f, 0f);
        bool created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            w = Math.Max(1, width); h = Math.Max(1, height); this.format = format; name = "";
        }

        public static RenderTexture active { get; set; }
        public RenderTextureFormat format { get; }
        public int antiAliasing { get; set; } = 1;

        public bool Create() { created = true; return true; }
        public bool IsCreated() => created;
        public void Release() { created = false; data = null; fill = new Color(0f, 0f, 0f, 0f); }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) =>
            GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default);
        /// <summary>
        /// Unity hands out textures from a pool that ReleaseTemporary returns them to; this stub
        /// creates a new texture on each call, and ReleaseTemporary only drops its pixels.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            var rt = new RenderTexture(width, height, depthBuffer, format) { name = "TempBuffer" };
            rt.Create();
            return rt;
        }
        public static void ReleaseTemporary(RenderTexture temp) { if ((object)temp != null) temp.Release(); }

        internal override bool HasData => data != null;
        internal override Color Fill => fill;
        internal override Color Texel(int x, int y) =>
            x < 0 || y < 0 || x >= w || y >= h ? new Color(0f, 0f, 0f, 0f) : data != null ? data[y * w + x] : fill;

        internal void Clear(Color c) { created = true; data = null; fill = c; }

        // Nearest-texel copy of src scaled to this texture's size.
        internal void CopyFrom(Texture src)
        {
            created = true;
            if (!src.HasData) { data = null; fill = src.Fill; return; }
            if (data == null) data = new Color[w * h];
            int sw = src.width, sh = src.height;
            for (int y = 0; y < h; y++)
            {
                int sy = Math.Min(sh - 1, (int)((y + 0.5f) * sh / h));
                for (int x = 0; x < w; x++)
                    data[y * w + x] = src.Texel(Math.Min(sw - 1, (int)((x + 0.5f) * sw / w)), sy);
            }
        }
    }

    public static class Graphics
    {
        // No drawing: a blit copies the source's texels into the target (the material's passes are
        // not run), so what is read back is the source.
        public static void Blit(Texture source, RenderTexture dest)
        {
            if ((object)source != null && (object)dest != null && !ReferenceEquals(source, dest)) dest.CopyFrom(source);
        }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) => Blit(source, dest);
    }

    public static class ImageConversion
    {
        // A real PNG: 8-bit RGBA (RGB for RGB24 textures), rows top first, one zlib IDAT chunk.
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            bool alpha = tex.format != TextureFormat.RGB24;
            int ch = alpha ? 4 : 3, w = tex.width, h = tex.height;
            var raw = new byte[(w * ch + 1) * h];
            int o = 0;
            for (int y = h - 1; y >= 0; y--)
            {
                raw[o++] = 0; // filter: none
                for (int x = 0; x < w; x++)
                {
                    var c = tex.px[y * w + x];
                    raw[o++] = B(c.r); raw[o++] = B(c.g); raw[o++] = B(c.b);
                    if (alpha) raw[o++] = B(c.a);
                }
            }
            byte[] z;
            using (var ms = new MemoryStream())
            {
                using (var zs = new ZLibStream(ms, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
                z = ms.ToArray();
            }
            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                var ihdr = new byte[13];
                BE(ihdr, 0, w); BE(ihdr, 4, h);
                ihdr[8] = 8; ihdr[9] = (byte)(alpha ? 6 : 2); ihdr[10] = 0; ihdr[11] = 0; ihdr[12] = 0;
                Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", z); Chunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        static byte B(float v) => (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
        static void BE(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        static uint[] crcTable;
        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BE(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8); s.Write(data, 0, data.Length);
            if (crcTable == null)
            {
                crcTable = new uint[256];
                for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; crcTable[n] = c; }
            }
            uint crc = 0xFFFFFFFFu;
            for (int i = 4; i < 8; i++) crc = crcTable[(crc ^ head[i]) & 0xFF] ^ (crc >> 8);
            foreach (var b in data) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            var tail = new byte[4]; BE(tail, 0, (int)(crc ^ 0xFFFFFFFFu));
            s.Write(tail, 0, 4);
        }
    }

    public static class ScreenCapture
    {
        // Nothing is drawn, so no picture is written; the request is logged.
        public static void CaptureScreenshot(string filename)
        {
            Debug.Log("[stand-in] ScreenCapture.CaptureScreenshot(\"" + filename + "\"): no picture is drawn, nothing written");
        }
    }
}
