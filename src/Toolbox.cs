using System;
using System.Collections;
using DG.Tweening;
using Ez.DataManager.Prefs;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using UnityEngine.Events;

namespace CalleRio
{
    public class Toolbox : Singleton<Toolbox>
    {
        [HideInInspector]
        public User User;

        // Assignable in inspector
        public Audio Audio;
        public ResourceManager ResourceManager;
        public Preferences Preferences;
        public NotifManager NotifManager;

        [HideInInspector]
        public CommManager CommManager;

        [HideInInspector]
        public PurchaseManager PurchaseManager;

        [HideInInspector]
        public FirebaseManager FirebaseManager;

        [HideInInspector]
        public AdManager AdManager;

        [HideInInspector]
        public AppConfig AppConfig;

        [HideInInspector]
        public GameManager GameManager;

        [HideInInspector]
        public CreationManager CreationManager;

        [HideInInspector]
        public Vibration Vibration;

        [HideInInspector]
        public Overview Overview;
        public UnlockOverlay UnlockOverlay;

        public PuzzleConfigData PuzzleConfig;
        public AnimationCurve IslandZoomCurve;

        public bool IsSuspended { get; private set; }
        public bool IsDevBuild => false;
        
        private bool HasSeenSubPromoThisSession = false;
        
        protected override void Awake()
        {
            base.Awake();

            if (gameObject.name == "Destroyed")
                return;

            Settings.Init();
            PuzzleConfig.Prepare();

            FirebaseManager = RegisterComponent<FirebaseManager>();
            NotifManager    = new NotifManager();
            CommManager     = RegisterComponent<CommManager>();
            AppConfig       = RegisterComponent<AppConfig>();
            User            = RegisterComponent<User>();
            PurchaseManager = RegisterComponent<PurchaseManager>();
            Vibration       = RegisterComponent<Vibration>();
            AdManager       = RegisterComponent<AdManager>();
            GameManager     = RegisterComponent<GameManager>();
            CreationManager = RegisterComponent<CreationManager>();
            Overview        = GameObject.Find("Overview").GetComponent<Overview>();

            User.Inventory.Initialize();
            LocaManager.Shared.Initialize();

            // Update toolbox access variables
            FsmVariables.GlobalVariables.GetFsmGameObject("MasterCanvas").Value = GameObject.Find("MasterCanvas");
            FsmVariables.GlobalVariables.GetFsmObject("Toolbox").Value          = GetComponent<Toolbox>();
            FsmVariables.GlobalVariables.GetFsmObject("Analytics").Value        = FirebaseManager.Analytics;
            FsmVariables.GlobalVariables.GetFsmObject("PurchaseManager").Value  = PurchaseManager;
            FsmVariables.GlobalVariables.GetFsmObject("Vibration").Value        = Vibration;
            FsmVariables.GlobalVariables.GetFsmObject("CreationManager").Value  = CreationManager;
            FsmVariables.GlobalVariables.GetFsmObject("GameManager").Value      = GameManager;
            FsmVariables.GlobalVariables.GetFsmObject("AppConfig").Value        = AppConfig;
            FsmVariables.GlobalVariables.GetFsmObject("AdManager").Value        = AdManager;
            FsmVariables.GlobalVariables.GetFsmObject("User").Value             = User;
            FsmVariables.GlobalVariables.GetFsmObject("Overview").Value         = Overview;
            FsmVariables.GlobalVariables.GetFsmObject("Audio").Value            = Audio;

            EzPrefs.Save(EzPrefs.Load(0, "AppBootAmount") + 1, "AppBootAmount");

            Application.lowMemory += OnLowMemory;
        }
        
        public void InitializeAds()
        {
            AdManager.Initialize();
        }

        private void Start()
        {
            Audio.PlayMusic("amb_main_theme");
        }
        
        private void OnLowMemory()
        {
            MemoryCache.Shared.Clear();
        }

        public static T RegisterComponent<T>() where T : Component
        {
            return Shared.GetOrAddComponent<T>();
        }

        public IEnumerator WaitEndOfFrame(Action callback)
        {
            yield return new WaitForEndOfFrame();
            callback();
        }

        public IEnumerator WaitUnscaled(float seconds, bool unscaled, Action callback)
        {
            if (unscaled)
                yield return new WaitForSecondsRealtime(seconds);
            else
                yield return new WaitForSeconds(seconds);

            callback();
        }

        public void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                var notif = Util.GetTopNotification();
                if (notif != null)
                {
                    notif.GetComponent<PlayMakerFSM>().SendEvent("BackButton");
                    return;
                }

