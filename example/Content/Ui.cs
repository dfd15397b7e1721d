/*
 * Provides the building blocks that the content code combines. Rect creates every UI object and
 * sets its anchors, pivot, size and position, and Stretch, Button, UIButton and Label build on it.
 * Text turns a key-shaped string into a Loca lookup, and the SendsEvent overloads route clicks
 * into a PlayMaker FSM through one FsmButton relay per object. Fsm, Graph, Controller and Animator
 * attach state machines and animators, while Canvas and UiCamera pair a 1080 by 1920 reference
 * canvas with an orthographic camera sized to match. Colors holds the shared palette, including
 * the night variants.
 */
using System;
using DoozyUI;
using HutongGames.PlayMaker;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using CalleRio;

namespace Example
{
    /// <summary>
    /// Small helpers to build the content as the editor would hold it: objects, rect transforms
    /// with anchors, images, texts, buttons wired to FSM events, FSMs and animators.
    /// </summary>
    public static class Ui
    {
        public static GameObject Obj(string name, Transform parent = null, float x = 0f, float y = 0f, float z = 0f)
        {
            var go = new GameObject(name);
            // With no parent the object stays at the scene root, so x, y and z are world positions
            // rather than offsets.
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3(x, y, z);
            return go;
        }

        /// <summary>A UI object: anchors (minX, minY, maxX, maxY), anchored position, size delta
        /// and pivot, as in the inspector.</summary>
        public static RectTransform Rect(Transform parent, string name, float minX, float minY, float maxX, float maxY,
            float x = 0f, float y = 0f, float w = 0f, float h = 0f, float pivotX = 0.5f, float pivotY = 0.5f)
        {
            // Creating the object with a RectTransform type makes its transform a RectTransform,
            // so the cast holds.
            var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            // Passing false keeps the local values set below, instead of keeping the world
            // position.
            if (parent != null) rt.SetParent(parent, false);
            rt.anchorMin = new Vector2(minX, minY);
            rt.anchorMax = new Vector2(maxX, maxY);
            // The pivot is set before size and position because anchoredPosition places the pivot
            // relative to the anchors. For example, anchors and pivot at (0.5, 1) with y -30 put
            // the top edge 30 units below the parent's top.
            rt.pivot = new Vector2(pivotX, pivotY);
            // With stretched anchors the size delta is added to the anchor span. With anchors 0..1
            // and w -60, the width is the parent's width minus 60.
            rt.sizeDelta = new Vector2(w, h);
            rt.anchoredPosition = new Vector2(x, y);
            rt.localScale = Vector3.one;
            return rt;
        }

        /// <summary>
        /// Anchors at 0..1 with zero size delta and zero position make the rect cover its parent
        /// exactly.
        /// </summary>
        public static RectTransform Stretch(Transform parent, string name) => Rect(parent, name, 0f, 0f, 1f, 1f);

        public static Image Image(this RectTransform rt, Color color, bool raycast = true)
        {
            var image = rt.gameObject.AddComponent<Image>();
            image.color = color;
            // Decorative images pass false so they don't catch clicks meant for the controls under
            // them.
            image.raycastTarget = raycast;
            return image;
        }

        /// <summary>A text; a string key (lower case with underscores) gets a Loca component, which
        /// puts the key's text in when the object starts.</summary>
        public static TextMeshProUGUI Text(this RectTransform rt, string text, Color color, float fontSize = 36f)
        {
            var label = rt.gameObject.AddComponent<TextMeshProUGUI>();
            label.text = text;
            // Null becomes "" so IsMatch does not throw. The pattern needs lower-case letters or
            // digits, then an underscore, then lower-case letters, digits, underscores, pipes or
            // commas. "button_back" matches, while "", "---" and "Button_Back" do not.
            if (System.Text.RegularExpressions.Regex.IsMatch(text ?? "", "^[a-z0-9]+_[a-z0-9_|,]+$"))
            {
                var loca = rt.gameObject.AddComponent<Loca>();
                // The Loca gets a single key and a single target, which is this same object.
                loca.keys = new[] { text };
                loca.textObjects = new[] { rt.gameObject };
            }
            label.color = color;
            label.fontSize = fontSize;
            // Labels never take raycasts, so clicks on a button's label still reach the button
            // beneath it.
            label.raycastTarget = false;
            return label;
        }

        /// <summary>A text child stretched over its parent.</summary>
        public static TextMeshProUGUI Label(Transform parent, string name, string text, Color color, float fontSize = 36f) =>
            Stretch(parent, name).Text(text, color, fontSize);

        /// <summary>A button with an image and a label; clicks call the given persistent target
        /// method (with an optional string argument).</summary>
        public static Button Button(Transform parent, string name, string label, float minX, float minY, float maxX, float maxY,
            float x, float y, float w, float h, UnityEngine.Object target = null, string method = null, string argument = null)
        {
            var rt = Rect(parent, name, minX, minY, maxX, maxY, x, y, w, h);
            rt.Image(Colors.Button);
            var button = rt.gameObject.AddComponent<Button>();
            // A null label means no label child at all, while "" still creates an empty one that
            // can be filled later.
            if (label != null) Label(rt, "Label", label, Colors.ButtonText, 32f);
            // The listener is persistent and calls the named method with the optional string.
            // Without a target the button gets no listener.
            if (target != null) button.onClick.AddPersistentListener(target, method, argument);
            return button;
        }

