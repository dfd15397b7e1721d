/*
 * Draws an arrow at the edge of a container that points toward a world position while that
 * position is outside the container. A zero target means no target. Each frame the target is
 * converted to canvas coordinates, clamped to the container edges, and the arrow image is turned
 * toward the target.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace CalleRio
{
    public class HintPointer : MonoBehaviour
    {
        Vector3 thePosition;
        Vector3 theTargetPosition;

        public Camera Camera;
        public CanvasScaler CanvasScaler;

        public RectTransform Image;
        public RectTransform ImageContainer;
        public RectTransform Pointer;
        public RectTransform Container;

        void Awake()
        {
            Image.DOLocalMoveY(0, 1.0f).SetLoops(-1);
        }

        /// <summary>
        /// A zero vector hides the pointer, and Update then skips all work.
        /// </summary>
        public void SetTarget(Vector3 target)
        {
            theTargetPosition = target;
            Pointer.gameObject.SetActive(target != Vector3.zero);
        }

        void Update()
        {
            if (theTargetPosition != Vector3.zero)
            {
                thePosition = Camera.WorldToViewportPoint(theTargetPosition);
                thePosition.x = thePosition.x * CanvasScaler.CanvasWidth();
                // Canvas y is measured downward from the top as negative values, then adjusted by
                // the container's top offset. With a reference height of 1920 and viewport y 0.75,
                // this gives -480 before that offset.
                thePosition.y = -(CanvasScaler.referenceResolution.y - thePosition.y * CanvasScaler.referenceResolution.y) - (Container.offsetMax.y);

                bool hideX = thePosition.x < 0 || thePosition.x > Container.rect.width;
                bool hideY = thePosition.y > 0 || thePosition.y < -Container.rect.height;

                // The pointer is shown only while the target lies outside the container.
                Pointer.gameObject.SetActive(hideX || hideY);

                thePosition.x = thePosition.x > 0 ? thePosition.x > Container.rect.width ? Container.rect.width : thePosition.x : 0;
                thePosition.y = thePosition.y < 0 ? thePosition.y < -Container.rect.height ? -Container.rect.height : thePosition.y : 0;

                Pointer.anchoredPosition = thePosition;

                Quaternion rot = Quaternion.LookRotation(theTargetPosition - Pointer.position, Vector3.forward);

                // Never rotate in X or Y
                rot.x = 0;
                rot.y = 0;

                ImageContainer.rotation = rot;
            }
        }
    }
}
