using System;
using System.Collections;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

namespace CalleRio
{
    /// <summary>
    /// Talks to the game's billing server.
    /// </summary>
    public class CommManager : MonoBehaviour
    {
        /// <summary>
        /// Given back when the server could not be reached or its answer held no code. It is none of
        /// the codes that end a subscription (see User.OnHandleServerSubscriptionError).
        /// </summary>
        public const int NoAnswerCode = -1;

        /// <summary>
        /// Asks the server whether the store receipts hold an active subscription; the callback
        /// gets the server's code, 0 meaning valid.
        /// </summary>
        public void ValidateSubscription(JSONArray receipts, Action<int> callback)
        {
            var body = new JSONObject();
            body.Add("receipts", receipts);
            body.Add("app_instance_id", Settings.AppInstanceId);
            StartCoroutine(Post(Settings.BillingHost + Settings.PathValidateSubscription, body, callback));
        }

        private IEnumerator Post(string url, JSONNode body, Action<int> callback)
        {
            using (var request = UnityWebRequest.Post(url, body.ToString(), "application/json"))
            {
                request.timeout = Settings.RequestTimeoutInSeconds;
                request.SetRequestHeader("Accept", "application/json");
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log("[CommManager] " + url + " failed: " + request.result + ", " + request.error);
                }

                // An error answer may still carry the server's code.
                var code = Util.StringToJSON(request.downloadHandler.text)["code"];
                callback?.Invoke(code.IsNumber ? code.AsInt : NoAnswerCode);
            }
        }
    }
}
