/*
 * Applies a day or night look to one assigned component. Start applies the current night-mode
 * setting and subscribes UpdateTheme to later changes, and OnDestroy removes that listener.
 * UpdateTheme picks by component type: images and sprite renderers swap sprites and colors; text,
 * particles and cameras take a color; mesh renderers swap material.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CalleRio
{
    public class ThemeHelper : MonoBehaviour
    {
        public Component Component;
        public Sprite normalSprite;
        public Sprite darkSprite;
        public Color normalColor = Color.white;
        public Color darkColor = Color.black;
        public Material normalMaterial;
        public Material darkMaterial;
        public bool hasAnimatedAlpha;
        
        private void Start()
        {
            UpdateTheme(Toolbox.Shared.Preferences.NightMode);
            Toolbox.Shared.Preferences.OnNightModeChange.AddListener(this.UpdateTheme);
        }

        public void UpdateTheme(bool nightMode)
        {
            // An unassigned or destroyed Component makes the whole update a no-op.
            if (Component)
            {
                if (Component is Image image)
                {
                    // Sprites swap only when both are set; with one missing, the current sprite is
                    // kept but the color still changes.
                    if (normalSprite && darkSprite)
                    {
                        image.sprite = nightMode ? darkSprite : normalSprite;
                    }

                    // Keeps the current alpha so an animated fade is not overridden: with alpha at
                    // 0.4 and darkColor black, the result is (0, 0, 0, 0.4).
                    if (hasAnimatedAlpha)
                    {
                        var a                      = image.color.a;
                        image.color = nightMode
                            ? new Color(darkColor.r, darkColor.g, darkColor.b, a)
                            : new Color(normalColor.r, normalColor.g, normalColor.b, a);
                    }
                    else
                        image.color = nightMode
                            ? darkColor
                            : normalColor;
                }
                else if (Component is SpriteRenderer sprite)
                {
                    if (normalSprite && darkSprite)
                    {
                        sprite.sprite = nightMode ? darkSprite : normalSprite;
                    }

                    if (hasAnimatedAlpha)
                    {
                        var a       = sprite.color.a;
                        sprite.color = nightMode
                            ? new Color(darkColor.r, darkColor.g, darkColor.b, a)
                            : new Color(normalColor.r, normalColor.g, normalColor.b, a);
                    }
                    else
                        sprite.color = nightMode
                            ? darkColor
                            : normalColor;
                }
                else if (Component is TMP_Text text)
                {
                    if (hasAnimatedAlpha)
                    {
                        var a                     = text.color.a;
                        text.color = nightMode
                            ? new Color(darkColor.r, darkColor.g, darkColor.b, a)
                            : new Color(normalColor.r, normalColor.g, normalColor.b, a);
                    }
                    else
                        text.color = nightMode
                            ? darkColor
                            : normalColor;
                }
                else if (Component is ParticleSystem particle)
                {
                    // The main module is a struct view over the system, so setting startColor on
                    // this local copy still updates the system; it only affects particles emitted
                    // afterwards.
                    var main = particle.main;
                    main.startColor = nightMode ? darkColor : normalColor;
                }
                else if (Component is Camera camera)
                {
                    camera.backgroundColor = nightMode ? darkColor : normalColor;
                }
                else if (Component is MeshRenderer mesh)
                {
                    // There is no alpha handling here; the whole material is replaced instead.
                    mesh.material = nightMode ? darkMaterial : normalMaterial;
                }
                else
                {
                    Debug.LogWarning("[ThemeHelper] Unsupported component: " + Component);
                }
            }
        }

        private void OnDestroy()
        {
            // Unsubscribing here stops Preferences from calling UpdateTheme on a destroyed helper.
            Toolbox.Shared.Preferences.OnNightModeChange.RemoveListener(this.UpdateTheme);
        }
    }
}
