/*
 * Builds and drives the vertical overview list. Rebuild fills Content with one section per puzzle
 * category and an extra section for each subcategory that is still locked. It can also add a
 * subscription promo and spacer insets for the header and footer. Each LateUpdate pins the header
 * to the scroll offset and asks every section in Content, plus the unlock handler, to update its
 * visibility. The centering methods tween Content so that a section, or a game box inside its
 * horizontal scroller, comes into view. CenterOnCategoryPromo records the promo section it
 * centered on, and the next ShowTutorialMessage uses that section and then clears it.
 */
using System;
using Ez.DataManager.Prefs;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using DoozyUI;

namespace CalleRio
{
	public class Overview : MonoBehaviour
	{
		// Just to check all stuff is instantiated/assigned
		bool SkipFirstFrame = true;

		public GameObject InsetPrefab;
		public GameObject GameSectionPrefab;

		public RectTransform Viewport;
		public RectTransform Content;
		public RectTransform Header;
		public OverviewUnlockHandler UnlockHandler;
		public GameObject TutorialCreationButton;

		OverviewGameSection PromoForTutorialInfo;
		
		void Start()
		{
			// Hands UnlockHandler to the shared unlock overlay as its delegate, once, when the
			// overview starts.
			Singleton<Toolbox>.Shared.UnlockOverlay.Delegate = UnlockHandler;
		}
		
		void LateUpdate()
		{
            var scrollPosition = Content.anchoredPosition.y;
            var headerPosition = Header.anchoredPosition;
            // The header's y follows the content's scroll offset but is floored at 0. Pulling the
            // list down past its top gives a negative offset, such as -40, and the header stays at
            // 0 instead of following it.
            headerPosition.y = Mathf.Max(0, scrollPosition);
            Header.anchoredPosition = headerPosition;
			
			// The first LateUpdate only clears the flag, so visibility checks begin on the next
			// frame.
			if(!SkipFirstFrame)
			{
				// Only direct children of Content are checked here, so a section moved under the
				// unlock overlay is checked through UnlockHandler instead.
				for(var i = 0; i < Content.childCount; i++)
				{
					var section = Content.GetChild(i).GetComponent<OverviewGameSection>();
					if(section != null)
						section.CheckVisibility();
				}
                UnlockHandler.CheckVisibility();
			}
			else
				SkipFirstFrame = false;
		}

        private void AddSubscriptionPromo()
        {
			// The promo is a section with a null category, which GetGameSectionByCategoryName
			// skips and whose IsUnlocked is false. It is only added for users without a
			// subscription.
			if(!Singleton<Toolbox>.Shared.User.hasSubscription)
			{
				var section = Instantiate(GameSectionPrefab, Content.transform).GetComponent<OverviewGameSection>();
				section.SetScrollParent(GetComponent<ScrollRect>());
				section.SetCategory(null);
			}
        }

		void AddSection(PuzzleCategory category) 
		{
            var section = Instantiate(GameSectionPrefab, Content.transform).GetComponent<OverviewGameSection>();
            section.SetScrollParent(GetComponent<ScrollRect>());
            section.SetCategory(category);

            // SectionHeight is a static shared by all sections and stays 0 until some section's
            // SetHeight records a value; until then the prefab height is kept.
            if(OverviewGameSection.SectionHeight > 0)
                section.SetHeight(OverviewGameSection.SectionHeight);
            
			var inventory = Singleton<Toolbox>.Shared.User.Inventory;
			// Each locked subcategory gets its own section directly after its parent, without the
			// shared height. Unlocked subcategories add nothing.
			foreach(var subcategory in category.SubCategories)
			{
				if(!inventory.HasCategoryUnlocked(subcategory.Name))
				{
					var subsection = Instantiate(GameSectionPrefab, Content.transform).GetComponent<OverviewGameSection>();
					subsection.SetScrollParent(GetComponent<ScrollRect>());
					subsection.SetCategory(subcategory);
				}
			}
		}

        public OverviewGameSection GetGameSectionByCategoryName(string category)
        {
			// Searches the whole scene by tag rather than Content's children, so sections outside
			// Content are found too. The first section whose category name matches is returned,
			// and null when none matches.
			var sections = GameObject.FindGameObjectsWithTag("GameSection");
            foreach(var gs in sections)
            {
                var section = gs.GetComponent<OverviewGameSection>();
                if(section == null)
                    continue;
                if(section.Category == null)
                    continue;
                if(section.Category.Name == category)
                    return section;
            }

            return null;
        }

