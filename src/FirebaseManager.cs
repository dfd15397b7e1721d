using Firebase;
using Firebase.Extensions;
using Firebase.Messaging;
using UnityEngine;

namespace CalleRio
{
    /// <summary>
    /// The Firebase services: analytics once Firebase reports available, and the push-message topic
    /// that follows the notification preference.
    /// </summary>
    public class FirebaseManager : MonoBehaviour
    {
        public class MessagingService
        {
            private const string Topic = "daily";

            private readonly FirebaseManager theManager;

            public MessagingService(FirebaseManager manager)
            {
                theManager = manager;
            }

            /// <summary>
            /// Subscribes to the topic while the player wants notifications, else unsubscribes.
            /// </summary>
            public void ToggleEnabled()
            {
                if (!theManager.IsEnabled)
                {
                    return;
                }

                if (Toolbox.Shared.Preferences.Notifications)
                {
                    FirebaseMessaging.SubscribeAsync(Topic);
                }
                else
                {
                    FirebaseMessaging.UnsubscribeAsync(Topic);
                }
            }
        }

        public Analytics Analytics { get; private set; }
        public MessagingService Messaging { get; private set; }
        public bool IsEnabled { get; private set; }

        private bool theIsStarted;

        private void Awake()
        {
            // Added here, as Toolbox hands it to the FSM right after registering this manager.
            Analytics = this.GetOrAddComponent<Analytics>();
            Messaging = new MessagingService(this);

            FirebaseApp.CheckAndFixDependenciesAsync().ContinueWithOnMainThread(task =>
            {
                IsEnabled = task.Result == DependencyStatus.Available;
                // Before Start the Toolbox is still registering its managers and the preferences
                // may not be loaded, so Start does it then.
                if (theIsStarted)
                {
                    OnFirebaseReady();
                }
            });
        }

        private void Start()
        {
            theIsStarted = true;
            OnFirebaseReady();
        }

        private void OnFirebaseReady()
        {
            if (IsEnabled)
            {
                Analytics.Initialize();
                Messaging.ToggleEnabled();
            }
        }
    }
}
