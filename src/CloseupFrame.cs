/*
 * Shows a picture-in-picture view of the island, with UICam drawing a frame and Cam drawing a path
 * flythrough inside it. Both views grow from a point with DOTween rect tweens on Start and shrink
 * back in Close. Update flies Cam along the middle third of one path, then moves to the next path
 * index. IslandNavigation must be assigned before Start, since Start and InitPath read it.
 */
using DG.Tweening;
using UnityEngine;

namespace CalleRio
{
    public class CloseupFrame : MonoBehaviour
    {
        private const float DurationPerPath = 5f;
        private const float PathStart = 0.333f;
        private const float PathEnd = 0.667f;
        private const float MarginY = 0.02f;
        private const float Height = 0.2f;
        private const float Border = 0.025f;

        private PathNavigation theCurrentPath;
        private int thePathIndex;

        public Camera Cam;
        public Camera UICam;
        public IslandNavigation IslandNavigation;

        private void Start()
        {
            const float aspectRatio = 16f / 9f;
            float currentAspectRatio = (float)Screen.width / Screen.height;

            // Frame width in viewport units, chosen so the frame is 16:9 in pixels on any screen:
            // on a 4:3 screen hh = 0.2 / 1.333 * 1.778 ≈ 0.267, while on a 16:9 screen it is 0.2.
            float hh = Height / currentAspectRatio * aspectRatio;
            // Dividing by the aspect makes the side border the same pixel size as marginY, 0.5% of
            // the screen height, on every screen.
            float bs = hh * Border / aspectRatio;

            float marginY = Height * Border;

            float x = 0.5f - hh / 2;
            float y = 0.17f;

            Rect frameRect = new Rect(x, y, hh, Height);
            Rect camRect = new Rect(x + bs, y + marginY, hh - bs * 2, Height - marginY * 2);

            // Start at zero size in the frame's centre so the DORect tweens grow the frame out.
            UICam.rect = new Rect(x + hh / 2, y + Height / 2, 0, 0);
            Cam.rect = UICam.rect;

            UICam.DORect(frameRect, 0.4f).SetEase(Ease.OutQuad);
            Cam.DORect(camRect, 0.4f).SetEase(Ease.OutQuad);
            Cam.backgroundColor = IslandNavigation.CloseupFrameBackground;

            InitPath();
        }

        private void InitPath()
        {
            theCurrentPath = IslandNavigation.GetPathByIndex(thePathIndex);
            theCurrentPath.Cam = Cam;
            theCurrentPath.Zoom = 1f;
            theCurrentPath.Elevation = 0.5f;
            theCurrentPath.PathPosition = PathStart;
        }

        private void Update()
        {
            var cameraPos = theCurrentPath.GetCameraPosition();
            var lookAt = theCurrentPath.GetCameraLookAt();

            Cam.transform.position = cameraPos;
            Cam.transform.LookAt(lookAt);

            // Covers PathStart to PathEnd in DurationPerPath seconds, so 0.334 / 5 ≈ 0.067 of the
            // path passes per second.
            theCurrentPath.PathPosition += Time.deltaTime * (PathEnd - PathStart) / DurationPerPath;

            if (theCurrentPath.PathPosition >= PathEnd)
            {
                // Wraps back to path 0 after the last one.
                thePathIndex = (thePathIndex + 1) % IslandNavigation.GetPathCount();

                InitPath();
            }
        }

        public void Close()
        {
            Rect camRect = new Rect(UICam.rect.center, Vector2.zero);

            UICam.DORect(camRect, 0.4f).SetEase(Ease.OutCubic);
            // Both rects collapse to the frame's centre; the GameObject is destroyed only when
            // Cam's tween completes.
            Cam.DORect(camRect, 0.4f).SetEase(Ease.OutCubic).OnComplete(() => Destroy(gameObject));
        }

        private void OnDestroy()
        {
            // Stops running rect tweens where they are, so they no longer write to the cameras.
            UICam.DOKill(false);
            Cam.DOKill(false);
        }

    }
}
