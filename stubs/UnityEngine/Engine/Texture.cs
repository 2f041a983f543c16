// Stand-in for UnityEngine (engine components): textures with real pixels and PNG encoding/decoding, render textures, sprites.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Holds texture pixels in managed memory and writes and reads PNG bytes itself, so what a
    /// script sets is exactly what GetPixel, EncodeToPNG and LoadImage see. Render textures and
    /// sprites keep only their sizes and layout values.
    /// </summary>
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        protected int m_Width, m_Height;

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
    }

    public class Texture2D : Texture
    {
        private Color[] m_Pixels;
        private int m_OwnerId;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The mipChain argument is ignored here and no mip levels are kept.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
            format = textureFormat;
            name = "";
        }

        public TextureFormat format { get; private set; }

        // Pixels are allocated on first use; a fresh texture reads grey-white like Unity's.
        private Color[] Pixels
        {
            get
            {
                if (m_Pixels != null && m_OwnerId != GetInstanceID()) m_Pixels = (Color[])m_Pixels.Clone();
                m_OwnerId = GetInstanceID();
                if (m_Pixels == null)
                {
                    m_Pixels = new Color[m_Width * m_Height];
                    for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = new Color(0.804f, 0.804f, 0.804f, 0.804f);
                }
                return m_Pixels;
            }
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return new Color(0f, 0f, 0f, 0f);
            x = Mathf.Clamp(x, 0, m_Width - 1);
            y = Mathf.Clamp(y, 0, m_Height - 1);
            return Pixels[y * m_Width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            Pixels[y * m_Width + x] = color;
        }

        public Color[] GetPixels() { return (Color[])Pixels.Clone(); }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != m_Width * m_Height) throw new ArgumentException("SetPixels: array size does not match the texture");
            m_Pixels = (Color[])colors.Clone();
        }

        public void Apply() { }

        /// <summary>
        /// Both arguments are ignored. After Apply(false, true), Unity frees the readable copy and
        /// later GetPixel calls fail, while here the pixels stay readable.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }

        // No renderer draws anything, so what is read from the screen or RenderTexture.active is black.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, Color.black);
        }

        /// <summary>
        /// Always written as 8-bit RGBA whatever the format, where Unity writes an RGB24 texture
        /// without an alpha channel.
        /// </summary>
        public byte[] EncodeToPNG() { return Png.Encode(m_Width, m_Height, Pixels); }

        // Decodes 8-bit non-interlaced PNG (grey, RGB, grey+alpha, RGBA) and resizes to the image.
        public bool LoadImage(byte[] data)
        {
            int w, h;
            Color[] pixels = Png.Decode(data, out w, out h);
            // JPG data and palette, 16-bit or interlaced PNGs return false here, though Unity
            // loads them.
            if (pixels == null) return false;
            m_Width = w;
            m_Height = h;
            m_Pixels = pixels;
            return true;
        }
    }

    internal static class Png
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static uint[] s_Crc;

        private static uint Crc(byte[] type, byte[] data)
        {
            if (s_Crc == null)
            {
                s_Crc = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    s_Crc[n] = c;
                }
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in type) crc = s_Crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
            foreach (byte b in data) crc = s_Crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }

        private static void WriteBE(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] t = System.Text.Encoding.ASCII.GetBytes(type);
            WriteBE(s, (uint)data.Length);
            s.Write(t, 0, 4);
            s.Write(data, 0, data.Length);
            WriteBE(s, Crc(t, data));
        }

        // RGBA, 8 bits per channel, filter 0; PNG rows run top to bottom, Unity's rows bottom to top.
        public static byte[] Encode(int w, int h, Color[] pixels)
        {
            MemoryStream raw = new MemoryStream();
            for (int y = h - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < w; x++)
                {
                    Color32 c = pixels[y * w + x];
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
                }
            }
            MemoryStream z = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true))
            {
                raw.Position = 0;
                raw.CopyTo(zs);
            }
            MemoryStream ihdr = new MemoryStream();
            WriteBE(ihdr, (uint)w);
            WriteBE(ihdr, (uint)h);
            ihdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            MemoryStream png = new MemoryStream();
            png.Write(Signature, 0, 8);
            Chunk(png, "IHDR", ihdr.ToArray());
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static int ReadBE(byte[] d, int o) { return (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3]; }

        public static Color[] Decode(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 33) return null;
            for (int i = 0; i < 8; i++) if (d[i] != Signature[i]) return null;
            int depth = 0, colorType = 0, interlace = 0;
            MemoryStream idat = new MemoryStream();
            for (int o = 8; o + 8 <= d.Length;)
            {
                int len = ReadBE(d, o);
                string type = System.Text.Encoding.ASCII.GetString(d, o + 4, 4);
                if (len < 0 || o + 12 + len > d.Length) return null;
                if (type == "IHDR")
                {
                    w = ReadBE(d, o + 8); h = ReadBE(d, o + 12);
                    depth = d[o + 16]; colorType = d[o + 17]; interlace = d[o + 20];
                }
                else if (type == "IDAT") idat.Write(d, o + 8, len);
                else if (type == "IEND") break;
                o += 12 + len;
            }
            int channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 4 ? 2 : colorType == 6 ? 4 : 0;
            if (depth != 8 || channels == 0 || interlace != 0 || w <= 0 || h <= 0) return null;
            int stride = w * channels;
            byte[] raw = new byte[(stride + 1) * h];
            try
            {
                idat.Position = 0;
                using (ZLibStream zs = new ZLibStream(idat, CompressionMode.Decompress))
                {
                    int read = 0, n;
                    while (read < raw.Length && (n = zs.Read(raw, read, raw.Length - read)) > 0) read += n;
                    if (read < raw.Length) return null;
                }
            }
            catch (InvalidDataException)
            {
                return null;
            }
            byte[] prev = new byte[stride], cur = new byte[stride];
            Color[] pixels = new Color[w * h];
            for (int y = 0; y < h; y++)
            {
                int filter = raw[y * (stride + 1)];
                Array.Copy(raw, y * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                    int pred = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0;
                    cur[i] = (byte)(cur[i] + pred);
                }
                for (int x = 0; x < w; x++)
                {
                    int s = x * channels;
                    byte r, g, bl, al;
                    if (channels <= 2) { r = g = bl = cur[s]; al = channels == 2 ? cur[s + 1] : (byte)255; }
                    else { r = cur[s]; g = cur[s + 1]; bl = cur[s + 2]; al = channels == 4 ? cur[s + 3] : (byte)255; }
                    pixels[(h - 1 - y) * w + x] = new Color32(r, g, bl, al);
                }
                byte[] t = prev; prev = cur; cur = t;
            }
            return pixels;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            name = "";
        }

        public int depth { get; set; }

        // There is no GPU memory to free.
        public void Release() { }
    }

    public class Sprite : Object
    {
        // A blank 100x100-pixel sprite, one unit across: the placeholder for art that is not here.
        public Sprite() : this(new Texture2D(100, 100), new Rect(0f, 0f, 100f, 100f), new Vector2(0.5f, 0.5f), 100f) { }

        private Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            this.texture = texture;
            this.rect = rect;
            this.pixelsPerUnit = pixelsPerUnit;
            this.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            name = "";
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite(texture, rect, pivot, pixelsPerUnit);
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        // Local-space box in units, placed so the pivot sits at the origin.
        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                Vector3 center = new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }
    }
}
