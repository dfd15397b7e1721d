/*
 * Shows tooltip-style hint bubbles on a shared UI canvas and tracks which ones are open. ShowAbove
 * and ShowBelow load the prefab and canvas on first use and convert the anchor's world position to
 * canvas units through the "UI Camera". They then instantiate a bubble and pass it to
 * InfoTextElement.Set, which sizes it to its text, places it above or below the anchor, keeps it
 * on screen and animates it in. A bubble closes on a tap, when its lifetime runs out, or through
 * Hide; it leaves the static list before its close animation and destroys itself when that
 * animation ends.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using Random = UnityEngine.Random;

namespace CalleRio
{
    /// <summary>
    /// Static registry of hint bubbles. Each shown bubble is tracked in theBoxes until it starts
    /// closing or is destroyed, so IsShowing drops to false as soon as the close animation begins,
    /// and a bubble destroyed with its canvas leaves the list too.
    /// </summary>
    public static class InfoText
    {
        public enum Layout { Above, Below }

        private static List<GameObject> theBoxes = new List<GameObject>();
        private static GameObject theInfoBoxPrefab;
        private static GameObject theMasterCanvas;

        public static bool IsShowing => theBoxes.Count > 0;

        public static InfoTextElement ShowAbove(string label, GameObject anchor, bool withPointer = true, float lifetime = 0f, float delay = 0f, UnityAction onShow = null, UnityAction onClose = null)
        {
            Warmup();
            return Show(label, GetUIPosition(anchor), Layout.Above, withPointer, lifetime, delay, onShow, onClose);
        }

        public static InfoTextElement ShowBelow(string label, GameObject anchor, bool withPointer = true, float lifetime = 0f, float delay = 0f, UnityAction onShow = null, UnityAction onClose = null)
        {
            Warmup();
            return Show(label, GetUIPosition(anchor), Layout.Below, withPointer, lifetime, delay, onShow, onClose);
        }

        public static void Hide(InfoTextElement info)
        {
            if (info != null)
            {
                info.Hide();
                theBoxes.Remove(info.gameObject);
            }
        }

        public static void HideAll()
        {
            // Walks backwards because each Hide removes the current entry from theBoxes, which
            // would make a forward loop skip items.
            for (int i = theBoxes.Count - 1; i >= 0; --i) Hide(theBoxes[i].GetComponent<InfoTextElement>());
        }

        private static InfoTextElement Show(string label, Vector2 anchorPosInUnits, Layout layout, bool withPointer, float lifetime = 0f, float delay = 0f, UnityAction onShow = null, UnityAction onClose = null)
        {
            GameObject box = Object.Instantiate(theInfoBoxPrefab, theMasterCanvas.transform);
            InfoTextElement script = box.GetComponent<InfoTextElement>();
            script.Set(label, anchorPosInUnits, layout, withPointer, lifetime, delay, onShow, onClose);
            theBoxes.Add(box);

            return script;
        }

        private static Vector2 GetUIPosition(GameObject anchor)
        {
            Vector3 screenPos = GameObject.Find("UI Camera").GetComponent<Camera>().WorldToScreenPoint(anchor.transform.position);
            CanvasScaler canvasScaler = theMasterCanvas.GetComponent<CanvasScaler>();
            // Scales screen pixels to canvas units: x by the scaler's CanvasWidth and y by the
            // reference height. With a 1080-pixel-wide screen, a canvas width of 750 and a screen
            // x of 540, the resulting x is 375. The z value is dropped when the Vector3 is
            // returned as a Vector2.
            return new Vector3(screenPos.x / Screen.width * canvasScaler.CanvasWidth(), screenPos.y / Screen.height * canvasScaler.referenceResolution.y, screenPos.z);
        }

        private static void Warmup()
        {
            // Pre-load box prefab on first use
            if (theInfoBoxPrefab == null) theInfoBoxPrefab = Resources.Load<GameObject>("InfoBox");
            // Pre-load master canvas on first use
            if (theMasterCanvas == null) theMasterCanvas = GameObject.Find("MasterCanvas");
        }
    }

    public class InfoTextElement : MonoBehaviour
    {
        public TextMeshProUGUI label;
        public GameObject bottomPointer;
        public GameObject topPointer;
        public GameObject background;
        public bool allowTapToClose = true;

        private RectTransform theTransform;
        private Vector3 theFinalSize;
        /// <summary>
        /// Seconds until the bubble closes by itself; zero or less means it waits for a tap or an
        /// explicit Hide.
        /// </summary>
        private float theLifetime;
        private UnityAction theShowCallback;
        private UnityAction theCloseCallback;
        private bool theIsClosing;

        public void Set(string text, Vector2 anchorPosInUnits, InfoText.Layout layout, bool withPointer, float lifetime, float delay, UnityAction onShow = null, UnityAction onClose = null)
        {
            GetComponent<Canvas>().overrideSorting = true;

            theTransform = GetComponent<RectTransform>();
            theLifetime = lifetime;
            theShowCallback = onShow;
            theCloseCallback = onClose;

            // Measure text size
            float originalHeight = label.rectTransform.sizeDelta.y;
            var prefValues = label.GetPreferredValues(text, label.rectTransform.sizeDelta.x, Mathf.Infinity);
            theFinalSize = theTransform.sizeDelta;
            // The box only grows, never shrinks. If the label is 100 units high and the text needs
            // 160, the box gains 60 in height; if the text needs 80, the prefab size stays.
            float grow = prefValues.y - originalHeight; // Need more vertical space for text to fit?
            if (grow > 0f)
            {
                theFinalSize = new Vector3(theTransform.sizeDelta.x, theTransform.sizeDelta.y + grow);
            }

            // Calculate position
            Vector3 position = new Vector3(anchorPosInUnits.x, anchorPosInUnits.y, -250f);
            bottomPointer.SetActive(false);
            topPointer.SetActive(false);
            GameObject pointer = null;
            // Above pivots on the bottom edge 85 units over the anchor. Below mirrors the
            // background vertically and pivots on the top edge, so the box hangs down from a point
            // 65 units under the anchor.
            switch (layout)
            {
                case InfoText.Layout.Above:
                    pointer = bottomPointer;
                    theTransform.pivot = new Vector2(0.5f, 0f);
                    position.y += 85f;
                    break;

                case InfoText.Layout.Below:
                    pointer = topPointer;
                    background.transform.localScale = new Vector3(1f, -1f, 1f);
                    theTransform.pivot = new Vector2(0.5f, 1f);
                    position.y -= 65f;
                    break;
            }

            if (withPointer && pointer != null) pointer.SetActive(true);

            // Clamp left/right to avoid offscreen box
            const float kPadding = 15f;
            CanvasScaler canvasScaler = transform.parent.GetComponent<CanvasScaler>();
            // Keeps the box's half-width plus 15 units of padding inside the canvas. A 300-wide
            // box on a 750-wide canvas is held between x 165 and 570, so an anchor at x=100 moves
            // the box to 165 and sets clampOffset to 65.
            float rightClamp = canvasScaler.CanvasWidth() - theFinalSize.x / 2f - kPadding;
            float leftClamp = theFinalSize.x / 2f + kPadding;
            float clampOffset = 0f;
            Vector2 pointerSize = pointer.GetComponent<RectTransform>().anchoredPosition;
            if (position.x < leftClamp)
            {
                clampOffset = leftClamp - position.x;
                position.x = leftClamp;
            }
            else if (position.x > rightClamp)
            {
                clampOffset = rightClamp - position.x;
                position.x = rightClamp;
            }
            // Moves the pointer opposite to the box's shift, here by -65, so it still points at
            // the original anchor.
            pointerSize.x -= clampOffset;
            pointer.GetComponent<RectTransform>().anchoredPosition = pointerSize;

            // Reposition, reset scale, size
            theTransform.anchoredPosition3D = position;
            // Starts at one tenth scale; the tweens below grow it to full size after the delay.
            transform.localScale = new Vector3(0.1f, 0.1f, 1f);
            theTransform.sizeDelta = theFinalSize;

            // Schedule show/hide animation
            this.DelayedCall(delay, () => { Singleton<Toolbox>.Shared.Audio.PlaySound("tutorial_info_open"); }, true);
            // The X tween is the longer one and carries the completion, so onShow fires 0.75 s
            // after the delay. The Y tween overshoots with OutBack and ends earlier.
            theTransform.DOScaleX(1f, 0.75f)
                        .SetEase(Ease.OutExpo)
                        .SetDelay(delay)
                        .OnComplete(OnAnimInComplete);
            theTransform.DOScaleY(1f, 0.65f)
                        .SetEase(Ease.OutBack)
                        .SetDelay(delay);

            // Set text
            label.SetText(text);
        }

        private void Update()
        {
            // Any mouse or touch release anywhere on screen closes the bubble when tapping is
            // allowed, not only a tap on the bubble itself.
            if (Input.GetMouseButtonUp(0) && allowTapToClose)
            {
                Hide();
            }
            else if (!theIsClosing && theLifetime > 0f)
            {
                theLifetime -= Time.deltaTime;
                if (theLifetime <= 0f) Hide();
            }
        }

        public void Hide()
        {
            // The flag is set before InfoText.Hide, which calls back into this method. The guard
            // makes that nested call return at once, so the close sound and tweens start only
            // once.
            if (!theIsClosing)
            {
                theIsClosing = true;
                InfoText.Hide(this);
                Singleton<Toolbox>.Shared.Audio.PlaySound("tutorial_info_close");
                // onClose and destruction wait for this 0.35 s X tween, the longer of the two.
                theTransform.DOScaleX(0f, 0.35f)
                            .SetEase(Ease.InExpo)
                            .OnComplete(OnAnimOutComplete);
                theTransform.DOScaleY(0f, 0.3f)
                            .SetEase(Ease.InBack);
            }
        }

        private void OnDestroy()
        {
            // Marks the bubble as closing first, so the call from InfoText.Hide back into Hide
            // does nothing and only the list entry is removed.
            theIsClosing = true;
            InfoText.Hide(this);
        }

        private void OnAnimInComplete()
        {
            theShowCallback?.Invoke();
        }

        private void OnAnimOutComplete()
        {
            theCloseCallback?.Invoke();
            Destroy(gameObject);
        }
    }
}
