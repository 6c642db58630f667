// Stand-in for the Unity engine (UnityEngine): Texture2D, blank textures with kept pixels, LoadImage (PNG size read) and a real PNG encoder.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public sealed class Texture2D : Texture
    {
        Color32[] m_Pixels;       // allocated on first write
        byte[] m_ImageBytes;      // bytes handed to LoadImage

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }

        static Texture2D s_White, s_Black;
        public static Texture2D whiteTexture
        {
            get
            {
                if (!s_White) { s_White = new Texture2D(4, 4); s_White.Fill(new Color32(255, 255, 255, 255)); }
                return s_White;
            }
        }
        public static Texture2D blackTexture
        {
            get
            {
                if (!s_Black) { s_Black = new Texture2D(4, 4); s_Black.Fill(new Color32(0, 0, 0, 0)); }
                return s_Black;
            }
        }

        void Fill(Color32 c)
        {
            Color32[] p = Pixels();
            for (int i = 0; i < p.Length; i++) p[i] = c;
        }

        Color32[] Pixels()
        {
            int n = Math.Max(0, m_Width) * Math.Max(0, m_Height);
            if (m_Pixels == null || m_Pixels.Length != n) m_Pixels = new Color32[n];
            return m_Pixels;
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Pixels == null || m_Width <= 0 || m_Height <= 0) return new Color(0f, 0f, 0f, 0f);
            x = Wrap(x, m_Width);
            y = Wrap(y, m_Height);
            return m_Pixels[y * m_Width + x];
        }

        int Wrap(int v, int size)
        {
            if (wrapMode == TextureWrapMode.Repeat) { v %= size; if (v < 0) v += size; return v; }
            return v < 0 ? 0 : (v >= size ? size - 1 : v);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            Pixels()[y * m_Width + x] = color;
        }

        /// <summary>
        /// These do nothing. No pixels are uploaded, and makeNoLongerReadable is ignored, so the
        /// texture stays readable; in Unity it would drop its CPU copy.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        // Compression changes the format only; the pixels kept stay as they are.
        public void Compress(bool highQuality)
        {
            format = format == TextureFormat.RGB24 ? TextureFormat.DXT1 : TextureFormat.DXT5;
        }

        public bool Resize(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = null;
            return true;
        }

        // Reads from the active render target: nothing is ever drawn, so the area reads as blank.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            ReadPixels(source, destX, destY, true);
        }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            // RenderTexture.active is never read, unlike in Unity, which copies from it. Every
            // covered pixel inside the texture becomes opaque black (alpha 255), and pixels
            // outside are skipped.
            Color32[] p = Pixels();
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int tx = destX + x, ty = destY + y;
                    if (tx >= 0 && ty >= 0 && tx < m_Width && ty < m_Height) p[ty * m_Width + tx] = new Color32(0, 0, 0, 255);
                }
        }

        // Keeps the bytes; a PNG's size is taken from its header. Nothing is decoded.
        public bool LoadImage(byte[] data) { return LoadImage(data, false); }
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            m_ImageBytes = (byte[])data.Clone();
            // Unlike Unity, which decodes the image, this drops any kept pixels. After a load,
            // GetPixel gives transparent black, and the first SetPixel starts from an all-zero
            // array.
            m_Pixels = null;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                m_Width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                m_Height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                return true;
            }
            if (data.Length >= 2 && data[0] == 0xFF && data[1] == 0xD8) return true; // JPEG: size kept as it was
            // Not an image Unity could read: Unity shows its 8x8 "missing" texture.
            m_Width = 8;
            m_Height = 8;
            return false;
        }

        public byte[] EncodeToPNG()
        {
            // An untouched loaded PNG encodes back to its own bytes.
            if (m_Pixels == null && m_ImageBytes != null && m_ImageBytes.Length >= 8 && m_ImageBytes[0] == 0x89 && m_ImageBytes[1] == (byte)'P')
                return (byte[])m_ImageBytes.Clone();
            int w = Math.Max(1, m_Width), h = Math.Max(1, m_Height);
            Color32[] px = m_Pixels;
            using (MemoryStream raw = new MemoryStream())
            {
                for (int y = h - 1; y >= 0; y--) // PNG rows top-down; Unity rows bottom-up
                {
                    raw.WriteByte(0);
                    for (int x = 0; x < w; x++)
                    {
                        Color32 c = px != null && x < m_Width && y < m_Height ? px[y * m_Width + x] : new Color32(0, 0, 0, 0);
                        raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
                    }
                }
                byte[] zdata;
                using (MemoryStream z = new MemoryStream())
                {
                    using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true))
                    {
                        raw.Position = 0;
                        raw.CopyTo(zs);
                    }
                    zdata = z.ToArray();
                }
                using (MemoryStream png = new MemoryStream())
                {
                    png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                    byte[] ihdr = new byte[13];
                    PutInt(ihdr, 0, w);
                    PutInt(ihdr, 4, h);
                    ihdr[8] = 8;  // bit depth
                    // Colour type 6 is written for every format, so an RGB24 texture gets an alpha
                    // channel too. Unity's encoder leaves alpha out for RGB24.
                    ihdr[9] = 6;  // RGBA
                    WriteChunk(png, "IHDR", ihdr);
                    WriteChunk(png, "IDAT", zdata);
                    WriteChunk(png, "IEND", new byte[0]);
                    return png.ToArray();
                }
            }
        }

        static void PutInt(byte[] b, int o, int v)
        {
            b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] len = new byte[4];
            PutInt(len, 0, data.Length);
            s.Write(len, 0, 4);
            byte[] t = System.Text.Encoding.ASCII.GetBytes(type);
            s.Write(t, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = Crc(Crc(0xFFFFFFFFu, t), data) ^ 0xFFFFFFFFu;
            byte[] c = new byte[4];
            PutInt(c, 0, (int)crc);
            s.Write(c, 0, 4);
        }

        static uint[] s_CrcTable;
        static uint Crc(uint crc, byte[] data)
        {
            if (s_CrcTable == null)
            {
                uint[] t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                s_CrcTable = t;
            }
            foreach (byte b in data) crc = s_CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc;
        }
    }
}
