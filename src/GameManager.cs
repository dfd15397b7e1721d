/*
 * Owns the single running game instance and the properties of the current and next puzzle.
 * OpenGame or LoadTutorial stages NextGameProperties. LoadGame then creates the tutorial or normal
 * prefab, initializes it, promotes the staged properties to current, and answers the calling state
 * machine with "OK" or "NOK". ExitGame destroys the instance, grants the tutorial reward on the
 * first tutorial exit, and refreshes the matching overview box. ResetGame chains the two to reload
 * the same puzzle.
 */
using UnityEngine;

namespace CalleRio
{
    public class GameManager : MonoBehaviour
    {
        GameObject theGame;

        const string TutorialGameId = "tutorial";

        public GameObject GamePrefab;
        public GameObject TutorialGamePrefab;

        [HideInInspector] public System.Collections.Generic.List<PuzzleCategory> CategoryConfig;

        public PuzzleProperties CurrentGameProperties { get; private set; }
        public PuzzleProperties NextGameProperties { get; private set; }
        public bool IsTutorial { get; private set; }

        /// <summary>
        /// False when nothing is staged.
        /// </summary>
        public bool IsNextGameUnlocked()
        {
            return NextGameProperties != null && ProgressData.IsGameUnlocked(NextGameProperties);
        }

        /// <summary>
        /// Only stages the puzzle and signals the UI; the game is created later, through LoadGame.
        /// </summary>
        public void OpenGame(PuzzleProperties props)
        {
            NextGameProperties = props;

            UI.Shared.fsm.SendEvent("GameOpen");
        }

        /// <summary>
        /// Builds properties on the fly from the configured tutorial model; IsTutorial makes
        /// LoadGame choose the tutorial prefab.
        /// </summary>
        public void LoadTutorial(PlayMakerFSM sender)
        {
            PuzzleConfigData puzzleConfig = Toolbox.Shared.PuzzleConfig;

            PuzzleProperties properties = new PuzzleProperties()
            {
                Model = puzzleConfig.TutorialModel,
                GameId = TutorialGameId,
            };

            NextGameProperties = properties;
            IsTutorial = true;

            LoadGame(sender);
        }

        public void LoadGame(PlayMakerFSM sender)
        {
            GameObject prefab = IsTutorial ? TutorialGamePrefab : GamePrefab;

            theGame = Instantiate(prefab, Vector3.zero, Quaternion.identity);

            // If initialization fails, the staged properties are kept and only "NOK" is sent back
            // to the caller.
            if (theGame.GetComponent<BaseGame>().Initialize(NextGameProperties))
            {
                CurrentGameProperties = NextGameProperties;
                NextGameProperties = null;

                sender.SendEvent("OK");
                Toolbox.Shared.Audio.PlaySound("design_open_sequence");
            }
            else
            {
                sender.SendEvent("NOK");
            }
        }

        public void CancelLoadGame()
        {
            CurrentGameProperties = null;
            NextGameProperties = null;
        }

        public void ExitGame()
        {
            // Cleared even when no game exists, so the next load uses the normal prefab unless the
            // flag is set again.
            IsTutorial = false;

            if (theGame != null)
            {
                PuzzleProperties gameProperties = CurrentGameProperties;
                CurrentGameProperties = null;

                Toolbox.Shared.Audio.PlaySound("design_exit_sequence");

                // The reward is guarded by the user's tutorial flag, so the start gems are granted
                // only while that flag reports the tutorial as unplayed.
                if (gameProperties.GameId == TutorialGameId && !Toolbox.Shared.User.HasPlayedTutorial)
                {
                    Ez.DataManager.Prefs.EzPrefs.Save(true, "AppTutorialCompleted");

                    Toolbox.Shared.User.ReceiveGems(AppConfig.Shared.GetInt("start_gems"), true);
                }

                GameObject[] gameBoxes = GameObject.FindGameObjectsWithTag("GameBox");

                foreach (GameObject gb in gameBoxes)
                {
                    OverviewGameBox ogb = gb.GetComponent<OverviewGameBox>();
                    // Matched by reference, and only the first matching box is updated.
                    if (gameProperties == ogb.Properties)
                    {
                        ogb.UpdateProgress();
                        break;
                    }
                }

                // Immediate destruction ensures the old instance is gone before ResetGame creates
                // the new one in the same call.
                DestroyImmediate(theGame);

                theGame = null;
            }
        }

        public void ResetGame(PlayMakerFSM sender)
        {
            PuzzleProperties props = CurrentGameProperties;

            // ExitGame clears the current properties and the tutorial flag, so they are kept here
            // first to reload the same puzzle with the same prefab.
            bool tutorial = IsTutorial;
            ExitGame();

            NextGameProperties = props;
            IsTutorial = tutorial;

            LoadGame(sender);
        }
    }
}
