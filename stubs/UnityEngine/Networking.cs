// Stand-in for UnityEngine.Networking.UnityWebRequest: real HTTP through HttpClient. The answer (or
// the failure: no connection, timeout) is taken over on the main thread in the next frame, where the
// operation becomes done; each finished request is reported as "[http] METHOD url -> result [code]".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        static readonly HttpClient theClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        // Arrived answers, run on the main thread by the frame loop.
        static readonly ConcurrentQueue<Action> theArrived = new ConcurrentQueue<Action>();

        static UnityWebRequest()
        {
            Engine.s_TweenPhase.Add(() => { while (theArrived.TryDequeue(out var action)) Engine.Guard(action); });
            Engine.s_ResetHooks.Add(theArrived.Clear);
        }

        readonly string theMethod;
        readonly string theUrl;
        readonly string theBody;
        readonly string theContentType;
        readonly List<KeyValuePair<string, string>> theHeaders = new List<KeyValuePair<string, string>>();
        CancellationTokenSource theCancel;

        UnityWebRequest(string method, string url, string body, string contentType)
        {
            theMethod = method;
            theUrl = url;
            theBody = body;
            theContentType = contentType;
        }

        /// <summary>Seconds before the request gives up; 0 waits without end.</summary>
        public int timeout { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        /// <summary>Sends postData as UTF-8 text with the given Content-Type.</summary>
        public static UnityWebRequest Post(string uri, string postData, string contentType) => new UnityWebRequest("POST", uri, postData, contentType);

        /// <summary>
        /// Every pair is added, even a repeated name. A pair that neither the request headers nor
        /// the content headers accept is dropped without notice. Unity throws when you set a header
        /// it reserves for itself.
        /// </summary>
        public void SetRequestHeader(string name, string value) => theHeaders.Add(new KeyValuePair<string, string>(name, value));

        /// <summary>
        /// A second call starts a second send in this stub. Unity throws once a request has already
        /// been sent.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            var request = new HttpRequestMessage(new HttpMethod(theMethod), theUrl) { Content = new StringContent(theBody, Encoding.UTF8, theContentType) };
            foreach (var header in theHeaders)
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value)) request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            theCancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            var token = theCancel.Token;
            Task.Run(async () =>
            {
                Action takeOver;
                try
                {
                    using (var response = await theClient.SendAsync(request, token))
                    {
                        var code = (long)response.StatusCode;
                        var reason = response.ReasonPhrase;
                        var text = await response.Content.ReadAsStringAsync(token);
                        takeOver = () =>
                        {
                            responseCode = code;
                            downloadHandler.text = text;
                            result = code >= 400 ? Result.ProtocolError : Result.Success;
                            error = code >= 400 ? "HTTP/1.1 " + code + " " + reason : null;
                        };
                    }
                }
                catch (Exception e)
                {
                    var message = e is OperationCanceledException ? "Request timeout" : "Cannot connect to destination host: " + e.Message;
                    takeOver = () => { result = Result.ConnectionError; error = message; };
                }
                theArrived.Enqueue(() =>
                {
                    takeOver();
                    operation.isDone = true;
                    Engine.Report("http", theMethod + " " + theUrl + " -> " + result + (responseCode > 0 ? " " + responseCode : ""));
                });
            });
            return operation;
        }

        /// <summary>Gives up a request still under way.</summary>
        public void Dispose() => theCancel?.Cancel();
    }
}
