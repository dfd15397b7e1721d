using UnityEngine;

namespace CalleRio
{
    /// <summary>
    /// The creation overview (one item per world) and the world screen: opens a world's island,
    /// optionally focused on one of its puzzles, and closes it again.
    /// </summary>
    public class CreationManager : MonoBehaviour
    {
        public GameObject WorldPrefab;
        public GameObject OverviewItemPrefab;
        public Transform OverviewList;

        private World theWorld;

        /// <summary>
        /// The puzzle the next opened world focuses on; cleared once the world has opened.
        /// </summary>
        public PuzzleProperties Target { get; private set; }

        private void Start()
        {
            FillOverview();
        }

        /// <summary>
        /// Rebuilt on every call, so a world unlocked by completing the one before shows open.
        /// </summary>
        public void FillOverview()
        {
            OverviewList.Clear();
            foreach (var world in Toolbox.Shared.PuzzleConfig.Worlds)
            {
                var item = Instantiate(OverviewItemPrefab, OverviewList);
                item.name = "World" + (world.Id + 1);
                item.GetComponent<CreationOverviewItem>().Set(world);
            }
        }

        public void OpenWorldAt(PuzzleProperties puzzle)
        {
            Target = puzzle;
            OpenWorld(puzzle.World);
        }

        /// <summary>
        /// The UI FSM gets WorldOpened once the island is loaded, or NOK when it fails.
        /// </summary>
        public void OpenWorld(WorldData world)
        {
            CloseWorld();
            theWorld = Instantiate(WorldPrefab).GetComponent<World>();
            theWorld.Initialize(world, () =>
            {
                Target = null;
                UI.Shared.fsm.SendEvent("WorldOpened");
            }, () =>
            {
                Target = null;
                CloseWorld();
                UI.Shared.fsm.SendEvent("NOK");
            });
        }

        public void CloseWorld()
        {
            if (theWorld != null)
            {
                Destroy(theWorld.gameObject);
                theWorld = null;
                FillOverview();
            }
        }
    }
}
