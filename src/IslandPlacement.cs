/*
 * Plays a random unfold sound when unfolding starts and the click sound once all unfolding has
 * completed; it holds no state.
 */
using UnityEngine;

namespace CalleRio
{
    public class IslandPlacement : MonoBehaviour
    {
        static string[] UnfoldSfx = { "island_art_unfold_1", "island_art_unfold_2", "island_art_unfold_3" };
        static string[] UnfoldClickSfx = { "island_art_unfold_click_1" };

        public void StartUnfold()
        {
            Toolbox.Shared.Audio.PlayRandomSound(UnfoldSfx);
        }

        public void AllUnfoldCompleted()
        {
            Toolbox.Shared.Audio.PlayRandomSound(UnfoldClickSfx);
        }
    }
}
