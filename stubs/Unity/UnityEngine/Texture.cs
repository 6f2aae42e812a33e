// Stand-in for Unity's textures (UnityEngine.CoreModule / ImageConversionModule: Texture, Texture2D, RenderTexture,
// TextureFormat, Sprite, Graphics.Blit, GL.Clear). Pixels are kept in memory as RGBA bytes, rows from the bottom
// up as in Unity; images are decoded and encoded by ImageMagick (Magick.NET).
using System;
using System.Collections.Generic;
using ImageMagick;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        RHalf = 15,
        RGHalf = 16,
        RGBAHalf = 17,
        RFloat = 18,
        RGFloat = 19,
        RGBAFloat = 20,
        RG16 = 62,
        R8 = 63,
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Shadowmap = 3,
        RGB565 = 4,
        ARGB4444 = 5,
        ARGB1555 = 6,
        Default = 7,
        ARGB2101010 = 8,
        DefaultHDR = 9,
        ARGBFloat = 11,
        RGFloat = 12,
        RGHalf = 13,
        RFloat = 14,
        RHalf = 15,
        R8 = 16,
        BGRA32 = 20,
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3,
    }

    public enum SpriteMeshType
    {
        FullRect = 0,
        Tight = 1,
    }

    public class UnityException : Exception
    {
        public UnityException()
        {
        }

        public UnityException(string message) : base(message)
        {
        }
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

        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        public virtual int width
        {
            get { return m_Width; }
            set { throw new NotImplementedException("Texture.width can only be set on a RenderTexture."); }
        }

        public virtual int height
        {
            get { return m_Height; }
            set { throw new NotImplementedException("Texture.height can only be set on a RenderTexture."); }
        }

        public virtual int mipmapCount { get { return 1; } }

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

        internal void WriteTexel(int x, int y, Color32 c)
        {
            byte[] d = PixelData;
            int i = (y * m_Width + x) * 4;
            d[i] = c.r;
            d[i + 1] = c.g;
            d[i + 2] = c.b;
            d[i + 3] = c.a;
        }

        internal static int WrapCoordinate(int value, int size, TextureWrapMode mode)
        {
            if (size <= 0)
            {
                return 0;
            }
            switch (mode)
            {
                case TextureWrapMode.Clamp:
                    return value < 0 ? 0 : (value >= size ? size - 1 : value);
                case TextureWrapMode.Mirror:
                {
                    int period = size * 2;
                    int m = ((value % period) + period) % period;
                    return m < size ? m : period - 1 - m;
                }
                case TextureWrapMode.MirrorOnce:
                {
                    int m = value < 0 ? -value - 1 : value;
                    return m >= size ? size - 1 : m;
                }
                default:
                    return ((value % size) + size) % size;
            }
        }

        /// <summary>Bilinear sample at normalised (u, v), texel centres at (i + 0.5) / size, wrapping by wrapMode.</summary>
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
            int xa = WrapCoordinate(x0, m_Width, wrapMode);
            int xb = WrapCoordinate(x0 + 1, m_Width, wrapMode);
            int ya = WrapCoordinate(y0, m_Height, wrapMode);
            int yb = WrapCoordinate(y0 + 1, m_Height, wrapMode);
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
        [SerializeField] private bool m_MipChain;
        [SerializeField] private bool m_IsReadable = true;
        [SerializeField] private bool m_Linear;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Format = textureFormat;
            m_MipChain = mipChain;
            m_Linear = linear;
            AllocatePixels(width, height);
            // A new Unity texture is not blank: its pixels read back as (205, 205, 205, 205).
            Fill(new Color32(205, 205, 205, 205));
        }

        public TextureFormat format { get { return m_Format; } }

        public override int mipmapCount
        {
            get
            {
                if (!m_MipChain)
                {
                    return 1;
                }
                int count = 1;
                int size = Math.Max(m_Width, m_Height);
                while (size > 1)
                {
                    size >>= 1;
                    count++;
                }
                return count;
            }
        }

        private void Fill(Color32 c)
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

        private static bool HasAlpha(TextureFormat f)
        {
            switch (f)
            {
                case TextureFormat.RGB24:
                case TextureFormat.RGB565:
                case TextureFormat.R16:
                case TextureFormat.R8:
                case TextureFormat.RG16:
                case TextureFormat.DXT1:
                case TextureFormat.RHalf:
                case TextureFormat.RGHalf:
                case TextureFormat.RFloat:
                case TextureFormat.RGFloat:
                    return false;
                default:
                    return true;
            }
        }

        private void CheckReadable()
        {
            if (!m_IsReadable)
            {
                throw new UnityException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts. You can make the texture readable in the Texture Import Settings.");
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
                        m_IsReadable = !markNonReadable;
                        return true;
                    }
                }
                catch (MagickException)
                {
                    // falls through to the "missing" image, as a corrupt file does in Unity
                }
            }
            SetMissingImage();
            m_IsReadable = !markNonReadable;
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
            CheckReadable();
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
            return EncodeToJPG(75);
        }

        public byte[] EncodeToJPG(int quality)
        {
            return Encode(MagickFormat.Jpeg, quality);
        }

        /// <summary>Bilinear sample at (u, v) in [0, 1], v = 0 at the bottom; outside, the texture wraps by wrapMode.</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            CheckReadable();
            return SampleBilinear(u, v);
        }

        /// <summary>Left to right, bottom to top. Levels above 0 are the box-filtered mipmaps.</summary>
        public Color[] GetPixels(int miplevel)
        {
            CheckReadable();
            int w, h;
            Color32[] src = MipPixels(miplevel, out w, out h);
            Color[] result = new Color[src.Length];
            for (int i = 0; i < src.Length; i++)
            {
                result[i] = src[i];
            }
            return result;
        }

        /// <summary>Level 0 only holds pixels here; the mipmaps are computed from it when read.</summary>
        public void SetPixels(Color[] colors, int miplevel)
        {
            CheckReadable();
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

        private Color32[] MipPixels(int miplevel, out int w, out int h)
        {
            if (miplevel < 0 || miplevel >= mipmapCount)
            {
                throw new ArgumentException("Invalid mip level " + miplevel);
            }
            w = m_Width;
            h = m_Height;
            Color32[] level = new Color32[w * h];
            for (int i = 0; i < level.Length; i++)
            {
                level[i] = ReadTexel(i % Math.Max(1, w), i / Math.Max(1, w));
            }
            for (int m = 0; m < miplevel; m++)
            {
                int nw = Math.Max(1, w / 2);
                int nh = Math.Max(1, h / 2);
                Color32[] next = new Color32[nw * nh];
                for (int y = 0; y < nh; y++)
                {
                    for (int x = 0; x < nw; x++)
                    {
                        int r = 0, g = 0, b = 0, a = 0, n = 0;
                        for (int dy = 0; dy < 2; dy++)
                        {
                            for (int dx = 0; dx < 2; dx++)
                            {
                                int sx = Math.Min(w - 1, x * 2 + dx);
                                int sy = Math.Min(h - 1, y * 2 + dy);
                                Color32 c = level[sy * w + sx];
                                r += c.r;
                                g += c.g;
                                b += c.b;
                                a += c.a;
                                n++;
                            }
                        }
                        next[y * nw + x] = new Color32((byte)(r / n), (byte)(g / n), (byte)(b / n), (byte)(a / n));
                    }
                }
                level = next;
                w = nw;
                h = nh;
            }
            return level;
        }

        /// <summary>Uploads to the GPU in Unity; here the pixels are already where they are read from.</summary>
        public void Apply()
        {
            Apply(true, false);
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (makeNoLongerReadable)
            {
                m_IsReadable = false;
            }
        }

        /// <summary>
        /// Copies the rectangle source (pixels, from the bottom-left) of RenderTexture.active into this texture at
        /// (destX, destY). With no active render texture the screen is read; nothing is drawn on it here, so it reads black.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            ReadPixels(source, destX, destY, true);
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            CheckReadable();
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
    /// the video stand-in writes frames into them (internal PixelData or SetPixels32), GL.Clear fills them,
    /// Texture2D.ReadPixels reads them.
    /// </summary>
    public class RenderTexture : Texture
    {
        [SerializeField] private int m_Depth;
        [SerializeField] private RenderTextureFormat m_Format;

        private static RenderTexture sActive;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Depth = depth;
            m_Format = format;
            AllocatePixels(width, height);
        }

        /// <summary>The render texture ReadPixels reads and GL.Clear clears; null is the screen.</summary>
        public static RenderTexture active
        {
            get { return sActive != null ? sActive : null; }
            set { sActive = value; }
        }

        public override int width
        {
            get { return m_Width; }
            set
            {
                if (value != m_Width)
                {
                    AllocatePixels(value, m_Height);
                }
            }
        }

        public override int height
        {
            get { return m_Height; }
            set
            {
                if (value != m_Height)
                {
                    AllocatePixels(m_Width, value);
                }
            }
        }

        /// <summary>Not Unity API: fills every pixel with one colour.</summary>
        public void Fill(Color color)
        {
            Color32 c = color;
            byte[] d = PixelData;
            for (int i = 0; i < d.Length; i += 4)
            {
                d[i] = c.r;
                d[i + 1] = c.g;
                d[i + 2] = c.b;
                d[i + 3] = c.a;
            }
        }
    }

    /// <summary>A rectangle of a Texture2D, as UI images show it.</summary>
    public sealed class Sprite : Object
    {
        [SerializeField] private Texture2D m_Texture;
        [SerializeField] private Rect m_Rect;
        [SerializeField] private Vector2 m_Pivot;
        [SerializeField] private float m_PixelsPerUnit = 100f;
        [SerializeField] private Vector4 m_Border;

        private Sprite()
        {
            name = "";
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero, false);
        }

        /// <summary>The rectangle must lie inside the texture, as Unity checks; otherwise an error is logged and null returned.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border, bool generateFallbackPhysicsShape)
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
            if (pixelsPerUnit <= 0f)
            {
                Debug.LogError("Sprite.Create: pixelsPerUnit must be greater than 0.");
                return null;
            }
            Sprite sprite = new Sprite();
            sprite.m_Texture = texture;
            sprite.m_Rect = rect;
            sprite.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            sprite.m_PixelsPerUnit = pixelsPerUnit;
            sprite.m_Border = border;
            return sprite;
        }

        public Texture2D texture { get { return m_Texture; } }
    }

    public static class GL
    {
        /// <summary>Clears RenderTexture.active to backgroundColor when clearColor is set (the screen is not kept here).</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            Clear(clearDepth, clearColor, backgroundColor, 1f);
        }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
        {
            RenderTexture target = RenderTexture.active;
            if (clearColor && target != null)
            {
                target.Fill(backgroundColor);
            }
        }
    }
}
