// Stand-in for DoozyUI: notifications (popup prefabs registered by name, shown on the master canvas
// and hidden again), UI elements with their show/hide events, and UIButton with its click event.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace DoozyUI
{
    public static class UIManager
    {
        static readonly Dictionary<string, GameObject> thePrefabs = new Dictionary<string, GameObject>();

        /// <summary>Host content: the popup prefab shown under that notification name.</summary>
        public static void RegisterNotification(string notificationName, GameObject prefab) => thePrefabs[notificationName] = prefab;

        /// <summary>Puts the popup registered under the name on the master canvas; with a lifetime
        /// above zero it hides itself after that many seconds.</summary>
        public static UINotification ShowNotification(string notificationName, float lifetime = -1f)
        {
            if (!thePrefabs.TryGetValue(notificationName, out var prefab))
            {
                Debug.LogError("[UIManager] No notification named " + notificationName);
                return null;
            }
            var canvas = GameObject.Find("MasterCanvas");
            var notification = UnityEngine.Object.Instantiate(prefab, canvas.transform).GetComponent<UINotification>();
            notification.name = notificationName;
            notification.Show(lifetime);
            return notification;
        }
    }

    public class UIElement : MonoBehaviour
    {
        public string elementName;
        public UnityEvent OnInAnimationsStart = new UnityEvent();
        public UnityEvent OnInAnimationsFinish = new UnityEvent();
        public UnityEvent OnOutAnimationsStart = new UnityEvent();
        public UnityEvent OnOutAnimationsFinish = new UnityEvent();
        public bool isVisible => gameObject.activeSelf;

        public void Show(bool instantAction = false)
        {
            gameObject.SetActive(true);
            OnInAnimationsStart.Invoke();
            OnInAnimationsFinish.Invoke();
        }

        public void Hide(bool instantAction = false)
        {
            OnOutAnimationsStart.Invoke();
            OnOutAnimationsFinish.Invoke();
            gameObject.SetActive(false);
        }
    }

    public class UINotification : MonoBehaviour
    {
        public UIElement notificationContainer;
        [NonSerialized] bool theHiding;

        internal void Show(float lifetime)
        {
            notificationContainer?.OnInAnimationsStart.Invoke();
            if (lifetime > 0f) StartCoroutine(HideLater(lifetime));
        }

        IEnumerator HideLater(float seconds)
        {
            yield return new WaitForSecondsRealtime(seconds);
            HideNotification();
        }

        /// <summary>Fires the container's out events and removes the popup.</summary>
        public void HideNotification(bool instantAction = false)
        {
            if (theHiding) return;
            theHiding = true;
            notificationContainer?.OnOutAnimationsStart.Invoke();
            notificationContainer?.OnOutAnimationsFinish.Invoke();
            Destroy(gameObject);
        }
    }

    public class UIButton : MonoBehaviour, IPointerClickHandler
    {
        public string buttonName;
        public UnityEvent OnClick = new UnityEvent();

        public void OnPointerClick(PointerEventData eventData) => OnClick.Invoke();
    }
}
