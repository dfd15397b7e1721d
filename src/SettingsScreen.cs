/*
 * Drives the settings screen: it mirrors stored preferences onto the toggles, writes each toggle
 * change back through the shared Toolbox services with a click sound, and opens support,
 * subscription and legal destinations. Start fills the toggles before attaching listeners, then
 * hides the controls container, which the screen's in and out animation events show and hide
 * again.
 */
using DoozyUI;
using Ez.IO;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CalleRio
{
    public class SettingsScreen : MonoBehaviour
    {
        public UIElement ScreenReference;
        public GameObject ControlsContainer;
        public ToggleButton soundToggle;
        public ToggleButton musicToggle;
        public ToggleButton vibrationToggle;
        public ToggleButton notifToggle;
        public ToggleButton hintsToggle;
        public ToggleButton nightModeToggle;
        public UIButton supportButton;
        public UIButton manageSubButton;
        public Button restorePurchaseButton;
        public Button versionButton;
        public GameObject versionLabel;

        private void Start()
        {
            // Runs before the listeners below are attached, so setting the initial toggle states
            // does not reach the handlers.
            UpdateButtons();
            soundToggle.OnValueChanged.AddListener(OnSoundToggled);
            musicToggle.OnValueChanged.AddListener(OnMusicToggled);
            vibrationToggle.OnValueChanged.AddListener(OnVibrationToggled);
            notifToggle.OnValueChanged.AddListener(OnNotificationsToggled);
            nightModeToggle.OnValueChanged.AddListener(OnNightModeToggled);
            hintsToggle.OnValueChanged.AddListener(OnHintsToggled);
            supportButton.OnClick.AddListener(OnSupportTap);

            manageSubButton.OnClick.AddListener(OnManageSubTap);
            versionButton.onClick.AddListener(OnLegalTap);

            // The version line combines localized strings with Application.version, and the layout
            // is rebuilt right after so the container sizes to this new text before it is hidden.
            versionLabel.SetTMPComponentText($"{"app_name".Localized()} v{Application.version}\n{"line_copyright".Localized()}\n<u>{"line_legal_information".Localized()}</u>");
            LayoutRebuilder.ForceRebuildLayoutImmediate(ControlsContainer.GetComponent<RectTransform>());

            // Container is hidden to disable run-time layout animations
            ScreenReference.OnInAnimationsStart.AddListener(
                () => { ControlsContainer.SetActive(true); });
            ScreenReference.OnOutAnimationsFinish.AddListener(
                () => { ControlsContainer.SetActive(false); });
            ControlsContainer.SetActive(false);
        }

        /// <summary>
        /// Public so the toggles can be resynced from stored state. The vibration toggle shows only
        /// on devices that support it, and Manage Subscription shows only for subscribers.
        /// </summary>
        public void UpdateButtons()
        {
            soundToggle.IsOn = Toolbox.Shared.Preferences.Sound;
            musicToggle.IsOn = Toolbox.Shared.Preferences.Music;
            notifToggle.IsOn = Toolbox.Shared.NotifManager.IsEnabled;
            vibrationToggle.IsOn = Toolbox.Shared.Vibration.IsEnabled;
            nightModeToggle.IsOn = Toolbox.Shared.Preferences.NightMode;
            hintsToggle.IsOn = Toolbox.Shared.Preferences.Hints;

            vibrationToggle.gameObject.SetActive(Toolbox.Shared.Vibration.IsSupported);

            var hasSub = Toolbox.Shared.User.hasSubscription;
            manageSubButton.gameObject.SetActive(hasSub);
            restorePurchaseButton.gameObject.SetActive(false); // Hide until it's use becomes clear to user
        }

        private void OnSoundToggled(bool isEnabled)
        {
            Toolbox.Shared.Preferences.SetSound(isEnabled);
            Toolbox.Shared.Audio.PlaySound("ui_click");
        }

        private void OnMusicToggled(bool isEnabled)
        {
            Toolbox.Shared.Preferences.SetMusic(isEnabled);
            Toolbox.Shared.Audio.PlaySound("ui_click");
        }

        private void OnNotificationsToggled(bool isEnabled)
        {
            // Read before the preference is saved, so it reflects whether permission was asked
            // before this toggle.
            var askedForPermissionBefore = Toolbox.Shared.NotifManager.IsInitializedBefore;
            Toolbox.Shared.Preferences.SetNotifications(isEnabled); // Always up to user

            Toolbox.Shared.FirebaseManager.Messaging.ToggleEnabled();

            // When the user turns notifications on after having been asked, but the notification
            // manager still reports them disabled, the toggle is switched back off and a popup
            // offers the OS app settings.
            if (askedForPermissionBefore && isEnabled && !Toolbox.Shared.NotifManager.IsEnabled)
            {
                AlertPopup.ShowAlert("popup_notifications_disabled_title".Localized(),
                    "popup_notifications_disabled_body".Localized("app_name".Localized()),
                    new[] { "button_open_system_settings".Localized() },
                    new UnityAction[] { Util.OpenOSAppSettings }, null);
                notifToggle.IsOn = false;
            }

            Toolbox.Shared.Audio.PlaySound("ui_click");
        }

        private void OnVibrationToggled(bool isEnabled)
        {
            Toolbox.Shared.Preferences.SetVibration(isEnabled);
            // Checks the effective state after saving, so the short vibration plays only as
            // feedback when vibration ends up on.
            if (Toolbox.Shared.Vibration.IsEnabled)
            {
                Toolbox.Shared.Vibration.Vibrate(2);
            }

            Toolbox.Shared.Audio.PlaySound("ui_click");
        }

        private void OnNightModeToggled(bool isEnabled)
        {
            Toolbox.Shared.Preferences.SetNightMode(isEnabled);
            Toolbox.Shared.Audio.PlaySound("ui_click");
        }

        private void OnHintsToggled(bool isEnabled)
        {
            Toolbox.Shared.Preferences.SetHints(isEnabled);
            Toolbox.Shared.Audio.PlaySound("ui_click");
        }

        private void OnManageSubTap()
        {
            // Opens the store's subscription management page; per UpdateButtons, this button is
            // visible only to subscribers.
            Application.OpenURL("http://play.google.com/store/account/subscriptions");
        }

        private void OnSupportTap()
        {
            // Device, OS, app version, platform, language and game id are packed into JSON for the
            // support page.
            var data = new JSONObject()
            {
                { "osVersion", new JSONString(SystemInfo.operatingSystem) }, // Contains OS version too!
                { "device", new JSONString(SystemInfo.deviceModel) },
                { "appVersion", new JSONString(Application.version) },
                { "os", Application.platform.ToString() },
                { "lang", LocaManager.Shared.activeLanguageKey },
                { "game", "polyisland" }
            };

            // The JSON is turned into a string, Base64-encoded and sent as the data query
            // parameter, with the active language repeated as lang.
            Application.OpenURL($"{Settings.SupportURL}?data={Util.Base64Encode(Util.JSONToString(data))}" +
                                $"&lang={LocaManager.Shared.activeLanguageKey}");
        }

        private void OnLegalTap()
        {
            UIManager.ShowNotification("LegalPopup");
        }
    }
}
