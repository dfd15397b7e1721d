/*
 * Computes a camera view from four PathCreator curves: PathPosition picks the same fraction along
 * each curve, Elevation blends the low and high curves, and Zoom moves the camera toward the
 * look-at blend. IslandNavigation focuses one path at a time. Focus tweens the camera in, and
 * afterwards drags and pinches change the three values and call UpdateCamera. Input is allowed
 * only while no focus tween runs and the interaction reference count is zero. The path also
 * creates its placed prop and an optional beam.
 */
using UnityEngine;
using PathCreation;
using DG.Tweening;

namespace CalleRio
{
    public class PathNavigation : MonoBehaviour, IBeam
    {
        private bool theFocusFlag = false;
        /// <summary>
        /// Awake raises this to 1, so the path accepts no input until Focus calls
        /// EnableInteraction; UnFocus raises it again. It never drops below 0.
        /// </summary>
        private int theInteractableRefCount = 0;

        /// <summary>
        /// Inspector values captured in Awake; ResetToDefaults restores them.
        /// </summary>
        private float theDefaultPosition;
        private float theDefaultZoom;
        private float theDefaultElevation;

        private Tween theFocusTween;

        private Beam theBeam;

        public Camera Cam;

        public PathCreator CameraHighPath;
        public PathCreator CameraLowPath;
        public PathCreator LookAtLowPath;
        public PathCreator LookAtHighPath;

        public Transform Center;
        public GameObject Prop;

        public GameObject ReferenceModel;

        public Transform PlacementContainer;
        public Transform BeamContainer;
        public Collider Collider;

        [Range(0f, 1f)]
        public float PathPosition;

        /// <summary>
        /// Touch pinches also clamp Zoom to this 0 to 0.99 range.
        /// </summary>
        [Range(0f, 0.99f)]
        public float Zoom;

        [Range(0f, 1f)]
        public float Elevation;

        /// <summary>
        /// These inspector values are overwritten from the screen size in Awake.
        /// </summary>
        [Range(1, 1000)]
        public float HorizontalDampen = 400;

        [Range(1, 1000)]
        public float VerticalDampen = 400;

        public IIslandNavigation IslandDelegate;

        public bool IsModelPlaced { get; private set; }

        public bool IsInteractable
        {
            get { return theFocusTween == null && theInteractableRefCount == 0; }
        }

        public bool IsInFocusAnimation
        {
            get { return theFocusTween != null; }
        }

        void Awake()
        {
            theDefaultPosition = PathPosition;
            theDefaultZoom = Zoom;
            theDefaultElevation = Elevation;

            // The collider stays disabled until PlaceModel enables it.
            EnableCollider(false);

            // On a 1080x1920 screen, a 108 px horizontal drag changes PathPosition by 0.1.
            // VerticalDampen becomes 384, so a 38.4 px vertical drag changes Elevation by 0.1.
            HorizontalDampen = Screen.width;
            VerticalDampen = Screen.height / 5f;

            DisableInteraction();
        }

        void EnableCollider(bool flag)
        {
            if (Collider != null)
            {
                Collider.enabled = flag;
            }
        }

        public Vector3 GetCameraPosition()
        {
            // EndOfPathInstruction.Stop clamps the fraction to the path's end instead of looping.
            Vector3 positionLow = CameraLowPath.path.GetPoint(PathPosition, EndOfPathInstruction.Stop);
            Vector3 positionHigh = CameraHighPath.path.GetPoint(PathPosition, EndOfPathInstruction.Stop);

            Vector3 posOffset       = Vector3.Lerp(positionLow, positionHigh, Elevation);

            Vector3 lookAtLow       = LookAtLowPath.path.GetPoint(PathPosition, EndOfPathInstruction.Stop);
            Vector3 lookAtHigh      = LookAtHighPath.path.GetPoint(PathPosition, EndOfPathInstruction.Stop);

            Vector3 lookAtOffset    = Vector3.Lerp(lookAtLow, lookAtHigh, Elevation);

            // A curve value of 0 keeps the camera on the blended camera paths; a value of 1 would
            // put it on the blended look-at point.
            return Vector3.Lerp(posOffset, lookAtOffset, Toolbox.Shared.IslandZoomCurve.Evaluate(Zoom));
        }

        public Vector3 GetCameraLookAt()
        {
            // The check is whether a Prop prefab is assigned, not whether it is placed; in that
            // case the view aims at Center whatever the zoom.
            if (Prop != null)
            {
                return Center.transform.position;
            }

            Vector3 lookAtLow       = LookAtLowPath.path.GetPoint(PathPosition, EndOfPathInstruction.Stop);
            Vector3 lookAtHigh      = LookAtHighPath.path.GetPoint(PathPosition, EndOfPathInstruction.Stop);

            Vector3 lookAtOffset    = Vector3.Lerp(lookAtLow, lookAtHigh, Elevation);
            Vector3 offset          = Vector3.Lerp(Center.transform.position, lookAtOffset, Toolbox.Shared.IslandZoomCurve.Evaluate(Zoom));

            return offset;
        }

        public void EnableInteraction()
        {
            if (theInteractableRefCount > 0)
            {
                theInteractableRefCount --;
            }
        }

        public void DisableInteraction()
        {
            theInteractableRefCount ++;
        }

