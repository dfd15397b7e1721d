// Stand-in for UnityEngine.Texture (base of Texture2D and RenderTexture: size, filter and wrap modes)
// and the texture enums FilterMode, TextureWrapMode, TextureFormat, RenderTextureFormat and
// RenderTextureReadWrite (Unity's numeric values).
using System;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

    public enum RenderTextureReadWrite { Default = 0, sRGB = 2 }

    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        protected Texture() { }

        public int width => m_Width;
        public int height => m_Height;

        /// <summary>Bilinear by default; Graphics.Blit samples a Point-filtered source by nearest pixel.</summary>
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }
}
