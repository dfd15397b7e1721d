using System;
using Unity.Notifications.Android;

namespace CalleRio
{
    /// <summary>
    /// Local notifications, scheduled while the app is away; only when the player wants them and
    /// the system allows them.
    /// </summary>
    public class NotifManager
    {
        private const string ChannelId = "default";

        /// <summary>
        /// The system keeps the player's answer, so this stays true across restarts once asked.
        /// </summary>
        public bool IsInitializedBefore => AndroidNotificationCenter.UserPermissionToPost != PermissionStatus.NotRequested;

        public bool IsEnabled => Toolbox.Shared.Preferences.Notifications && AndroidNotificationCenter.UserPermissionToPost == PermissionStatus.Allowed;

        /// <summary>
        /// The system question is asked only once; after a refusal only the system settings can
        /// allow notifications.
        /// </summary>
        public void SetEnabled(bool isEnabled)
        {
            if (isEnabled && !IsInitializedBefore)
            {
                new PermissionRequest();
            }
        }

        public void ScheduleNotification(int seconds, string title, string body, int badge, string data)
        {
            if (!IsEnabled)
            {
                return;
            }

            var notification = new AndroidNotification(title, body, DateTime.Now.AddSeconds(seconds))
            {
                Number = badge,
                IntentData = data
            };
            AndroidNotificationCenter.SendNotification(notification, ChannelId);
        }

        public void ClearAll()
        {
            AndroidNotificationCenter.CancelAllNotifications();
        }
    }
}
