// Stand-in for UnityEngine.ImageConversion: the extension-method entry points for PNG encoding and
// loading, delegating to Texture2D.EncodeToPNG / Texture2D.LoadImage.
namespace UnityEngine
{
    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.EncodeToPNG();

        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) => tex.LoadImage(data, markNonReadable);

        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.LoadImage(data);
    }
}
