// Stand-in for UnityEngine.Texture2D: a readable texture with a real pixel buffer (row 0 is the bottom
// row). Stored values are clamped to [0, 1] and rounded to 8 bits per channel, as the 8-bit formats
// keep them; an RGB24 texture has no alpha and reads alpha 1. A new texture starts with every pixel
// (0, 0, 0, 0) (RGB24: opaque black). Apply does nothing: there is no GPU copy to update.
using System;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        Color[] m_Pixels;
        TextureFormat m_Format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Format = textureFormat;
            Allocate(Math.Max(0, width), Math.Max(0, height));
        }

        void Allocate(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color[width * height];
            Color blank = Store(new Color(0f, 0f, 0f, 0f));
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = blank;
        }

        /// <summary>The pixel buffer itself, bottom row first, for other stand-in parts (Graphics.Blit).</summary>
        internal Color[] Pixels => m_Pixels;

        Color Store(Color c)
        {
            c.r = Quantize(c.r); c.g = Quantize(c.g); c.b = Quantize(c.b);
            c.a = m_Format == TextureFormat.RGB24 ? 1f : Quantize(c.a);
            return c;
        }

        static float Quantize(float v) => (float)Math.Round(Mathf.Clamp01(v) * 255f) / 255f;

        /// <summary>The pixel at (x, y), coordinates clamped to the edges; clear for an empty texture.</summary>
        public Color GetPixel(int x, int y)
        {
            if (m_Pixels.Length == 0) return new Color(0f, 0f, 0f, 0f);
            x = Mathf.Clamp(x, 0, m_Width - 1);
            y = Mathf.Clamp(y, 0, m_Height - 1);
            return m_Pixels[y * m_Width + x];
        }

        /// <summary>Sets one pixel; coordinates outside the texture are ignored.</summary>
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = Store(color);
        }

        /// <summary>A copy of all pixels, row by row from the bottom.</summary>
        public Color[] GetPixels() => (Color[])m_Pixels.Clone();

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < m_Pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Store(colors[i]);
        }

        public Color32[] GetPixels32()
        {
            var result = new Color32[m_Pixels.Length];
            for (int i = 0; i < result.Length; i++) result[i] = m_Pixels[i];
            return result;
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < m_Pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Store(colors[i]);
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        /// <summary>
        /// Copies the source rectangle (pixels, bottom-left origin) of RenderTexture.active to (destX, destY)
        /// of this texture; parts outside either texture are skipped. With no active render texture (the
        /// screen, which is not kept here) nothing is copied.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RenderTexture rt = RenderTexture.active;
            if ((object)rt == null) return;
            Color[] src = rt.Pixels;
            int sx0 = (int)Math.Round(source.x), sy0 = (int)Math.Round(source.y);
            int w = (int)Math.Round(source.width), h = (int)Math.Round(source.height);
            for (int j = 0; j < h; j++)
            {
                int sy = sy0 + j, dy = destY + j;
                if (sy < 0 || sy >= rt.height || dy < 0 || dy >= m_Height) continue;
                for (int i = 0; i < w; i++)
                {
                    int sx = sx0 + i, dx = destX + i;
                    if (sx < 0 || sx >= rt.width || dx < 0 || dx >= m_Width) continue;
                    m_Pixels[dy * m_Width + dx] = Store(src[sy * rt.width + sx]);
                }
            }
        }

        /// <summary>A real PNG file (8-bit RGBA) of the texture.</summary>
        public byte[] EncodeToPNG() => PngCodec.Encode(m_Width, m_Height, GetPixels32());

        /// <summary>
        /// Loads a PNG (8-bit RGB or RGBA, non-interlaced): the texture takes the image's size, format
        /// ARGB32 and pixels, and true is returned. Bad data returns false and leaves the texture as it was.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            if (!PngCodec.TryDecode(data, out int width, out int height, out Color32[] pixels)) return false;
            m_Format = TextureFormat.ARGB32;
            Allocate(width, height);
            SetPixels32(pixels);
            return true;
        }
    }
}