                PlayMakerFSM.BroadcastEvent("BackButton");
            }
        }

        private void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                IsSuspended = true;
                User.Store();
                SetLocalNotifications();
                return;
            }

            var wasSuspended = IsSuspended;
            IsSuspended = false;
            NotifManager.ClearAll();
            EzPrefs.Save(EzPrefs.Load(0, "AppResumeAmount") + 1, "AppResumeAmount");
            PlayMakerFSM.BroadcastEvent("AppResume");
            if (wasSuspended)
            {
                AppConfig.Shared.FetchData(() =>
                {
                    if (!this.AppConfig.IsVersionOk)
                    {
                        UI.Shared.fsm.SendEvent("UpdateRequired");
                    }
                });
            }
        }
        
        private void SetLocalNotifications()
        {
            NotifManager.ScheduleNotification(
                (int) TimeSpan.FromDays(1).TotalSeconds,
                "notification_daily_art_title".Localized(),
                "notification_daily_art_body".Localized(),
                1, null);
            NotifManager.ScheduleNotification(
                (int) TimeSpan.FromDays(3).TotalSeconds,
                "notification_daily_art_title".Localized(),
                "notification_daily_art_body".Localized(),
                1, null);
            NotifManager.ScheduleNotification(
                (int) TimeSpan.FromDays(4).TotalSeconds,
                "notification_creation_title".Localized(),
                "notification_creation_body".Localized(),
                1, null);
        }

        public void ShowWelcomeSubscriptionPromo(PlayMakerFSM sender)
        {
            if (!AppConfig.Shared.GetBool("suppress_active_sub_promo") &&
                !HasSeenSubPromoThisSession &&
                    !Toolbox.Shared.User.IsNewUser &&
                    Util.GetNotifications().Length == 0 &&
                        !User.hasSubscription &&
                            PurchaseManager.IsInitialized)
            {
                var amount = EzPrefs.Load(0, "SubPromoAmount");
                if (amount == 0)
                    sender.SendEvent("ShowSubPromoAll");
                else
                    sender.SendEvent("ShowSubPromoTrial");
                EzPrefs.Save(amount + 1, "SubPromoAmount");
                HasSeenSubPromoThisSession = true;
            }
        }

        public void AskForUserReviewAfterSomeTime()
        {
            var finishedFirstPuzzle = EzPrefs.Load(false, "TutorialScrollWorlds");
            var completedWorld = EzPrefs.Load(false, "TutorialFirstWorldAdd");

            if (finishedFirstPuzzle && completedWorld)
            {
                AskForUserReview(false);
            }
        }
        
        public void AskForUserReview(bool showIfAskedBefore = false)
        {
            var neverAsked = EzPrefs.Load(0, "RateBoxRequestAmount") == 0;

            if (showIfAskedBefore || neverAsked)
            {
                EzPrefs.Save(EzPrefs.Load(0, "RateBoxRequestAmount") + 1, "RateBoxRequestAmount");
                AlertPopup.ShowAlert("popup_rate_app_title".Localized("app_name".Localized()),
                    "popup_rate_app_message".Localized("app_name".Localized()),
                    new[] { "button_rate".Localized("app_name".Localized()) },
                    new UnityAction[] { () => Application.OpenURL(Settings.ReviewUrl) }, null);
            }
        }
        
        public void AskForNotificationPermission()
        {
            if (!NotifManager.IsInitializedBefore)
            {
                AlertPopup.ShowAlertWithoutCloseButton("popup_notifications_title".Localized(),
                    "popup_notifications_body".Localized(),
                    new[] { "button_continue".Localized() },
                    new UnityAction[] { ContinueNotificationPermission });
            }
            else
            {
                PlayMakerFSM.BroadcastEvent("Continue");
            }
        }

        private void ContinueNotificationPermission()
        {
            Toolbox.Shared.Preferences.SetNotifications(true);
            PlayMakerFSM.BroadcastEvent("Continue");
        }

        public void CacheWarmup(PlayMakerFSM sender)
        {
            var didStartWarmup = GamePreview.Shared.CacheWarmup(() =>
            {
                var puzzle = PuzzleConfig.Categories[0].Puzzles[0];
                if (ProgressData.GetCompletedTriangleCount(puzzle) == 0)
                {
                    // Fake first tap save progress
                    var mesh     = MeshData.Load(puzzle);
                    var progress = new ProgressData(puzzle.GameId, mesh.Mesh);
                    var amount   = mesh.Mesh.triangles.Length / 3;
                    for (var i = 0; i < amount * 0.75f; i++) progress.Add(i);
                    progress.Add(63);
                    progress.Add(64);
                    progress.Add(65);
                    progress.Add(66);
                    progress.Save();

                    GamePreview.Shared.GetTexture(puzzle, 256, GamePreview.Caching.None,
                        (image) => { sender.SendEvent("Continue"); });
                }
                else
                {
                    sender.SendEvent("Continue");
                }
            });

            sender.SendEvent(didStartWarmup ? "OK" : "NOK");
        }

        public void OpenPrivacyPolicyURL()
        {
            Application.OpenURL(Settings.PrivacyPolicyURL);
        }

        public void OpenTermsOfServiceURL()
        {
            Application.OpenURL(Settings.TermsOfServiceURL);
        }

        public void ApplicationQuitOrClose()
        {
            #if UNITY_ANDROID && !UNITY_EDITOR
            var activity =
                new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call<bool>("moveTaskToBack", true);
            #else
            Application.Quit();
            #endif
        }
    }
}
