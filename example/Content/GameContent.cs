/*
 * Builds the puzzle screen prefab in two variants from one method. The flag picks a TutorialGame
 * or Game component, a tutorial or game FSM graph and the matching screen animator. It also adds
 * either the save, share, reset and world buttons or the skip button and tutorial fingers. Parts
 * are wired into the game component, its Viewport, GameDrawer and HintPointer as they are made, so
 * later steps can read earlier ones, such as the FSM the close button sends to. Animator states
 * show and hide children by name, and both FSM graphs end the screen by sending GameExit to the
 * shared UI FSM.
 */
using CalleRio;
using HutongGames.PlayMaker;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The game prefabs: the puzzle screen (and its tutorial variant) with its cameras, viewport,
    /// outline, canvas with top bar, drawer, hint pointer, result screen and effects; the drawer
    /// piece and the number label; the FSM graph and the animations with their events.
    /// </summary>
    public static class GameContent
    {
        /// <summary>
        /// Several parts share these heights: the feedback and result titles sit 40 below the top
        /// bar, and the world button sits 100 above the drawer. The hint area is inset by both.
        /// </summary>
        public const float TopBarHeight = 200f, DrawerHeight = 320f;
        /// <summary>
        /// Looked up by name on every access. The game camera renders only this layer, so the
        /// outline, progress, labels, hint effect and environments are put on it to be drawn.
        /// </summary>
        static int GameLayer => LayerMask.NameToLayer("Game");
        static int UiLayer => LayerMask.NameToLayer("UI");

        public static GameObject BuildGame(bool tutorial)
        {
            var root = Ui.Obj(tutorial ? "TutorialGame" : "Game");
            // The cast lets both component types share one variable. The later casts back to Game
            // or TutorialGame rely on this same flag having chosen which component was added.
            BaseGame game = tutorial ? root.AddComponent<TutorialGame>() : (BaseGame)root.AddComponent<Game>();
            // The FSM must be added here, because the close button below fetches it with
            // GetComponent.
            root.Fsm(tutorial ? "TutorialGame" : "Game", tutorial ? TutorialGraph() : GameGraph());
            root.Animator(ScreenController(tutorial));

            var gameCamera = Ui.Obj("GameCamera", root.transform, 0f, 0f, -10f).AddComponent<Camera>();
            gameCamera.fieldOfView = 60f;
            gameCamera.cullingMask = 1 << GameLayer;
            gameCamera.backgroundColor = Colors.Background;
            var canvasCamera = Ui.UiCamera("CanvasCamera", root.transform, 0f, 1f);
            canvasCamera.transform.localPosition = new Vector3(0f, 0f, -200f);
            // Clearing only depth lets the canvas camera draw the UI over the game camera's
            // picture instead of wiping it.
            canvasCamera.clearFlags = CameraClearFlags.Depth;
            game.Camera = gameCamera;

            game.Background = Ui.Obj("Background", root.transform, 0f, 0f, 1f);
            game.Background.AddComponent<SpriteRenderer>().color = Colors.Background;
            game.Background.transform.localScale = new Vector3(20f, 30f, 1f);

            var viewportObject = Ui.Obj("Viewport", root.transform);
            var viewport = viewportObject.AddComponent<Viewport>();
            viewport.Camera = gameCamera;
            viewport.DragPointer = Ui.Obj("DragPointer", viewportObject.transform).transform;
            viewport.ElasticPointer = Ui.Obj("ElasticPointer", viewportObject.transform).transform;
            viewport.CameraFrame = Ui.Obj("CameraFrame", viewportObject.transform).transform;
            game.Viewport = viewport;

            var outline = Ui.Obj("Outline", viewportObject.transform);
            // The outline and its Progress child go on the game layer so the game camera draws
            // them. Progress gets a mesh filter and renderer with no mesh yet.
            outline.layer = GameLayer;
            var data = outline.AddComponent<PuzzleData>();
            data.Progress = Ui.Obj("Progress", outline.transform);
            data.Progress.layer = GameLayer;
            data.Progress.AddComponent<MeshFilter>();
            data.Progress.AddComponent<MeshRenderer>();
            // The label is its own root object held by PuzzleData, not a child of the outline.
            data.Label = BuildLabel();

            // The canvas sits under the object holding the Viewport, as Triangle.Awake expects.
            var canvasRect = Ui.Rect(viewportObject.transform, "GameCanvas", 0f, 0f, 1f, 1f);
            canvasRect.gameObject.layer = UiLayer;
            Ui.Canvas(canvasRect, canvasCamera);
            // The scaler is read back after Ui.Canvas and shared with both the game and the hint
            // pointer.
            game.CanvasScaler = canvasRect.GetComponent<CanvasScaler>();
            viewport.GameUI = canvasRect.gameObject;

            var topBar = Ui.Rect(canvasRect, "TopBar", 0f, 1f, 1f, 1f, 0f, 0f, 0f, TopBarHeight, 0.5f, 1f);
            topBar.Image(Colors.Panel);
            SettingsContent.Theme(topBar.GetComponent<Image>(), Colors.Panel, SettingsContent.NightPanel);
            viewport.TopBar = topBar.gameObject;
            var fsm = root.GetComponent<PlayMakerFSM>();
            // Close goes to this prefab's own FSM, whose graph decides how to leave. The game may
            // show an interstitial first; the tutorial leaves straight away.
            Ui.Button(topBar, "CloseButton", "button_close", 0f, 0.5f, 0f, 0.5f, 130f, 0f, 200f, 110f).SendsEvent(fsm, "Close");
            // Built in both variants, but only the full game stores it, as TutorialPointerTop.
            var pointerTop = Ui.Rect(topBar, "TutorialPointerTop", 0.5f, 0f, 0.5f, 0f, 0f, 0f, 10f, 10f);

            var drawerRect = Ui.Rect(canvasRect, "Drawer", 0f, 0f, 1f, 0f, 0f, 0f, 0f, DrawerHeight, 0.5f, 0f);
            drawerRect.Image(Colors.Panel);
            var drawer = drawerRect.gameObject.AddComponent<GameDrawer>();
            drawer.container = drawerRect.gameObject;
            drawer.trianglePrefab = BuildPiece();
            drawer.GameCamera = gameCamera;
            drawer.CanvasCamera = canvasCamera;
            viewport.Drawer = drawerRect.gameObject;
            game.Drawer = drawer;

            game.HintPointer = BuildHintPointer(canvasRect, gameCamera, game.CanvasScaler);
            // Starts hidden. The GameUI animator below shows it for 1.5 seconds in
            // GameUIShowFeedback, then hides it again in GameUIIdle.
            game.FeedbackTitle = Ui.Rect(canvasRect, "FeedbackTitle", 0f, 1f, 1f, 1f, 0f, -TopBarHeight - 40f, 0f, 100f, 0.5f, 1f).Text("", Colors.Text, 56f).gameObject;
            game.FeedbackTitle.SetActive(false);

            var result = Ui.Rect(canvasRect, "Result", 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f);
            game.ResultTitle = Ui.Rect(result, "ResultTitle", 0f, 1f, 1f, 1f, 0f, -TopBarHeight - 40f, 0f, 120f, 0.5f, 1f).Text("", Colors.Text, 64f).gameObject;
            var buttons = Ui.Rect(result, "Buttons", 0f, 0f, 1f, 0f, 0f, 0f, 0f, DrawerHeight, 0.5f, 0f);
            buttons.Image(Colors.Panel);
            // Only the full game gets the save, share, Instagram and reset buttons, the world
            // button and the camera flash. Each button calls the named method on the game
            // component.
            if (!tutorial)
            {
                Ui.Button(buttons, "SaveButton", "button_save", 0.5f, 0.5f, 0.5f, 0.5f, -360f, 0f, 220f, 120f, game, "SaveImageResultLocally");
                Ui.Button(buttons, "ShareButton", "button_share", 0.5f, 0.5f, 0.5f, 0.5f, -120f, 0f, 220f, 120f, game, "ShareImageResult");
                Ui.Button(buttons, "InstagramButton", "button_instagram", 0.5f, 0.5f, 0.5f, 0.5f, 120f, 0f, 220f, 120f, game, "ShareImageResultToInstagram");
                Ui.Button(buttons, "ResetButton", "button_reset", 0.5f, 0.5f, 0.5f, 0.5f, 360f, 0f, 220f, 120f, game, "ResetActivePuzzle");
                var worldContainer = Ui.Rect(result, "WorldButtonContainer", 0.5f, 0f, 0.5f, 0f, 0f, DrawerHeight + 100f, 500f, 120f);
                worldContainer.gameObject.Particles(1f);
                // Zero scale plus inactive keeps the world button invisible until it is both
                // enabled and scaled up.
                worldContainer.localScale = Vector3.zero;
                Ui.Button(worldContainer, "WorldButton", "button_to_world", 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, game, "OpenWorldAt");
                worldContainer.gameObject.SetActive(false);
                var flash = Ui.Stretch(canvasRect, "CameraFlash");
                // Fully transparent white, and inactive until used.
                flash.Image(new Color(1f, 1f, 1f, 0f), false);
                flash.gameObject.SetActive(false);
                var full = (Game)game;
                full.WorldButtonContainer = worldContainer.gameObject;
                full.TutorialPointerTop = pointerTop.gameObject;
                full.CameraFlash = flash.gameObject;
            }
            // The result screen starts hidden; the screen animator's result states turn it on.
            result.gameObject.SetActive(false);

            // A centred reward label with empty text, hidden at start.
            game.GemReward = Ui.Rect(canvasRect, "GemReward", 0.5f, 0.5f, 0.5f, 0.5f, 0f, 300f, 300f, 120f).gameObject;
            Ui.Label(game.GemReward.transform, "Label", "", Colors.Text, 64f);
            game.GemReward.SetActive(false);

            if (tutorial)
            {
                var tutorialGame = (TutorialGame)game;
                tutorialGame.PlaceTransform = Finger(canvasRect, "PlaceTransform");
                tutorialGame.ZoomTransform = Finger(canvasRect, "ZoomTransform");
                // Fingers are anchored to the canvas's top-left corner. This places the zoom
                // finger 540 right and 960 down from that corner, while the place finger keeps the
                // corner itself.
                tutorialGame.ZoomTransform.anchoredPosition = new Vector2(540f, -960f);
                // Mirrors the close button on the bar's right edge. The tutorial graph leaves on
                // OK and keeps playing on NOK.
                Ui.Button(topBar, "SkipButton", "button_skip", 1f, 0.5f, 1f, 0.5f, -130f, 0f, 200f, 110f, game, "AskToSkip");
            }

            var uiAnimator = Ui.Obj("UI", root.transform);
            // A separate animator on a child named UI drives the feedback title. FindIn searches
            // from that child's parent, so the search starts at the game root.
            var feedback = Ui.Controller("GameUI", "GameUIIdle");
            feedback.State("GameUIIdle", 0f, a => FindIn(a, "FeedbackTitle")?.SetActive(false));
            feedback.State("GameUIShowFeedback", 1.5f, a => FindIn(a, "FeedbackTitle")?.SetActive(true), "GameUIIdle");
            uiAnimator.Animator(feedback);

            game.SunContainer = Ui.Obj("SunContainer", root.transform);
            Ui.Obj("Rays", game.SunContainer.transform);
            game.EnvironmentContainer = Ui.Obj("EnvironmentContainer", root.transform);
            game.EnvironmentContainer.SetActive(false);
            game.ConfettiEffect = Ui.Obj("ConfettiEffect", root.transform);
            game.ConfettiEffect.Particles(2f);

            // These effects and environments are made without a parent. They become separate
            // objects that the game references, not children of the root.
            game.DropTriangleEffect = Ui.Obj("DropTriangleEffect");
            game.DropTriangleEffect.Particles(0.5f);
            game.HintTriangleEffect = Ui.Obj("HintTriangleEffect");
            game.HintTriangleEffect.layer = GameLayer;
            game.HintTriangleEffect.AddComponent<MeshFilter>();
            game.HintTriangleEffect.AddComponent<MeshRenderer>();
            game.PrefabGroundEnvironment = Environment("GroundEnvironment");
            game.PrefabAirEnvironment = Environment("AirEnvironment");
            game.PrefabWaterEnvironment = Environment("WaterEnvironment");
            game.LineMaterial = new Material { name = "Line" };
            game.GlowMaterial = new Material { name = "Glow" };
            game.GlowMaterialDark = new Material { name = "GlowDark" };
            return root;
        }

        /// <summary>
        /// Searches from the parent of the animator's object. Callers use ?. so a missing child is
        /// simply skipped.
        /// </summary>
        static GameObject FindIn(Animator animator, string name) => animator.transform.parent.gameObject.FindChildByName(name);

        static RectTransform Finger(RectTransform canvas, string name)
        {
            // A translucent dark 120-unit square, hidden until the tutorial shows it.
            var finger = Ui.Rect(canvas, name, 0f, 1f, 0f, 1f, 0f, 0f, 120f, 120f);
            finger.Image(new Color(0f, 0f, 0f, 0.4f), false);
            finger.gameObject.SetActive(false);
            return finger;
        }

        static GameObject Environment(string name)
        {
            var env = Ui.Obj(name);
            env.layer = GameLayer;
            env.AddComponent<MeshRenderer>();
            return env;
        }

        /// <summary>A number on the outline: 3D text two units across, scaled by the inradius.</summary>
        static GameObject BuildLabel()
        {
            // Put on the game layer so the game camera, which renders only that layer, draws it.
            var rt = Ui.Rect(null, "Label", 0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 2f, 2f);
            rt.gameObject.layer = GameLayer;
            var text = rt.gameObject.AddComponent<TextMeshPro>();
            text.color = Colors.Text;
            text.fontSize = 8f;
            return rt.gameObject;
        }

        /// <summary>A drawer piece: its touch area (anchored to the drawer's left edge, the drawer
        /// sets its width), the mesh in its centre and its number.</summary>
        static GameObject BuildPiece()
        {
            var rt = Ui.Rect(null, "Piece", 0f, 0.5f, 0f, 0.5f, 0f, 0f, 100f, DrawerHeight, 0f, 0.5f);
            // The fully transparent image gives the piece its area without drawing anything
            // visible.
            rt.Image(new Color(1f, 1f, 1f, 0f));
            var piece = rt.gameObject.AddComponent<Triangle>();
            var mesh = Ui.Rect(rt, "Mesh", 0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 10f, 10f);
            mesh.gameObject.AddComponent<MeshFilter>();
            mesh.gameObject.AddComponent<MeshRenderer>();
            // The Shine trigger starts Shine, which runs half a second and then returns to Idle.
            var shine = Ui.Controller("Piece", "Idle");
            shine.State("Idle");
            shine.State("Shine", 0.5f, null, "Idle");
            shine.On("Shine", "Shine");
            mesh.gameObject.Animator(shine);
            piece.MeshObject = mesh.gameObject;
            piece.Label = Ui.Rect(rt, "Label", 0.5f, 0f, 0.5f, 0f, 0f, 20f, 100f, 50f, 0.5f, 0f).Text("", Colors.Text, 36f);
            return rt.gameObject;
        }

        static HintPointer BuildHintPointer(RectTransform canvas, Camera camera, CanvasScaler scaler)
        {
            var container = Ui.Stretch(canvas, "HintArea");
            // These offsets raise the bottom edge by the drawer height and lower the top edge by
            // the top bar height. The pointer's area is thus the band between the drawer and the
            // bar.
            container.offsetMin = new Vector2(0f, DrawerHeight);
            container.offsetMax = new Vector2(0f, -TopBarHeight);
            var hint = container.gameObject.AddComponent<HintPointer>();
            hint.Camera = camera;
            hint.CanvasScaler = scaler;
            hint.Container = container;
            // The pointer is anchored to the area's top-left and starts hidden. Its image sits 20
            // units above the container's centre.
            hint.Pointer = Ui.Rect(container, "Pointer", 0f, 1f, 0f, 1f, 0f, 0f, 100f, 100f);
            hint.ImageContainer = Ui.Rect(hint.Pointer, "ImageContainer", 0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 100f, 100f);
            hint.Image = Ui.Rect(hint.ImageContainer, "Image", 0.5f, 0.5f, 0.5f, 0.5f, 0f, 20f, 60f, 60f);
            hint.Image.Image(Colors.Button, false);
            hint.Pointer.gameObject.SetActive(false);
            return hint;
        }

        /// <summary>Result animations show the result screen; their event shows the world button.</summary>
        static RuntimeAnimatorController ScreenController(bool tutorial)
        {
            var c = Ui.Controller(tutorial ? "TutorialGameScreen" : "GameScreen", "GameScreenIdle");
            // Shows the result screen and sets the reset button's visibility. The tutorial prefab
            // has no ResetButton, so the ?. skips it there.
            void Result(Animator a, bool reset)
            {
                var result = a.gameObject.FindChildByName("Result");
                result.SetActive(true);
                result.FindChildByName("ResetButton")?.SetActive(reset);
            }
            c.State("GameScreenIdle");
            // GameScreenResult lasts 2 seconds and fires its world event at 1.5. The two shorter
            // results fire it at 0.2 of their 0.5 seconds. Both GameScreenResult and WithReset
            // show the reset button.
            c.State("GameScreenResult", 2f, a => Result(a, true)).events.Add((1.5f, "OnAnimationTriggerWorldAsset", null));
            c.State("GameScreenResultWithReset", 0.5f, a => Result(a, true)).events.Add((0.2f, "OnAnimationTriggerWorldAsset", null));
            c.State("GameScreenResultWithoutReset", 0.5f, a => Result(a, false)).events.Add((0.2f, "OnAnimationTriggerWorldAsset", null));
            // Hides the result screen again when the puzzle is reset.
            c.State("GameScreenReset", 0.95f, a => a.gameObject.FindChildByName("Result").SetActive(false));
            // The tutorial's result only shows the screen; it fires no world event and leaves the
            // buttons alone.
            c.State("TutorialGameScreenResult", 2f, a => a.gameObject.FindChildByName("Result").SetActive(true));
            // These tutorial states carry no action. Only TutorialPlaceDrag has a length, 1.7
            // seconds.
            c.State("TutorialPlaceDrop");
            c.State("TutorialPlaceDrag", 1.7f);
            c.State("TutorialZoom");
            return c;
        }

        /// <summary>Close leaves through the UI FSM, after an interstitial when enough pieces were
        /// dropped; ShowInterstitial comes once the result's confetti ends.</summary>
        static FsmTemplate GameGraph()
        {
            var g = Ui.Graph("Game");
            // Reads the Game component, which only the full game prefab has. An ad is shown only
            // when ShouldTriggerInterstitial returns true.
            void Interstitial(PlayMakerFSM f)
            {
                if (f.GetComponent<Game>().ShouldTriggerInterstitial()) Toolbox.Shared.AdManager.ShowInterstitial();
            }
            // Completed loops back to Playing, so finishing a puzzle does not leave the screen.
            // Only ShowInterstitial and Close lead out of Playing.
            g.State("Playing").On("ShowInterstitial", "Interstitial").On("Close", "Close").On("Completed", "Playing");
            // Done is sent straight after, so the graph returns to Playing whether or not an ad
            // was shown.
            g.State("Interstitial", f => { Interstitial(f); f.SendEvent("Done"); }).On("Done", "Playing");
            // Close has no outgoing transitions. It may show an interstitial, then hands the exit
            // to the shared UI FSM through GameExit.
            g.State("Close", f => { Interstitial(f); UI.Shared.fsm.SendEvent("GameExit"); });
            return g;
        }

        /// <summary>The tutorial leaves on Completed (after its result) or when the skip question is
        /// answered yes; no stays.</summary>
        static FsmTemplate TutorialGraph()
        {
            var g = Ui.Graph("TutorialGame");
            // OK and Close leave at once, while NOK returns to Playing and keeps the tutorial
            // going.
            g.State("Playing").On("Completed", "Completed").On("OK", "Leave").On("NOK", "Playing").On("Close", "Leave");
            // Exit is delayed by 3 seconds, so the result stays on screen before GameExit is sent.
            g.State("Completed", f => f.GetComponent<TutorialGame>().DelayedCall(3f, () => UI.Shared.fsm.SendEvent("GameExit")));
            g.State("Leave", f => UI.Shared.fsm.SendEvent("GameExit"));
            return g;
        }
    }
}
