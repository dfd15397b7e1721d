/*
 * Reports a line for each enabled text, image and button on an active object, with its path,
 * colour and screen position, and skips anything off screen. ActiveObjects collects the root
 * objects and Walk descends depth-first, cutting off any subtree whose object is inactive. Canvas
 * items are measured by Item through ScreenRect and the root canvas camera; 3D TextMeshPro texts
 * are placed by one point through CameraShowing. Host reuses Buttons, Path and ScreenCenter to tap
 * buttons by name.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DoozyUI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The `screen` command: every active text with its words and colour, every active image with
    /// its colour, every active button, with its object path and screen position (canvas items
    /// through their canvas camera, 3D texts through the camera that shows them), if on screen.
    /// </summary>
    public static class ScreenPrinter
    {
        public static void Print()
        {
            foreach (var go in ActiveObjects())
            {
                foreach (var c in go.GetComponents<Component>())
                {
                    string line = Describe(c);
                    if (line != null) Engine.Report("screen", line);
                }
            }
        }

        static string Describe(Component c)
        {
            switch (c)
            {
                // This case must stay above TMP_Text, which TextMeshPro derives from, or 3D texts
                // would take the canvas path; empty texts fall through.
                case TextMeshPro text when text.enabled && text.text.Length > 0:
                {
                    var cam = CameraShowing(text.gameObject);
                    if (cam == null) return null;
                    var p = cam.WorldToScreenPoint(text.transform.position);
                    return OnScreen(new Rect(p.x, p.y, 0f, 0f)) ? $"text {Path(c.transform)} \"{text.text}\" {Hex(text.color)} at {Pos(p)}" : null;
                }
                case TMP_Text text when text.enabled && text.text.Length > 0:
                    // Newlines are escaped so each item stays on one report line.
                    return Item(c, $"text {Path(c.transform)} \"{text.text.Replace("\n", "\\n")}\" {Hex(text.color)}");
                case Image image when image.enabled:
                    return Item(c, $"image {Path(c.transform)} {Hex(image.color)}");
                case RawImage raw when raw.enabled:
                    return Item(c, $"image {Path(c.transform)} {Hex(raw.color)} texture {(raw.texture != null ? raw.texture.width + "x" + raw.texture.height : "none")}");
                // A Button that is not interactable is still printed here, unlike in Buttons.
                case Button button when button.enabled:
                    return Item(c, $"button {Path(c.transform)}");
                case UIButton button when button.enabled:
                    return Item(c, $"button {Path(c.transform)}");
            }
            return null;
        }

        static string Item(Component c, string text)
        {
            if (!(c.transform is RectTransform rt)) return null;
            var r = ScreenRect(rt);
            return OnScreen(r) ? $"{text} at {Pos(r.center)} size {Pos(r.size)}" : null;
        }

        /// <summary>
        /// Any overlap counts, edges included; e.g. a rect from x -50 to 10 is on screen.
        /// </summary>
        static bool OnScreen(Rect r) => r.xMax >= 0f && r.yMax >= 0f && r.xMin <= Screen.width && r.yMin <= Screen.height;

        /// <summary>
        /// Rounds to whole pixels, e.g. (12.6, 3.4) prints "(13, 3)".
        /// </summary>
        static string Pos(Vector2 p) => string.Format(CultureInfo.InvariantCulture, "({0:0}, {1:0})", p.x, p.y);

        static string Hex(Color c)
        {
            // Channels become 0 to 255, so opaque red prints #FF0000FF.
            Color32 c32 = c;
            return $"#{c32.r:X2}{c32.g:X2}{c32.b:X2}{c32.a:X2}";
        }

        public static string Path(Transform t)
        {
            var names = new List<string>();
            // Names run from the root down, e.g. "Canvas/Menu/Play".
            for (; t != null; t = t.parent) names.Insert(0, t.name);
            return string.Join("/", names);
        }

        static IEnumerable<GameObject> ActiveObjects()
        {
            var roots = new List<GameObject>();
            // Objects without a parent are the roots the walk starts from.
            foreach (var go in Object.FindObjectsOfType<Transform>().Select(t => t.gameObject))
                if (go.transform.parent == null) roots.Add(go);
            foreach (var root in roots)
                foreach (var go in Walk(root)) yield return go;
        }

        static IEnumerable<GameObject> Walk(GameObject go)
        {
            // Checking activeSelf is enough because parents are visited first; returning here
            // prunes the whole subtree.
            if (!go.activeSelf) yield break;
            yield return go;
            foreach (Transform child in go.transform)
                foreach (var d in Walk(child.gameObject)) yield return d;
        }

        /// <summary>
        /// Only interactable Buttons count, while a UIButton only needs to be enabled.
        /// </summary>
        public static IEnumerable<Component> Buttons() =>
            ActiveObjects().SelectMany(go => go.GetComponents<Component>())
                .Where(c => (c is Button b && b.enabled && b.interactable) || (c is UIButton u && u.enabled));

        static Camera CanvasCamera(Component c)
        {
            var canvas = c.GetComponentInParent<Canvas>();
            if (canvas == null) return null;
            var root = canvas.rootCanvas;
            // An overlay canvas has no camera; its world corners are already screen pixels, which
            // ScreenRect uses without projecting.
            return root.renderMode == RenderMode.ScreenSpaceOverlay ? null : root.worldCamera;
        }

        /// <summary>The screen rectangle of a UI object through its canvas camera.</summary>
        public static Rect ScreenRect(RectTransform rt)
        {
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            var cam = CanvasCamera(rt);
            var points = corners.Select(p => cam != null ? cam.WorldToScreenPoint(p) : p).ToArray();
            // The min and max over the four corners give an axis-aligned box, which also bounds a
            // rotated item.
            return Rect.MinMaxRect(points.Min(p => p.x), points.Min(p => p.y), points.Max(p => p.x), points.Max(p => p.y));
        }

        public static Vector2 ScreenCenter(RectTransform rt) => ScreenRect(rt).center;

        /// <summary>The enabled camera with the highest depth whose culling mask has the layer.</summary>
        static Camera CameraShowing(GameObject go) =>
            Camera.allCameras.Where(cam => (cam.cullingMask & (1 << go.layer)) != 0 && cam.targetTexture == null)
                .OrderByDescending(cam => cam.depth).FirstOrDefault();
    }
}
