/*
 * Drives one puzzle screen on top of the inherited BaseGame state (theData, theLine,
 * theCompletedBefore, theDropCount). It places a world environment under the puzzle mesh and shows
 * one-time tutorial hints, each remembered by a saved preference flag. Reset asks for
 * confirmation, then slides the puzzle out and asks the UI state machine to reload. On completion
 * it picks a result animation depending on whether this is the first completion. Image export
 * always plays a camera flash first, and only after the fade renders and saves or shares the
 * framed image.
 */
using System;
using Ez.DataManager.Prefs;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

namespace CalleRio
{
    public class Game : BaseGame
    {
        PlayMakerFSM theFSM;
        Animator theAnimator;

        public GameObject WorldButtonContainer;
        public GameObject TutorialPointerTop;

        // Reference
        public GameObject CameraFlash;

        /// <summary>
        /// True only when the puzzle became completed in this session, not when it was already
        /// completed before opening.
        /// </summary>
        public bool DidComplete { get { return theData != null && theData.IsCompleted && !theCompletedBefore; } }

        /// <summary>
        /// False on the drop that completes the puzzle; otherwise true once the drop count reaches
        /// the configured "interstitial_interval" value.
        /// </summary>
        public bool ShouldTriggerInterstitial()
        {
            return !DidComplete && theDropCount >= AppConfig.Shared.GetInt("interstitial_interval");
        }

        /// <summary>
        /// ProceedReset and CheckCompletion use these cached components, so they must be on the
        /// same object.
        /// </summary>
        void Awake()
        {
            theFSM = GetComponent<PlayMakerFSM>();
            theAnimator = GetComponent<Animator>();
        }

        protected override void CreateEnvironment()
        {
            base.CreateEnvironment();

            // Non-world puzzles get no environment at all; the container is hidden instead.
            if (theData.IsWorldAsset)
            {
                EnvironmentContainer.SetActive(true);

                // Each case puts the environment just below the bottom edge of the target mesh
                // bounds (center.y minus extents.y). For example, center y 2 and extents y 1.5
                // give a bottom of 0.5, so Ground sits at 0.47, Water at 0.4 and Air at 0.15 with
                // z 3.
                switch (theData.Properties.WorldPlacementType)
                {
                    case WorldPlacementType.Ground:
                        theEnvironment = Instantiate(PrefabGroundEnvironment, EnvironmentContainer.transform);
                        theEnvironment.transform.position = new Vector3(theData.TargetMesh.bounds.center.x, theData.TargetMesh.bounds.center.y - theData.TargetMesh.bounds.extents.y - 0.03f, 0);
                        break;
                    case WorldPlacementType.Air:
                        theEnvironment = Instantiate(PrefabAirEnvironment, EnvironmentContainer.transform);
                        theEnvironment.transform.position = new Vector3(theData.TargetMesh.bounds.center.x, theData.TargetMesh.bounds.center.y - theData.TargetMesh.bounds.extents.y - 0.35f, 3);
                        break;
                    case WorldPlacementType.Water:
                        theEnvironment = Instantiate(PrefabWaterEnvironment, EnvironmentContainer.transform);
                        theEnvironment.transform.position = new Vector3(theData.TargetMesh.bounds.center.x, theData.TargetMesh.bounds.center.y - theData.TargetMesh.bounds.extents.y - 0.1f, 0);
                        break;
                }
            }
            else
            {
                EnvironmentContainer.SetActive(false);
            }

            // Runs only for one specific puzzle id and only until the flag is saved; the flag is
            // written inside the delayed call, after the hint has been shown.
            if (!EzPrefs.Load(false, "TutorialFinishDrawing") && theData.Properties.GameId == "cat3_018")
            {
                this.DelayedCall(0.5f, () =>
                {
                    InfoText.ShowBelow("tutorial_finish_first_drawing".Localized(), TutorialPointerTop, false);
                    EzPrefs.Save(true, "TutorialFinishDrawing");
                });
            }
        }

        /// <summary>
        /// Only world-asset puzzles show the world button, which scales to 1 with an overshoot
        /// ease.
        /// </summary>
        public void OnAnimationTriggerWorldAsset()
        {
            if (theData.IsWorldAsset)
            {
                WorldButtonContainer.SetActive(true);
                WorldButtonContainer.transform.DOScale(1, 0.8f).SetEase(Ease.OutBack);

                // Particles play only when the completion is new, not on a puzzle that was
                // finished before.
                if (!theCompletedBefore)
                {
                    WorldButtonContainer.GetComponent<ParticleSystem>().Play();
                }

                // The world-button hint is shown once per install, tracked by its own preference
                // flag.
                if (!EzPrefs.Load(false, "TutorialResultToWorld"))
                {
                    InfoText.ShowAbove("tutorial_result_to_creation".Localized(), WorldButtonContainer, true);
                    EzPrefs.Save(true, "TutorialResultToWorld");
                }
            }
        }

        public void ResetActivePuzzle()
        {
            // The first button's action does nothing, so only the second button leads to
            // ProceedReset.
            AlertPopup.ShowAlert(
                "popup_reset_puzzle_title".Localized(),
                "popup_reset_puzzle_body".Localized(),
                new string[] { "button_not_now".Localized(), "button_okay".Localized() },
                new UnityAction[] { () => { }, ProceedReset });
        }

