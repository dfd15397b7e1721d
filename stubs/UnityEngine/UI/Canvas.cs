// Stand-in for UnityEngine.Canvas and UnityEngine.UI.CanvasScaler: a root canvas with a scaler is
// referenceResolution.y units high and as wide as the screen's aspect gives, placed in front of its
// camera so that its points project to the right screen pixels.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        internal static readonly List<Canvas> s_Roots = new List<Canvas>();
        static Canvas() => Engine.s_ResetHooks.Add(s_Roots.Clear);

        RenderMode m_RenderMode;
        Camera m_WorldCamera;
        public float planeDistance { get; set; } = 100f;
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }

        public RenderMode renderMode { get => m_RenderMode; set { m_RenderMode = value; Drive(); } }
        public Camera worldCamera { get => m_WorldCamera; set { m_WorldCamera = value; Drive(); } }

        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas { get { var c = this; while (!c.isRootCanvas) c = c.transform.parent.GetComponentInParent<Canvas>(); return c; } }

        /// <summary>
        /// An enabled scaler always scales by screen height here, like Unity's ScaleWithScreenSize
        /// mode matched fully to height. Unity's CanvasScaler instead defaults to
        /// ConstantPixelSize, and its match setting defaults to width.
        /// </summary>
        CanvasScaler Scaler { get { var s = rootCanvas.GetComponent<CanvasScaler>(); return s != null && s.enabled ? s : null; } }

        /// <summary>Screen pixels per canvas unit: Screen.height / referenceResolution.y.</summary>
        public float scaleFactor => Scaler != null ? Screen.height / Scaler.referenceResolution.y : 1f;

        /// <summary>The camera that shows the canvas; null for an overlay canvas, whose units are
        /// screen pixels.</summary>
        internal Camera EventCamera
        {
            get { var root = rootCanvas; return root.m_RenderMode == RenderMode.ScreenSpaceOverlay ? null : root.m_WorldCamera; }
        }

        internal Vector3 WorldToScreen(Vector3 world)
        {
            var cam = EventCamera;
            return cam != null ? cam.WorldToScreenPoint(world) : world;
        }

        internal override void OnAwake()
        {
            s_Roots.Add(this);
            Drive();
        }

        internal override void OnRemoved() => s_Roots.Remove(this);

        /// <summary>Sizes and places a root canvas for its render mode and camera.</summary>
        internal void Drive()
        {
            if (!m_Awoken || m_Destroyed || !isRootCanvas || m_RenderMode == RenderMode.WorldSpace) return;
            if (!(transform is RectTransform rt)) return;
            float height = Scaler != null ? Scaler.referenceResolution.y : Screen.height;
            float factor = Screen.height / height;
            rt.sizeDelta = new Vector2(height * Screen.width / Screen.height, height);
            rt.pivot = new Vector2(0.5f, 0.5f);
            var cam = m_WorldCamera;
            Vector3 position; Quaternion rotation; float scale;
            if (m_RenderMode == RenderMode.ScreenSpaceOverlay || cam == null)
            {
                position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
                rotation = Quaternion.identity;
                scale = factor;
            }
            else
            {
                float frustumHeight = cam.orthographic ? 2f * cam.orthographicSize : 2f * planeDistance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
                position = cam.transform.position + cam.transform.forward * planeDistance;
                rotation = cam.transform.rotation;
                scale = frustumHeight / height;
            }
            rt.rotation = rotation;
            rt.position = position;
            var parentScale = rt.parent != null ? rt.parent.lossyScale : Vector3.one;
            rt.localScale = new Vector3(scale / parentScale.x, scale / parentScale.y, scale / parentScale.z);
        }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UnityEngine.EventSystems.UIBehaviour
    {

        Vector2 m_ReferenceResolution = new Vector2(800f, 600f);

        public Vector2 referenceResolution
        {
            get => m_ReferenceResolution;
            set { m_ReferenceResolution = value; GetComponent<Canvas>()?.Drive(); }
        }
    }
}
