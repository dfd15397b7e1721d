// Stand-in for UnityEngine.UI's graphics and controls: Graphic, Image, RawImage, Selectable, Button,
// and the GraphicRaycaster that finds the active raycast targets under a screen point, topmost first.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public bool raycastTarget { get; set; } = true;
        public Material material { get; set; }
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();

        /// <summary>The graphic's screen rectangle through its canvas camera.</summary>
        internal Rect ScreenRect
        {
            get
            {
                var rt = rectTransform;
                var c = canvas;
                if (rt == null || c == null) return new Rect(0f, 0f, 0f, 0f);
                var corners = new Vector3[4];
                rt.GetWorldCorners(corners);
                var min = new Vector2(float.MaxValue, float.MaxValue);
                var max = new Vector2(float.MinValue, float.MinValue);
                foreach (var corner in corners)
                {
                    var s = c.WorldToScreen(corner);
                    min = Vector2.Min(min, s);
                    max = Vector2.Max(max, s);
                }
                // The bounding box of the projected corners is tested, so a rotated or tilted
                // graphic catches points outside its own shape. Unity's raycaster tests the
                // rectangle itself.
                return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
            }
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && interactable) onClick.Invoke();
        }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        internal static readonly List<GraphicRaycaster> s_Live = new List<GraphicRaycaster>();
        static GraphicRaycaster() => Engine.s_ResetHooks.Add(s_Live.Clear);

        void Awake() => s_Live.Add(this);
        void OnDestroy() => s_Live.Remove(this);

        Canvas OwnCanvas => GetComponent<Canvas>();
        public override Camera eventCamera => OwnCanvas?.EventCamera;
        internal int SortingOrder { get { var c = OwnCanvas; return c == null ? 0 : c.isRootCanvas || c.overrideSorting ? c.sortingOrder : 0; } }

        /// <summary>The active graphics with raycastTarget under this raycaster's canvas whose screen
        /// rectangle holds the point, topmost (drawn last, highest sorting order) first.</summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            if (!isActiveAndEnabled) return;
            var hits = new List<RaycastResult>();
            int depth = 0;
            Collect(transform, SortingOrder, eventData.position, hits, ref depth);
            resultAppendList.AddRange(hits.OrderByDescending(h => h.sortingOrder).ThenByDescending(h => h.depth));
        }

        void Collect(Transform t, int order, Vector2 point, List<RaycastResult> hits, ref int depth)
        {
            if (!t.gameObject.activeSelf) return;
            if (t != transform)
            {
                if (t.GetComponent<GraphicRaycaster>() != null) return;
                var nested = t.GetComponent<Canvas>();
                if (nested != null && nested.enabled && nested.overrideSorting) order = nested.sortingOrder;
            }
            depth++;
            var g = t.GetComponent<Graphic>();
            // Only the rectangle is tested. Unity's Graphic.Raycast also asks raycast filters on
            // the object and its parents, such as masks. A graphic that a mask hides can therefore
            // still be hit in this stub.
            if (g != null && g.enabled && g.raycastTarget && g.ScreenRect.Contains(point))
                hits.Add(new RaycastResult { gameObject = t.gameObject, module = this, depth = depth, sortingOrder = order });
            foreach (Transform child in t) Collect(child, order, point, hits, ref depth);
        }
    }
}
