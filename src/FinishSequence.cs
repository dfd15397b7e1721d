/*
 * Runs an endless closing flight along the PathNavigation on this GameObject. Initialize focuses
 * the island view on the path, and Update then drives the path position from 0 to 1 over Duration
 * seconds on an ease-in-out curve, then back again, repeating. Awake must run first, because it
 * turns the path's current position into theTime before Initialize resets the path. After the
 * focus animation ends, Update creates one CloseupFrame, and OnDestroy closes it.
 */
using UnityEngine;

namespace CalleRio
{
    public class FinishSequence : MonoBehaviour
    {
        private const float Duration = 45f;
        private const float EaseDuration = 5f;

        private GameObject theCloseupFramePrefab;
        private IslandNavigation theIslandNavigation;

        private PathNavigation thePath;

        private Direction theDirection;
        private float theTime;

        private float theEaseTime;

        private CloseupFrame theFrame;

        private enum Direction
        {
            Forward,
            Backward
        }

        private void Awake()
        {
            thePath = GetComponent<PathNavigation>();
            thePath.DisableInteraction();

            theDirection = Direction.Forward;
            // Starts the clock where PositionByTime gives the path's current position, so the
            // flight resumes where the camera is.
            float position = thePath.PathPosition;
            theTime = (position < 0.5f ? Mathf.Sqrt(position / 2f) : 1f - Mathf.Sqrt((1f - position) / 2f)) * Duration;
        }

        public void Initialize(GameObject closeupFramePrefab, IslandNavigation islandNavigation)
        {
            theCloseupFramePrefab = closeupFramePrefab;
            theIslandNavigation = islandNavigation;

            thePath.ResetToDefaults();

            thePath.PathPosition = PositionByTime(theTime);

            theIslandNavigation.FocusPath(thePath, 2, false);
        }

        private void OnDestroy()
        {
            // Close lets the frame shrink and destroy itself.
            if (theFrame != null)
            {
                theFrame.Close();
            }
        }

        /// <summary>
        /// Quadratic ease in-out: time 11.25 gives u 0.25 and position 0.125, time 22.5 gives 0.5,
        /// and time 33.75 gives u 0.75 and position 0.875.
        /// </summary>
        private float PositionByTime(float time)
        {
            float inOut = time / Duration;

            return inOut < 0.5f ? 2f * inOut * inOut : -1 + (4 - 2 * inOut) * inOut;
        }

        private void Update()
        {
            if (thePath.IsInFocusAnimation) return;

            // Created once, and only after the focus animation, under the island navigation's
            // transform.
            if (theFrame == null)
            {
                theFrame = Instantiate(theCloseupFramePrefab, theIslandNavigation.transform).GetComponent<CloseupFrame>();

                theFrame.IslandNavigation = theIslandNavigation;
            }

            thePath.PathPosition = PositionByTime(theTime);

            thePath.UpdateCamera();

            float dt = Time.deltaTime;

            // During the first EaseDuration seconds each step is scaled by elapsed / 5, so a frame
            // 1 s in advances by a fifth of its deltaTime.
            if (theEaseTime < EaseDuration)
            {
                theEaseTime += dt;

                dt = Mathf.Lerp(0, dt, theEaseTime / EaseDuration);
            }

            switch (theDirection)
            {
                case Direction.Forward:
                    theTime += dt;

                    // Clamping and reversing at each end makes theTime bounce between 0 and
                    // Duration.
                    if (theTime >= Duration)
                    {
                        theTime = Duration;

                        theDirection = Direction.Backward;
                    }

                    break;
                case Direction.Backward:
                    theTime -= dt;

                    if (theTime <= 0)
                    {
                        theTime = 0;

                        theDirection = Direction.Forward;
                    }

                    break;
            }
        }
    }
}
