using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

namespace CalleRio
{
    /// <summary>
    /// Rewarded videos, interstitials and the banner. Subscribers see no ads.
    /// </summary>
    public class AdManager : MonoBehaviour, IUnityAdsInitializationListener, IUnityAdsLoadListener, IUnityAdsShowListener
    {
        public interface IRewardVideoListener
        {
            void OnRewardVideoLoaded();
            void OnRewardVideoLoadError();
            void OnRewardVideoRewarded(int amount);
            void OnRewardVideoFinished();
        }

        /// <summary>
        /// What ShowRewardVideo did: started a load (the listener hears when it ends), shows the
        /// video, or neither, with texts that tell the player why.
        /// </summary>
        public class RewardVideoRequest
        {
            public bool IsLoading { get; internal set; }
            public bool WillShow { get; internal set; }
            public string LocalizedErrorTitle { get; internal set; }
            public string LocalizedErrorMessage { get; internal set; }
        }

        private const string RewardVideoPlacement = "rewardedVideo";
        private const string InterstitialPlacement = "interstitial";
        private const string BannerPlacement = "banner";
        private const int RewardAmount = 1;

        private readonly HashSet<string> theLoading = new HashSet<string>();
        private readonly HashSet<string> theLoaded = new HashSet<string>();
        private bool theIsInitializing;
        private bool theIsBannerWanted = true;
        private bool theIsBannerShown;
        private IRewardVideoListener theRewardVideoListener;

        private bool CanShowAds => Advertisement.isInitialized && !Toolbox.Shared.User.hasSubscription;

        public void Initialize()
        {
            PreloadAdvertisements();
        }

        /// <summary>
        /// Starts the ads service when needed and loads a video of each kind, so one is ready when
        /// asked for.
        /// </summary>
        public void PreloadAdvertisements()
        {
            if (Toolbox.Shared.User.hasSubscription)
            {
                return;
            }

            if (!Advertisement.isInitialized)
            {
                if (!theIsInitializing)
                {
                    theIsInitializing = true;
                    Advertisement.Initialize(Settings.UnityGameId, false, this);
                }
                return;
            }

            Load(RewardVideoPlacement);
            Load(InterstitialPlacement);
        }

        /// <summary>
        /// Shows a loaded video at once; else starts loading it and tells the listener when the
        /// load ends, so it can ask again.
        /// </summary>
        public RewardVideoRequest ShowRewardVideo(IRewardVideoListener listener)
        {
            var request = new RewardVideoRequest();
            if (!CanShowAds)
            {
                request.LocalizedErrorTitle = "reward_video_notready_title".Localized();
                request.LocalizedErrorMessage = "reward_video_notready_body".Localized();
                return request;
            }

            theRewardVideoListener = listener;
            if (theLoaded.Remove(RewardVideoPlacement))
            {
                request.WillShow = true;
                Advertisement.Show(RewardVideoPlacement, this);
            }
            else
            {
                request.IsLoading = true;
                Load(RewardVideoPlacement);
            }
            return request;
        }

        /// <summary>
        /// Shows an interstitial when one is loaded; else only loads one for the next time.
        /// </summary>
        public void ShowInterstitial()
        {
            if (!CanShowAds)
            {
                return;
            }

            if (theLoaded.Remove(InterstitialPlacement))
            {
                Advertisement.Show(InterstitialPlacement, this);
            }
            else
            {
                Load(InterstitialPlacement);
            }
        }

        public void ShowBanner()
        {
            theIsBannerWanted = true;
            UpdateBanner();
        }

        public void HideBanner()
        {
            theIsBannerWanted = false;
            UpdateBanner();
        }

        private void UpdateBanner()
        {
            // Popups hide and show the banner often, so the service only hears of real changes.
            var show = theIsBannerWanted && CanShowAds;
            if (show == theIsBannerShown)
            {
                return;
            }

            theIsBannerShown = show;
            if (show)
            {
                Advertisement.Banner.Show(BannerPlacement);
            }
            else
            {
                Advertisement.Banner.Hide();
            }
        }

        private void Load(string placementId)
        {
            if (!theLoaded.Contains(placementId) && theLoading.Add(placementId))
            {
                Advertisement.Load(placementId, this);
            }
        }

        public void OnInitializationComplete()
        {
            PreloadAdvertisements();
            UpdateBanner();
        }

        public void OnUnityAdsAdLoaded(string placementId)
        {
            theLoading.Remove(placementId);
            theLoaded.Add(placementId);
            if (placementId == RewardVideoPlacement)
            {
                theRewardVideoListener?.OnRewardVideoLoaded();
            }
        }

        public void OnUnityAdsFailedToLoad(string placementId, UnityAdsLoadError error, string message)
        {
            Debug.Log("[AdManager] " + placementId + " failed to load: " + error + ", " + message);
            theLoading.Remove(placementId);
            if (placementId == RewardVideoPlacement)
            {
                var listener = theRewardVideoListener;
                theRewardVideoListener = null;
                listener?.OnRewardVideoLoadError();
            }
        }

        public void OnUnityAdsShowComplete(string placementId, UnityAdsShowCompletionState showCompletionState)
        {
            if (placementId == RewardVideoPlacement)
            {
                var listener = theRewardVideoListener;
                theRewardVideoListener = null;
                // Only a video watched to the end pays.
                if (showCompletionState == UnityAdsShowCompletionState.COMPLETED)
                {
                    listener?.OnRewardVideoRewarded(RewardAmount);
                }
                listener?.OnRewardVideoFinished();
            }
            PreloadAdvertisements();
        }

        /// <summary>
        /// Ends like an unfinished video: no reward, but the listener hears that it is over.
        /// </summary>
        public void OnUnityAdsShowFailure(string placementId, UnityAdsShowError error, string message)
        {
            Debug.Log("[AdManager] " + placementId + " failed to show: " + error + ", " + message);
            OnUnityAdsShowComplete(placementId, UnityAdsShowCompletionState.UNKNOWN);
        }
    }
}
