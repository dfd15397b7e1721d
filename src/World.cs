/*
 * Loads the additive island scene for one world, finds its IslandNavigation and fills the
 * ArtDrawer with a draggable WorldPlacement for each puzzle not yet placed, while puzzles already
 * placed appear as models on the island. Initialize must run first, since the focus, placement and
 * snapshot methods all use the navigation it stores. When a piece is dropped, the drawer calls
 * SetPlacement, which runs PutOnWorld: it places the model, records it in the inventory and
 * analytics, and removes the piece from the open list. Emptying that list runs the one-time
 * completion reward, and the class can also capture the island for saving or sharing behind a
 * short camera flash.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
using Grubs.Popups;
using Ez.DataManager;
using Grubs.Inventory;

namespace CalleRio {
    public class World : MonoBehaviour, IWorld {
        public Camera CanvasCamera;
        public ArtDrawer Drawer;
        public GameObject PlacementPrefab;
        public GameObject TutorialPointTop;
        public GameObject TutorialPointCenter;
        public GameObject TutorialPointBottom;
        public GameObject TutorialPointBackButton;
        public GameObject ConfettiEffect;
        public GameObject GemReward;
        public GameObject CameraFlash;
        public GameObject UITopBar;
        
        /// <summary>
        /// Kept so OnDestroy can unload the additive scene again.
        /// </summary>
        Scene theIslandScene;
        IslandNavigation theIslandNavigation;
        WorldData theData;

        /// <summary>
        /// Pieces still waiting in the drawer; an empty list means every puzzle of the world has
        /// been placed.
        /// </summary>
        List<WorldPlacement> thePlacementOptions = new List<WorldPlacement>();

        /// <summary>
        /// Moves the camera back to the whole-island path over one second, as when a drag ends
        /// without a placement.
        /// </summary>
        public void UnFocus() {
            theIslandNavigation.FocusPath(theIslandNavigation.IslandPath, 1f);
        }

        /// <summary>
        /// Puzzles without a matching path are ignored, leaving the camera where it is.
        /// </summary>
        public void Focus(PuzzleProperties puzzle) {
            var path = theIslandNavigation.GetPathByPuzzle(puzzle);
            if (path != null) {
                theIslandNavigation.FocusPath(path, 1f);
            }
        }

        public bool SetPlacement(WorldPlacement placement) {
            return PutOnWorld(placement);
        }

        /// <summary>
        /// Set in Awake so the drawer can reach this world before Initialize adds any placements.
        /// </summary>
        void Awake() {
            Drawer.WorldDelegate = this;
        }

        void Start() {
        }

        /// <summary>
        /// Loads the scene additively and waits for it frame by frame. It then hands the first
        /// IslandNavigation found on a root object to onLoad, or null if the scene is invalid or
        /// has none. For worldId 0 the scene name is Island_1.
        /// </summary>
        IEnumerator LoadIslandScene(int worldId, System.Action<IslandNavigation> onLoad) {
            // Load scene
            var sceneName = "Island_" + (worldId + 1);
            IslandNavigation island = null;
            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

            while (!asyncLoad.isDone) {
                yield return null;
            }

            theIslandScene = SceneManager.GetSceneByName(sceneName);
            if (theIslandScene.IsValid()) {
                foreach (GameObject root in theIslandScene.GetRootGameObjects()) {
                    island = root.GetComponent<IslandNavigation>();
                    if (island != null) {
                        break;
                    }
                }
            }
            // Called in every case so the caller can turn a null result into an error.
            onLoad.Invoke(island);
        }

        /// <summary>
        /// A null worldData or a scene without navigation ends in onError; otherwise onSuccess runs
        /// only after the whole setup in the callback has finished.
        /// </summary>
        public void Initialize(WorldData worldData, System.Action onSuccess, System.Action onError) {
            if (worldData != null) {
                theData = worldData;
                StartCoroutine(LoadIslandScene(worldData.Id, (IslandNavigation island) => {
                    if (island != null) {
                        // An existing creation target takes priority; otherwise the first
                        // completed puzzle found becomes the camera target.
                        var navTarget = Toolbox.Shared.CreationManager.Target;
                        theIslandNavigation = island;
                        theIslandNavigation.UITopBar = UITopBar;
                        theIslandNavigation.ArtDrawerDelegate = Drawer;

                        foreach (PuzzleProperties puzzle in worldData.Puzzles) {
                            // Puzzles already put on the world show their model in place; the rest
                            // become drawer pieces.
                            if (!Toolbox.Shared.User.Inventory.HasWorldPlacement(puzzle.GameId)) {
                                WorldPlacement newPlacement = (WorldPlacement) Drawer.AddWorldPlacement(this, puzzle, theIslandNavigation.GetPlacementPrefab(puzzle));
                                thePlacementOptions.Add(newPlacement);
                                if (newPlacement.IsCompleted) {
                                    // Completed pieces get a beam on their path, if the island has
                                    // a path for the puzzle.
                                    theIslandNavigation.GetPathByPuzzle(puzzle)?.AddBeam(theIslandNavigation.BeamPrefab);
                                    if (navTarget == null) {
                                        navTarget = puzzle;
                                    }
                                }
                            } else {
                                theIslandNavigation.SetModelInPlace(puzzle);
                            }
                        }

                        // Runs once after all pieces are added so the drawer lays them out
                        // together.
                        Drawer.RepositionPlacements(false);

                        // Navigation is initialised before the completed or uncompleted start
                        // state is chosen.
                        theIslandNavigation.Initialize();
                        // No open pieces means the world was finished earlier, so only the idle
                        // completed pose is shown and no reward is given.
                        if (thePlacementOptions.Count == 0) {
                            theIslandNavigation.StartCompleted();
                            ShowCompletedUI();
                        } else {
                            theIslandNavigation.StartUncompleted();
                            if (navTarget != null) {
                                Drawer.FocusOnPuzzle(navTarget);
                            } else {
                                Drawer.FocusOnCenter();
                            }
                        }

                        // The welcome text appears once, guarded by a stored preference, and only
                        // when no creation target is set.
                        if (Toolbox.Shared.CreationManager.Target == null) {
                            if (!EzPrefs.Load<bool>(false, "TutorialCreationWelcome")) {
                                InfoText.ShowAbove("tutorial_creation_welcome".Localized("app_name".Localized()), TutorialPointCenter);
                                EzPrefs.Save(true, "TutorialCreationWelcome");
                            }
                        }

                        onSuccess();
                    } else {
                        onError();
                    }
                }));
            } else {
                onError();
            }
        }

        /// <summary>
        /// Runs every frame after Update so each piece can hide its content when it is scrolled out
        /// of view.
        /// </summary>
        void LateUpdate() {
            for (var i = 0; i < thePlacementOptions.Count; i++) {
                thePlacementOptions[i].CheckVisibility();
            }
        }

        /// <summary>
        /// Returns true only when the puzzle has a path on the island and the placement is still in
        /// the open list; the search compares by reference.
        /// </summary>
        public bool PutOnWorld(WorldPlacement placement) {
            var path = theIslandNavigation.GetPathByPuzzle(placement.Properties);
            if (path != null) {
                theIslandNavigation.PlaceModelByUser(path);

                for (var i = 0; i < thePlacementOptions.Count; i++) {
                    if (thePlacementOptions[i] == placement) {
                        thePlacementOptions.RemoveAt(i);

                        // Remove from choices and save
                        Toolbox.Shared.User.Inventory.AddWorldPlacement(placement.Properties.GameId);
                        Toolbox.Shared.FirebaseManager.Analytics.TrackWorldPlacement(theData.Id, placement.Properties.GameId);

                        // Check for completion
                        if (thePlacementOptions.Count == 0) {
                            // Reached only by the placement that empties the list, so the reward
                            // runs once per world.
                            CompletionReward();
                        }

                        // Check for tutorial to say hello
                        if (!EzPrefs.Load<bool>(false, "TutorialFirstWorldAdd")) {
                            this.DelayedCall(2f, () => {
                                InfoText.ShowBelow("tutorial_first_world_add".Localized(), TutorialPointTop, false, 0f, 0f, null, () => {
                                    InfoText.ShowBelow("tutorial_world_to_gallery".Localized(), TutorialPointBackButton);
                                });
                                EzPrefs.Save(true, "TutorialFirstWorldAdd");
                            }, true);
                        } else if (!EzPrefs.Load<bool>(false, "TutorialSecondWorldAdd")) {
                            this.DelayedCall(2f, () => {
                                InfoText.ShowBelow("tutorial_second_world_add".Localized(), TutorialPointTop, false, 0f, 0f, null, () => {
                                    Toolbox.Shared.AskForUserReview();
                                });
                            }, true);
                            EzPrefs.Save(true, "TutorialSecondWorldAdd");
                        }

                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Records the completion in analytics and inventory, plays the first-time animation,
        /// grants 25 gems, starts confetti and sound, and starts the island finish animation after
        /// 2.5 seconds.
        /// </summary>
        void CompletionReward() {
            Toolbox.Shared.FirebaseManager.Analytics.TrackWorldCompleted(theData.Id);
            Toolbox.Shared.User.Inventory.AddCompletedWorld(theData.Id);
            // Start animation
            GetComponent<Animator>().Play("WorldCompletedFirstTime");

            // Gem reward
            var gemsWon = 25;
            Toolbox.Shared.User.ReceiveGems(gemsWon, true);

            // Play Effect
            ConfettiEffect.GetComponent<ParticleSystem>().Play();
            // The gem label appears just before the confetti ends; with a 2 second particle
            // duration it shows at 1.9 seconds.
            this.DelayedCall(ConfettiEffect.GetComponent<ParticleSystem>().main.duration * 0.95f, () => {
                GemReward.SetActive(true);
                GemReward.FindChildByName("Label").SetTMPComponentText("+" + gemsWon);
                Toolbox.Shared.Audio.PlaySound("gain_diamonds_sequence");
            }, true);

            // Sound
            Toolbox.Shared.Audio.PlaySound("island_completed");

            // Show Stuff
            this.DelayedCall(2.5f, ShowFinishedSequence, true);
        }

        void ShowCompletedUI() {
            GetComponent<Animator>().Play("WorldCompletedIdle");
        }

        void ShowFinishedSequence() {
            theIslandNavigation.StartFinishAnimation();
        }

        /// <summary>
        /// Unloads the island scene loaded by LoadIslandScene, if it was loaded.
        /// </summary>
        void OnDestroy() {
            if (theIslandScene.IsValid()) {
                SceneManager.UnloadSceneAsync(theIslandScene);
            }
        }

        /// <summary>
        /// Does nothing without gallery permission and captures at size 1024.
        /// </summary>
        public void SaveImageResultLocally() {
            if (Util.HasGalleryPermission()) {
                ShowCameraFlash(() => {
                    WorldSnapShot.Shared.GetTextureWithPromoFrame(theIslandNavigation.Cam, theIslandNavigation.SnapshotCam, 1024, (Texture2D image) => {
                        // Tick-based names differ between saves, so earlier images in the gallery
                        // are not replaced.
                        var filename = System.DateTime.Now.Ticks.ToString() + ".png";
                        NativeGallery.SaveImageToGallery(image, "app_name".Localized(), filename, Util.HandleGallerySave);
                    });
                });
            }
        }
        
        /// <summary>
        /// Sharing has no permission check. The image is written to one fixed file in the temporary
        /// cache, replaced on each share, and passed to the native share sheet.
        /// </summary>
        public void ShareImageResult() {
            ShowCameraFlash(() => {
                WorldSnapShot.Shared.GetTextureWithPromoFrame(theIslandNavigation.Cam, theIslandNavigation.SnapshotCam, 1024, (Texture2D image) => {
                    var filePath = System.IO.Path.Combine(Application.temporaryCachePath, "share-image.png");
                    System.IO.File.WriteAllBytes(filePath, image.EncodeToPNG());
                    new NativeShare().AddFile(filePath).SetSubject("line_share_subject".Localized()).SetText("line_share_body".Localized()).Share();
                });
            });
        }
        
        /// <summary>
        /// Follows the same flow as the gallery save, but at size 640 and handed to the Instagram
        /// share helper.
        /// </summary>
        public void ShareImageResultToInstagram() {
            if (Util.HasGalleryPermission()) {
                ShowCameraFlash(() => {
                    WorldSnapShot.Shared.GetTextureWithPromoFrame(theIslandNavigation.Cam, theIslandNavigation.SnapshotCam, 640, (Texture2D image) => {
                        var filename = System.DateTime.Now.Ticks.ToString() + ".png";
                        NativeGalleryExtension.ShareOnInstagram(image, "app_name".Localized(), filename, Util.HandleGallerySave);
                    });
                });
            }
        }

        /// <summary>
        /// Plays a click, shows the flash at 80 percent white and fades it out over 0.4 seconds.
        /// The callback, and so the snapshot, starts only after the flash has been deactivated.
        /// </summary>
        void ShowCameraFlash(UnityAction callback = null) {
            Toolbox.Shared.Audio.PlaySound("camera_click");
            CameraFlash.SetActive(true);
            CameraFlash.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.8f);
            CameraFlash.GetComponent<Image>().DOColor(new Color(1f, 1f, 1f, 0f), 0.4f).OnComplete(() => {
                CameraFlash.SetActive(false);
                callback?.Invoke();
            });
        }
    }
}
