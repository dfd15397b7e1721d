/*
 * Lets the player move between camera views of an island, one view per child path. Awake finds the
 * child paths, makes itself their delegate and keeps all but IslandPath and FinishedPath as
 * selectable paths. Puzzles map to paths by comparing PuzzleProperties.Model with each path's
 * ReferenceModel. Input arrives through IsTouching, OnTouch and OnTap once Initialize has
 * registered it. FocusPath keeps exactly one path focused: it releases the old one, hands the
 * camera to the new one and lets that path animate the view.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace CalleRio
{
    [ExecuteInEditMode]
    public class IslandNavigation : MonoBehaviour, IInteractable, IIslandNavigation
    {
        public Vector3 CurrentCameraLookAt { get; set; }
        public const float IntroAnimationDuration = 2f;

        /// <summary>
        /// The one path that drives the camera and receives drags and pinches; null until the first
        /// FocusPath call.
        /// </summary>
        private PathNavigation theFocusedPath;
        /// <summary>
        /// Selectable paths only, in GetComponentsInChildren order; tap picking, puzzle lookups and
        /// index access all use this list.
        /// </summary>
        private List<PathNavigation> thePaths;

        public Camera Cam;
        public Transform DefaultCamPos;

        public Camera SnapshotCam;

        public GameObject BeamPrefab;
        public GameObject UITopBar;

        public PathNavigation IslandPath;
        public PathNavigation FinishedPath;

        public GameObject CloseupFramePrefab;
        public Color CloseupFrameBackground;

        public IArtDrawerLock ArtDrawerDelegate;

        void Awake()
        {
            // Inactive children are not returned, because includeInactive defaults to false, so
            // they never get this delegate.
            var paths = GetComponentsInChildren<PathNavigation>();
            thePaths = new List<PathNavigation>();

            // Path setup
            for (int i = 0; i < paths.Length; i ++)
            {
                var path = paths[i];
                // Each path found here, including IslandPath and FinishedPath, reports its look-at
                // point back through CurrentCameraLookAt.
                path.IslandDelegate = this;

                // IslandPath and FinishedPath stay out of the list, so a tap or a puzzle lookup
                // can never select them.
                if (path != IslandPath && path != FinishedPath)
                {
                    thePaths.Add(path);
                }
            }

            // Camera setup
            Cam.transform.position = DefaultCamPos.position;
        }

        public void Initialize()
        {
            // Touch callbacks start only after this registration. If no InputManager instance
            // exists, nothing is registered and no error is raised.
            InputManager.Instance?.RegisterInteractable(this, 10);
        }

        public void StartCompleted()
        {
            StartFinishAnimation();
        }

        public void StartUncompleted()
        {
            FocusPath(IslandPath, IntroAnimationDuration, false);
        }

        public void FocusPath(PathNavigation path, float animationDuration = 1f, bool resetToDefaults = false)
        {
            if (theFocusedPath != null)
            {
                // Leaving FinishedPath removes its FinishSequence instead of calling UnFocus on
                // it; every other previous path is unfocused.
                if (theFocusedPath == FinishedPath && path != FinishedPath && FinishedPath != null)
                {
                    StopFinishAnimation();
                }
                else
                {
                    theFocusedPath.UnFocus();
                }
            }

            // Selectable paths always restart from their Awake-time view. IslandPath and
            // FinishedPath keep the last position, zoom and elevation unless resetToDefaults is
            // true.
            if (resetToDefaults || (path != IslandPath && path != FinishedPath))
            {
                path.ResetToDefaults();
            }

            // The camera must be handed over before Focus, because Focus and UpdateCamera move
            // path.Cam.
            path.Cam = Cam;
            theFocusedPath = path;
            theFocusedPath.Focus(animationDuration);
        }

        public GameObject GetPlacementPrefab(PuzzleProperties properties)
        {
            for (int i = 0; i < thePaths.Count; i ++)
            {
                PathNavigation path = thePaths[i];
                if (path != null)
                {
                    // Matching is by GameObject reference and the first match wins; the Prop
                    // prefab is returned, or null when no path matches.
                    if (path.ReferenceModel == properties.Model)
                    {
                        return path.Prop;
                    }
                }
            }

            return null;
        }

        public int GetPathCount()
        {
            return thePaths.Count;
        }

        public PathNavigation GetPathByIndex(int index)
        {
            // The index wraps, so with 5 paths index 7 returns path 2. With an empty list the
            // modulo throws a DivideByZeroException.
            return thePaths[index % thePaths.Count];
        }

        public PathNavigation GetPathByPuzzle(PuzzleProperties puzzle)
        {
            for (int i = 0; i < thePaths.Count; i ++)
            {
                PathNavigation path = thePaths[i];
                if (path != null)
                {
                    if (path.ReferenceModel == puzzle.Model)
                    {
                        return path;
                    }
                }
            }

            return null;
        }

        public void PlaceModelByUser(PathNavigation path)
        {
            // A user placement vibrates, places the prop with its Appear animation and starts the
            // beam's removal.
            Toolbox.Shared.Vibration.Vibrate(2);
            path.PlaceModel(true);
            path.RemoveBeam();
        }

        public void SetModelInPlace(PuzzleProperties puzzleProperties)
        {
            for (int i = 0; i < thePaths.Count; i ++)
            {
                var path = thePaths[i];
                // Only the first matching path is placed, and without animation.
                if (path.ReferenceModel == puzzleProperties.Model)
                {
                    path.PlaceModel(false);
                    break;
                }
            }
        }

        public void StartFinishAnimation()
        {
            FinishSequence sequence = FinishedPath.GetOrAddComponent<FinishSequence>();
            // The sequence lives on FinishedPath's object and receives the closeup frame prefab
            // and this navigation.
            sequence.Initialize(CloseupFramePrefab, this);
        }

        void StopFinishAnimation()
        {
            FinishSequence sequence = FinishedPath.GetOrAddComponent<FinishSequence>();
            if (sequence != null)
            {
                Destroy(sequence);
            }
        }

        void OnDestroy()
        {
            InputManager.Instance?.UnregisterInteractable(this);
        }

        public bool IsTouching(Vector2 screenPoint)
        {
            // A missing ArtDrawerDelegate counts as locked, so all input is ignored until one is
            // assigned.
            if (ArtDrawerDelegate?.IsDrawerLocked ?? true)
            {
                return false;
            }

            if (InfoText.IsShowing || Util.GetTopNotification() != null)
            {
                return false;
            }

            float referenceResolution = UITopBar.transform.parent.GetComponent<CanvasScaler>().referenceResolution.y;
            // The top bar height is converted from canvas reference units to screen pixels. With a
            // reference height of 1920, a bar of 120 and a 2400 px screen: limit = 2400 - 2400 *
            // 120 / 1920 = 2250. Screen y grows upward, so touches at y >= 2250 fall on the bar
            // and are refused.
            float limit = Screen.height - Screen.height * UITopBar.GetComponent<RectTransform>().sizeDelta.y / referenceResolution;

            if (screenPoint.y >= limit)
            {
                return false;
            }

            return true;
        }

        public void OnTouch(int touchCount, Touch[] touches)
        {
            if (ArtDrawerDelegate?.IsDrawerLocked ?? true)
            {
                return;
            }

            if (theFocusedPath != null)
            {
                // Drags and pinches go only to the focused path, which also applies its own
                // interactability check.
                theFocusedPath.OnTouch(touchCount, touches);
            }
        }

        public void OnTouchEnd()
        {
        }

        public void OnTap(Vector2 screenPoint)
        {
            if (ArtDrawerDelegate?.IsDrawerLocked ?? true)
            {
                return;
            }

            PathNavigation nearestPath = null;
            float nearestDistance = 0f;

            // Collider.Raycast tests one collider at a time, so other scene geometry can't block a
            // path; hits beyond 1000 units are ignored.
            Ray ray = Cam.ScreenPointToRay(screenPoint);

            for (int i = 0; i < thePaths.Count; i ++)
            {
                PathNavigation path = thePaths[i];
                if (path != null)
                {
                    Collider collider = path.Collider;
                    if (collider != null)
                    {
                        RaycastHit hit;
                        if (collider.Raycast(ray, out hit, 1000f))
                        {
                            if (nearestPath == null || hit.distance < nearestDistance)
                            {
                                nearestPath = path;
                                nearestDistance = hit.distance;
                            }
                        }
                    }
                }
            }

            // Tapping the already focused path does nothing. Tapping empty space returns to
            // IslandPath unless it is already focused.
            if (nearestPath != null && nearestPath != theFocusedPath)
            {
                FocusPath(nearestPath);
            }
            else if (nearestPath == null && theFocusedPath != IslandPath)
            {
                FocusPath(IslandPath);
            }
        }
    }
}