        public void UpdateCamera()
        {
            // Without all four paths and Center this does nothing. Cam must already be set, which
            // FocusPath does.
            if (CameraHighPath != null && CameraLowPath != null && LookAtLowPath != null && LookAtHighPath != null && Center != null)
            {
                Vector3 lookAt = GetCameraLookAt();

                Cam.transform.position = GetCameraPosition();
                Cam.transform.LookAt(lookAt);

                if (IslandDelegate != null)
                {
                    IslandDelegate.CurrentCameraLookAt = lookAt;
                }
            }
        }

        public void ResetToDefaults()
        {
            PathPosition    = theDefaultPosition;
            Zoom            = theDefaultZoom;
            Elevation       = theDefaultElevation;
        }

        public void Focus(float animationDuration = 1f)
        {
            // Repeated Focus calls are ignored, so the count is lowered only once per focus.
            if (theFocusFlag)
            {
                return;
            }

            EnableInteraction();

            theFocusFlag = true;

            float duration = Mathf.Max(0f, animationDuration);

            // A zero or negative duration snaps the camera into place without a tween.
            if (Mathf.Approximately(duration, 0f))
            {
                UpdateCamera();
                return;
            }

            Vector3 targetLookAt = GetCameraLookAt();
            // Only this animated branch needs IslandDelegate; a null delegate would throw here.
            Vector3 currentLookAt = IslandDelegate.CurrentCameraLookAt;

            // Only position is tweened, toward the target computed now; rotation follows in the
            // update callback.
            Tween tween = Cam.transform.DOMove(GetCameraPosition(), duration);

            tween.OnUpdate(DOUpdateNoParams)
                .OnComplete(DOCompleteNoParams)
                .SetEase(Ease.OutCubic);

            theFocusTween = tween;

            void DOUpdateNoParams()
            {
                // The look-at uses the same OutCubic curve as the move. Halfway through, t = 0.5 -
                // 1 = -0.5, so the blend is -0.125 + 1 = 0.875.
                float t = tween.position / duration - 1f;
                Vector3 lookAt = Vector3.Lerp(currentLookAt, targetLookAt, t * t * t + 1f);

                Cam.transform.LookAt(lookAt);
                IslandDelegate.CurrentCameraLookAt = lookAt;
            }

            void DOCompleteNoParams()
            {
                // The final snap uses the current values. Clearing the tween makes IsInteractable
                // true if the count is zero.
                UpdateCamera();
                theFocusTween = null;
            }
        }

        public void UnFocus()
        {
            if (theFocusFlag == false)
            {
                return;
            }

            theFocusFlag = false;

            // This restores the count lowered in Focus. A killed tween does not run OnComplete, so
            // the camera stays wherever the tween stopped it.
            DisableInteraction();

            if (theFocusTween != null)
            {
                theFocusTween.Kill();
                theFocusTween = null;
            }
        }

        public void OnTouch(int touchCount, Touch[] touches)
        {
            if (!IsInteractable)
            {
                return;
            }

            if (touchCount == 1)
            {
                if (touches[0].phase == TouchPhase.Moved || touches[0].phase == TouchPhase.Stationary)
                {
                    Vector3 start   = (Vector3)(touches[0].position - touches[0].deltaPosition);
                    Vector3 end     = touches[0].position;

                    // start minus end is the negative delta, so dragging right lowers PathPosition
                    // and dragging up lowers Elevation.
                    PathPosition    = Mathf.Clamp(PathPosition + (start.x - end.x) / HorizontalDampen, 0f, 1f);
                    Elevation       = Mathf.Clamp(Elevation + (start.y - end.y) / VerticalDampen, 0f, 1f);
                }
            }
            else if (touchCount >= 2)
            {
                Vector2 line0Start  = touches[0].position - touches[0].deltaPosition;
                Vector2 line1Start  = touches[1].position - touches[1].deltaPosition;

                float startDist     = (touches[1].position - touches[0].position).magnitude;
                float previousDist  = (line1Start - line0Start).magnitude;

                if (previousDist > 0f)
                {
                    // startDist holds the current distance. Spreading the fingers from 100 to 110
                    // px adds (1.1 - 1) / 2 = 0.05 zoom.
                    Zoom = Mathf.Clamp(Zoom + (startDist / previousDist - 1f) / 2f, 0f, 0.99f);
                }
            }

            // The camera is recomputed after every accepted touch, even one that changed no value.
            UpdateCamera();
        }

        public void PlaceModel(bool animated)
        {
            // IsModelPlaced keeps the prop from being instantiated twice and is never reset.
            if (!IsModelPlaced)
            {
                IsModelPlaced = true;

                var model = Instantiate(Prop, PlacementContainer);
                EnableCollider(true);

                if(animated)
                {
                    var anim = model.GetComponent<Animator>();
                    anim?.SetTrigger("Appear");
                }
            }
        }

        public void AddBeam(GameObject beamPrefab)
        {
            if (beamPrefab != null && BeamContainer != null)
            {
                // The new beam gets this path as its Delegate; a missing prefab or container means
                // no beam.
                theBeam = Instantiate(beamPrefab, BeamContainer).GetComponent<Beam>();
                theBeam.Delegate = this;
            }
        }

        public void RemoveBeam()
        {
            if (theBeam != null)
            {
                // Only the Remove animation starts here; the beam object is destroyed later in
                // OnBeamRemoved.
                theBeam.GetComponent<Animator>().SetTrigger("Remove");
            }
        }

        public void OnBeamRemoved()
        {
            Destroy(theBeam.gameObject);
        }
    }
}
