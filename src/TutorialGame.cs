/*
 * Runs a tutorial level on top of the base game: it guides the player through placing the first
 * piece and then zooming, using an Animator for the hand animations and a PlayMaker state machine
 * for the outcome. theTutorialStep drives the flow. Step 1 locks pan and zoom and loops a finger
 * moving from the first drawer piece to its incenter until DropTriangle sees a drop. Step 2
 * unlocks zoom only; the next FOV change unlocks everything and moves past the guided steps.
 * Completion and the skip dialog's answer are sent to the state machine as events.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace CalleRio
{
    public class TutorialGame : BaseGame
    {
        public RectTransform PlaceTransform;
        public RectTransform ZoomTransform;

        /// <summary>
        /// Starts at 0 and is raised only by NextTutorialStep; 999 matches no step, so every step
        /// check ignores it.
        /// </summary>
        private int theTutorialStep;
        private const int STEP_DROP_PIECE = 1;
        private const int STEP_ZOOM = 2;
        
        private PlayMakerFSM theFSM;
        private Animator theAnimator;

        private void Awake()
        {
            theFSM = GetComponent<PlayMakerFSM>();
            theAnimator = GetComponent<Animator>();
        }
        
        protected override void OnInitializeComplete()
        {
            base.OnInitializeComplete();

            // Below 1 the tutorial starts at step 1; otherwise the step jumps past all steps and
            // no tutorial handler reacts.
            if (theData.PercentageCompleted < 1)
            {
                NextTutorialStep();
            }
            else
            {
                theTutorialStep = 999;
            }
        }

        protected override void CreateEnvironment()
        {
            base.CreateEnvironment();

            EnvironmentContainer.SetActive(true);
            theEnvironment = UnityEngine.Object.Instantiate(PrefabGroundEnvironment, EnvironmentContainer.transform);
            // Centers the ground under the target horizontally and puts it 0.03 below the bottom
            // of the target bounds (center y minus extents y).
            theEnvironment.transform.position = new Vector3(theData.TargetMesh.bounds.center.x, theData.TargetMesh.bounds.center.y - theData.TargetMesh.bounds.extents.y - 0.03f, 0);
        }
        
        protected override void CheckCompletion()
        {
            base.CheckCompletion();
            
            if (theData.IsCompleted) {
                // The result animation plays only on the first completion, while the state machine
                // gets "Completed" each time completion is found.
                if (!theCompletedBefore) {
                    theAnimator.Play("TutorialGameScreenResult");
                }
                theFSM.SendEvent("Completed");
            }
        }

        private void NextTutorialStep()
        {
            theTutorialStep++;

            switch (theTutorialStep)
            {
                case STEP_DROP_PIECE:
                {
                    Triangle piece = Drawer.GetTriangle(0);
                    RectTransform t = piece.transform as RectTransform;
                    // The finger starts half the rect width from the pivot along x, at the piece's
                    // own y, with z reduced by 1.
                    Vector3 startPosition = t.TransformPoint(t.rect.width / 2.0f, 0, 0);
                    startPosition.y = piece.transform.position.y;
                    startPosition.z = piece.transform.position.z - 1;

                    // We want to show the triangle move to its incenter, so we convert the local world space
                    // to screen space.
                    Vector3 endPosition = Camera.WorldToViewportPoint(theData.GetMeshData.Incenters[piece.Index]);
                    endPosition.x = endPosition.x * CanvasScaler.CanvasWidth();
                    endPosition.y = -(CanvasScaler.referenceResolution.y - (endPosition.y * CanvasScaler.referenceResolution.y));
                    endPosition.z -= piece.transform.position.z - 1;
                    
                    PlaceTransform.gameObject.SetActive(true);
                    FingersShowTrianglePlacement(startPosition, endPosition);
                    break;
                }

                case STEP_ZOOM:
                    FingersShowZoom();
                    break;
            }
        }

        public override void DropTriangle(Triangle triangle)
        {
            base.DropTriangle(triangle);

            if (theTutorialStep == STEP_DROP_PIECE)
            {
                // Kills the finger tween. With the step advanced, the step checks in
                // FingersShowTrianglePlacement stop the loop from restarting.
                PlaceTransform.DOKill();
                PlaceTransform.gameObject.SetActive(false);
                NextTutorialStep();
            }
        }
        
        private void FingersShowTrianglePlacement(Vector3 startPosition, Vector3 endPosition)
        {
            if (theTutorialStep == STEP_DROP_PIECE)
            {
                Viewport.HasPanLock = true;
                Viewport.HasZoomLock = true;
                Viewport.HasTapToZoomLock = true;
                
                PlaceTransform.position = startPosition;
                
                // Each cycle plays the drop animation, waits 0.2 s, resets to the start, plays the
                // drag animation and tweens for 1.5 s after another 0.2 s, then calls itself.
                // Every stage rechecks the step, so a drop ends the loop.
                this.DelayedCall(0.2f, () => {
                    if (theTutorialStep == STEP_DROP_PIECE)
                    {
                        theAnimator.Play("TutorialPlaceDrag");

                        PlaceTransform.position = startPosition;
                        PlaceTransform.DOAnchorPos(endPosition, 1.5f).SetDelay(0.2f).SetEase(Ease.InOutQuad).OnComplete(() =>
                            {
                                FingersShowTrianglePlacement(startPosition, endPosition);                                
                            });
                    }
                });

                // Plays immediately, before the delayed callback switches to the drag animation.
                theAnimator.Play("TutorialPlaceDrop");
            }
        }

        private void FingersShowZoom()
        {
            if (theTutorialStep == STEP_ZOOM)
            {
                Viewport.HasPanLock = true;
                Viewport.HasTapToZoomLock = true;
                // Only zoom is left unlocked, so zooming is the one thing the player can do.
                Viewport.HasZoomLock = false;

                ZoomTransform.gameObject.SetActive(true);
                theAnimator.Play("TutorialZoom");
            }
        }

        public override void OnFOVChange(Camera camera, float lowestFOV, float highestFOV)
        {
            base.OnFOVChange(camera, lowestFOV, highestFOV);
            
            // Any FOV change during the zoom step counts as done: the locks lift and the step
            // moves to 3, which no case handles.
            if (theTutorialStep == STEP_ZOOM)
            {
                ZoomTransform.gameObject.SetActive(false);
                Viewport.HasPanLock = false;
                Viewport.HasZoomLock = false;
                Viewport.HasTapToZoomLock = false;
                
                theAnimator.Play("GameScreenIdle");
                NextTutorialStep();
            }
        }

        public void AskToSkip()
        {
            // Button labels and actions match by position: "not now" sends NOK and "yes" sends OK.
            AlertPopup.ShowAlertWithoutCloseButton("popup_tutorial_skip_title".Localized(), "popup_tutorial_skip_body".Localized(), new []{"button_not_now".Localized(), "button_yes".Localized()}, new [] {
                new UnityAction(() => {
                    theFSM.SendEvent("NOK");
                }),
                new UnityAction(() =>
                {
                    theFSM.SendEvent("OK");
                })
            });
        }
    }
}
