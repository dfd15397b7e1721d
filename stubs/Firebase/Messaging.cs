// Stand-in for Firebase Cloud Messaging (Firebase.Messaging): topic subscriptions are reported as
// "[notification] subscribed to topic …" / "unsubscribed from topic …"; no message ever arrives.
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Messaging
{
    public static class FirebaseMessaging
    {
        public static Task SubscribeAsync(string topic)
        {
            Engine.Report("notification", "subscribed to topic " + topic);
            return Task.CompletedTask;
        }

        public static Task UnsubscribeAsync(string topic)
        {
            Engine.Report("notification", "unsubscribed from topic " + topic);
            return Task.CompletedTask;
        }
    }
}
