/*
 * Declares the input priority enum and the interfaces through which game, drag, camera, drawer and
 * world components call one another. It holds signatures only, so all behaviour lives in the
 * implementing classes.
 */
using UnityEngine;

namespace CalleRio
{
    /// <summary>
    /// Priorities for InputManager.RegisterInteractable; lower values are asked first, so the
    /// background is asked last.
    /// </summary>
    public enum InteractableOrder
    {
        /// <summary>
        /// This is the only named priority. Being 1000, any interactable registered with a lower
        /// value is asked before the background.
        /// </summary>
        Background = 1000
    }

    public interface IGame
    {
        void DropTriangle(Triangle triangle);
        void OnDragTriangle(Triangle triangle, bool hasMoved);
        void OnDragTriangleStart(Triangle triangle);
        void OnDragTriangleEnd(Triangle triangle);
        void OnHintTriangle(Triangle triangle);
    }

    public interface IViewport
    {
        void OnFOVChange(Camera camera, float lowestFOV, float highestFOV);
    }

    public interface IDragable
    {
        void OnDragStart();
        void OnDrag(bool hasMoved);
        void OnDragEnd();
    }

    public interface IBeam
    {
        void OnBeamRemoved();
    }

    public interface IWorld
    {
        void Focus(PuzzleProperties puzzle);
        void UnFocus();
        bool SetPlacement(WorldPlacement placement);
    }

    public interface IArtDrawerLock
    {
        bool IsDrawerLocked { get; }
    }

    /// <summary>
    /// Every IArtDrawer is also an IArtDrawerLock, so a drawer can be passed wherever only
    /// IsDrawerLocked is read.
    /// </summary>
    public interface IArtDrawer : IArtDrawerLock
    {
        Camera Camera { get; }
        void LockDrawer(bool locked);
        bool IsTouchingDrawer(Vector2 touchPosition, bool wasInside);
        bool SetPlacement(WorldPlacement placement);
        void Focus(WorldPlacement placement);
        void UnFocus();
    }

    public interface IArtDrawerWorld
    {
        WorldPlacement AddWorldPlacement(World world, PuzzleProperties puzzle, GameObject placementPrefab);
        void RepositionPlacements(bool animated);
        void FocusOnPuzzle(PuzzleProperties puzzle);
        void FocusOnCenter();
    }

    public interface IIslandNavigation
    {
        Vector3 CurrentCameraLookAt { get; set; }
    }

    /// <summary>
    /// The three steps are named in the order of an unlock: start, removing the sub-section, end.
    /// </summary>
    public interface IUnlockOverlay
    {
        void UnlockStart();
        void UnlockRemoveSubSection();
        void UnlockEnd();
    }
}
