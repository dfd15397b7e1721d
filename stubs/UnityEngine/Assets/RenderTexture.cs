// Stand-in for UnityEngine.RenderTexture: a render target with a pixel buffer (row 0 at the bottom).
// Nothing is drawn into it except by Camera.Render (which fills it with the background colour through
// Fill) and Graphics.Blit. A new render texture is (0, 0, 0, 0). GetTemporary makes a new one each time.
using System;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        Color[] m_Pixels;

        public RenderTexture(int width, int height, int depth)
        {
            m_Width = Math.Max(0, width);
            m_Height = Math.Max(0, height);
            m_Pixels = new Color[m_Width * m_Height];
        }

        /// <summary>The render target that ReadPixels reads from; null stands for the screen.</summary>
        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0,
            RenderTextureFormat format = RenderTextureFormat.Default,
            RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
        {
            return new RenderTexture(width, height, depthBuffer);
        }

        /// <summary>Gives the texture back; it is not pooled here, so this does nothing.</summary>
        public static void ReleaseTemporary(RenderTexture temp) { }

        /// <summary>The pixel buffer itself, bottom row first, for other stand-in parts.</summary>
        internal Color[] Pixels => m_Pixels;

        /// <summary>Sets every pixel to c (the Camera stand-in's "render").</summary>
        internal void Fill(Color c)
        {
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = c;
        }
    }
}
