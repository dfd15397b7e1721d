/*
 * Pans and zooms a perspective camera over a level from touch input, keeping it over the level's
 * scaled bounds as seen through the screen band between the drawer and the top bar. Initialize
 * measures that band, derives the widest and narrowest field of view and the camera's movement
 * limits, then registers with InputManager. Touch handlers move theDragPosition and theFOV, shown
 * with rubber-band stretch past the limits through ElasticPosition and ElasticFOV. OnTouchEnd
 * clamps them, and Update eases the camera toward them while carrying leftover speed. Focus and
 * AutoScroll set targets or speed for Update, and ViewportDelegates receive OnFOVChange as the FOV
 * moves.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CalleRio
{
    public class Viewport : MonoBehaviour, IInteractable
    {
        /// <summary>
        /// InformDelegate sends OnFOVChange to these. OnDestroy sets the list to null, which
        /// InformDelegate's null check allows for.
        /// </summary>
        public List<IViewport> ViewportDelegates = new List<IViewport>();

        private Vector3 theCameraBoundsMin = Vector3.zero;            //the min 3d position the camera can go
        private Vector3 theCameraBoundsMax = Vector3.zero;            //the max 3d position the camera can go

        private bool theDragFlag;                                     //flag to determine if the user touch down on the camera
        private bool theDampingFlag;                                  //flag to determine if we should use damping

        private Vector3 theDragPosition = Vector3.zero;               //the position of the camera after applying deltaPosition caused by user drag
        private Vector3 theElasticPosition = Vector3.zero;            //the position of the camera after applying deltaPosition and elastic bounce
        /// <summary>
        /// World-space offset that Update adds to theDragPosition each frame while damping, then
        /// decays toward zero. OnTouch sets it from finger movement and AutoScroll from how far the
        /// touch is outside the scroll area.
        /// </summary>
        private Vector3 theSpeed = Vector3.zero;                      //the speed of the camera

        private float theHighestFOV;                                  //the maximum fov, maxing the largest triangler in the level

        private float theLowestFOV;                                   //the minimum fov, maxing the smallest triangle in the level

        /// <summary>
        /// Ratio of the lowest FOV to the target FOV: it is 1 when fully zoomed in, and 0.25 with
        /// lowest 10 and target 40.
        /// </summary>
        public float ZoomFactor                                       //for our splash screen director to determine what's the tolerance for animation snapping
        {
            get { return theLowestFOV / theFOV; }
        }

        private float theFOV;                                         //the fov caused by user doesn't take into account of elasticity

        public float TargetFOV
        {
            get { return theFOV; }
        }

        private float theElasticFOV;                                  //the fov caused by user takes into account of elasticity

        private Bounds theBounds;                                     //the bounds to maximum the level, not taken into account of screen aspect ratio
        private Bounds theScaledBounds;                               //the scaled bounds to apply shake effect

        private Vector3 theScreenBottomLeft;                          //the world position of screen bottom left corner (0, 0)
        private Vector3 theScreenTopRight;                            //the world position of screen top right corner (Screen.width, Screen.height)
        private Vector3 theScreenCenter;                              //the world position of screen center

        private Rect theAutoScrollRect;                               //the screen bounds to enable auto scrolling

        private Rect theViewportRect;                                 //the screen bounds to represent the area you should tap to get interaction

        public bool HasPanLock;                                       //flag to determine if we can pan
        public bool HasZoomLock;                                      //flag to determine if we can zoom
        public bool HasTouchLock;                                     //flag to determine if we can touch

        /// <summary>
        /// Set by Focus and cleared by Update once the camera settles; while it is set, touches,
        /// taps and touch ends are ignored.
        /// </summary>
        private bool theIsAutoFocusFlag;                              //flag to determine if we're auto focusing

        private Vector3 theAutoFocusPos;                              //the position we want to focus on

        public bool HasTapToZoomLock;                                 //flag to determine if we can tap to zoom

        public Transform DragPointer;                                 //for debug purpose
        public Transform ElasticPointer;                              //for debug purpose
        public Transform CameraFrame;                                 //for debug purpose

        public Camera Camera;
        public GameObject GameUI;
        public GameObject TopBar;
        public GameObject Drawer;

        #region IInteractable
        /// <summary>
        /// Rejects the touch during auto focus, touch lock, info text or a notification. Otherwise
        /// it accepts any point inside the drawer-to-top-bar band, edges included.
        /// </summary>
        public bool IsTouching(Vector2 screenPoint)
        {
            if (theIsAutoFocusFlag || HasTouchLock || InfoText.IsShowing || Util.GetTopNotification() != null) return false;

            if (screenPoint.x >= theScreenBottomLeft.x && screenPoint.x <= theScreenTopRight.x)
            {
                if (screenPoint.y >= theScreenBottomLeft.y && screenPoint.y <= theScreenTopRight.y)
                {
                    return true;
                }
            }

            return false;
        }

        public void OnTouch(int touchCount, Touch[] touches)
        {
            if (theIsAutoFocusFlag) return;

            if (touchCount >= 2 && !HasZoomLock)
            {
                theDragFlag = true;

                theDampingFlag = true;

                // Both fingers must still be down; position minus deltaPosition gives each
                // finger's point from last frame.
                if ((touches[0].phase != TouchPhase.Ended && touches[0].phase != TouchPhase.Canceled) && (touches[1].phase != TouchPhase.Ended && touches[1].phase != TouchPhase.Canceled))
                {
                    var t0Pos = touches[0].position - touches[0].deltaPosition;
                    var t1Pos = touches[1].position - touches[1].deltaPosition;

                    // Using the camera's distance to the z = 0 plane as depth makes
                    // ScreenToWorldPoint land on that plane.
                    Vector3 screenMidPoint = new Vector3((t0Pos.x + t1Pos.x) / 2, (t0Pos.y + t1Pos.y) / 2, -Camera.transform.localPosition.z);
                    Vector3 screenMidPointNext = new Vector3((touches[0].position.x + touches[1].position.x) / 2, (touches[0].position.y + touches[1].position.y) / 2, -Camera.transform.localPosition.z);

                    // World point under last frame's midpoint, taken before the FOV changes so the
                    // pan below can keep it under the fingers.
                    var u0 = Camera.ScreenToWorldPoint(screenMidPoint);

                    float prevFingerDistance = (touches[1].position - touches[0].position).magnitude;

                    bool fovDirty = false;

                    // Guards the division when both fingers sit on the same pixel.
                    if (prevFingerDistance > 0)
                    {
                        float nextFingerDistance = (t1Pos - t0Pos).magnitude;

                        // prevFingerDistance comes from the current positions and
                        // nextFingerDistance from last frame's, so spreading the fingers lowers
                        // the FOV. Fingers going from 100 to 200 px apart turn FOV 40 into 20.
                        float nextFOV = theFOV * (nextFingerDistance / prevFingerDistance);

                        if (!Mathf.Approximately(nextFOV, theFOV))
                        {
                            // Projecting the corners before the change and back after it shows how
                            // much the on-screen scale moved.
                            var bl = Camera.ScreenToWorldPoint(theScreenBottomLeft);
                            var tr = Camera.ScreenToWorldPoint(theScreenTopRight);

                            theFOV = nextFOV;
                            theElasticFOV = ElasticFOV(theFOV);

                            Camera.fieldOfView = theElasticFOV;

                            CalculateCameraBounds();

                            InformDelegate();

                            var bl2 = Camera.WorldToScreenPoint(bl);
                            var tr2 = Camera.WorldToScreenPoint(tr);

                            // Band width over its reprojected width: 1000 px against 1100 px gives
                            // about 0.91, outside the 3% tolerance, so fovDirty is set.
                            float aspectRatio = (theScreenTopRight.x - theScreenBottomLeft.x) / (tr2.x - bl2.x);
                            const float kTolerance = 0.03f;

                            if (aspectRatio < 1 - kTolerance || aspectRatio >= 1 + kTolerance)
                            {
                                fovDirty = true;
                            }
                        }
                    }

                    var u1 = Camera.ScreenToWorldPoint(screenMidPointNext);

                    // This offset brings the world point from last frame's midpoint under the
                    // current midpoint, so a pinch zooms about the fingers and pans with them.
                    theSpeed.x = u0.x - u1.x;
                    theSpeed.y = u0.y - u1.y;

                    theDragPosition = theDragPosition + theSpeed;
                    theElasticPosition = ElasticPosition(theDragPosition);

                    Camera.transform.localPosition = theElasticPosition;

                    // After a noticeable zoom step the speed is cleared, so no pan momentum
                    // carries into damping after release.
                    if (fovDirty)
                    {
                        theSpeed.x = 0;
                        theSpeed.y = 0;
                    }
                }
            }
            else if (touchCount == 1)
            {
                // Reached only with exactly one touch; with HasZoomLock set, a two-finger gesture
                // falls here and does nothing. This branch only updates targets, and Update moves
                // the camera while theDragFlag is set.
                if (touches[0].phase == TouchPhase.Moved || touches[0].phase == TouchPhase.Stationary)
                {
                    if (!HasPanLock)
                    {
                        theDragFlag = true;

                        theDampingFlag = true;

                        Vector3 t0Pos0 = touches[0].position - touches[0].deltaPosition;
                        Vector3 t0Pos1 = touches[0].position;

                        t0Pos0.z = -Camera.transform.localPosition.z;
                        t0Pos1.z = -Camera.transform.localPosition.z;

                        var u0 = Camera.ScreenToWorldPoint(t0Pos0);
                        var u1 = Camera.ScreenToWorldPoint(t0Pos1);

                        theSpeed.x = u0.x - u1.x;
                        theSpeed.y = u0.y - u1.y;

                        theDragPosition = theDragPosition + theSpeed;
                        theElasticPosition = ElasticPosition(theDragPosition);
                    }
                }
            }
        }

        public void OnTap(Vector2 screenPos)
        {
            if (theIsAutoFocusFlag || HasZoomLock || HasTapToZoomLock) return;

            if (PlaySettings.TapToZoom)
            {
                // midFov lies a quarter of the way from lowest to highest, so lowest 10 and
                // highest 50 give 20. At midFov a tap zooms fully out to the bounds' centre;
                // otherwise it zooms to midFov at the tapped point. Because Focus sets theFOV
                // exactly, a second tap zooms back out.
                var midFov = theLowestFOV + (theHighestFOV - theLowestFOV) / 4;

                if (Mathf.Approximately(theFOV, midFov))
                {
                    Focus((theCameraBoundsMin + theCameraBoundsMax) / 2, theHighestFOV);
                }
                else
                {
                    var wp = Camera.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, -Camera.transform.localPosition.z));

                    Focus(wp, midFov);
                }
            }
        }

        public void OnTouchEnd()
        {
            if (theIsAutoFocusFlag) return;

            theDragFlag = false;

            // Pulls the targets inside the limits. theDampingFlag stays set from OnTouch, so
            // Update eases the camera from its stretched state to them.
            theDragPosition = ClampPosition(theDragPosition);
            theElasticPosition = theDragPosition;

            theFOV = Mathf.Clamp(theFOV, theLowestFOV, theHighestFOV);

            theElasticFOV = theFOV;
        }
        #endregion

        /// <summary>
        /// Debug helpers start hidden.
        /// </summary>
        private void Awake()
        {
            CameraFrame.gameObject.SetActive(false);
            DragPointer.gameObject.SetActive(false);
            ElasticPointer.gameObject.SetActive(false);
        }

        //caller interface
        public void Initialize(Bounds bounds, Rect smallestTriangle)
        {
            theDragFlag = false;

            theBounds = bounds;

            theScaledBounds = bounds;
            // Scales the corner coordinates about the world origin, so the area grows 25% each way
            // only for a level centred on the origin. CalculateCameraBounds keeps the view inside
            // this area.
            theScaledBounds.min *= 1.25f;
            theScaledBounds.max *= 1.25f;

            var ratio = GameUI.GetComponent<CanvasScaler>().referenceResolution.y;

            // Converts UI heights from reference pixels to screen pixels: a 300-unit drawer at
            // reference height 1920 is 168.75 px on a 1080 px screen. topBarHeight is the top
            // bar's lower edge, measured from the screen bottom.
            float drawerHeight = Screen.height * Drawer.GetComponent<RectTransform>().sizeDelta.y / ratio;
            float topBarHeight = Screen.height - Screen.height * TopBar.GetComponent<RectTransform>().sizeDelta.y / ratio;

            //edge width between left/right 15% regions, we only auto pan when the touch area is in the middle
            float margin = Screen.width * 0.15f;

            theScreenBottomLeft = new Vector3(0, drawerHeight, -Camera.transform.localPosition.z);
            theScreenTopRight = new Vector3(Screen.width, topBarHeight, -Camera.transform.localPosition.z);
            theScreenCenter = (theScreenBottomLeft + theScreenTopRight) / 2;

            theViewportRect = new Rect(theScreenBottomLeft.x, theScreenBottomLeft.y, theScreenTopRight.x - theScreenBottomLeft.x, theScreenTopRight.y - theScreenBottomLeft.y);

            // The same band as theViewportRect minus the side margins; AutoScroll acts only
            // outside it.
            theAutoScrollRect = new Rect(theScreenBottomLeft.x + margin, theScreenBottomLeft.y, theScreenTopRight.x - theScreenBottomLeft.x - margin * 2, theScreenTopRight.y - theScreenBottomLeft.y);

            float aspectRatio = (theScreenTopRight.x - theScreenBottomLeft.x) / (theScreenTopRight.y - theScreenBottomLeft.y);

            float z = Camera.transform.localPosition.z;

            theCameraBoundsMin.z = theCameraBoundsMax.z = z;

            // Height the view needs so the level fills the band with 10% spare. A level 10 units
            // tall in a 900 px band on a 1000 px screen gives 10 × 1000 / 900 / 0.9 ≈ 12.35.
            float sizeY = theBounds.size.y * Screen.height / (theScreenTopRight.y - theScreenBottomLeft.y) / 0.9f;

            float levelAspectRatio = theBounds.size.x / theBounds.size.y;

            // A level relatively wider than the band raises sizeY so that its width fits instead.
            if (levelAspectRatio > aspectRatio)
            {
                sizeY *= levelAspectRatio / aspectRatio;
            }

            // Vertical FOV whose frustum is sizeY tall at distance -z: sizeY 12.35 at z = -20
            // gives 2 × atan(0.309) ≈ 34.3°.
            theHighestFOV = 2 * Mathf.Atan(sizeY * 0.5f / -z) * Mathf.Rad2Deg;

            // Scales the widest FOV by the smallest triangle's share of the level along the
            // triangle's shorter side, times 4. A level 20 wide with a triangle 1 wide gives
            // theHighestFOV / 5.
            theLowestFOV = smallestTriangle.width < smallestTriangle.height
                ? theHighestFOV / (theBounds.size.x / smallestTriangle.width) * 4
                : theHighestFOV / (theBounds.size.y / smallestTriangle.height) * 4;

            // Keeps the lowest FOV from exceeding the highest, which happens when the triangle is
            // more than a quarter of the level.
            theLowestFOV = Mathf.Min(theLowestFOV, theHighestFOV);

            // Starts fully zoomed out, centred in the camera bounds.
            theFOV = theHighestFOV;
            theElasticFOV = theFOV;

            Camera.fieldOfView = theFOV;

            CalculateCameraBounds();

            theDragPosition = (theCameraBoundsMin + theCameraBoundsMax) / 2;
            theElasticPosition = theDragPosition;

            Camera.transform.localPosition = theDragPosition;

            InputManager.Instance.RegisterInteractable(this, 100);
        }

        public bool IsTouchWithinViewport(Vector2 touchPosition)
        {
            // Rect.Contains includes the lower edges and excludes the upper ones, while IsTouching
            // includes both.
            return theViewportRect.Contains(touchPosition);
        }

        public void Focus(Vector3 worldPos, float fov)
        {
            // Keeps z from the drag position so that only x and y animate. Update lerps toward
            // these targets, and touches, taps and touch ends are ignored until it settles.
            theAutoFocusPos = new Vector3(worldPos.x, worldPos.y, theDragPosition.z);

            theFOV = fov;

            theIsAutoFocusFlag = true;
            theDampingFlag = true;
            theDragFlag = false;

            theSpeed.x = 0;
            theSpeed.y = 0;
        }

        public void ShowEndResult()
        {
            InputManager.Instance?.UnregisterInteractable(this);

            // Each call widens the limit by 30% and zooms out to it. Input is unregistered first
            // so touches cannot interrupt.
            theHighestFOV = theHighestFOV * 1.3f;

            Focus((theCameraBoundsMin + theCameraBoundsMax) / 2, theHighestFOV);
        }

        public void AutoScroll(Vector2 touchPosition)
        {
            // Only touches outside the central auto-scroll area push the camera. The speed is a
            // fifth of the world distance between the touch and the point
            // IntersectionWithRayFromCenter returns; Update applies it and decays it.
            if (!theAutoScrollRect.Contains(touchPosition) && !HasPanLock)
            {
                var sp0 = new Vector3(touchPosition.x, touchPosition.y, -Camera.transform.localPosition.z);

                Vector3 sp1 = theAutoScrollRect.IntersectionWithRayFromCenter(touchPosition);

                sp1.z = -Camera.transform.localPosition.z;

                var u0 = Camera.ScreenToWorldPoint(sp0);
                var u1 = Camera.ScreenToWorldPoint(sp1);

                theSpeed = (u0 - u1) / 5;

                theDampingFlag = true;
            }
        }

        #region Camera
        private void Update()
        {
            // While dragging, the camera follows the elastic target directly, with no smoothing.
            if (theDragFlag)
            {
                Camera.transform.localPosition = theElasticPosition;
            }
            else
            {
                if (theDampingFlag)
                {
                    if (theIsAutoFocusFlag)
                    {
                        // Bounds depend on the camera's current FOV, so they are refreshed on
                        // every frame of a focus animation.
                        CalculateCameraBounds();

                        // Frame-rate-dependent easing. Lerp clamps its factor at 1, so at frame
                        // times over 1/12 s the target is reached in one step.
                        theDragPosition = Vector3.Lerp(theDragPosition, theAutoFocusPos, Time.deltaTime * 12);

                        theElasticFOV = Mathf.Lerp(theElasticFOV, theFOV, Time.deltaTime * 14);
                    }

                    theDragPosition += theSpeed;

                    theDragPosition = ClampPosition(theDragPosition);
                    theElasticPosition = theDragPosition;

                    // At 60 fps the speed keeps about 87% (1 − 8/60) of itself each frame.
                    theSpeed = Vector3.Lerp(theSpeed, Vector3.zero, Time.deltaTime * 8);

                    //camera damping
                    Camera.transform.localPosition = Vector3.Lerp(Camera.transform.localPosition, theElasticPosition, Time.deltaTime * 15);
                    Camera.fieldOfView = Mathf.Lerp(Camera.fieldOfView, theElasticFOV, Time.deltaTime * 10);

                    bool fovIsAboutTheSame = IsFloatNearFloat(Camera.fieldOfView, theFOV);
                    bool positionIsAboutTheSame = IsFloatNearFloat(Camera.transform.localPosition.x, theDragPosition.x) && IsFloatNearFloat(Camera.transform.localPosition.y, theDragPosition.y);

                    // Delegates are told every frame while the FOV still moves. Once FOV and
                    // position are both near their targets, the camera snaps to them, the flags
                    // clear and delegates are told once more. If only the position is off, the
                    // animation continues silently.
                    if (!fovIsAboutTheSame)
                    {
                        InformDelegate();
                    }
                    else if (positionIsAboutTheSame)
                    {
                        Camera.fieldOfView = theFOV;

                        Camera.transform.localPosition = theDragPosition;

                        theDampingFlag = false;
                        theIsAutoFocusFlag = false;

                        InformDelegate();
                    }
                }
            }
        }

        private void InformDelegate()
        {
            if (ViewportDelegates?.Count > 0)
            {
                foreach (var d in ViewportDelegates)
                {
                    d.OnFOVChange(Camera, theLowestFOV, theHighestFOV);
                }
            }
        }

        private bool IsFloatNearFloat(float v1, float v2)
        {
            // Auto focus settles within a fixed 0.008. Otherwise Mathf.Approximately applies,
            // which is far tighter, so free damping runs until the lerp has practically converged.
            if (theIsAutoFocusFlag)
            {
                if (Mathf.Abs(v1 - v2) < 0.008f)
                {
                    return true;
                }
            }
            else
            {
                return Mathf.Approximately(v1, v2);
            }

            return false;
        }

        //calculate camera bounds for clamping
        private void CalculateCameraBounds()
        {
            //we are going to move the camera and look at stuff, so save where we're at
            var temp = Camera.transform.localPosition;

            //we assume that at this moment the plane is centered at the camera
            var t = new Vector3(0.0f, 0.0f, Camera.transform.localPosition.z);
            Camera.transform.localPosition = t;

            var worldBottomLeft = Camera.ScreenToWorldPoint(theScreenBottomLeft);
            var worldTopRight = Camera.ScreenToWorldPoint(theScreenTopRight);

            //the center of the two triangles
            var viewMid = (worldBottomLeft + worldTopRight) / 2;

            t.x = theBounds.center.x - viewMid.x;
            t.y = theBounds.center.y - viewMid.y;

            Camera.transform.localPosition = t;

            worldBottomLeft = Camera.ScreenToWorldPoint(theScreenBottomLeft);
            worldTopRight = Camera.ScreenToWorldPoint(theScreenTopRight);

            //the bounds we want to give camera freedom of movement
            float boundsWorldMinX = t.x + (theScaledBounds.min.x - worldBottomLeft.x);
            float boundsWorldMaxX = t.x + (theScaledBounds.max.x - worldTopRight.x);

            float boundsWorldMinY = t.y + (theScaledBounds.min.y - worldBottomLeft.y);
            float boundsWorldMaxY = t.y + (theScaledBounds.max.y - worldTopRight.y);

            // When the view is wider or taller than the scaled bounds, the range collapses to zero
            // and the camera is held at t on that axis.
            if (boundsWorldMinX > boundsWorldMaxX)
            {
                boundsWorldMaxX = boundsWorldMinX;
            }

            if (boundsWorldMinY > boundsWorldMaxY)
            {
                boundsWorldMaxY = boundsWorldMinY;
            }

            // Halving the span keeps the limits symmetric about t, the position that centres the
            // band on theBounds. A scaled x range of -12.5 to 12.5, a level centred at 0 and a
            // view 10 wide give limits -7.5 to 7.5.
            var deltaX = (boundsWorldMaxX - boundsWorldMinX) / 2;
            var deltaY = (boundsWorldMaxY - boundsWorldMinY) / 2;

            theCameraBoundsMin.x = t.x - deltaX;
            theCameraBoundsMax.x = t.x + deltaX;

            theCameraBoundsMin.y = t.y - deltaY;
            theCameraBoundsMax.y = t.y + deltaY;

            Camera.transform.localPosition = temp;
        }

        private Vector3 ClampPosition(Vector3 position)
        {
            // z is left as given.
            position.x = Mathf.Clamp(position.x, theCameraBoundsMin.x, theCameraBoundsMax.x);
            position.y = Mathf.Clamp(position.y, theCameraBoundsMin.y, theCameraBoundsMax.y);

            return position;
        }

        private Vector3 ElasticPosition(Vector3 position)
        {
            if (position.x > theCameraBoundsMax.x)
            {
                var delta = position.x - theCameraBoundsMax.x;
                // Overshoot delta is shown as 5 × log10(1 + delta / 2.5), so 2.5 units past the
                // bound show as about 1.5 and 22.5 units as 5.
                position.x = theCameraBoundsMax.x + 5f * Mathf.Log10(1f + delta / 2.5f);
            }
            else if (position.x < theCameraBoundsMin.x)
            {
                var delta = theCameraBoundsMin.x - position.x;
                position.x = theCameraBoundsMin.x - 5f * Mathf.Log10(1f + delta / 2.5f);
            }

            if (position.y > theCameraBoundsMax.y)
            {
                var delta = position.y - theCameraBoundsMax.y;
                position.y = theCameraBoundsMax.y + 5f * Mathf.Log10(1f + delta / 2.5f);
            }
            else if (position.y < theCameraBoundsMin.y)
            {
                var delta = theCameraBoundsMin.y - position.y;
                position.y = theCameraBoundsMin.y - 5f * Mathf.Log10(1f + delta / 2.5f);
            }
            return position;
        }

        private float ElasticFOV(float fov)
        {
            // The same curve for FOV, tested on theFOV: 5 degrees past the highest show as 5 ×
            // log10(3) ≈ 2.4.
            if (theFOV > theHighestFOV)
            {
                var delta = theFOV - theHighestFOV;
                fov = theHighestFOV + 5f * Mathf.Log10(1f + delta / 2.5f);
            }
            else if (theFOV < theLowestFOV)
            {
                var delta = theLowestFOV - theFOV;
                fov = theLowestFOV - 5f * Mathf.Log10(1f + delta / 2.5f);
            }

            return fov;
        }
        #endregion

        private void OnDestroy()
        {
            InputManager.Instance?.UnregisterInteractable(this);

            // Once the list is null, later InformDelegate calls do nothing.
            ViewportDelegates = null;
        }

    }
}
