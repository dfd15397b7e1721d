/*
 * Lays out draggable triangle pieces left to right in a tray container and tracks which piece
 * indexes are currently in it. AddTriangle sizes a piece from the container height, appends it
 * after the active children, and refuses it when it would overflow the width. RemoveTriangle
 * shifts the pieces after the removed one to the left. The drawer registers itself as a background
 * interactable with the input manager, but only IsTouching does any work; the touch callbacks are
 * empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CalleRio
{
    public class GameDrawer : MonoBehaviour, IInteractable
    {
        /// <summary>
        /// Spacing and the clamp range for a piece's slot width, in container units.
        /// </summary>
        static readonly float HorizontalSpacing = 10;
        static readonly float MinimumWidth = 100;
        static readonly float MaximumWidth = 150;

        PointerEventData theEvent;
        GraphicRaycaster theRaycaster;
        List<int> theIndexes;

        public Camera GameCamera;
        public Camera CanvasCamera;

        public GameObject trianglePrefab;
        public GameObject container;

        Vector3 theDragOrigin = Vector3.zero;

        /// <summary>
        /// True only when the topmost UI raycast hit is this object itself; a hit on a child or on
        /// anything above it returns false. The pointer event is reused between calls.
        /// </summary>
        public bool IsTouching(Vector2 screenPoint)
        {
            theEvent.position = screenPoint;

            List<RaycastResult> hits = new List<RaycastResult>();
            theRaycaster.Raycast(theEvent, hits);

            if (hits.Count > 0 && hits[0].gameObject == gameObject)
            {
                return true;
            }

            return false;
        }

        public void OnTouch(int touchCount, Touch[] touches) { }
        public void OnTap(Vector2 screenPos) { }
        public void OnTouchEnd() { }

        /// <summary>
        /// Registration here pairs with the unregistration in OnDestroy.
        /// </summary>
        void Awake()
        {
            theEvent = new PointerEventData(EventSystem.current);
            theRaycaster = GetComponentInParent<GraphicRaycaster>();
            theIndexes = new List<int>();

            InputManager.Instance.RegisterInteractable(this, (int)InteractableOrder.Background);
        }

        public bool ContainsIndex(int index)
        {
            return theIndexes.Contains(index);
        }

        public Triangle AddTriangle(Mesh triangle, Mesh targetMesh, int index, bool showWithDelay = false)
        {
            Bounds triangleBounds = triangle.bounds;
            RectTransform containerRt = container.GetComponent<RectTransform>();

            // Scales the piece so its height fills 60% of the container height, then clamps the
            // slot width. For example, a container 200 high and a triangle 2 high give scale 60. A
            // width of 3 becomes 180, which is over 150, so the scale drops to 50 and the width to
            // 150. An overly narrow piece only gets a wider slot; its scale stays the same.
            float scaleX = (containerRt.rect.height / triangleBounds.size.y) * 0.6f;
            float width = triangle.bounds.size.x * scaleX;

            if (width > MaximumWidth)
            {
                scaleX *= MaximumWidth / width;
                width = MaximumWidth;
            }
            else if (width < MinimumWidth)
            {
                width = MinimumWidth;
            }

            // Only active children count toward the next x, so a piece that RemoveTriangle has
            // deactivated but not yet destroyed takes no space.
            float x = HorizontalSpacing;

            for (int i = 0; i < container.transform.childCount; i++)
            {
                var child = container.transform.GetChild(i);

                if (child.gameObject != null && child.gameObject.activeSelf == true)
                {
                    x += child.GetComponent<RectTransform>().sizeDelta.x + HorizontalSpacing;
                }
            }

            // A null return means the tray is full, and callers must handle it; nothing is created
            // or recorded.
            if (x + width > containerRt.rect.width)
            {
                return null;
            }

            GameObject go = GameObject.Instantiate(trianglePrefab, container.transform);
            go.name = UnityEngine.Random.Range(100, 999).ToString();

            RectTransform rt = go.GetComponent<RectTransform>();
            Triangle theTriangle = go.GetComponent<Triangle>();
            theTriangle.GameCamera = GameCamera;
            theTriangle.CanvasCamera = CanvasCamera;
            theTriangle.SetMesh(triangle, targetMesh, index, scaleX);
            go.layer = gameObject.layer;
            rt.sizeDelta = new Vector2(width, rt.sizeDelta.y);

            Dragable dragable = theTriangle.GetComponent<Dragable>();

            dragable.SetCamera(CanvasCamera);
            // The piece's rest position is its prefab anchored position moved x to the right and
            // one unit back in z, and it is placed there without animation.
            dragable.SetTargetPosition(rt.anchoredPosition3D + Vector3.back + (Vector3.right * x));
            dragable.SetPosition(dragable.TargetPosition, false);
            theTriangle.Show(showWithDelay);
            // Duplicate indexes are not prevented here; ContainsIndex lets callers check first.
            theIndexes.Add(index);

            return theTriangle;
        }

        /// <summary>
        /// Pieces are matched by Index, not by reference. Every piece after the match moves left by
        /// the removed slot width plus spacing, and pieces before it stay put. If no child matches,
        /// nothing changes.
        /// </summary>
        public void RemoveTriangle(Triangle triangle)
        {
            RectTransform rtToDestroy = null;

            for (int i = 0; i < container.transform.childCount; i++)
            {
                var child = container.transform.GetChild(i);
                Triangle childTriangle = child.GetComponent<Triangle>();

                if (childTriangle.Index == triangle.Index)
                {
                    rtToDestroy = child.GetComponent<RectTransform>();
                    theIndexes.Remove(childTriangle.Index);
                }
                else
                {
                    if (rtToDestroy != null)
                    {
                        var dragable = childTriangle.GetComponent<Dragable>();
                        dragable.SetTargetPosition(dragable.TargetPosition + Vector3.left * (rtToDestroy.sizeDelta.x + HorizontalSpacing));

                        if (!dragable.IsDragging)
                        {
                            dragable.CancelDrag();
                        }
                    }
                }
            }

            if (rtToDestroy != null)
            {
                // Deactivating before Destroy keeps the piece out of layout sums in the same
                // frame, since Unity destroys it only at the end of the frame.
                rtToDestroy.gameObject.SetActive(false);
                rtToDestroy.GetComponent<Triangle>().Clear();
                Destroy(rtToDestroy.gameObject);
            }
        }

        /// <summary>
        /// The index here is the child position in the container, not a triangle's Index value.
        /// </summary>
        public Triangle GetTriangle(int index)
        {
            if (index < container.transform.childCount)
            {
                return container.transform.GetChild(index).GetComponent<Triangle>();
            }

            return null;
        }

        /// <summary>
        /// Each child is a candidate with a chance that grows after every miss. With 4 children the
        /// chance starts at 25% and rises to 50, 75 and then 100 after three misses in a row.
        /// Inactive children also count as misses. With no children the loop does not run.
        /// </summary>
        public void ShineSome(bool withSound)
        {
            float originalProbability = 100f / container.transform.childCount;
            float probability = originalProbability;

            for (int i = 0; i < container.transform.childCount; i++)
            {
                bool hasShine = false;
                var child = container.transform.GetChild(i);
                Triangle childTriangle = child.GetComponent<Triangle>();

                if (childTriangle && childTriangle.gameObject.activeSelf && UnityEngine.Random.Range(0f, 100f) <= probability)
                {
                    childTriangle.Shine(withSound);
                    hasShine = true;
                }

                if (!hasShine)
                {
                    probability += originalProbability;
                }
            }
        }

        /// <summary>
        /// Shines every active triangle, with no random selection.
        /// </summary>
        public void ShineAll(bool withSound)
        {
            for (int i = 0; i < container.transform.childCount; i++)
            {
                var child = container.transform.GetChild(i);
                Triangle childTriangle = child.GetComponent<Triangle>();

                if (childTriangle && childTriangle.gameObject.activeSelf)
                {
                    childTriangle.Shine(withSound);
                }
            }
        }

        void OnDestroy()
        {
            InputManager.Instance?.UnregisterInteractable(this);
        }
    }
}
