// Stand-in for UnityEngine.UI's ScrollRect (content moved by drags, kept inside its viewport), the
// layout groups in use (GridLayoutGroup, VerticalLayoutGroup), ContentSizeFitter and
// LayoutRebuilder. Layout runs once a frame after LateUpdate, deepest objects first.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType { Unrestricted, Elastic }

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        [NonSerialized] bool theDragging;
        [NonSerialized] Vector2 thePointerStart;
        [NonSerialized] Vector2 theContentStart;

        RectTransform ViewRect => viewport != null ? viewport : (RectTransform)transform;

        /// <summary>Nothing to do: the content has no inertia here.</summary>
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (!IsActive() || content == null) return;
            theDragging = true;
            thePointerStart = LocalPoint(eventData);
            theContentStart = content.anchoredPosition;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!theDragging || !IsActive() || content == null) return;
            var delta = LocalPoint(eventData) - thePointerStart;
            var pos = theContentStart;
            if (horizontal) pos.x += delta.x;
            if (vertical) pos.y += delta.y;
            content.anchoredPosition = pos;
            // With Elastic, the content stops hard at the edge here. Unity lets elastic content
            // stretch past the edge while dragging and then springs it back. Unity's MovementType
            // also has a Clamped value.
            if (movementType != MovementType.Unrestricted) Clamp();
        }

        public virtual void OnEndDrag(PointerEventData eventData) => theDragging = false;

        /// <summary>The pointer in the viewport's local space, through the pressing camera.</summary>
        Vector2 LocalPoint(PointerEventData eventData) =>
            UIGeometry.ScreenToLocal(ViewRect, eventData.position, eventData.pressEventCamera);

        /// <summary>Moves the content back so that it covers the viewport where it can; a smaller
        /// content stays at its pivot's side.</summary>
        void Clamp()
        {
            var view = ViewRect.rect;
            var corners = new Vector3[4];
            content.GetWorldCorners(corners);
            var toView = ViewRect.worldToLocalMatrix;
            var min = (Vector2)toView.MultiplyPoint3x4(corners[0]);
            var max = (Vector2)toView.MultiplyPoint3x4(corners[2]);
            var offset = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                float size = max[axis] - min[axis], viewSize = view.size[axis];
                if (size <= viewSize) offset[axis] = view.min[axis] - min[axis] + (viewSize - size) * content.pivot[axis];
                else if (min[axis] > view.min[axis]) offset[axis] = view.min[axis] - min[axis];
                else if (max[axis] < view.max[axis]) offset[axis] = view.max[axis] - max[axis];
            }
            content.anchoredPosition += offset;
        }
    }

    internal static class UIGeometry
    {
        /// <summary>Where the ray through a screen point meets the rect's plane, in its local space.</summary>
        public static Vector2 ScreenToLocal(RectTransform rt, Vector2 screen, Camera cam)
        {
            if (cam == null) return rt.InverseTransformPoint(new Vector3(screen.x, screen.y, rt.position.z));
            var ray = cam.ScreenPointToRay(screen);
            var normal = rt.forward;
            float denom = Vector3.Dot(normal, ray.direction);
            float t = Mathf.Approximately(denom, 0f) ? 0f : Vector3.Dot(rt.position - ray.origin, normal) / denom;
            return rt.InverseTransformPoint(ray.GetPoint(t));
        }
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }


    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();

        protected List<RectTransform> Children =>
            transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).OfType<RectTransform>().ToList();

        /// <summary>Places the children; returns the preferred size of this object.</summary>
        internal abstract Vector2 Arrange();

        protected static void Place(RectTransform child, float x, float y, Vector2 size)
        {
            child.anchorMin = child.anchorMax = new Vector2(0f, 1f);
            child.sizeDelta = size;
            child.anchoredPosition = new Vector2(x + size.x * child.pivot.x, -y - size.y * (1f - child.pivot.y));
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;

        internal override Vector2 Arrange()
        {
            var children = Children;
            int n = children.Count;
            var rt = (RectTransform)transform;
            int columns;
            if (constraint == Constraint.FixedColumnCount) columns = constraintCount;
            else if (constraint == Constraint.FixedRowCount) columns = Mathf.Max(1, Mathf.CeilToInt(n / (float)constraintCount));
            else columns = Mathf.Max(1, Mathf.FloorToInt((rt.rect.width - padding.horizontal + spacing.x) / (cellSize.x + spacing.x)));
            int rows = n == 0 ? 0 : Mathf.CeilToInt(n / (float)columns);
            for (int i = 0; i < n; i++)
                Place(children[i], padding.left + (i % columns) * (cellSize.x + spacing.x), padding.top + (i / columns) * (cellSize.y + spacing.y), cellSize);
            int usedColumns = Mathf.Min(columns, n);
            return new Vector2(padding.horizontal + usedColumns * cellSize.x + Mathf.Max(0, usedColumns - 1) * spacing.x,
                padding.vertical + rows * cellSize.y + Mathf.Max(0, rows - 1) * spacing.y);
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childControlWidth { get; set; }
    }

    /// <summary>Stacks the children from the top, each keeping its height; with childControlWidth
    /// they take the group's inner width.</summary>
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override Vector2 Arrange()
        {
            var rt = (RectTransform)transform;
            float y = padding.top, width = 0f;
            foreach (var child in Children)
            {
                var size = child.rect.size;
                // With childControlWidth, each child takes the full inner width, as Unity does
                // when childForceExpandWidth is on. With that option off, Unity sizes children
                // from their layout sizes instead.
                if (childControlWidth) size.x = rt.rect.width - padding.horizontal;
                Place(child, padding.left, y, size);
                y += size.y + spacing;
                width = Mathf.Max(width, size.x);
            }
            if (Children.Count > 0) y -= spacing;
            return new Vector2(width + padding.horizontal, y + padding.bottom);
        }
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, PreferredSize }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) => Layout(layoutRoot);

        internal static void LayoutAll()
        {
            foreach (var root in SceneData.LoadedRoots().ToArray())
                if (root.activeInHierarchy) Layout(root.transform);
        }

        /// <summary>Children first, so a group sees its children's final sizes.</summary>
        static void Layout(Transform t)
        {
            if (!t.gameObject.activeSelf) return;
            // Children are arranged before their parent places them. A width that a parent group
            // gives a child group therefore reaches that child's own layout only on the next pass.
            // Unity computes sizes bottom-up, then places top-down, horizontal before vertical.
            foreach (Transform child in t) Layout(child);
            var group = t.GetComponent<LayoutGroup>();
            // A ContentSizeFitter takes effect here only next to an enabled layout group. Unity's
            // fitter also sizes objects from other layout elements, such as a text's preferred
            // size.
            if (group == null || !group.enabled) return;
            var preferred = group.Arrange();
            var fitter = t.GetComponent<ContentSizeFitter>();
            if (fitter == null || !fitter.enabled || !(t is RectTransform rt)) return;
            var size = rt.sizeDelta;
            var parentSize = rt.parent is RectTransform p ? p.rect.size : Vector2.zero;
            if (fitter.horizontalFit == ContentSizeFitter.FitMode.PreferredSize) size.x = preferred.x - parentSize.x * (rt.anchorMax.x - rt.anchorMin.x);
            if (fitter.verticalFit == ContentSizeFitter.FitMode.PreferredSize) size.y = preferred.y - parentSize.y * (rt.anchorMax.y - rt.anchorMin.y);
            rt.sizeDelta = size;
        }
    }
}
