using System;
using System.Collections.Generic;
using Firebase.Extensions;
using Firebase.RemoteConfig;
using UnityEngine;

namespace CalleRio
{
    /// <summary>
    /// Tunable game values: the defaults below until remote config has been fetched, then the
    /// fetched values (remote config falls back to the same defaults for keys it lacks).
    /// </summary>
    public class AppConfig : MonoBehaviour
    {
        public static AppConfig Shared { get; private set; }

        private static readonly Dictionary<string, object> theDefaults = new Dictionary<string, object>
        {
            { "start_gems", 25 },
            { "interstitial_interval", 12 },
            { "pack_unlock_cost", 25 },
            { "suppress_active_sub_promo", false },
            { "min_version", "1.0.0" }
        };

        private bool theHasFetched;

        /// <summary>
        /// False when this build is older than min_version, e.g. version 1.0.0 against "2.0.0".
        /// </summary>
        public bool IsVersionOk => Util.VersionStringToLong(Application.version) >= Util.VersionStringToLong(GetString("min_version"));

        private void Awake()
        {
            Shared = this;
        }

        private void Start()
        {
            FetchData(null);
        }

        /// <summary>
        /// Fetches and activates the remote values; the callback runs also when Firebase is not
        /// available, with the values unchanged.
        /// </summary>
        public void FetchData(Action callback)
        {
            if (!Toolbox.Shared.FirebaseManager.IsEnabled)
            {
                callback?.Invoke();
                return;
            }

            var config = FirebaseRemoteConfig.DefaultInstance;
            config.SetDefaultsAsync(theDefaults).ContinueWithOnMainThread(defaultsTask =>
            {
                config.FetchAndActivateAsync().ContinueWithOnMainThread(fetchTask =>
                {
                    theHasFetched = true;
                    callback?.Invoke();
                });
            });
        }

        public int GetInt(string key)
        {
            return theHasFetched ? (int)FirebaseRemoteConfig.DefaultInstance.GetValue(key).LongValue : Convert.ToInt32(theDefaults[key]);
        }

        public bool GetBool(string key)
        {
            return theHasFetched ? FirebaseRemoteConfig.DefaultInstance.GetValue(key).BooleanValue : Convert.ToBoolean(theDefaults[key]);
        }

        private string GetString(string key)
        {
            return theHasFetched ? FirebaseRemoteConfig.DefaultInstance.GetValue(key).StringValue : Convert.ToString(theDefaults[key]);
        }
    }
}
