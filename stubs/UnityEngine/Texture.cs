// Stand-in for the Unity engine (UnityEngine): a plain replacement with only the members this project calls.
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, ARGB32 = 5 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public partial class Texture : Object
    {
        public virtual int width => 0;
        public virtual int height => 0;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    // Pixels are kept as Color[] row by row, y = 0 the bottom row, quantised as the format stores them.
    public partial class Texture2D : Texture
    {
        int m_Width, m_Height;
        bool m_Mipmap;
        Color[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            m_Width = Math.Max(1, width); m_Height = Math.Max(1, height);
            this.format = format; m_Mipmap = mipmap;
            m_Pixels = new Color[m_Width * m_Height];
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Q(new Color(0f, 0f, 0f, 0f));
        }

        public override int width => m_Width;
        public override int height => m_Height;
        public TextureFormat format { get; private set; }

        static float B(float f) => (float)Math.Round(Mathf.Clamp01(f) * 255f) / 255f;
        Color Q(Color c) => format switch
        {
            TextureFormat.RGB24 => new Color(B(c.r), B(c.g), B(c.b), 1f),
            TextureFormat.Alpha8 => new Color(1f, 1f, 1f, B(c.a)),
            _ => new Color(B(c.r), B(c.g), B(c.b), B(c.a)),
        };

        static int Wrap(int v, int n) => ((v % n) + n) % n;
        int Index(int x, int y, bool clamp) => clamp
            ? Mathf.Clamp(y, 0, m_Height - 1) * m_Width + Mathf.Clamp(x, 0, m_Width - 1)
            : Wrap(y, m_Height) * m_Width + Wrap(x, m_Width);

        public Color GetPixel(int x, int y) => m_Pixels[Index(x, y, wrapMode == TextureWrapMode.Clamp)];
        /// <summary>
        /// SetPixel always wraps coordinates that fall outside the texture, so x = -1 on an 8-wide
        /// texture writes column 7. Unity instead clamps or repeats them according to wrapMode,
        /// which is what GetPixel does here.
        /// </summary>
        public void SetPixel(int x, int y, Color color) => m_Pixels[Index(x, y, false)] = Q(color);

        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
            int x = (int)Math.Floor(fx), y = (int)Math.Floor(fy);
            float tx = fx - x, ty = fy - y;
            Color a = Color.Lerp(GetPixel(x, y), GetPixel(x + 1, y), tx), b = Color.Lerp(GetPixel(x, y + 1), GetPixel(x + 1, y + 1), tx);
            return Color.Lerp(a, b, ty);
        }

        public Color[] GetPixels() => GetPixels(0);

        public Color[] GetPixels(int miplevel)
        {
            if (miplevel <= 0) return (Color[])m_Pixels.Clone();
            // Each lower level takes one top-level pixel per texel instead of Unity's filtered mip
            // chain, so level 1 of a 4 x 4 texture reads rows and columns 0 and 2. The level is
            // built even when the texture was made without mipmaps.
            int w = Math.Max(1, m_Width >> miplevel), h = Math.Max(1, m_Height >> miplevel);
            var r = new Color[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++) r[y * w + x] = m_Pixels[(y * m_Height / h) * m_Width + x * m_Width / w];
            return r;
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[Math.Max(0, blockWidth) * Math.Max(0, blockHeight)];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = m_Pixels[Index(x + i, y + j, false)];
            return r;
        }

        public void SetPixels(Color[] colors) => SetPixels(colors, 0);

        // Only the top level is kept; lower mip levels are made on demand by GetPixels.
        public void SetPixels(Color[] colors, int miplevel)
        {
            if (miplevel != 0 || colors == null) return;
            int n = Math.Min(colors.Length, m_Pixels.Length);
            for (int i = 0; i < n; i++) m_Pixels[i] = Q(colors[i]);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null) return;
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth && j * blockWidth + i < colors.Length; i++)
                    m_Pixels[Index(x + i, y + j, false)] = Q(colors[j * blockWidth + i]);
        }

        /// <summary>
        /// Apply and Compress do nothing. Unlike Unity, no pixels are uploaded and the format does
        /// not change; reads and writes already work on the kept array.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Compress(bool highQuality) { }

        // Nothing is rendered: the area gets the background colour the active render texture was cleared to
        // (or the main camera's when reading the screen).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            Color c = rt != null ? rt.fill : Camera.main != null ? Camera.main.backgroundColor : Color.black;
            int w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                {
                    int x = destX + i, y = destY + j;
                    if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = Q(c);
                }
        }

        byte[] Bytes(int comps)
        {
            var d = new byte[m_Width * m_Height * comps];
            for (int y = 0; y < m_Height; y++)
                for (int x = 0; x < m_Width; x++)
                {
                    Color c = m_Pixels[(m_Height - 1 - y) * m_Width + x];
                    int o = (y * m_Width + x) * comps;
                    d[o] = (byte)Math.Round(Mathf.Clamp01(c.r) * 255f);
                    d[o + 1] = (byte)Math.Round(Mathf.Clamp01(c.g) * 255f);
                    d[o + 2] = (byte)Math.Round(Mathf.Clamp01(c.b) * 255f);
                    if (comps == 4) d[o + 3] = (byte)Math.Round(Mathf.Clamp01(c.a) * 255f);
                }
            return d;
        }

        public byte[] EncodeToPNG()
        {
            bool rgb = format == TextureFormat.RGB24;
            using var ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(Bytes(rgb ? 3 : 4), m_Width, m_Height,
                rgb ? StbImageWriteSharp.ColorComponents.RedGreenBlue : StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }

        // PNG loads as ARGB32, JPG as RGB24; the size becomes the image's.
        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult img;
            try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (img == null || img.Width <= 0 || img.Height <= 0) return false;
            format = data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8 ? TextureFormat.RGB24 : TextureFormat.ARGB32;
            m_Width = img.Width; m_Height = img.Height;
            m_Pixels = new Color[m_Width * m_Height];
            for (int y = 0; y < m_Height; y++)
                for (int x = 0; x < m_Width; x++)
                {
                    int o = ((m_Height - 1 - y) * m_Width + x) * 4;
                    var d = img.Data;
                    m_Pixels[y * m_Width + x] = Q(new Color(d[o] / 255f, d[o + 1] / 255f, d[o + 2] / 255f, d[o + 3] / 255f));
                }
            return true;
        }
    }

    public partial class RenderTexture : Texture
    {
        int m_Width, m_Height;

        public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; }

        public override int width => m_Width;
        public override int height => m_Height;
        public bool isPowerOfTwo { get; set; }
        public static RenderTexture active { get; set; }

        // The colour Camera.Render cleared this texture to; ReadPixels copies it.
        internal Color fill;
    }
}
