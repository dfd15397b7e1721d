using CalleRio;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The world prefab: World with its completion animations, its own canvas and camera, the top
    /// bar (back, save, share, Instagram), the art drawer with its placement prefab, tutorial
    /// points, confetti, gem reward and camera flash. The island scenes are in IslandContent.cs.
    /// </summary>
    public static partial class WorldContent
    {
        public const float TopBarHeight = 160f, DrawerHeight = 360f;

        public static GameObject BuildWorld()
        {
            var root = Ui.Obj("World");
            var world = root.AddComponent<World>();
            var fsm = root.Fsm("World", WorldGraph());

            var cam = Ui.UiCamera("CanvasCamera", root.transform, 0f, 1f);
            cam.transform.localPosition = new Vector3(0f, 0f, -200f);
            cam.clearFlags = CameraClearFlags.Depth;
            world.CanvasCamera = cam;
            var canvas = Ui.Rect(root.transform, "WorldCanvas", 0f, 0f, 1f, 1f);
            canvas.gameObject.layer = LayerMask.NameToLayer("UI");
            Ui.Canvas(canvas, cam);

            // The top bar sits right under the canvas: IslandNavigation reads the scaler from its
            // parent and leaves touches on the bar to the UI.
            var top = Ui.Rect(canvas, "TopBar", 0f, 1f, 1f, 1f, 0f, 0f, 0f, TopBarHeight, 0.5f, 1f);
            top.Image(Colors.Panel);
            world.UITopBar = top.gameObject;
            Ui.Button(top, "BackButton", "button_back".Localized(), 0f, 0.5f, 0f, 0.5f, 130f, 0f, 200f, 100f).SendsEvent(fsm, "Back");
            world.TutorialPointBackButton = Ui.Rect(top, "TutorialPointBackButton", 0f, 0f, 0f, 0f, 130f, 0f, 10f, 10f).gameObject;
            var share = Ui.Rect(top, "ShareButtons", 1f, 0f, 1f, 1f, -20f, 0f, 700f, 0f, 1f, 0.5f);
            Ui.Button(share, "SaveButton", "button_save".Localized(), 0f, 0.5f, 0f, 0.5f, 110f, 0f, 200f, 100f, world, "SaveImageResultLocally");
            Ui.Button(share, "ShareButton", "button_share".Localized(), 0f, 0.5f, 0f, 0.5f, 340f, 0f, 200f, 100f, world, "ShareImageResult");
            Ui.Button(share, "InstagramButton", "button_instagram".Localized(), 0f, 0.5f, 0f, 0.5f, 570f, 0f, 200f, 100f, world, "ShareImageResultToInstagram");
            share.gameObject.SetActive(false);

            world.TutorialPointTop = Ui.Rect(canvas, "TutorialPointTop", 0.5f, 1f, 0.5f, 1f, 0f, -TopBarHeight, 10f, 10f).gameObject;
            world.TutorialPointCenter = Ui.Rect(canvas, "TutorialPointCenter", 0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 10f, 10f).gameObject;
            world.TutorialPointBottom = Ui.Rect(canvas, "TutorialPointBottom", 0.5f, 0f, 0.5f, 0f, 0f, DrawerHeight, 10f, 10f).gameObject;

            world.PlacementPrefab = BuildPlacement();
            world.Drawer = BuildDrawer(canvas, cam, world.PlacementPrefab);

            world.ConfettiEffect = Ui.Obj("ConfettiEffect", root.transform);
            world.ConfettiEffect.Particles(2f);
            world.GemReward = Ui.Rect(canvas, "GemReward", 0.5f, 0.5f, 0.5f, 0.5f, 0f, 300f, 300f, 120f).gameObject;
            Ui.Label(world.GemReward.transform, "Label", "", Colors.Text, 64f);
            world.GemReward.SetActive(false);
            var flash = Ui.Stretch(canvas, "CameraFlash");
            flash.Image(new Color(1f, 1f, 1f, 0f), false);
            flash.gameObject.SetActive(false);
            world.CameraFlash = flash.gameObject;

            // Completing the island puts the drawer away and shows the share buttons; the first
            // time after a short celebration, later at once.
            var states = Ui.Controller("World");
            void Completed(Animator a)
            {
                a.gameObject.FindChildByName("ArtDrawer").SetActive(false);
                a.gameObject.FindChildByName("ShareButtons").SetActive(true);
            }
            states.State("WorldCompletedFirstTime", 2.5f, null, "WorldCompletedIdle");
            states.State("WorldCompletedIdle", 0f, Completed);
            root.Animator(states);
            return root;
        }

        /// <summary>The back button leaves through the UI FSM.</summary>
        static FsmTemplate WorldGraph()
        {
            var g = Ui.Graph("World");
            g.State("Idle").On("Back", "Exit");
            g.State("Exit", f => UI.Shared.fsm.SendEvent("WorldExit")).On("Back", "Exit");
            return g;
        }

        /// <summary>The drawer along the bottom: a horizontal scroll view whose list holds the
        /// placements, and above it the wider area that still counts as inside while dragging.</summary>
        static ArtDrawer BuildDrawer(RectTransform canvas, Camera cam, GameObject placement)
        {
            var rt = Ui.Rect(canvas, "ArtDrawer", 0f, 0f, 1f, 0f, 0f, 0f, 0f, DrawerHeight, 0.5f, 0f);
            rt.Image(Colors.Panel);
            var drawer = rt.gameObject.AddComponent<ArtDrawer>();
            drawer.CanvasCamera = cam;
            drawer.PlacementPrefab = placement;
            drawer.TouchBoundary = Ui.Rect(rt, "TouchBoundary", 0f, 1f, 1f, 1f, 0f, 0f, 0f, 200f, 0.5f, 0f);
            drawer.TouchBoundary.Image(new Color(1f, 1f, 1f, 0f));
            var scroll = Ui.Stretch(rt, "Scroll");
            scroll.Image(new Color(1f, 1f, 1f, 0f));
            var list = Ui.Rect(scroll, "List", 0f, 0.5f, 0f, 0.5f, 0f, 0f, 1080f, DrawerHeight, 0f, 0.5f);
            var scrollRect = scroll.gameObject.AddComponent<ScrollRect>();
            scrollRect.content = list;
            scrollRect.viewport = scroll;
            scrollRect.vertical = false;
            drawer.List = list;
            return drawer;
        }

        /// <summary>A drawer entry, anchored to the list's left edge (the drawer sets its width):
        /// the picture's mesh, which grows while carried outside the drawer, the drag mark of a
        /// finished picture and the lock of a locked one. A tap asks to open the game.</summary>
        static GameObject BuildPlacement()
        {
            var rt = Ui.Rect(null, "Placement", 0f, 0.5f, 0f, 0.5f, 0f, 0f, 200f, DrawerHeight, 0f, 0.5f);
            rt.Image(new Color(1f, 1f, 1f, 0f));
            var placement = rt.gameObject.AddComponent<WorldPlacement>();
            rt.gameObject.AddComponent<Button>().onClick.AddPersistentListener(placement, "OnTap");
            var content = Ui.Stretch(rt, "Content");
            placement.Content = content.gameObject;
            var graphic = Ui.Stretch(content, "Graphic");
            var size = Ui.Controller("Placement", "Small");
            size.State("Small", 0f, a => a.transform.localScale = Vector3.one);
            size.State("Large", 0f, a => a.transform.localScale = Vector3.one * 1.6f);
            size.On("IsLarge=true", "Large");
            size.On("IsLarge=false", "Small");
            placement.GraphicAnimator = graphic.gameObject.Animator(size);
            var mesh = Ui.Rect(graphic, "Mesh", 0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 10f, 10f).gameObject;
            mesh.AddComponent<MeshFilter>();
            mesh.AddComponent<MeshRenderer>();
            placement.MeshObject = mesh;
            placement.FinishPuzzleMaterial = new Material { name = "PlacementFinished" };
            placement.IncompletePuzzleMaterial = new Material { name = "PlacementIncomplete" };
            placement.TutorialPointer = Ui.Rect(content, "TutorialPointer", 0.5f, 1f, 0.5f, 1f, 0f, 0f, 10f, 10f).gameObject;
            placement.DragIndicator = Ui.Rect(content, "DragIndicator", 0.5f, 1f, 0.5f, 1f, 0f, -30f, 80f, 24f).Image(Colors.Button, false).gameObject;
            placement.LockIcon = Ui.Rect(content, "LockIcon", 0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 80f, 80f).Image(Colors.Text, false).gameObject;
            placement.LockIcon.SetActive(false);
            return rt.gameObject;
        }
    }
}
