// Stand-in for Unity Mobile Notifications' Android API (Unity.Notifications.Android), reduced to what
// NotifManager calls: scheduling and cancelling are reported ("[notification] …") and nothing is
// ever shown. The permission request is reported and answered granted (refused only when a test
// says so); like the package, the answer is kept in PlayerPrefs, so it survives a restart.
using System;
using UnityEngine;

namespace Unity.Notifications.Android
{
    public enum PermissionStatus { NotRequested = 0, Allowed = 1, Denied = 2 }

    public class PermissionRequest
    {
        /// <summary>Asks the player at once; the answer is final when the constructor returns.</summary>
        public PermissionRequest()
        {
            Status = AndroidNotificationCenter.TestOnlyRefusePermission ? PermissionStatus.Denied : PermissionStatus.Allowed;
            PlayerPrefs.SetInt(AndroidNotificationCenter.PermissionKey, (int)Status);
            Engine.Report("notification", "permission asked: " + (Status == PermissionStatus.Allowed ? "granted" : "refused"));
        }

        public PermissionStatus Status { get; set; }
    }

    public struct AndroidNotification
    {
        public AndroidNotification(string title, string text, DateTime fireTime) : this()
        {
            Title = title;
            FireTime = fireTime;
        }

        public string Title { get; set; }
        public DateTime FireTime { get; set; }
        public int Number { get; set; }
        public string IntentData { get; set; }
    }

    public static class AndroidNotificationCenter
    {
        /// <summary>Test control only: while true the player refuses the permission request. Off by
        /// default, reset by Engine.Reset.</summary>
        public static bool TestOnlyRefusePermission;

        internal const string PermissionKey = "AndroidNotificationPermission";
        static int theLastId;

        static AndroidNotificationCenter() => Engine.s_ResetHooks.Add(() => { TestOnlyRefusePermission = false; theLastId = 0; });

        public static PermissionStatus UserPermissionToPost => (PermissionStatus)PlayerPrefs.GetInt(PermissionKey, (int)PermissionStatus.NotRequested);

        public static int SendNotification(AndroidNotification notification, string channelId)
        {
            var seconds = Math.Round((notification.FireTime - DateTime.Now).TotalSeconds);
            Engine.Report("notification", "scheduled in " + seconds + " s: " + notification.Title);
            return ++theLastId;
        }

        public static void CancelAllNotifications() => Engine.Report("notification", "cleared all");
    }
}
