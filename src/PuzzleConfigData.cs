using System.Collections.Generic;
using UnityEngine;

namespace CalleRio
{
    /// <summary>
    /// The puzzle config asset: categories with their packs, the worlds and the tutorial model.
    /// </summary>
    public class PuzzleConfigData : ScriptableObject
    {
        public List<PuzzleCategory> Categories = new List<PuzzleCategory>();
        public List<WorldData> Worlds = new List<WorldData>();
        public GameObject TutorialModel;
        // Index of the category the subscription promo section is shown before.
        public int SubscriptionOfferPosition;

        /// <summary>
        /// Links each puzzle to its category and world, and each sub-category to its parent.
        /// </summary>
        public void Prepare()
        {
            foreach (var category in Categories)
            {
                Link(category);
                foreach (var sub in category.SubCategories)
                {
                    sub.ParentCategory = category;
                    Link(sub);
                }
            }

            foreach (var world in Worlds)
            {
                foreach (var puzzle in world.Puzzles)
                {
                    puzzle.World = world;
                }
            }
        }

        static void Link(PuzzleCategoryBase category)
        {
            foreach (var puzzle in category.Puzzles)
            {
                puzzle.Category = category;
            }
        }
    }
}
