// Stand-in for UnityEngine.EventSystems: the EventSystem turns each frame's touches into pointer
// events (press, click, potential drag, begin drag, drag, end drag) for the topmost raycast hit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract Camera eventCamera { get; }
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public BaseRaycaster module { get; set; }
        public float distance { get; set; }
        public int depth { get; set; }
        public int sortingOrder { get; set; }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
        public bool used { get; private set; }
        public void Use() => used = true;
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public bool eligibleForClick { get; set; }
        public bool dragging { get; set; }
        public Camera pressEventCamera => pointerPressRaycast.module?.eventCamera;
    }

    public static class ExecuteEvents
    {
        /// <summary>The object itself or its nearest ancestor with an active handler of T.</summary>
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Any()) return t.gameObject;
            return null;
        }

        static IEnumerable<T> Handlers<T>(GameObject go) =>
            go.GetComponents<Component>().Where(c => !(c is Behaviour b) || b.isActiveAndEnabled).OfType<T>();

        public static bool Execute<T>(GameObject target, Action<T> call) where T : IEventSystemHandler
        {
            if (target == null) return false;
            var handlers = Handlers<T>(target).ToList();
            foreach (var h in handlers) Engine.Guard(() => call(h));
            return handlers.Count > 0;
        }
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem theCurrent;
        public static EventSystem current { get => theCurrent; set => theCurrent = value; }
        public int pixelDragThreshold { get; set; } = 10;
        readonly Dictionary<int, PointerEventData> thePointers = new Dictionary<int, PointerEventData>();

        void Awake() { if (theCurrent == null) theCurrent = this; }
        void OnDestroy() { if (theCurrent == this) theCurrent = null; }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var all = new List<RaycastResult>();
            foreach (var raycaster in UnityEngine.UI.GraphicRaycaster.s_Live.ToArray()) raycaster.Raycast(eventData, all);
            raycastResults.AddRange(all
                .OrderByDescending(r => r.module.eventCamera != null ? r.module.eventCamera.depth : float.MaxValue)
                .ThenByDescending(r => r.sortingOrder)
                .ThenByDescending(r => r.depth));
        }

        RaycastResult TopHit(PointerEventData data)
        {
            var results = new List<RaycastResult>();
            RaycastAll(data, results);
            return results.FirstOrDefault();
        }

        void Update()
        {
            // Only touches are turned into pointer events here. Unity routes input through an
            // input module, and its standalone module also handles the mouse.
            for (int i = 0; i < Input.touchCount; i++) Process(Input.GetTouch(i));
        }

        void Process(Touch touch)
        {
            if (touch.phase == TouchPhase.Began)
            {
                var data = new PointerEventData(this) { position = touch.position, pressPosition = touch.position, eligibleForClick = true };
                var hit = TopHit(data);
                data.pointerCurrentRaycast = data.pointerPressRaycast = hit;
                var down = ExecuteEvents.GetEventHandler<IPointerDownHandler>(hit.gameObject);
                ExecuteEvents.Execute<IPointerDownHandler>(down, h => h.OnPointerDown(data));
                data.pointerPress = down ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit.gameObject);
                data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(hit.gameObject);
                if (data.pointerDrag != null)
                    ExecuteEvents.Execute<IInitializePotentialDragHandler>(data.pointerDrag, h => h.OnInitializePotentialDrag(data));
                thePointers[touch.fingerId] = data;
                return;
            }
            if (!thePointers.TryGetValue(touch.fingerId, out var d)) return;
            d.delta = touch.position - d.position;
            d.position = touch.position;
            if (d.pointerDrag != null && !d.dragging && (d.position - d.pressPosition).magnitude >= pixelDragThreshold)
            {
                ExecuteEvents.Execute<IBeginDragHandler>(d.pointerDrag, h => h.OnBeginDrag(d));
                d.dragging = true;
                // Starting a drag always ends the chance of a click here. Unity's pointer input
                // module does this only when the drag handler is not the pressed object; in that
                // case it also sends pointer-up to the pressed object early and clears
                // pointerPress.
                d.eligibleForClick = false;
            }
            if (d.dragging && d.pointerDrag != null && d.delta != Vector2.zero)
                ExecuteEvents.Execute<IDragHandler>(d.pointerDrag, h => h.OnDrag(d));
            if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
            {
                thePointers.Remove(touch.fingerId);
                var hit = TopHit(d);
                d.pointerCurrentRaycast = hit;
                ExecuteEvents.Execute<IPointerUpHandler>(d.pointerPress, h => h.OnPointerUp(d));
                var clickTarget = ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit.gameObject);
                // A cancelled touch never clicks here. Unity's standalone input module treats
                // Canceled as a release, so a cancelled touch can still click there.
                if (d.eligibleForClick && d.pointerPress != null && clickTarget == d.pointerPress && touch.phase == TouchPhase.Ended)
                    ExecuteEvents.Execute<IPointerClickHandler>(clickTarget, h => h.OnPointerClick(d));
                if (d.dragging && d.pointerDrag != null)
                    ExecuteEvents.Execute<IEndDragHandler>(d.pointerDrag, h => h.OnEndDrag(d));
            }
        }
    }
}
