// Stand-in for the Unity Ads SDK (UnityEngine.Advertisements), reduced to what AdManager calls: a
// service that reports what it was asked ("[ad] …") and shows nothing. Initialising completes on the
// next frame; loading an ad and playing it take a fraction of a second of unscaled time, so callers
// meet their "loading" state. Only a test may make loads fail.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Advertisements
{
    public enum UnityAdsLoadError { NO_FILL }

    public enum UnityAdsShowError { NOT_READY }

    public enum UnityAdsShowCompletionState { COMPLETED, UNKNOWN }

    public interface IUnityAdsInitializationListener
    {
        void OnInitializationComplete();
    }

    public interface IUnityAdsLoadListener
    {
        void OnUnityAdsAdLoaded(string placementId);
        void OnUnityAdsFailedToLoad(string placementId, UnityAdsLoadError error, string message);
    }

    public interface IUnityAdsShowListener
    {
        void OnUnityAdsShowFailure(string placementId, UnityAdsShowError error, string message);
        void OnUnityAdsShowComplete(string placementId, UnityAdsShowCompletionState showCompletionState);
    }

    public static class Advertisement
    {
        /// <summary>Test control only: while true every load fails with NO_FILL. Off by default,
        /// reset by Engine.Reset.</summary>
        public static bool TestOnlyLoadsFail;

        const float Duration = 0.3f;
        static readonly HashSet<string> theLoaded = new HashSet<string>();
        static readonly List<(int frame, float time, Action action)> thePending = new List<(int, float, Action)>();

        static Advertisement()
        {
            Engine.s_TweenPhase.Add(RunPending);
            Engine.s_ResetHooks.Add(() => { thePending.Clear(); theLoaded.Clear(); isInitialized = false; TestOnlyLoadsFail = false; });
        }

        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId, bool testMode, IUnityAdsInitializationListener initializationListener)
        {
            Later(0f, () =>
            {
                isInitialized = true;
                Engine.Report("ad", "initialised (game " + gameId + (testMode ? ", test mode" : "") + ")");
                initializationListener.OnInitializationComplete();
            });
        }

        public static void Load(string placementId, IUnityAdsLoadListener loadListener)
        {
            Later(Duration, () =>
            {
                if (TestOnlyLoadsFail)
                {
                    Engine.Report("ad", "load failed " + placementId);
                    loadListener.OnUnityAdsFailedToLoad(placementId, UnityAdsLoadError.NO_FILL, "No ad to show");
                    return;
                }
                theLoaded.Add(placementId);
                Engine.Report("ad", "loaded " + placementId);
                loadListener.OnUnityAdsAdLoaded(placementId);
            });
        }

        /// <summary>Plays a loaded ad (which uses it up) to the end.</summary>
        public static void Show(string placementId, IUnityAdsShowListener showListener)
        {
            if (!theLoaded.Remove(placementId))
            {
                Engine.Report("ad", "not ready " + placementId);
                showListener.OnUnityAdsShowFailure(placementId, UnityAdsShowError.NOT_READY, "Placement not loaded");
                return;
            }
            Engine.Report("ad", "shown " + placementId);
            Later(Duration, () =>
            {
                Engine.Report("ad", "finished " + placementId + " (" + UnityAdsShowCompletionState.COMPLETED + ")");
                showListener.OnUnityAdsShowComplete(placementId, UnityAdsShowCompletionState.COMPLETED);
            });
        }

        public static class Banner
        {
            public static void Show(string placementId) => Engine.Report("ad", "banner shown " + placementId);
            public static void Hide() => Engine.Report("ad", "banner hidden");
        }

        /// <summary>Runs the action on a later frame, once the unscaled time has passed.</summary>
        static void Later(float delay, Action action) => thePending.Add((Time.frameCount, Time.unscaledTime + delay, action));

        static void RunPending()
        {
            foreach (var pending in thePending.Where(p => p.frame < Time.frameCount && p.time <= Time.unscaledTime).ToArray())
            {
                thePending.Remove(pending);
                Engine.Guard(pending.action);
            }
        }
    }
}
