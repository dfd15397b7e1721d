/*
 * Moves a UI element with a single finger. Awake registers it with InputManager, and OnTouch maps
 * touch phases to drag steps and to IDragable callbacks. A drag lifts the element and turns off
 * its raycasting. Moves add the touch delta, converted from viewport fractions to canvas units. A
 * release tweens the element back to TargetPosition, and IsDragging stays true until that tween
 * ends.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using System.Collections.Generic;

namespace CalleRio
{
    public class Dragable : MonoBehaviour, IInteractable
    {
        private Image theImage;
        private bool theDragFlag;
        private Camera theCamera;
		private GraphicRaycaster theRaycaster;
        private CanvasScaler theCanvasScaler;
        private PointerEventData theEvent;

        public IDragable DragableObject;
        public float VerticalDragOffset = 0.0f;
        public Vector3 TargetPosition { get; private set; }
        public Vector2 TouchPosition { get; private set; }
        public Vector3 Position { get { return this.GetComponent<RectTransform>().anchoredPosition3D; } }
        public bool IsDragging { get { return this.theDragFlag; } }
        public bool EnableDrag = true;
        
        /// <summary>
        /// Returns true only when no notification is shown and this object is the topmost UI hit.
        /// The reused event is created in Awake, so this needs Awake to have run.
        /// </summary>
        public bool IsTouching(Vector2 screenPoint)
		{
			if (Util.GetTopNotification() != null) return false;

			this.theEvent.position = screenPoint;
			List<RaycastResult> uiRayCastResults = new List<RaycastResult>();
            this.theRaycaster.Raycast(this.theEvent, uiRayCastResults);
            
            if ( uiRayCastResults.Count > 0 )
            {
                return uiRayCastResults[0].gameObject == this.gameObject;
            }
			return false;
        }

        public void OnTouch(int touchCount, Touch[] touches)
        {
            if ( this.EnableDrag == false ) return;

            if ( touchCount > 0 )
            {
                // Only the first touch drives the drag.
                Touch touch = touches[0];
                TouchPosition = touch.position;

                switch (touch.phase)
                {
                    case TouchPhase.Began:
                        this.StartDrag();
                        // Shifts the anchored z by -1 without animating.
                        this.SetPosition( this.Position + Vector3.back, false );
                        this.DragableObject?.OnDragStart();   
                        break;

                    case TouchPhase.Stationary:
                        this.DragableObject?.OnDrag(false); 
                        break;

                    case TouchPhase.Moved:
                        this.Drag(touch);
                        this.DragableObject?.OnDrag(true);
                        break;

                    // OnDragEnd runs before CancelDrag reads TargetPosition, so the listener can
                    // set a new target that the return tween then uses.
                    case TouchPhase.Ended:
                    case TouchPhase.Canceled:
                        this.DragableObject?.OnDragEnd();
                        this.CancelDrag();
                        break;
                }
            }
        }

        public void OnTap(Vector2 screenPos) {}

        public void OnTouchEnd() {}

        protected virtual void Awake()
        {
            this.theImage = this.GetComponent<Image>();
            this.theEvent = new PointerEventData(EventSystem.current);
			this.theCanvasScaler = this.GetComponentInParent<CanvasScaler>();
			this.theRaycaster = this.GetComponentInParent<GraphicRaycaster>();
            InputManager.Instance.RegisterInteractable(this, 1);
        }

        /// <summary>
        /// Raycasting stays off during the tween, so the element can't be grabbed mid-flight. Delay
        /// and easing apply only when an Image exists.
        /// </summary>
        private void MoveToPosition(Vector3 pos, float delay = 0.0f, System.Action onComplete = null)
        {
            if ( this.theImage != null )
            {
                this.theImage.raycastTarget = false;
                this.GetComponent<RectTransform>().DOAnchorPos3D(pos, 0.25f).SetDelay(delay).SetEase(Ease.OutQuad).OnComplete(() =>
                {
                    this.theImage.raycastTarget = true;
                    onComplete?.Invoke();
                });
            }
            else
            {
                this.GetComponent<RectTransform>().DOAnchorPos3D(pos, 0.25f).OnComplete(() =>
                {
                    onComplete?.Invoke();
                });
            }
        }

        public void SetCamera(Camera camera)
        {
            this.theCamera = camera;
        }

        /// <summary>
        /// Converts the frame's delta to viewport fractions, then to canvas units. For example, a
        /// 54-pixel move on a 1080-pixel viewport is 0.05, which times a canvas width of 1080 gives
        /// 54 units. SetCamera must be called first.
        /// </summary>
        public void Drag(Touch touch)
        {
            Vector3 prevPos = this.theCamera.ScreenToViewportPoint((Vector3)(touch.position - touch.deltaPosition));
            Vector3 nextPos = this.theCamera.ScreenToViewportPoint((Vector3)touch.position) - prevPos;
            nextPos.x *= this.theCanvasScaler.CanvasWidth();
            nextPos.y *= this.theCanvasScaler.referenceResolution.y;
            this.GetComponent<RectTransform>().anchoredPosition3D += nextPos;
        }

        public void SetTargetPosition(Vector3 pos)
        {
            this.TargetPosition = pos;
        }

        public void SetPosition(Vector3 pos, bool animated = false, float delay = 0.0f)
        {
            if (animated)
            {
                this.MoveToPosition(pos, delay);
            }
            else
            {
                this.GetComponent<RectTransform>().anchoredPosition3D = pos;
            } 
        }

        public void StartDrag()
        {
            this.theDragFlag = true;
            // Raycasting stays off until the return tween completes.
            if (this.theImage != null) this.theImage.raycastTarget = false;
        }

        public void CancelDrag()
        {
            // The drag flag clears only when the tween ends, so IsDragging remains true while the
            // element flies back.
            this.MoveToPosition(this.TargetPosition, 0.0f, () =>
            {
                this.theDragFlag = false;
            });
        }

        protected virtual void OnDestroy()
        {
            // Completing a running return tween clears the drag flag, so a release already
            // reported is not reported again.
            this.GetComponent<RectTransform>().DOKill(true);
            InputManager.Instance?.UnregisterInteractable(this);

            // If the element is destroyed mid-drag, the listener still receives one drag end.
            if (this.theDragFlag)
            {
                this.DragableObject?.OnDragEnd();
            }
        }
    }
}
