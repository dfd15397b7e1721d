/*
 * Keeps a horizontal strip of WorldPlacement slots inside a ScrollRect, one per puzzle, and hands
 * an accepted slot over to the world through WorldDelegate. Awake builds a reusable pointer event,
 * finds the parent GraphicRaycaster and registers with InputManager, so the hit tests need Awake
 * to have run. AddWorldPlacement creates and sizes a slot, RepositionPlacements lays out all slots
 * and sizes List, and SetPlacement removes an accepted slot and lays out again. While an animated
 * layout runs, the drawer stays locked and its ScrollRect disabled until the last tween finishes.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Ez.DataManager.Prefs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CalleRio
{
/// <summary>
/// Awake runs after scripts with a lower execution order value than 2.
/// </summary>
[DefaultExecutionOrder(2)]
public class ArtDrawer : MonoBehaviour, IInteractable, IArtDrawer, IArtDrawerLock, IArtDrawerWorld
{
    // PRIVATE MEMBERS
    private bool theLockedFlag;
    /// <summary>
    /// Shared by both hit tests, and only its position changes before each raycast.
    /// </summary>
    private PointerEventData theEvent;
    /// <summary>
    /// Reused by IsTouchingDrawer and cleared before every raycast.
    /// </summary>
    private List<RaycastResult> theRaycastHits = new List<RaycastResult> (5);
    private GraphicRaycaster theRaycaster;

    // PUBLIC MEMBERS
    public bool IsDrawerLocked
    {
        get { return theLockedFlag; }
    }
    public Camera Camera { get { return CanvasCamera; } }
    public Camera CanvasCamera;
    public GameObject PlacementPrefab;
    public RectTransform List;
    public RectTransform TouchBoundary;
    public IWorld WorldDelegate;

    // PUBLIC METHODS
    public void LockDrawer(bool locked)
    {
        theLockedFlag = locked;
        List.GetComponentInParent<ScrollRect>().enabled = !locked;
    }

    /// <summary>
    /// A touch that starts here must hit the drawer's own GameObject, while a touch already inside
    /// also counts on TouchBoundary. Only exact GameObject matches count, not their children.
    /// </summary>
    public bool IsTouchingDrawer(Vector2 touchPosition, bool wasInside)
    {
        theEvent.position = touchPosition;
        theRaycastHits.Clear ();
        theRaycaster.Raycast (theEvent, theRaycastHits);
        for (int i = 0; i < theRaycastHits.Count; ++i)
        {
            var hitObject = theRaycastHits [i].gameObject;
            if (wasInside)
            {
                if (hitObject == gameObject || hitObject == TouchBoundary.gameObject)
                    return true;
            }
            if (!wasInside && (hitObject == gameObject))
                return true;
        }
        return false;
    }

    public void UnFocus()
    {
        WorldDelegate?.UnFocus();
    }

    /// <summary>
    /// Asks the WorldDelegate to focus the puzzle of the given placement.
    /// </summary>
    public void Focus(WorldPlacement placement)
    {
        WorldDelegate?.Focus(placement.Properties);
    }

    /// <summary>
    /// Returns true only when the delegate accepts the placement; with no delegate the slot stays
    /// and false is returned.
    /// </summary>
    public bool SetPlacement(WorldPlacement placement)
    {
        if (WorldDelegate?.SetPlacement(placement) ?? false)
        {
            // Remove placement from the draw, recalculate the size of the content
            UnityEngine.Object.DestroyImmediate(placement.gameObject);
            // The slot was destroyed immediately, so it is already gone from List's children when
            // the layout counts them.
            RepositionPlacements(true);
            return true;
        }
        return false;
    }

    // UNITY METHODS
    void Awake()
    {
        theEvent = new PointerEventData(EventSystem.current);
        theRaycaster = GetComponentInParent<GraphicRaycaster>();

        // Add this drawer as an interactive object
        InputManager.Instance.RegisterInteractable(this, 2);
    }

    /// <summary>
    /// Scales the mesh so its height fills half of List's height, then shrinks the scale if the
    /// model would be wider than List is tall. With height 200, a 2 by 1 mesh gives scale 100 and
    /// width 200, kept; a 4 by 1 mesh gives width 400, so scale drops to 50 and width to 200. The
    /// slot ends up 28 wider than the model.
    /// </summary>
    public WorldPlacement AddWorldPlacement(World world, PuzzleProperties puzzle, GameObject placementPrefab)
    {
        var puzzleMesh = puzzle.Model.GetComponent<MeshFilter>().sharedMesh;
        
        // Get current height
        float height = List.rect.height;
        
        // Get Scale
        float scale = height / puzzleMesh.bounds.size.y * 0.5f;
        
        // Width
        float width = puzzleMesh.bounds.size.x * scale;
        
        if (width > height)
        {
            scale *= height / width;
            width = puzzleMesh.bounds.size.x * scale;
        }

        width += 28;

        var placement = (GameObject.Instantiate(PlacementPrefab, List.transform) as GameObject).GetComponent<RectTransform>();
        placement.sizeDelta = new Vector2(width, height);
        // Provisional width of one height per child; RepositionPlacements replaces it with the
        // measured width.
        List.sizeDelta = new Vector2(List.transform.childCount * height, List.rect.height);
        var wp = placement.GetComponent<WorldPlacement>();
        wp.Initialize(world, puzzle, puzzleMesh, placementPrefab, scale);
        wp.DrawerDelegate = this;
        return placement.GetComponent<WorldPlacement>();
    }

    /// <summary>
    /// The first slot starts at half the canvas width minus half its own width, each next slot
    /// follows the previous one, and the content width adds that padding for both the first and the
    /// last slot. With canvas 1000 and three slots 228 wide: positions 386, 614 and 842, content
    /// width 684 + 386 + 386 = 1456. Children without WorldPlacement add to the width but are
    /// neither moved nor advance the position.
    /// </summary>
    public void RepositionPlacements(bool animated)
    {
        // Reorder the placements
        if (List.transform.childCount > 0)
        {
            var scroller = List.GetComponentInParent<ScrollRect>();
            var width = Extensions.CanvasWidth(GetComponentInParent<CanvasScaler>());
            // Calculate the width of the whole content
            float contentWidth = 0f;
            // Counts running tweens and is shared with every tween callback through the closure
            // below; the last completion unlocks the drawer and turns scrolling back on.
            int refCount = 0;

            void clickCallback()
            {
                --refCount;
                if (refCount == 0)
                {
                    LockDrawer(false);
                    scroller.enabled = true;
                }
            }

            for (int i = 0; i < List.transform.childCount; ++i)
            {
                contentWidth += List.transform.GetChild(i).GetComponent<RectTransform>().rect.size.x;
            }
            var goalCenterFirst =  width / 2f - List.transform.GetChild(0).GetComponent<RectTransform>().rect.size.x / 2f;
            var goalCenterLast =  width / 2f - List.transform.GetChild(List.transform.childCount - 1).GetComponent<RectTransform>().rect.size.x / 2f;
            var goalCenterPos = goalCenterFirst;

            contentWidth += goalCenterFirst + goalCenterLast;
            for (int i = 0; i < List.transform.childCount; ++i)
            {
                var placement = List.transform.GetChild(i).GetComponent<WorldPlacement>();
                if (placement != null)
                {
                    var placementRect = placement.GetComponent<RectTransform>();
                    var pos = placementRect.anchoredPosition3D.x;
                    if (animated)
                    {
                        // Slots already at their goal get no tween and no count, so a layout where
                        // nothing moves never locks the drawer.
                        if (!Mathf.Approximately(pos, goalCenterPos))
                        {
                            ++refCount;
                            placementRect.DOAnchorPos3DX(goalCenterPos, 0.3f).SetEase(Ease.OutExpo).OnComplete(() => clickCallback());
                        }
                    }
                    else
                    {
                        // Non-animated placement also sets z to -1.
                        placementRect.anchoredPosition3D  = Vector3.back + Vector3.right * goalCenterPos;
                    }
                    goalCenterPos += placementRect.rect.size.x;
                }
            }
            // The list is never narrower than the canvas.
            List.sizeDelta = new Vector2(Mathf.Max(contentWidth, width), List.rect.height);

            if (refCount > 0)
            {
                LockDrawer(true);
                scroller.enabled = false;
            }
        }
    }

    /// <summary>
    /// Inside the EndOfFrame callback, a list wider than the canvas is shifted so its middle meets
    /// the canvas middle: canvas 1000 and list 1456 give position -228. A narrower list is left as
    /// it is.
    /// </summary>
    public void FocusOnCenter()
    {
        this.EndOfFrame(() =>
        {
            float canvasWidth = Extensions.CanvasWidth(GetComponentInParent<CanvasScaler>());
            float drawerWidth = List.rect.width;
            
            // If the drawer is bigger than the canvas
            if (drawerWidth > canvasWidth)
            {
                float newPos = canvasWidth / 2 - drawerWidth / 2;
                List.anchoredPosition = new Vector2(newPos, List.anchoredPosition.y);
            }
        });
    }

    /// <summary>
    /// Scrolls so the first slot with this puzzle is centered: slot x 614, width 228 and canvas
    /// 1000 give -614 - 114 + 500 = -228. Only a completed puzzle is then tapped, and unless the
    /// TutorialPlaceCraft flag is already saved as true, the tutorial shows 0.9 seconds later and
    /// both tutorial flags are saved.
    /// </summary>
    public void FocusOnPuzzle(PuzzleProperties puzzle)
    {
        this.EndOfFrame(() =>
        {
            for (int i = 0; i < List.transform.childCount; ++i)
            {
                var placementRect = List.transform.GetChild(i).GetComponent<RectTransform>();
                var placement = placementRect.GetComponent<WorldPlacement>();
                if (placement.Properties == puzzle)
                {
                    float newPos = (-placementRect.anchoredPosition.x) - placementRect.rect.width/2 + Extensions.CanvasWidth(GetComponentInParent<CanvasScaler>()) / 2;
                    List.anchoredPosition = new Vector2(newPos, List.anchoredPosition.y);
                    if (!placement.IsCompleted)
                    {
                        break; // Let's not show the tutorial if the puzzle is not completed
                    }
                    placement.OnTap();
                    if (EzPrefs.Load(false, "TutorialPlaceCraft", false, 0))
                        break;
                    
                    this.DelayedCall(0.9f, () =>
                    {
                        // Show the place-craft tutorial
                        InfoText.ShowAbove(Extensions.Localized("tutorial_place_craft"), placement.TutorialPointer);
                        EzPrefs.Save(true, "TutorialPlaceCraft");
                        EzPrefs.Save(true, "TutorialCreationWelcome");
                    });
                    break;
                }
            }
        });
    }
    
    void OnDestroy()
    {
        InputManager.Instance.UnregisterInteractable(this);
    }

    //IInteractable
    public bool IsTouching(Vector2 screenPoint)
    {
        theEvent.position = screenPoint;
        var results = new List<RaycastResult>();
        theRaycaster.Raycast(theEvent, results);
        for (int i = 0; i < results.Count; ++i)
        {
            var go = results [i].gameObject;
            if (go == gameObject)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Left empty: the drawer takes part in InputManager hit testing but ignores the touch itself.
    /// </summary>
    public void OnTouch(int touchCount, Touch[] touches)
    {

    }

    public void OnTap(Vector2 screenPos)
    {

    }

    public void OnTouchEnd()
    {

    }
}
}
