// Stand-in for Unity's textures (UnityEngine.CoreModule / ImageConversionModule: Texture, Texture2D, RenderTexture,
// TextureFormat, Sprite, GL.Clear). Pixels are kept in memory as RGBA bytes, rows from the bottom
// up as in Unity; images are decoded and encoded by ImageMagick (Magick.NET).
using System;
using ImageMagick;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7,
    }

    /// <summary>Base of all textures. Pixels: RGBA bytes, width*height*4, row 0 at the bottom.</summary>
    public abstract class Texture : Object
    {
        [SerializeField] protected int m_Width;
        [SerializeField] protected int m_Height;
        [SerializeField] protected byte[] m_Data = new byte[0];

        protected Texture()
        {
            name = "";
        }

        public int width
        {
            get { return m_Width; }
        }

        public int height
        {
            get { return m_Height; }
        }

        /// <summary>Resizes the pixel store; the new contents are transparent black.</summary>
        internal void AllocatePixels(int w, int h)
        {
            if (w < 0 || h < 0)
            {
                throw new ArgumentException("Texture dimensions must be positive.");
            }
            m_Width = w;
            m_Height = h;
            m_Data = new byte[(long)w * h * 4];
        }

        /// <summary>Not Unity API: the raw pixel store (RGBA bytes, bottom row first), shared with the video stand-in.</summary>
        internal byte[] PixelData
        {
            get
            {
                long needed = (long)m_Width * m_Height * 4;
                if (m_Data == null || m_Data.Length != needed)
                {
                    byte[] data = new byte[needed];
                    if (m_Data != null)
                    {
                        Array.Copy(m_Data, data, Math.Min(m_Data.Length, data.Length));
                    }
                    m_Data = data;
                }
                return m_Data;
            }
        }

        internal Color32 ReadTexel(int x, int y)
        {
            byte[] d = PixelData;
            int i = (y * m_Width + x) * 4;
            return new Color32(d[i], d[i + 1], d[i + 2], d[i + 3]);
        }

        internal void FillPixels(Color32 c)
        {
            byte[] d = PixelData;
            for (int i = 0; i < d.Length; i += 4)
            {
                d[i] = c.r;
                d[i + 1] = c.g;
                d[i + 2] = c.b;
                d[i + 3] = c.a;
            }
        }

        internal void WriteTexel(int x, int y, Color32 c)
        {
            byte[] d = PixelData;
            int i = (y * m_Width + x) * 4;
            d[i] = c.r;
            d[i + 1] = c.g;
            d[i + 2] = c.b;
            d[i + 3] = c.a;
        }

        /// <summary>Texture coordinates wrap around (Unity's default wrap mode, Repeat).</summary>
        internal static int WrapCoordinate(int value, int size)
        {
            return ((value % size) + size) % size;
        }

        /// <summary>Bilinear sample at normalised (u, v), texel centres at (i + 0.5) / size, wrapping around.</summary>
        internal Color SampleBilinear(float u, float v)
        {
            if (m_Width <= 0 || m_Height <= 0)
            {
                return new Color(0f, 0f, 0f, 0f);
            }
            float fx = u * m_Width - 0.5f;
            float fy = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(fx);
            int y0 = (int)Math.Floor(fy);
            float tx = fx - x0;
            float ty = fy - y0;
            int xa = WrapCoordinate(x0, m_Width);
            int xb = WrapCoordinate(x0 + 1, m_Width);
            int ya = WrapCoordinate(y0, m_Height);
            int yb = WrapCoordinate(y0 + 1, m_Height);
            Color c00 = ReadTexel(xa, ya);
            Color c10 = ReadTexel(xb, ya);
            Color c01 = ReadTexel(xa, yb);
            Color c11 = ReadTexel(xb, yb);
            Color bottom = Color.LerpUnclamped(c00, c10, tx);
            Color top = Color.LerpUnclamped(c01, c11, tx);
            return Color.LerpUnclamped(bottom, top, ty);
        }
    }

    public sealed class Texture2D : Texture
    {
        [SerializeField] private TextureFormat m_Format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Format = textureFormat;
            AllocatePixels(width, height);
            // A new Unity texture is not blank: its pixels read back as (205, 205, 205, 205).
            FillPixels(new Color32(205, 205, 205, 205));
        }

        public TextureFormat format { get { return m_Format; } }

        private static bool HasAlpha(TextureFormat f)
        {
            switch (f)
            {
                case TextureFormat.RGB24:
                    return false;
                default:
                    return true;
            }
        }

        private Color32 Stored(Color32 c)
        {
            if (!HasAlpha(m_Format))
            {
                c.a = 255;
            }
            return c;
        }

        // ---------------------------------------------------------------- decoding and encoding

        /// <summary>
        /// Decodes a PNG or JPEG (the formats Unity's LoadImage reads) with ImageMagick and replaces size, format and
        /// pixels: PNG gives RGBA32, JPEG gives RGB24. Other data: returns false and the texture becomes Unity's 8x8
        /// "missing" image.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            return LoadImage(data, false);
        }

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            bool png = data.Length >= 8 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47;
            bool jpeg = data.Length >= 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF;
            if (png || jpeg)
            {
                try
                {
                    using (MagickImage image = new MagickImage(data))
                    {
                        ToRgb(image);
                        int w = (int)image.Width;
                        int h = (int)image.Height;
                        byte[] topDown;
                        using (IPixelCollection<byte> pixels = image.GetPixels())
                        {
                            topDown = pixels.ToByteArray(PixelMapping.RGBA);
                        }
                        m_Format = png ? TextureFormat.RGBA32 : TextureFormat.RGB24;
                        m_Width = w;
                        m_Height = h;
                        m_Data = FlipRows(topDown, w, h);
                        if (!png)
                        {
                            for (int i = 3; i < m_Data.Length; i += 4)
                            {
                                m_Data[i] = 255;
                            }
                        }
                        return true;
                    }
                }
                catch (MagickException)
                {
                    // falls through to the "missing" image, as a corrupt file does in Unity
                }
            }
            SetMissingImage();
            return false;
        }

        /// <summary>Makes the decoded image 8-bit sRGB red/green/blue(/alpha), whatever its colour space.</summary>
        private static void ToRgb(MagickImage image)
        {
            if (image.ColorSpace != ColorSpace.sRGB && image.ColorSpace != ColorSpace.RGB)
            {
                image.ColorSpace = ColorSpace.sRGB;
            }
            image.ColorType = image.HasAlpha ? ColorType.TrueColorAlpha : ColorType.TrueColor;
            image.Depth = 8;
        }

        private void SetMissingImage()
        {
            // Unity shows a red question mark on white; a red and white checker stands in for it.
            m_Format = TextureFormat.RGBA32;
            AllocatePixels(8, 8);
            for (int y = 0; y < 8; y++)
            {
                for (int x = 0; x < 8; x++)
                {
                    bool red = ((x / 2) + (y / 2)) % 2 == 0;
                    WriteTexel(x, y, red ? new Color32(255, 0, 0, 255) : new Color32(255, 255, 255, 255));
                }
            }
        }

        private static byte[] FlipRows(byte[] src, int w, int h)
        {
            byte[] dst = new byte[src.Length];
            int stride = w * 4;
            for (int y = 0; y < h; y++)
            {
                Buffer.BlockCopy(src, y * stride, dst, (h - 1 - y) * stride, stride);
            }
            return dst;
        }

        private byte[] Encode(MagickFormat magickFormat, int quality)
        {
            if (m_Width <= 0 || m_Height <= 0)
            {
                return null;
            }
            bool alpha = magickFormat == MagickFormat.Png && HasAlpha(m_Format);
            byte[] topDown = FlipRows(PixelData, m_Width, m_Height);
            byte[] input;
            if (alpha)
            {
                input = topDown;
            }
            else
            {
                input = new byte[m_Width * m_Height * 3];
                for (int i = 0, j = 0; i < topDown.Length; i += 4, j += 3)
                {
                    input[j] = topDown[i];
                    input[j + 1] = topDown[i + 1];
                    input[j + 2] = topDown[i + 2];
                }
            }
            PixelReadSettings settings = new PixelReadSettings((uint)m_Width, (uint)m_Height, StorageType.Char, alpha ? PixelMapping.RGBA : PixelMapping.RGB);
            using (MagickImage image = new MagickImage())
            {
                image.ReadPixels(input, settings);
                image.Depth = 8;
                image.Format = magickFormat;
                if (magickFormat == MagickFormat.Jpeg)
                {
                    image.Quality = (uint)Mathf.Clamp(quality, 1, 100);
                }
                return image.ToByteArray();
            }
        }

        /// <summary>PNG bytes of the pixels (RGBA, or RGB for formats without alpha).</summary>
        public byte[] EncodeToPNG()
        {
            return Encode(MagickFormat.Png, 0);
        }

        /// <summary>JPEG bytes of the pixels; quality 1..100, 75 by default as in Unity.</summary>
        public byte[] EncodeToJPG()
        {
            return Encode(MagickFormat.Jpeg, 75);
        }

        // ---------------------------------------------------------------- pixels

        /// <summary>Bilinear sample at (u, v) in [0, 1], v = 0 at the bottom; outside, the texture wraps around.</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            return SampleBilinear(u, v);
        }

        /// <summary>Left to right, bottom to top. Only level 0 is kept here.</summary>
        public Color[] GetPixels(int miplevel)
        {
            if (miplevel != 0)
            {
                throw new ArgumentException("Invalid mip level " + miplevel);
            }
            Color[] result = new Color[m_Width * m_Height];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = ReadTexel(i % m_Width, i / m_Width);
            }
            return result;
        }

        /// <summary>Level 0 only holds pixels here; the mipmaps are computed from it when read.</summary>
        public void SetPixels(Color[] colors, int miplevel)
        {
            if (colors == null)
            {
                throw new ArgumentNullException(nameof(colors));
            }
            if (miplevel != 0)
            {
                return;
            }
            if (colors.Length < m_Width * m_Height)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            for (int i = 0; i < m_Width * m_Height; i++)
            {
                WriteTexel(i % m_Width, i / m_Width, Stored(colors[i]));
            }
        }

        /// <summary>Uploads to the GPU in Unity; here the pixels are already where they are read from.</summary>
        public void Apply()
        {
        }

        /// <summary>
        /// Copies the rectangle source (pixels, from the bottom-left) of RenderTexture.active into this texture at
        /// (destX, destY). With no active render texture the screen is read; nothing is drawn on it here, so it reads black.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture active = RenderTexture.active;
            int srcW = active != null ? active.width : Screen.width;
            int srcH = active != null ? active.height : Screen.height;
            int sx0 = (int)source.x;
            int sy0 = (int)source.y;
            int w = (int)source.width;
            int h = (int)source.height;
            if (sx0 < 0 || sy0 < 0 || sx0 + w > srcW || sy0 + h > srcH)
            {
                Debug.LogError("Trying to read pixels out of bounds");
            }
            for (int j = 0; j < h; j++)
            {
                int sy = sy0 + j;
                int dy = destY + j;
                if (sy < 0 || sy >= srcH || dy < 0 || dy >= m_Height)
                {
                    continue;
                }
                for (int i = 0; i < w; i++)
                {
                    int sx = sx0 + i;
                    int dx = destX + i;
                    if (sx < 0 || sx >= srcW || dx < 0 || dx >= m_Width)
                    {
                        continue;
                    }
                    Color32 c = active != null ? active.ReadTexel(sx, sy) : new Color32(0, 0, 0, 255);
                    WriteTexel(dx, dy, Stored(c));
                }
            }
        }
    }

    /// <summary>
    /// A texture cameras and video players draw into. Its pixels (RGBA bytes, bottom row first) live in memory:
    /// GL.Clear fills them, Texture2D.ReadPixels reads them.
    /// </summary>
    public class RenderTexture : Texture
    {
        private static RenderTexture sActive;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            AllocatePixels(width, height);
        }

        /// <summary>The render texture ReadPixels reads and GL.Clear clears; null is the screen.</summary>
        public static RenderTexture active
        {
            get { return sActive != null ? sActive : null; }
            set { sActive = value; }
        }

        /// <summary>Not Unity API: fills every pixel with one colour.</summary>
        public void Fill(Color color)
        {
            FillPixels(color);
        }
    }

    /// <summary>A rectangle of a Texture2D, as UI images show it.</summary>
    public sealed class Sprite : Object
    {
        [SerializeField] private Texture2D m_Texture;

        private Sprite()
        {
            name = "";
        }

        /// <summary>The rectangle must lie inside the texture, as Unity checks; otherwise an error is logged and null returned.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null)
            {
                return null;
            }
            if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
            {
                Debug.LogError("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a " + texture.width + "x" + texture.height + " texture.");
                return null;
            }
            Sprite sprite = new Sprite();
            sprite.m_Texture = texture;
            return sprite;
        }

        public Texture2D texture { get { return m_Texture; } }
    }

    public static class GL
    {
        /// <summary>Clears RenderTexture.active to backgroundColor when clearColor is set (the screen is not kept here).</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            RenderTexture target = RenderTexture.active;
            if (clearColor && target != null)
            {
                target.Fill(backgroundColor);
            }
        }
    }
}
