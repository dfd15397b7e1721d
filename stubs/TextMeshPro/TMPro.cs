// Stand-in for TextMeshPro (TMPro): text components that keep their text and colour; preferred size
// is measured plainly from the text's length (a fixed width per character and height per line).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        string m_Text = "";
        public float fontSize { get; set; } = 36f;

        public string text { get => m_Text; set => m_Text = value ?? ""; }
        public void SetText(string sourceText) => text = sourceText;

        /// <summary>Width and height the text needs when wrapped at the given width: each character
        /// half the font size wide, each line 1.2 font sizes high.</summary>
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            float charWidth = fontSize * 0.5f, lineHeight = fontSize * 1.2f;
            int perLine = float.IsInfinity(width) || width <= 0f ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt(width / charWidth));
            int lines = 0, longest = 0;
            foreach (var line in (text ?? "").Split('\n'))
            {
                lines += Mathf.Max(1, Mathf.CeilToInt(line.Length / (float)perLine));
                longest = Mathf.Max(longest, Mathf.Min(line.Length, perLine));
            }
            return new Vector2(longest * charWidth, lines * lineHeight);
        }

        public Vector2 GetPreferredValues(float width, float height) => GetPreferredValues(m_Text, width, height);
    }

    /// <summary>Text on a canvas, a UI graphic.</summary>
    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>Text in the 3D scene, drawn by the MeshRenderer beside it.</summary>
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text { }
}
