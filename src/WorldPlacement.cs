/*
 * A draggable puzzle piece in the art drawer: it shows the puzzle mesh as completed or not, and a
 * completed piece can be dragged out of the drawer onto the world. OnBeginDrag decides whether
 * each gesture goes to the parent ScrollRect, so the drawer still scrolls, or is kept as a
 * placement drag. On release outside the drawer the piece asks the drawer delegate to place it,
 * and if that fails it returns to its start position. Tapping an unfinished piece offers to open
 * its puzzle, and CheckVisibility, called each frame by World, hides content that is off screen.
 */
using System;
using Ez.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Grubs.App;
using Grubs.Popups;
using Grubs.Services.Mailer;
using DG.Tweening;
using Ez.DataManager;
using Grubs.Inventory;

namespace CalleRio {
    public class WorldPlacement : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IInitializePotentialDragHandler {
        public PuzzleProperties Properties { get; private set; }
        public bool IsCompleted { get; private set; }

        /// <summary>
        /// Computed once, when the class is first used, from the screen width at that moment. With
        /// a width of 1080 the visible band runs from -108 to 1188 pixels, a tenth of the screen
        /// beyond each edge.
        /// </summary>
        readonly static float MinVisibleX = -(Screen.width / 10);
        readonly static float MaxVisibleX = Screen.width * 1.1f;

        /// <summary>
        /// Shared buffers reused by every instance, so CheckVisibility allocates no arrays.
        /// </summary>
        readonly static Vector3[] Corners = new Vector3[4];
        readonly static Vector3[] TempPoints = new Vector3[2];
        World theWorld;

        /// <summary>
        /// True while the piece is over the drawer; OnDrag flips it and UpdateGraphic reacts to
        /// each change.
        /// </summary>
        bool theInsideDrawerFlag = true;
        bool theDragFlag;
        Camera theDragCamera;
        CanvasScaler theCanvasScaler;
        Vector2 theDragStartPosition;
        ScrollRect theParentScrollRect = null;
        /// <summary>
        /// Set per gesture in OnBeginDrag and cleared in OnEndDrag; while true, all drag events go
        /// to the parent ScrollRect.
        /// </summary>
        bool theRouteEventToParentFlag;

        public GameObject Content;
        public GameObject MeshObject;
        public Material FinishPuzzleMaterial;
        public Material IncompletePuzzleMaterial;
        public Animator GraphicAnimator;
        public GameObject TutorialPointer;
        public GameObject DragIndicator;
        public GameObject LockIcon;
        public IArtDrawer DrawerDelegate;

        /// <summary>
        /// Each gesture starts as inside the drawer. When the drawer is locked, clearing
        /// pointerDrag stops the event system from sending drag events to this object.
        /// </summary>
        public void OnInitializePotentialDrag(PointerEventData data) {
            theInsideDrawerFlag = true;
            if (!DrawerDelegate.IsDrawerLocked) {
                theParentScrollRect?.OnInitializePotentialDrag(data);
            } else {
                data.pointerDrag = null;
            }
        }

        public void OnBeginDrag(PointerEventData data) {
            // Unfinished pieces always scroll the drawer. A completed piece scrolls on a mostly
            // horizontal start such as delta (5,2) and is picked up on a mostly vertical one such
            // as (2,5).
            theRouteEventToParentFlag = !IsCompleted || Mathf.Abs(data.delta.x) > Mathf.Abs(data.delta.y);
            if (theRouteEventToParentFlag) {
                theParentScrollRect?.OnBeginDrag(data);
            } else if (!theDragFlag && !DrawerDelegate.IsDrawerLocked) {
                theDragFlag = true;
                theDragCamera = DrawerDelegate.Camera;
                theCanvasScaler = GetComponentInParent<CanvasScaler>();
                theDragStartPosition = GetComponent<RectTransform>().anchoredPosition;
                DrawerDelegate.LockDrawer(true);
                DragIndicator.SetActive(false);
                Toolbox.Shared.Audio.PlayRandomSound("poly_select_01", "poly_select_02", "poly_select_03");
                InfoText.HideAll();
            }
        }

        /// <summary>
        /// Losing focus ends any drag with a fresh event, so the drawer is unlocked and the piece
        /// is placed or returned.
        /// </summary>
        void OnApplicationFocus(bool focus) {
            if (!focus) {
                OnEndDrag(new PointerEventData(EventSystem.current));
            }
        }

        public void OnEndDrag(PointerEventData data) {
            if (theRouteEventToParentFlag) {
                theParentScrollRect?.OnEndDrag(data);
            } else if (theDragFlag) {
                theDragFlag = false;
                DrawerDelegate.LockDrawer(false);
                // Placement is tried only when the piece is released outside the drawer.
                // Otherwise, or if the world rejects it, the piece goes back to its start position
                // and the camera returns to the whole island.
                if (!theInsideDrawerFlag && DrawerDelegate.SetPlacement(this)) {
                    DrawerDelegate.LockDrawer(false);
                } else {
                    DrawerDelegate.UnFocus();
                    GetComponent<RectTransform>().anchoredPosition = theDragStartPosition;
                    theInsideDrawerFlag = true;
                    UpdateGraphic();
                    DragIndicator.SetActive(true);
                }
            }
            // Cleared in every case so the next gesture decides its routing afresh.
            theRouteEventToParentFlag = false;
        }

