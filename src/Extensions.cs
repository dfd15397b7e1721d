using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CalleRio
{
    public static class Extensions
    {
        /// <summary>
        /// The text of a string key in the active language, with {0}, {1}… filled from args.
        /// </summary>
        public static string Localized(this string key, params string[] args)
        {
            return LocaManager.Shared.Get(key, args);
        }

        /// <summary>
        /// Width of a canvas in units: its height is the reference height, its width follows the
        /// screen's aspect, e.g. 1920 units high on 1080 x 1920 pixels gives 1080.
        /// </summary>
        public static float CanvasWidth(this CanvasScaler scaler)
        {
            return scaler.referenceResolution.y * Screen.width / Screen.height;
        }

        public static Coroutine DelayedCall(this MonoBehaviour behaviour, float delay, Action action, bool ignoreTimeScale = false)
        {
            return behaviour.StartCoroutine(Toolbox.Shared.WaitUnscaled(delay, ignoreTimeScale, action));
        }

        public static Coroutine EndOfFrame(this MonoBehaviour behaviour, Action action)
        {
            return behaviour.StartCoroutine(Toolbox.Shared.WaitEndOfFrame(action));
        }

        /// <summary>
        /// The first descendant with that name, searched depth first; null when there is none.
        /// </summary>
        public static GameObject FindChildByName(this GameObject gameObject, string name)
        {
            foreach (Transform child in gameObject.transform)
            {
                if (child.name == name)
                {
                    return child.gameObject;
                }

                var found = child.gameObject.FindChildByName(name);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        public static GameObject[] FindChildrenByTag(this GameObject gameObject, string tag)
        {
            var found = new List<GameObject>();
            foreach (Transform child in gameObject.transform)
            {
                if (child.CompareTag(tag))
                {
                    found.Add(child.gameObject);
                }

                found.AddRange(child.gameObject.FindChildrenByTag(tag));
            }

            return found.ToArray();
        }

        public static void SetTMPComponentText(this GameObject gameObject, string text)
        {
            gameObject.GetComponent<TMP_Text>().SetText(text);
        }

        public static T GetOrAddComponent<T>(this Component component) where T : Component
        {
            var existing = component.GetComponent<T>();
            return existing != null ? existing : component.gameObject.AddComponent<T>();
        }

        /// <summary>
        /// Destroys every child at once, so a rebuild right after does not find the old ones.
        /// </summary>
        public static void Clear(this Transform transform)
        {
            foreach (Transform child in transform)
            {
                UnityEngine.Object.DestroyImmediate(child.gameObject);
            }
        }

        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T temp = list[i];
                list[i] = list[j];
                list[j] = temp;
            }
        }

        /// <summary>
        /// Where the ray from the rect's centre towards the point leaves the rect.
        /// </summary>
        public static Vector2 IntersectionWithRayFromCenter(this Rect rect, Vector2 point)
        {
            Vector2 direction = point - rect.center;
            float scale = float.MaxValue;

            if (direction.x != 0f)
            {
                scale = Mathf.Min(scale, rect.width / 2f / Mathf.Abs(direction.x));
            }

            if (direction.y != 0f)
            {
                scale = Mathf.Min(scale, rect.height / 2f / Mathf.Abs(direction.y));
            }

            return scale == float.MaxValue ? rect.center : rect.center + direction * scale;
        }
    }
}
