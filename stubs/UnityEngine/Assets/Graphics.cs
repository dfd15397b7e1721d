// Stand-in for UnityEngine.Graphics: only Blit, which scales the source texture's pixels into the
// destination render texture (bilinear, or nearest pixel for a Point-filtered source, edges clamped)
// and makes the destination RenderTexture.active, as Unity's Blit does.
using System;

namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            if ((object)dest == null) return; // to the screen: not kept here
            RenderTexture.active = dest;
            Color[] src = source is Texture2D t2 ? t2.Pixels : source is RenderTexture rt ? rt.Pixels : null;
            int sw = source != null ? source.width : 0, sh = source != null ? source.height : 0;
            Color[] dst = dest.Pixels;
            int dw = dest.width, dh = dest.height;
            if (src == null || sw == 0 || sh == 0) return;
            bool point = source.filterMode == FilterMode.Point;
            for (int y = 0; y < dh; y++)
            {
                // Sample at the destination pixel's centre, in source pixel coordinates.
                float fy = (y + 0.5f) * sh / dh - 0.5f;
                for (int x = 0; x < dw; x++)
                {
                    float fx = (x + 0.5f) * sw / dw - 0.5f;
                    if (point)
                    {
                        int px = Mathf.Clamp((int)Math.Floor(fx + 0.5f), 0, sw - 1), py = Mathf.Clamp((int)Math.Floor(fy + 0.5f), 0, sh - 1);
                        dst[y * dw + x] = src[py * sw + px];
                        continue;
                    }
                    int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
                    float tx = fx - x0, ty = fy - y0;
                    int xa = Mathf.Clamp(x0, 0, sw - 1), xb = Mathf.Clamp(x0 + 1, 0, sw - 1);
                    int ya = Mathf.Clamp(y0, 0, sh - 1), yb = Mathf.Clamp(y0 + 1, 0, sh - 1);
                    Color bottom = Color.LerpUnclamped(src[ya * sw + xa], src[ya * sw + xb], tx);
                    Color top = Color.LerpUnclamped(src[yb * sw + xa], src[yb * sw + xb], tx);
                    dst[y * dw + x] = Color.LerpUnclamped(bottom, top, ty);
                }
            }
        }
    }
}
