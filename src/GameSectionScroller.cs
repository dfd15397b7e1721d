/*
 * Fills a horizontal scroll row with one box per puzzle and scrolls it with a tween. Build runs at
 * most once, guarded by theBuiltFlag. Start, MergeCategory, CheckVisibility and GetFirstCraftBox
 * each call it first, so whichever comes first builds the row and the others find the boxes
 * already there. Boxes are not kept in a list; each method looks them up again among the Grid's
 * children.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace CalleRio
{
    /// <summary>
    /// The horizontal row of a section: one OverviewGameBox per puzzle of the section's category
    /// and of its unlocked sub-categories. The row is built when the section first shows.
    /// </summary>
    public class GameSectionScroller : MonoBehaviour
    {
        public GameObject GameBoxPrefab;
        public RectTransform Grid;

        private bool theBuiltFlag;

        private void Start()
        {
            Build();
        }

        private void Build()
        {
            if (theBuiltFlag)
            {
                return;
            }

            // The flag is set before the null check below, so the promo section, which has no
            // category, is also marked built and stays empty.
            theBuiltFlag = true;
            var category = GetComponentInParent<OverviewGameSection>().Category;
            if (category == null)
            {
                return;
            }

            AddBoxes(category);
            if (category is PuzzleCategory parent)
            {
                foreach (var sub in parent.SubCategories)
                {
                    // Only sub-categories unlocked at build time are added here; one unlocked
                    // later needs MergeCategory.
                    if (Toolbox.Shared.User.Inventory.HasCategoryUnlocked(sub))
                    {
                        AddBoxes(sub);
                    }
                }
            }
        }

        private void AddBoxes(PuzzleCategoryBase category)
        {
            foreach (var puzzle in category.Puzzles)
            {
                var box = Instantiate(GameBoxPrefab, Grid);
                box.name = puzzle.GameId;
                box.GetComponent<OverviewGameBox>().SetProperties(puzzle);
            }
        }

        public void MergeCategory(PuzzleCategoryBase category)
        {
            // Building first keeps the category's own boxes ahead of the merged ones. Otherwise a
            // later Start would add them after the merged boxes.
            Build();
            AddBoxes(category);
        }

        public void CheckVisibility()
        {
            Build();
            foreach (Transform child in Grid)
            {
                child.GetComponent<OverviewGameBox>()?.CheckVisibility();
            }
        }

        public void HideGameBoxes()
        {
            foreach (Transform child in Grid)
            {
                child.GetComponent<OverviewGameBox>()?.Hide();
            }
        }

        public OverviewGameBox GetFirstCraftBox()
        {
            Build();
            foreach (Transform child in Grid)
            {
                var box = child.GetComponent<OverviewGameBox>();
                if (box != null && box.IsCraft)
                {
                    return box;
                }
            }

            return null;
        }

        /// <summary>
        /// Scrolls the row so that the given x of the row sits at the viewport's left edge.
        /// </summary>
        public void CenterTo(float position)
        {
            var viewport = GetComponent<ScrollRect>().viewport;
            // Example: a grid 2000 wide in an 800 viewport gives 1200, so position 1500 moves the
            // grid to x -1200 and a negative position to 0. A grid narrower than its viewport
            // gives 0 and does not scroll.
            float maxScroll = Mathf.Max(0f, Grid.rect.width - viewport.rect.width);
            Grid.DOAnchorPos(new Vector2(-Mathf.Clamp(position, 0f, maxScroll), Grid.anchoredPosition.y), 0.5f).SetEase(Ease.InOutExpo);
        }
    }
}
