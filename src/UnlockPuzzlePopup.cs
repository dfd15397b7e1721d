/*
 * Shows a rendered preview of a puzzle in the popup's preview box.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CalleRio
{
    public class UnlockPuzzlePopup : MonoBehaviour
    {
        public GameObject PreviewBox;

        public void SetPreviewImage(PuzzleProperties properties)
        {
            // Requested texture size in device pixels is the box width times the canvas scale; for
            // example, 200 units at scale 1.5 gives 300.
            var size = (int)Mathf.Round(PreviewBox.GetComponent<RectTransform>().rect.width * UI.Shared.Canvas.scaleFactor);
            GamePreview.Shared.GetTexture(properties, size, GamePreview.Caching.All,
            image =>
            {
                var imageComponent = PreviewBox.GetComponent<RawImage>();
                imageComponent.texture = image;
                // The image is enabled only once a texture arrives, so the box stays blank until
                // the callback runs.
                imageComponent.enabled = true;
            });
        }
    }
}
