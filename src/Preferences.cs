/*
 * Holds the player's on/off settings, loading each from persistent prefs in Awake and saving on
 * every setter. Each setter updates the property, saves it under its key, then applies the change.
 * Sound and music go to the audio system, notifications go to the notification manager, and night
 * mode goes to listeners of OnNightModeChange. Vibration and hints are only stored.
 */
using Ez.DataManager.Prefs;
using UnityEngine;
using UnityEngine.Events;

namespace CalleRio
{
    public class Preferences : MonoBehaviour
    {
        /// <summary>
        /// Raised with the new value after it has been saved, so listeners that read NightMode see
        /// the updated state.
        /// </summary>
        public NightModeEvent OnNightModeChange = new NightModeEvent();
        
        public bool NightMode { get; private set; }
        public bool Sound { get; private set; }
        public bool Music { get; private set; }
        public bool Notifications { get; private set; }
        public bool Vibration { get; private set; }
        public bool Hints { get; private set; }

        private void Awake()
        {
            // Awake only reads values; it does not push them to the audio or notification systems,
            // which only the setters do.
            Sound = EzPrefs.Load(true, "SettingsSoundEnabled");
            Music = EzPrefs.Load(true, "SettingsMusicEnabled");
            NightMode = EzPrefs.Load(false, "SettingsNightModeEnabled");
            Notifications = EzPrefs.Load(true, "SettingsNotifEnabled");
            Vibration = EzPrefs.Load(true, "SettingsVibrationEnabled");
            Hints = EzPrefs.Load(true, "SettingsHintsEnabled");
        }

        public void SetNightMode(bool isEnabled)
        {
            NightMode = isEnabled;
            EzPrefs.Save(isEnabled, "SettingsNightModeEnabled");

            OnNightModeChange.Invoke(isEnabled);
        }

        public void SetSound(bool isEnabled)
        {
            Sound = isEnabled;
            EzPrefs.Save(isEnabled, "SettingsSoundEnabled");
            
            Toolbox.Shared.Audio.SetSoundEnabled(isEnabled);
        }

        public void SetMusic(bool isEnabled)
        {
            Music = isEnabled;
            EzPrefs.Save(isEnabled, "SettingsMusicEnabled");
            
            Toolbox.Shared.Audio.SetMusicEnabled(isEnabled);
        }

        public void SetNotifications(bool isEnabled)
        {
            Notifications = isEnabled;
            EzPrefs.Save(isEnabled, "SettingsNotifEnabled");
            
            Toolbox.Shared.NotifManager.SetEnabled(isEnabled);
        }

        public void SetVibration(bool isEnabled)
        {
            Vibration = isEnabled;
            EzPrefs.Save(isEnabled, "SettingsVibrationEnabled");
        }

        public void SetHints(bool isEnabled)
        {
            Hints = isEnabled;
            EzPrefs.Save(isEnabled, "SettingsHintsEnabled");
        }

        /// <summary>
        /// Concrete subclass of UnityEvent&lt;bool&gt; so the event can be declared as a field.
        /// </summary>
        public class NightModeEvent : UnityEvent<bool>
        {
            
        }
    }
}
