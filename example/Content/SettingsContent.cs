using System.Collections.Generic;
using CalleRio;
using DoozyUI;
using HutongGames.PlayMaker;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The settings screen as the scene holds it: an always-active "Settings" object with
    /// SettingsScreen and Loca (so their Start runs at scene start, as in the editor), and under it
    /// the screen itself, a DoozyUI UIElement that the UI FSM shows and hides, with its top bar and
    /// the controls container: six toggles, support, manage subscription, restore and the version
    /// button with the version label. Also the ThemeHelper set-up used by the other content.
    /// </summary>
    public sealed class SettingsContent
    {
        public GameObject Root;
        public Button BackButton;
        SettingsScreen theSettings;

        public static readonly Color NightPanel = new Color(0.106f, 0.161f, 0.204f);
        static readonly Color OffColor = new Color(0.6f, 0.62f, 0.65f);

        readonly List<string> theKeys = new List<string>();
        readonly List<GameObject> theTexts = new List<GameObject>();

        public static SettingsContent BuildScreen(RectTransform canvas)
        {
            var holder = Ui.Stretch(canvas, "Settings");
            var settings = holder.gameObject.AddComponent<SettingsScreen>();
            var root = Ui.Stretch(holder, "SettingsScreen");
            var screen = new SettingsContent { Root = root.gameObject, theSettings = settings };
            Theme(root.Image(Colors.Background), Colors.Background, Colors.NightBackground);
            settings.ScreenReference = root.gameObject.AddComponent<UIElement>();
            settings.ScreenReference.elementName = "SettingsScreen";

            var top = Ui.Rect(root, "TopBar", 0f, 1f, 1f, 1f, 0f, 0f, 0f, 160f, 0.5f, 1f);
            Theme(top.Image(Colors.Panel), Colors.Panel, NightPanel);
            Theme(screen.Key(Ui.Label(top, "Title", "", Colors.Text, 48f), "button_settings"), Colors.Text, Colors.NightText);
            screen.BackButton = Ui.Button(top, "BackButton", "", 0f, 0.5f, 0f, 0.5f, 130f, 0f, 200f, 100f);
            screen.Key(screen.BackButton.GetComponentInChildren<TextMeshProUGUI>(), "button_back");

            var controls = Ui.Rect(root, "Controls", 0f, 1f, 1f, 1f, 0f, -200f, 0f, 0f, 0.5f, 1f);
            var stack = controls.gameObject.AddComponent<VerticalLayoutGroup>();
            stack.childControlWidth = true;
            stack.spacing = 24f;
            stack.padding = new RectOffset(60, 60, 0, 0);
            controls.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            settings.ControlsContainer = controls.gameObject;

            settings.soundToggle = screen.Toggle(controls, "SoundToggle", "line_sound");
            settings.musicToggle = screen.Toggle(controls, "MusicToggle", "line_music");
            settings.vibrationToggle = screen.Toggle(controls, "VibrationToggle", "line_vibration");
            settings.notifToggle = screen.Toggle(controls, "NotificationsToggle", "line_notifications");
            settings.hintsToggle = screen.Toggle(controls, "HintsToggle", "line_hints");
            settings.nightModeToggle = screen.Toggle(controls, "NightModeToggle", "line_night_mode");
            settings.supportButton = Ui.UIButton(controls, "SupportButton", "", 0f, 1f, 0f, 1f, 0f, 0f, 0f, 110f);
            screen.Key(settings.supportButton.GetComponentInChildren<TextMeshProUGUI>(), "button_support");
            settings.manageSubButton = Ui.UIButton(controls, "ManageSubscriptionButton", "", 0f, 1f, 0f, 1f, 0f, 0f, 0f, 110f);
            screen.Key(settings.manageSubButton.GetComponentInChildren<TextMeshProUGUI>(), "button_manage_subscription");
            settings.restorePurchaseButton = Ui.Button(controls, "RestoreButton", "", 0f, 1f, 0f, 1f, 0f, 0f, 0f, 110f);
            screen.Key(settings.restorePurchaseButton.GetComponentInChildren<TextMeshProUGUI>(), "button_restore_purchases");

            // The version text is a link: a clear button whose label SettingsScreen fills.
            settings.versionButton = Ui.Button(controls, "VersionButton", null, 0f, 1f, 0f, 1f, 0f, 0f, 0f, 200f);
            settings.versionButton.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
            var version = Ui.Label(settings.versionButton.transform, "VersionLabel", "", Colors.Text, 30f);
            Theme(version, Colors.Text, Colors.NightText);
            settings.versionLabel = version.gameObject;

            var loca = holder.gameObject.AddComponent<Loca>();
            loca.keys = screen.theKeys.ToArray();
            loca.textObjects = screen.theTexts.ToArray();
            root.gameObject.SetActive(false);
            return screen;
        }

        /// <summary>A row: UIButton and ToggleButton, its name text, the on/off label and icons.</summary>
        ToggleButton Toggle(RectTransform parent, string name, string nameKey)
        {
            var button = Ui.UIButton(parent, name, null, 0f, 1f, 0f, 1f, 0f, 0f, 0f, 110f);
            Key(Ui.Rect(button.transform, "Name", 0f, 0f, 0.6f, 1f, 40f, 0f, -40f, 0f, 0f, 0.5f).Text("", Colors.ButtonText), nameKey);
            var toggle = button.gameObject.AddComponent<ToggleButton>();
            toggle.Label = Ui.Rect(button.transform, "Label", 0.6f, 0f, 1f, 1f, -70f, 0f, -140f, 0f).Text("", Colors.ButtonText);
            toggle.OnIcons = new[] { Ui.Rect(button.transform, "OnIcon", 1f, 0.5f, 1f, 0.5f, -30f, 0f, 70f, 70f, 1f, 0.5f).Image(Colors.Panel, false) };
            toggle.OffIcons = new[] { Ui.Rect(button.transform, "OffIcon", 1f, 0.5f, 1f, 0.5f, -30f, 0f, 70f, 70f, 1f, 0.5f).Image(OffColor, false) };
            toggle.OnLabelText = "line_on";
            toggle.OffLabelText = "line_off";
            return toggle;
        }

        /// <summary>Lists a static text for the screen's Loca.</summary>
        TMP_Text Key(TMP_Text text, string key)
        {
            theKeys.Add(key);
            theTexts.Add(text.gameObject);
            return text;
        }

        /// <summary>Shown through the UIElement, so SettingsScreen's listeners show and hide the
        /// controls; the UI FSM refreshes the switches and buttons each time it opens the screen.</summary>
        public void Show(bool visible)
        {
            var element = theSettings.ScreenReference;
            if (visible)
            {
                theSettings.UpdateButtons();
                element.Show();
            }
            else if (element.isVisible) element.Hide();
        }

        public static void WireBack(SettingsContent screen, PlayMakerFSM ui) => screen.BackButton.SendsEvent(ui, "SettingsBack");

        /// <summary>Puts a ThemeHelper on the target's object: the day colour, or the night colour
        /// while night mode is on (Image, SpriteRenderer, TMP text, Camera, ParticleSystem).</summary>
        public static ThemeHelper Theme(Component target, Color day, Color night)
        {
            var helper = target.gameObject.AddComponent<ThemeHelper>();
            helper.Component = target;
            helper.normalColor = day;
            helper.darkColor = night;
            return helper;
        }
    }
}
