using CalleRio;
using DoozyUI;
using Ez.DataManager.Prefs;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The main scene as the editor holds it: the Toolbox with its managers, the InputManager, the
    /// event system, the UI camera and the master canvas with the overview, creation and settings
    /// screens, the unlock overlay and the previews. The UI FSM runs the app's screens.
    /// </summary>
    public static class MainScene
    {
        public static void Build(Content content)
        {
            // Toolbox first: the other scripts reach it from their Awake.
            var toolboxObject = Ui.Obj("Toolbox");
            var preferences = toolboxObject.AddComponent<Preferences>();
            var audio = toolboxObject.AddComponent<Audio>();
            var resources = toolboxObject.AddComponent<ResourceManager>();
            resources.SubscriptionPromoPrefab = content.SubscriptionPromo;
            resources.PromoPrefabs = content.Promos;
            var gameManager = toolboxObject.AddComponent<GameManager>();
            gameManager.GamePrefab = content.Game;
            gameManager.TutorialGamePrefab = content.TutorialGame;
            var creationManager = toolboxObject.AddComponent<CreationManager>();
            creationManager.WorldPrefab = content.World;
            creationManager.OverviewItemPrefab = content.CreationItem;
            var toolbox = toolboxObject.AddComponent<Toolbox>();
            toolbox.Audio = audio;
            toolbox.Preferences = preferences;
            toolbox.ResourceManager = resources;
            toolbox.PuzzleConfig = content.Config;
            toolbox.IslandZoomCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

            var input = Ui.Rect(null, "InputManager", 0f, 0f, 1f, 1f).gameObject;
            input.AddComponent<Canvas>();
            input.AddComponent<CanvasScaler>();
            input.AddComponent<InputManager>().MouseTouches = Ui.Obj("MouseTouches", input.transform);

            Ui.Obj("EventSystem").AddComponent<EventSystem>();

            var uiCamera = Ui.UiCamera("UI Camera", null, 0f, 10f);
            uiCamera.tag = "MainCamera";
            uiCamera.clearFlags = CameraClearFlags.Depth;

            var canvasRect = Ui.Rect(null, "MasterCanvas", 0f, 0f, 1f, 1f);
            var canvas = Ui.Canvas(canvasRect, uiCamera);

            var uiObject = Ui.Obj("UI", canvasRect);
            var ui = uiObject.AddComponent<UI>();
            ui.Canvas = canvas;
            ui.UICamera = uiCamera;

            var overview = OverviewScreen.Build(canvasRect, content);
            var creation = CreationScreen.Build(canvasRect, content, creationManager);
            var settings = SettingsContent.BuildScreen(canvasRect);
            toolbox.UnlockOverlay = OverviewScreen.BuildUnlockOverlay(canvasRect);
            var blocker = Ui.Stretch(canvasRect, "BlockUI");
            blocker.Image(new Color(0f, 0f, 0f, 0f));
            blocker.gameObject.Fsm("BlockUI", BlockerGraph());
            blocker.gameObject.SetActive(false);

            ui.fsm = uiObject.Fsm("UI", UiGraph(overview, creation, settings));
            OverviewScreen.WireFooter(overview, ui.fsm);
            CreationScreen.WireBack(creation, ui.fsm);
            SettingsContent.WireBack(settings, ui.fsm);

            var previewObject = Ui.Obj("GamePreview");
            var preview = previewObject.AddComponent<GamePreview>();
            preview.PreviewCamera = Ui.Obj("PreviewCamera", previewObject.transform, 0f, 0f, -10f).AddComponent<Camera>();
            preview.PreviewCamera.enabled = false;
            preview.PreviewCamera.backgroundColor = Colors.Background;
            var previewModel = Ui.Obj("PreviewModel", previewObject.transform);
            preview.PreviewModel = previewModel.AddComponent<MeshFilter>();
            previewModel.AddComponent<MeshRenderer>();
            preview.FrameOverlay = new Texture2D(64, 64) { name = "PromoFrame" };

            Ui.Obj("MemoryCache").AddComponent<MemoryCache>();
            Ui.Obj("WorldSnapShot").AddComponent<WorldSnapShot>().FrameOverlay = new Texture2D(64, 64) { name = "WorldFrame" };
        }

        /// <summary>Shows a popup; the FSM gets Closed when it hides.</summary>
        static void ShowPopup(PlayMakerFSM fsm, string name) =>
            UIManager.ShowNotification(name).notificationContainer.OnOutAnimationsStart.AddListener(() => fsm.SendEvent("Closed"));

        static FsmTemplate BlockerGraph()
        {
            var graph = Ui.Graph("BlockUI");
            graph.State("Off").On("BlockUI_Transparent", "On");
            graph.State("On", f => f.transform.parent.Find("BlockUI").gameObject.SetActive(true)).On("UnblockUI", "Unblock");
            graph.State("Unblock", f => f.gameObject.SetActive(false)).On("BlockUI_Transparent", "On");
            return graph;
        }

        /// <summary>The app's screens: a new user's start loads the tutorial, later starts warm the
        /// preview cache and build the overview, then offer the welcome promo and ask for notifications.
        /// Games, worlds and settings open from the overview and go back to it.</summary>
        static FsmTemplate UiGraph(OverviewScreen overview, CreationScreen creation, SettingsContent settings)
        {
            var g = Ui.Graph("UI");
            var built = false;
            Toolbox tb() => Toolbox.Shared;

            void ShowOnly(GameObject screen)
            {
                overview.Root.SetActive(screen == overview.Root);
                creation.Root.SetActive(screen == creation.Root);
                settings.Show(screen == settings.Root);
            }

            // A new user, who has not left the tutorial yet, plays it.
            g.State("Start", f => f.SendEvent(tb().User.IsNewUser ? "Tutorial" : "Overview"))
                .On("Tutorial", "LoadTutorial").On("Overview", "Warmup");
            g.State("LoadTutorial", f => { ShowOnly(null); tb().GameManager.LoadTutorial(f); })
                .On("OK", "Game").On("NOK", "Warmup");
            g.State("Warmup", f => tb().CacheWarmup(f)).On("OK", "WarmupWait").On("NOK", "BuildOverview");
            g.State("WarmupWait").On("Continue", "BuildOverview");
            // The list is built a frame after the screen shows, once its layout has started.
            g.State("BuildOverview", f =>
            {
                ShowOnly(overview.Root);
                f.DelayedCall(0f, () =>
                {
                    overview.Overview.Rebuild();
                    built = true;
                    tb().InitializeAds();
                    f.SendEvent("Built");
                }, true);
            }).On("Built", "Promo");
            g.State("Promo", f =>
            {
                tb().ShowWelcomeSubscriptionPromo(f);
                if (f.ActiveStateName == "Promo") f.SendEvent("NoPromo");
            }).On("ShowSubPromoAll", "PromoAll").On("ShowSubPromoTrial", "PromoTrial").On("NoPromo", "AskNotifications");
            g.State("PromoAll", f => ShowPopup(f, "ShopPopup")).On("Closed", "AskNotifications");
            g.State("PromoTrial", f => ShowPopup(f, "ShopWelcomePopup")).On("Closed", "AskNotifications");
            g.State("AskNotifications", f => tb().AskForNotificationPermission()).On("Continue", "Overview");
            g.State("Overview", f =>
            {
                ShowOnly(overview.Root);
                // The wallet missed the gem changes made while the overview was hidden.
                PlayMakerFSM.BroadcastEvent("GemsUpdate");
                overview.Overview.ShowTutorialMessage();
                tb().AskForUserReviewAfterSomeTime();
                tb().User.DidSubscriptionExpire();
            }).On("BackButton", "Quit").On("OpenCreation", "Creation").On("OpenSettings", "Settings").On("OpenShop", "Shop");
            g.State("Quit", f => { tb().ApplicationQuitOrClose(); f.SendEvent("Back"); }).On("Back", "Overview");
            g.State("Shop", f => ShowPopup(f, "ShopPopup")).On("Closed", "Overview");

            // Games: opened from a box, the creation screen or a world.
            // A locked puzzle (asked for from an island) leads to its pack's promo on the overview.
            g.Global("GameOpen", "OpenGame");
            g.State("OpenGame", f => f.SendEvent(tb().GameManager.IsNextGameUnlocked() ? "Unlocked" : "Locked"))
                .On("Unlocked", "LoadGame").On("Locked", "ToNextGame");
            g.State("ToNextGame", f =>
            {
                tb().CreationManager.CloseWorld();
                ShowOnly(overview.Root);
                overview.Overview.CenterOnNextGame();
                f.SendEvent("Shown");
            }).On("Shown", "Overview");
            g.State("LoadGame", f => tb().GameManager.LoadGame(f)).On("OK", "Game").On("NOK", "CancelGame");
            g.State("CancelGame", f =>
            {
                tb().GameManager.CancelLoadGame();
                f.SendEvent("Back");
            }).On("Back", "Overview");
            g.State("Game", f => { tb().CreationManager.CloseWorld(); ShowOnly(null); })
                .On("GameExit", "ExitGame").On("BackButton", "ExitGame").On("GameReset", "Resetting").On("WorldOpened", "WorldFromGame");
            g.State("Resetting").On("GameReload", "ReloadGame");
            g.State("ReloadGame", f => tb().GameManager.ResetGame(f)).On("OK", "Game").On("NOK", "ExitGame");
            g.State("ExitGame", f =>
            {
                // The overview shows again before the exit, so the exit finds the game's box.
                if (built) ShowOnly(overview.Root);
                tb().GameManager.ExitGame();
                f.SendEvent(built ? "Exited" : "FirstExit");
            }).On("Exited", "Overview").On("FirstExit", "Warmup");
            g.State("WorldFromGame", f =>
            {
                tb().GameManager.ExitGame();
                ShowOnly(null);
            }).On("WorldExit", "CloseWorld").On("BackButton", "CloseWorld");

            // Creation screen and worlds.
            // Seeing the islands counts for the review question (AskForUserReviewAfterSomeTime).
            g.State("Creation", f =>
            {
                ShowOnly(creation.Root);
                EzPrefs.Save(true, "TutorialScrollWorlds");
            })
                .On("CreationBack", "Overview").On("BackButton", "Overview").On("WorldOpened", "World");
            g.State("World", f => ShowOnly(null)).On("WorldExit", "CloseWorld").On("BackButton", "CloseWorld");
            g.State("CloseWorld", f =>
            {
                tb().CreationManager.CloseWorld();
                f.SendEvent("Closed");
            }).On("Closed", "Creation");

            // Settings.
            g.State("Settings", f => ShowOnly(settings.Root)).On("SettingsBack", "Overview").On("BackButton", "Overview");

            // App-wide events.
            g.Global("UpdateRequired", "Update");
            // The update popup comes over any screen, which stays as it was.
            g.State("Update", f => UIManager.ShowNotification("UpdatePopup").notificationContainer.OnOutAnimationsStart.AddListener(f.GotoPreviousState));
            g.Global("RebuildOverview", "Rebuild");
            g.Global("SubscriptionActivated", "Rebuild");
            g.State("Rebuild", f =>
            {
                if (built) overview.Overview.Rebuild();
                f.SendEvent("Rebuilt");
            }).On("Rebuilt", "Overview");
            return g;
        }
    }
}