        /// <summary>A DoozyUI button: an image, a label, a button name.</summary>
        public static UIButton UIButton(Transform parent, string name, string label, float minX, float minY, float maxX, float maxY,
            float x, float y, float w, float h, string buttonName = null)
        {
            var rt = Rect(parent, name, minX, minY, maxX, maxY, x, y, w, h);
            rt.Image(Colors.Button);
            var button = rt.gameObject.AddComponent<UIButton>();
            // When no button name is given, the button falls back to its object's name.
            button.buttonName = buttonName ?? name;
            if (label != null) Label(rt, "Label", label, Colors.ButtonText, 32f);
            return button;
        }

        /// <summary>Wires a button to send an FSM event through the FsmButton on the object.</summary>
        public static void SendsEvent(this Button button, PlayMakerFSM fsm, string eventName)
        {
            // An existing relay is reused, so an object keeps one FsmButton whose TargetFSM is the
            // FSM from the latest call.
            var relay = button.gameObject.GetComponent<FsmButton>() ?? button.gameObject.AddComponent<FsmButton>();
            relay.TargetFSM = fsm;
            // Each click calls the relay's OnClick with the event name as its string argument.
            button.onClick.AddPersistentListener(relay, "OnClick", eventName);
        }

        public static void SendsEvent(this UIButton button, PlayMakerFSM fsm, string eventName)
        {
            var relay = button.gameObject.GetComponent<FsmButton>() ?? button.gameObject.AddComponent<FsmButton>();
            relay.TargetFSM = fsm;
            // The same wiring as the Button overload, through the DoozyUI button's OnClick event.
            button.OnClick.AddPersistentListener(relay, "OnClick", eventName);
        }

        public static PlayMakerFSM Fsm(this GameObject go, string name, FsmTemplate template)
        {
            var fsm = go.AddComponent<PlayMakerFSM>();
            fsm.FsmName = name;
            fsm.fsmTemplate = template;
            return fsm;
        }

        public static FsmTemplate Graph(string name)
        {
            // The template is created in memory with CreateInstance, not loaded as an asset.
            var template = ScriptableObject.CreateInstance<FsmTemplate>();
            template.name = name;
            return template;
        }

        public static Animator Animator(this GameObject go, RuntimeAnimatorController controller)
        {
            var animator = go.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            return animator;
        }

        public static RuntimeAnimatorController Controller(string name, string defaultState = null)
        {
            return new RuntimeAnimatorController { name = name, defaultState = defaultState };
        }

        public static ParticleSystem Particles(this GameObject go, float duration)
        {
            var particles = go.AddComponent<ParticleSystem>();
            // The main module is a struct, but Unity's module structs write through to the
            // particle system, so setting duration on the local copy takes effect.
            var main = particles.main;
            main.duration = duration;
            return particles;
        }

        /// <summary>A canvas in front of its own camera, 1920 units high, with a raycaster.</summary>
        public static Canvas Canvas(RectTransform rt, Camera camera, int sortingOrder = 0)
        {
            var canvas = rt.gameObject.AddComponent<Canvas>();
            var scaler = rt.gameObject.AddComponent<CanvasScaler>();
            // The scaler works against a 1080 by 1920 reference resolution.
            scaler.referenceResolution = new Vector2(1080f, 1920f);
            rt.gameObject.AddComponent<GraphicRaycaster>();
            canvas.sortingOrder = sortingOrder;
            // In ScreenSpaceCamera mode the canvas is drawn by worldCamera, so a canvas and its
            // camera always come as a pair.
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = camera;
            return canvas;
        }

        /// <summary>An orthographic camera whose 1920-unit-high canvas units are world units.</summary>
        public static Camera UiCamera(string name, Transform parent, float x, float depth)
        {
            // A z of -100 places the camera in front of a canvas at z 0.
            var cam = Obj(name, parent, x, 0f, -100f).AddComponent<Camera>();
            cam.orthographic = true;
            // An orthographic size of 960 is half of 1920, so the view is 1920 world units high,
            // one per canvas unit at the reference height.
            cam.orthographicSize = 960f;
            cam.depth = depth;
            // If no layer is named UI, NameToLayer returns -1 and C# masks the shift count to 31,
            // so the mask selects only layer 31.
            cam.cullingMask = 1 << LayerMask.NameToLayer("UI");
            return cam;
        }
    }

    /// <summary>
    /// The palette shared by the content code. NightText holds the same values as the day
    /// Background.
    /// </summary>
    public static class Colors
    {
        public static readonly Color Background = new Color(0.953f, 0.984f, 0.988f);
        public static readonly Color Panel = Color.white;
        public static readonly Color Text = new Color(0.231f, 0.239f, 0.271f);
        public static readonly Color Button = new Color(0.361f, 0.737f, 0.867f);
        public static readonly Color ButtonText = Color.white;
        /// <summary>
        /// Black at half opacity.
        /// </summary>
        public static readonly Color Dim = new Color(0f, 0f, 0f, 0.5f);
        public static readonly Color NightBackground = new Color(0.051f, 0.09f, 0.122f);
        public static readonly Color NightText = new Color(0.953f, 0.984f, 0.988f);
    }
}
