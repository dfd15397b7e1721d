/*
 * Stages the animated merge of a locked subcategory section into its parent section. Unlock blocks
 * the UI, scrolls to the parent and hands both sections to the shared unlock overlay. UnlockStart,
 * UnlockRemoveSubSection and UnlockEnd must then run in that order, since each uses state an
 * earlier step stored. While the parent is lifted out of Content, a dummy holds its slot and
 * CheckVisibility keeps the parent's visibility updated.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Ez.DataManager.Prefs;

namespace CalleRio
{
	public class OverviewUnlockHandler : MonoBehaviour, IUnlockOverlay
	{
		Overview theOverview;
		OverviewGameSection theParentSection;
		OverviewGameSection theSubSection;
		PuzzleCategoryBase theSubCategory;
		RectTransform theDummy;
		Transform theOriginalParent;
		int theSiblingIndex;
		bool theSectionUnparented;
		bool theSkipFrame;

		public GameObject GameSectionDummyPrefab;

        /// <summary>
        /// Overview calls this every frame. The first call after UnlockStart is skipped, and after
        /// that the lifted parent is checked here because Overview's loop only covers Content's
        /// children.
        /// </summary>
        public void CheckVisibility()
        {
			if(theSectionUnparented)
			{
				// Skip frame to let the layout be rebuilt
				if(theSkipFrame)
				{
					theSkipFrame = false;
					return;
				}

                theParentSection.CheckVisibility();
			}        
        }

        public void Unlock(OverviewGameSection parentSection, OverviewGameSection subSection)
        {
			PlayMakerFSM.BroadcastEvent("BlockUI_Transparent");

			theOverview = GetComponent<Overview>();
            theParentSection = parentSection;
			theSubSection = subSection;
			theSubCategory = subSection.Category; // save this because we delete the whole game section from the overview

			theOverview.CenterTo(theOverview.GetSectionCenter(theParentSection), true, () => 
			{
				Singleton<Toolbox>.Shared.UnlockOverlay.Unlock(parentSection, subSection);
			});
        }

		public void UnlockStart()
		{
			// Scrolling and the vertical layout are switched off so the list neither moves nor
			// reflows while sections are reparented.
			GetComponent<ScrollRect>().enabled = false;
			theOverview.Content.GetComponent<VerticalLayoutGroup>().enabled = false;

			theOriginalParent = theParentSection.transform.parent;
			theSiblingIndex = theParentSection.transform.GetSiblingIndex();

			// Build a dummy object to convincingly transfer the object
			var rt = theParentSection.GetComponent<RectTransform>();
			// The dummy copies the parent's anchors, position and size and takes its sibling
			// index, so the rest of the list keeps its place.
			theDummy = Instantiate(GameSectionDummyPrefab, theOriginalParent).GetComponent<RectTransform>();
			theDummy.anchorMin = rt.anchorMin;
			theDummy.anchorMax = rt.anchorMax;
			theDummy.anchoredPosition = rt.anchoredPosition;
			theDummy.sizeDelta = rt.sizeDelta;
            
			var overlay = Singleton<Toolbox>.Shared.UnlockOverlay.transform;
    		// Passing true keeps world positions, so the sections stay put on screen when moved
    		// under the overlay.
    		theParentSection.transform.SetParent(overlay, true);
			theSubSection.transform.SetParent(overlay, true);
			
			// Prevent list from picking up our reparenting
			theSectionUnparented = true;
			theSkipFrame = true;

			theDummy.transform.SetSiblingIndex(theSiblingIndex);
			theParentSection.Scroller.MergeCategory(theSubCategory);
			
			Debug.Log(theParentSection.UnlockEffect);
			theParentSection.UnlockEffect.Play();
		}

		public void UnlockRemoveSubSection()
		{
			// With the subsection destroyed, scrolling and the layout are switched back on.
			Destroy(theSubSection.gameObject);
			GetComponent<ScrollRect>().enabled = true;
			theOverview.Content.GetComponent<VerticalLayoutGroup>().enabled = true;
		}

		public void UnlockEnd()
		{
			PlayMakerFSM.BroadcastEvent("UnblockUI");

			Destroy(theDummy.gameObject);
			// The parent returns to its saved parent and slot once the dummy is destroyed.
			theParentSection.transform.SetParent(theOriginalParent);
			theParentSection.transform.SetSiblingIndex(theSiblingIndex);
			theSectionUnparented = false;

			// Clear references
			theOverview = null;
			theParentSection = null;
			theSubSection = null;
			theDummy = null;
			theOriginalParent = null;
		}
	}
}
