using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>The settings screen (placeholder until its content is written).</summary>
    public sealed class SettingsContent
    {
        public GameObject Root;
        public Button BackButton;

        public static SettingsContent BuildScreen(RectTransform canvas)
        {
            var root = Ui.Stretch(canvas, "SettingsScreen");
            root.Image(Colors.Background);
            var screen = new SettingsContent { Root = root.gameObject };
            screen.BackButton = Ui.Button(root, "BackButton", "button_back", 0f, 1f, 0f, 1f, 130f, -80f, 200f, 100f);
            root.gameObject.SetActive(false);
            return screen;
        }

        public void Show(bool visible) => Root.SetActive(visible);

        public static void WireBack(SettingsContent screen, PlayMakerFSM ui) => screen.BackButton.SendsEvent(ui, "SettingsBack");
    }
}
