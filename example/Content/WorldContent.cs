using CalleRio;
using UnityEngine;

namespace Example
{
    /// <summary>The world prefab and the island scenes (placeholder until their content is written).</summary>
    public static class WorldContent
    {
        public static GameObject BuildWorld() => Ui.Obj("World");

        public static void RegisterIslands(PuzzleConfigData config) { }
    }
}