        /// <summary>
        /// The order matters: the state machine and animator switch to reset first, the data is
        /// cleared, and only when the data's slide-out tween finishes is "GameReload" sent.
        /// </summary>
        void ProceedReset()
        {
            Toolbox.Shared.FirebaseManager.Analytics.PuzzleRestarted(theData.GameId);

            UI.Shared.fsm.SendEvent("GameReset");
            theAnimator.Play("GameScreenReset");
            theData.Reset();

            // Slides left by one and a half mesh widths so the puzzle leaves the view; a width of
            // 4 gives an end position of -6.
            float endPos = theData.TargetMesh.bounds.size.x;
            endPos = -(endPos + (endPos * 0.5f));

            theLine.rectTransform.DOLocalMoveX(endPos, SLIDE_OUT_ANIM_DURATION).SetEase(Ease.InOutExpo);
            theData.transform.DOLocalMoveX(endPos, SLIDE_OUT_ANIM_DURATION).SetEase(Ease.InOutExpo).OnComplete(() =>
            {
                UI.Shared.fsm.SendEvent("GameReload");
            });
        }

        public void OpenWorldAt()
        {
            Toolbox.Shared.CreationManager.OpenWorldAt(theData.Properties);
        }

        protected override void CheckCompletion()
        {
            base.CheckCompletion();

            // A new completion plays the result animation and waits one confetti duration before
            // requesting an interstitial. A repeated completion picks the reset or no-reset result
            // animation, hides the line by setting alpha 0, and sends "Completed" at once.
            if (theData.IsCompleted)
            {
                if (!theCompletedBefore)
                {
                    theAnimator.Play("GameScreenResult");

                    this.DelayedCall(ConfettiEffect.GetComponent<ParticleSystem>().main.duration,
                    () =>
                    {
                        theFSM.SendEvent("ShowInterstitial");
                    });
                }
                else
                {
                    if (!theData.IsWorldAsset)
                    {
                        theAnimator.Play("GameScreenResultWithReset");
                    }
                    else
                    {
                        theAnimator.Play("GameScreenResultWithoutReset");
                    }

                    theLine.color = new Color(theLine.color.r, theLine.color.g, theLine.color.b, 0.0f);
                    theFSM.SendEvent("Completed");
                }
            }
        }

        public void SaveImageResultLocally()
        {
            // Without gallery permission nothing happens, not even the flash.
            if (Util.HasGalleryPermission())
            {
                ShowCameraFlash(() =>
                {
                    GamePreview.Shared.GetTextureWithPromoFrame(Toolbox.Shared.GameManager.CurrentGameProperties, 1024, (Texture2D image) =>
                    {
                        // The current time in ticks gives each saved image a distinct file name.
                        string imgName = System.DateTime.Now.Ticks.ToString() + ".png";

                        NativeGallery.SaveImageToGallery(image, "app_name".Localized(), imgName, Util.HandleGallerySave);
                    });
                });
            }
        }

        /// <summary>
        /// Unlike the gallery paths this needs no permission check, because it writes to the app's
        /// temporary cache. The fixed file name means each share overwrites the previous image.
        /// </summary>
        public void ShareImageResult()
        {
            ShowCameraFlash(() =>
            {
                GamePreview.Shared.GetTextureWithPromoFrame(Toolbox.Shared.GameManager.CurrentGameProperties, 1024, (Texture2D image) =>
                {
                    string filePath = System.IO.Path.Combine(Application.temporaryCachePath, "share-image.png");
                    System.IO.File.WriteAllBytes(filePath, image.EncodeToPNG());

                    new NativeShare()
                    .AddFile(filePath)
                    .SetSubject("line_share_subject".Localized())
                    .SetText("line_share_body".Localized())
                    .Share();
                });
            });
        }

        public void ShareImageResultToInstagram()
        {
            if (Util.HasGalleryPermission())
            {
                ShowCameraFlash(() =>
                {
                    // A 640 size is requested here, against 1024 for the gallery save and the
                    // generic share.
                    GamePreview.Shared.GetTextureWithPromoFrame(Toolbox.Shared.GameManager.CurrentGameProperties, 640, (Texture2D image) =>
                    {
                        string imgName = System.DateTime.Now.Ticks.ToString() + ".png";

                        NativeGalleryExtension.ShareOnInstagram(image, "app_name".Localized(), imgName, Util.HandleGallerySave);
                    });
                });
            }
        }

        /// <summary>
        /// The callback runs only after the flash has faded and been hidden, so the image work
        /// starts after the effect is gone.
        /// </summary>
        void ShowCameraFlash(UnityAction callback = null)
        {
            Toolbox.Shared.Audio.PlaySound("camera_click");

            CameraFlash.SetActive(true);
            // Night mode starts the flash at alpha 0.1 instead of 0.8; both fade to transparent
            // white over 0.4 seconds.
            CameraFlash.GetComponent<Image>().color = Toolbox.Shared.Preferences.NightMode ? new Color(1, 1, 1, 0.1f) : new Color(1, 1, 1, 0.8f);
            CameraFlash.GetComponent<Image>().DOColor(new Color(1, 1, 1, 0), 0.4f)
            .OnComplete(() =>
            {
                CameraFlash.SetActive(false);
                callback?.Invoke();
            });
        }
    }
}
