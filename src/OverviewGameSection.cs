/*
 * Represents one row of the vertical overview list: a puzzle category, or a promo row when the
 * category is null. Overview calls CheckVisibility every frame. A row whose bottom or top edge is
 * near the screen shows its Content and passes the check on to its horizontal Scroller, while
 * other rows hide their boxes and Content. SectionHeight is a single static height shared by every
 * row.
 */
using DG.Tweening;
using DoozyUI;
using UnityEngine;
using UnityEngine.UI;

namespace CalleRio
{
    public class OverviewGameSection : MonoBehaviour
    {
		static readonly Vector3[] Corners = new Vector3[4];
		static readonly Vector3[] TempPoints = new Vector3[2];
		/// <summary>
		/// The band runs from a fifth of the screen height below the bottom to 20% above the top,
		/// fixed when the class is initialised. For example, a height of 1920 gives -384 to 2304.
		/// </summary>
		static readonly float MinVisibleY = -(Screen.height / 5);
		static readonly float MaxVisibleY = (Screen.height * 1.2f);
		public static float SectionHeight = 0;

        public PuzzleCategoryBase Category { get; private set; }
        public bool IsUnlocked { get { return Category != null && !Category.Premium && (!Category.Subscription || Singleton<Toolbox>.Shared.User.hasSubscription); } }

        public AnimationCurve CloseAnimationCurve;

        public GameSectionScroller Scroller;
        public Transform Banner;
        public PlayMakerFSM Fsm;
		public GameObject Content;
		public Image Icon;
		public ParticleSystem UnlockEffect;

        void Awake()
        {
            Hide();
        }

        public void CheckVisibility()
        {
            GetComponent<RectTransform>().GetWorldCorners(Corners);
            TempPoints[0] = Singleton<UI>.Shared.UICamera.WorldToScreenPoint(Corners[0]);
            // Corners 0 and 1 are bottom-left and top-left, and either edge inside the band makes
            // the row visible.
            TempPoints[1] = Singleton<UI>.Shared.UICamera.WorldToScreenPoint(Corners[1]);

            // We check only the Y coordinate because this is a vertical scroller
            if((TempPoints[0].y >= MinVisibleY && TempPoints[0].y <= MaxVisibleY) ||
                (TempPoints[1].y >= MinVisibleY && TempPoints[1].y <= MaxVisibleY))
            {
                Show();
                
                // This only works here, when we're sure this section is visible.
                Scroller.CheckVisibility();
            }
            else
            {
                Hide();
            }
        }

        void Show()
        {
            if(!Content.activeInHierarchy)
            {
                Content.SetActive(true);
            }
        }

        void Hide()
        {
            if(Content.activeInHierarchy)
            {
                // The scroller hides its boxes before Content goes inactive, and only while the
                // scroller itself is active.
                if(Scroller.gameObject.activeInHierarchy)
                    Scroller.HideGameBoxes();
                Content.SetActive(false);
            }
        }

        public Sprite GetCategoryIcon() 
        {
            return Category?.Icon;
        }

        public void SetHeight(float height)
        {
            // Also writes the shared static, so every section Overview adds afterwards gets this
            // height.
            SectionHeight = height;

            var rt = GetComponent<RectTransform>();
            var sz = rt.sizeDelta;
            sz.y = height;
            rt.sizeDelta = sz;
        }

		public void SetScrollParent(ScrollRect parent)
		{
            // Lets the nested scroller hand vertical drags up to the overview's ScrollRect.
            Scroller.GetComponent<ScrollRectExt>().scrollParent = parent;
		}

        public void SetCategory(PuzzleCategoryBase category)
        {
            this.Category = category;
        }

        public void MergeCategory(PuzzleCategoryBase fromCategory)
        {
            // Ignored for a promo row with no category.
            if(Category != null)
                Scroller.MergeCategory(fromCategory);
        }

		public void Unlock()
		{
			Fsm.SendEvent("Unlocked");
		}
    }
}