        public float GetSectionCenter(OverviewGameSection section)
        {
            var transform = section.GetComponent<RectTransform>();
            // Returns the scroll offset that puts the section's middle at the viewport's middle,
            // clamped to the scrollable range. Example: a section at y -1200 with height 400, a
            // viewport of 800 and content of 3000 gives 1200 + 200 - 400 = 1000, which is inside
            // 0..2200, so 1000 is returned.
            return Mathf.Clamp(-transform.anchoredPosition.y + transform.rect.height / 2 - Viewport.rect.height / 2, 
                0, 
                Content.rect.height - Viewport.rect.height);
        }

		GameObject FindGameBoxInSection(OverviewGameSection section, PuzzleProperties puzzle)
		{
            var gameboxes = section.gameObject.FindChildrenByTag("GameBox");
            for(var i = 0; i < gameboxes.Length; i++)
            {
                var gb = gameboxes[i].GetComponent<OverviewGameBox>().Properties;
                // Compared as object references, so any overloaded == is bypassed and only the
                // very same instance matches.
                if((object)puzzle == (object)gb)
                    return gameboxes[i];
            }

			return null;
		}

        public void CenterOnNextGame()
        {
			// Requires NextGameProperties to be set, since its Category is read without a null
			// check.
			var props = Singleton<Toolbox>.Shared.GameManager.NextGameProperties;
            if(props.Category.IsUnlocked())
            {
                var gamebox = CenterOnGameBoxWithProperties(Singleton<Toolbox>.Shared.GameManager.NextGameProperties);
                // The click goes through the box's FSM 0.75 s after centering, counted in unscaled
                // time.
                if(gamebox != null)
                    this.DelayedCall(0.75f, gamebox.SendClick, ignoreTimeScale: true);
            }
            else
                CenterOnCategoryPromo(props.Category);

			// Clear props
			Singleton<Toolbox>.Shared.GameManager.CancelLoadGame();
        }

		public void CenterOnCategoryPromo(PuzzleCategoryBase category)
		{
            // Nothing happens for a category that is already unlocked.
            if(!category.IsUnlocked())
            {                    
                // No point looping sub categories, they'll just be duplicates of the main category
                for(var i = 0; i < Content.childCount; i++)
                {
					var section = Content.GetChild(i).GetComponent<OverviewGameSection>();
                    if(section == null)
                        continue;

                    // Matching is by reference, and every matching section is jumped to. The last
                    // match in Content therefore decides both the final position and which section
                    // the next tutorial message points at.
                    if(section.Category == category)
                    {
                        CenterTo(GetSectionCenter(section), false);
						PromoForTutorialInfo = section;
                    }
                }
            }
		}

        public OverviewGameBox CenterOnGameBoxWithProperties(PuzzleProperties props)
        {
            if(props != null)
            {
				for(var i = 0; i < Content.childCount; i++)
				{
					var section = Content.GetChild(i).GetComponent<OverviewGameSection>();
					if(section != null)
					{
						var gamebox = FindGameBoxInSection(section, props);
						if(gamebox != null)
						{
							CenterTo(GetSectionCenter(section), false);

							// The horizontal target is the box's x minus half a cell and one gap.
							// Example: x 500, CellSize 200 and spacing 20 give 500 - 100 - 20 =
							// 380.
							var spacing = section.Scroller.Grid.GetComponent<GridLayoutGroup>().spacing.x;
							var posX = gamebox.GetComponent<RectTransform>().anchoredPosition.x;
							section.Scroller.CenterTo(posX - OverviewGrid.CellSize / 2 - spacing);
							// Only the first section holding the box is used. Null is returned
							// when props is null or no section holds the box.
							return gamebox.GetComponent<OverviewGameBox>();
						}
					}
				}
            }
            return null;
        }

        public void CenterTo(float position, bool animated = true, Action OnComplete = null)
        {
			// Animated moves take 1 s with an InOutExpo ease; otherwise the tween has zero
			// duration. The optional OnComplete runs from the tween's completion callback.
			Content.DOAnchorPosY(position, animated ? 1.0f : 0, false).SetEase(Ease.InOutExpo).OnComplete(()=>
			{
				if(OnComplete != null)
					OnComplete();
			});
        }