        public void OnDrag(PointerEventData data) {
            if (theRouteEventToParentFlag) {
                theParentScrollRect?.OnDrag(data);
            } else if (IsCompleted){
                // Moves the piece by the pointer's change in viewport space, scaled to canvas
                // units. A move of 0.1 viewport width on a canvas 1080 wide shifts the piece 108
                // units.
                var oldScreenPos = theDragCamera.ScreenToViewportPoint(data.position - data.delta);
                var screenPos = theDragCamera.ScreenToViewportPoint(data.position);
                var anchor = GetComponent<RectTransform>();
                anchor.anchoredPosition += new Vector2(
                    (screenPos.x - oldScreenPos.x) * theCanvasScaler.CanvasWidth(),
                    (screenPos.y - oldScreenPos.y) * theCanvasScaler.referenceResolution.y);
                // The graphic updates only when the inside-drawer state changes, not on every drag
                // event.
                var taz = DrawerDelegate.IsTouchingDrawer(data.position, theInsideDrawerFlag);
                if (taz != theInsideDrawerFlag) {
                    theInsideDrawerFlag = taz;
                    UpdateGraphic();
                }
            }
        }

        public void Initialize(World world, PuzzleProperties props, Mesh mesh, GameObject placementPrefab, float scale) {
            var scaleVector = Vector3.one * scale;
            theWorld = world;
            Properties = props;
            MeshObject.GetComponent<MeshFilter>().mesh = mesh;
            MeshObject.transform.localScale = scaleVector;

            // Pieces of a locked category use the incomplete material, show the lock icon and keep
            // IsCompleted false, so their drags always scroll the drawer.
            if (props.Category.IsUnlocked()) {
                var data = new ProgressData(props.GameId, mesh);
                IsCompleted = data.IsCompleted;
                MeshObject.GetComponent<MeshRenderer>().material = IsCompleted ? FinishPuzzleMaterial : IncompletePuzzleMaterial;
                DragIndicator.SetActive(IsCompleted);
                LockIcon.SetActive(false);
            } else {
                MeshObject.GetComponent<MeshRenderer>().material = IncompletePuzzleMaterial;
                DragIndicator.SetActive(false);
                LockIcon.SetActive(true);
            }
            // The parent ScrollRect may be absent, and the drag handlers skip routing through
            // null-conditional calls.
            theParentScrollRect = GetComponentInParent<ScrollRect>();
        }

        /// <summary>
        /// Leaving the drawer enlarges the graphic, plays a sound, vibrates and asks the drawer to
        /// focus this puzzle; returning to it only shrinks the graphic.
        /// </summary>
        void UpdateGraphic() {
            if (theInsideDrawerFlag) {
                GraphicAnimator.SetBool("IsLarge", false);
            } else {
                Toolbox.Shared.Audio.PlaySound("island_art_select");
                Toolbox.Shared.Vibration.Vibrate(2);
                GraphicAnimator.SetBool("IsLarge", true);
                DrawerDelegate.Focus(this);
            }
        }

        public void OnTap() {
            // Taps are ignored while the drawer is locked, on completed pieces, or while a hint
            // text is showing.
            if (DrawerDelegate?.IsDrawerLocked == true || IsCompleted || InfoText.IsShowing) {
                return;
            }
            if (Properties.Category.IsUnlocked()) {
                AlertPopup.ShowAlert("popup_world_finish_puzzle_title".Localized(), "popup_world_finish_puzzle_body".Localized(), new string[] { "button_yes".Localized(), "button_not_now".Localized() }, new UnityAction[] {
                    OpenGame,
                    null
                });
            } else {
                AlertPopup.ShowAlert("popup_world_puzzle_locked_title".Localized(), "popup_world_puzzle_locked_body".Localized(OverviewSettings.LocaKeys[Properties.Category.Name].Localized(), "button_gallery".Localized()), new string[] { "button_yes".Localized(), "button_not_now".Localized() }, new UnityAction[] {
                    OpenGame,
                    null
                });
            }
        }

        void OpenGame() {
            Toolbox.Shared.GameManager.OpenGame(Properties);
        }

        /// <summary>
        /// The piece is shown if the screen x of either its bottom-left or top-right corner lies in
        /// the widened band. Only x is tested, so vertical position never hides a piece.
        /// </summary>
        public void CheckVisibility() {
            // Get the four world space corners of the rect
            GetComponent<RectTransform>().GetWorldCorners(Corners);
            // Convert bottom left and top right corners to screen space
            TempPoints[0] = UI.Shared.UICamera.WorldToScreenPoint(Corners[0]);
            TempPoints[1] = UI.Shared.UICamera.WorldToScreenPoint(Corners[2]);
            // If either corner lies within the visible horizontal bounds then show it
            if ((TempPoints[0].x >= MinVisibleX && TempPoints[0].x <= MaxVisibleX) ||
                 (TempPoints[1].x >= MinVisibleX && TempPoints[1].x <= MaxVisibleX)) {
                Show();
            } else {
                Hide();
            }
        }

        /// <summary>
        /// Checks activeInHierarchy first, so SetActive is not called every frame when nothing
        /// changes.
        /// </summary>
        void Show() {
            if (!Content.activeInHierarchy) {
                Content.SetActive(true);
            }
        }

        public void Hide() {
            if (Content.activeInHierarchy) {
                Content.SetActive(false);
            }
        }
    }
}