		public void Rebuild()
		{
			// Everything is rebuilt from PuzzleConfig: old children are cleared and the scroll is
			// reset to the top.
			Content.transform.Clear();
			Content.anchoredPosition = Vector2.zero;

			var data = Singleton<Toolbox>.Shared.PuzzleConfig;
			var layout = GetComponentInParent<ScreenLayout>();

			// When the header is laid over the list, a spacer as tall as the header goes first.
			if(layout.HeaderOnTop)
			{
				var inset = Instantiate(InsetPrefab, Content.transform).GetComponent<RectTransform>();
				var size = inset.sizeDelta;
				size.y = layout.GetTotalHeaderHeight();
				inset.sizeDelta = size;
			}
			for(int i = 0; i < data.Categories.Count; i++)
			{
                // The promo is inserted before the category at SubscriptionOfferPosition, and a
                // position outside 0..Count-1 adds no promo. Example: position 2 gives category 0,
                // category 1, promo, category 2.
                if (i == data.SubscriptionOfferPosition)
                {
                    AddSubscriptionPromo();
                }
				var category = data.Categories[i];
                AddSection(category);
			}
			// The same kind of spacer goes at the end when the footer is laid over the list.
			if(layout.FooterOnTop)
			{
				var inset = Instantiate(InsetPrefab, Content.transform).GetComponent<RectTransform>();
				var size = inset.sizeDelta;
				size.y = layout.GetTotalFooterHeight();
				inset.sizeDelta = size;
			}
		}

        public void UnlockSubCategory(PuzzleCategoryBase category)
        {
            // The first section passed on belongs to the parent category and the second to the
            // subcategory itself.
            var subsection = GetGameSectionByCategoryName(category.ParentCategory.Name);
			var section = GetGameSectionByCategoryName(category.Name);
            UnlockHandler.Unlock(subsection, section);
        }

		public void ShowTutorialMessage()
		{
			this.DelayedCall(0.6f, ()=> 
			{
                // Evaluated when the delay ends, not when ShowTutorialMessage is called.
                bool hasNotifications = Util.GetNotifications().Length > 0;
				// Only the first matching branch shows a tip on each call. Every branch except the
				// promo tip saves a pref flag, so that tip appears only once.
				if(!EzPrefs.Load(false, "TutorialCreationArt"))
				{
					// The creation-art tip points at the first craft box of the section whose
					// category is named "cat3".
					var pixart = GetGameSectionByCategoryName("cat3");
					InfoText.ShowBelow(Extensions.Localized("tutorial_creation_art"), pixart.Scroller.GetFirstCraftBox().gameObject);
					EzPrefs.Save(true, "TutorialCreationArt");
				}
				else if(PromoForTutorialInfo != null)
				{
					// Only reached after a CenterOnCategoryPromo. The tip is skipped when the
					// banner has no GameSectionBanner or no promo.
					var banner = PromoForTutorialInfo.Banner.GetComponent<GameSectionBanner>();
					if(banner != null && banner.Promo != null)
					{
						InfoText.ShowAbove(Extensions.Localized("tutorial_need_pack_for_world"), banner.Promo.TutorialInfoPoint);
					}
				}
				else if(!hasNotifications && 
				        EzPrefs.Load(false, "TutorialFirstWorldAdd") && 
				        !EzPrefs.Load(false, "TutorialScrollWorlds") && 
				        !EzPrefs.Load(false, "TutorialViewCreationScreen"))
				{
					InfoText.ShowAbove(Extensions.Localized("tutorial_go_to_creation", Extensions.Localized("button_creation")), TutorialCreationButton);
					EzPrefs.Save(true, "TutorialViewCreationScreen");
				}
                else if(!hasNotifications && 
                        !EzPrefs.Load(false, "TutorialGemBalance") && 
                        Singleton<Toolbox>.Shared.User.Gems >= AppConfig.Shared.GetInt("start_gems") + 15)
                {
                    InfoText.ShowBelow(Extensions.Localized("tutorial_gem_balance"), GameObject.Find("WalletGems").transform.Find("Background").gameObject);
                    EzPrefs.Save(true, "TutorialGemBalance");
                }

				// Cleared after every delayed call, whichever tip was or was not shown, so a promo
				// is only pointed at right after it was centered.
				PromoForTutorialInfo = null;

            }, ignoreTimeScale: true);
		}
	}
}
