/*
 * Places a header, content and footer inside a canvas by setting their anchors from the screen's
 * safe area. Calculate converts the safe area, trimmed by the inspector margins, into 0–1 screen
 * fractions and reserves HeaderHeight and FooterHeight, given in reference-resolution units, above
 * and below it. Header and footer stretch into the unsafe edges, while their HeaderContent and
 * FooterContent children stay inside the safe area. Start runs Calculate once, and
 * GetTotalHeaderHeight and GetTotalFooterHeight return the totals from the last call.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CalleRio
{
    public class ScreenLayout : MonoBehaviour
    {
        /// <summary>
        /// Keeps the safe area's x and size but forces y to 0, so the bottom inset is added to the
        /// top one. For example, a 2000-pixel-tall screen with a safe area at y 50 and height 1850
        /// gives a rect from 0 to 1850.
        /// </summary>
        public static Rect GlobalSafeArea
        {
            get
            {
                Rect safeArea = Screen.safeArea;
                return new Rect(safeArea.xMin, 0f, safeArea.width, safeArea.height);
            }
        }

        /// <summary>
        /// Pixels above GlobalSafeArea; in the example, 2000 - 1850 = 150.
        /// </summary>
        public static float NotchScreenHeight =>
            Screen.height - (GlobalSafeArea.height + GlobalSafeArea.y);

        /// <summary>
        /// The same height in DefaultReferenceResolution units, ignoring any CanvasScaler: 150 /
        /// 2000 * 1000 = 75.
        /// </summary>
        public static float NotchCanvasHeight =>
            NotchScreenHeight / Screen.height * DefaultReferenceResolution.y;
        
        public static readonly Vector2 DefaultReferenceResolution = new Vector2(562f, 1000f); // 9:16 with shortest side with of 562
        private CanvasScaler theScaler;
        private float theTotalHeaderHeight;
        private float theTotalFooterHeight;

        [SerializeField]
        public RectTransform Header;
        [SerializeField]
        public RectTransform Content;
        [SerializeField]
        public RectTransform Footer;
        [SerializeField]
        public float HeaderHeight;
        [SerializeField]
        public float FooterHeight;
        [SerializeField]
        public float SafeAreaTopPixels;
        [SerializeField]
        public float SafeAreaBottomPixels;
        [SerializeField]
        public bool HeaderOnTop;
        [SerializeField]
        public bool FooterOnTop;
        [SerializeField]
        public RectTransform[] BannerOffsetTargets;

        /// <summary>
        /// Shifts the safe area up by SafeAreaBottomPixels and then shrinks its height by both, so
        /// the top edge moves down by SafeAreaTopPixels in total.
        /// </summary>
        private Rect SafeArea
        {
            get
            {
                Rect safeArea = GlobalSafeArea;
                safeArea.y += SafeAreaBottomPixels;
                safeArea.height -= (SafeAreaTopPixels + SafeAreaBottomPixels);
                return safeArea;
            }
        }

        private void Start()
        {
            Calculate();
            DoBannerOffsets();
        }

        private void InitVariables()
        {
            theScaler = GetComponentInParent<CanvasScaler>();
        }

        public float GetTotalHeaderHeight()
        {
            return theTotalHeaderHeight;
        }

        public float GetTotalFooterHeight()
        {
            return theTotalFooterHeight;
        }

        /// <summary>
        /// Example: a 1000-pixel screen whose trimmed safe area spans 0 to 900 gives safeAreaTop
        /// 0.1. HeaderHeight 100 with reference height 1000 then lowers yMaxBoundHeader from 0.9 to
        /// 0.8, so the header spans 0.8 to 1 and HeaderContent fills its lower 1 - 0.1 / 0.2 = 0.5,
        /// giving a total header height of 200.
        /// </summary>
        public void Calculate()
        {
            InitVariables();
            Rect safeArea = SafeArea; // bottom, left, top, and right of areas without notch
            Vector2 safeAreaPos = safeArea.position;
            Vector2 safeAreaMax = safeArea.position + safeArea.size;
            Vector2 safeAreaSize = safeArea.size;
            // normalize
            safeAreaSize.x /= Screen.width;
            safeAreaSize.y /= Screen.height;
            safeAreaPos.x /= Screen.width;
            safeAreaPos.y /= Screen.height;
            safeAreaMax.x /= Screen.width;
            safeAreaMax.y /= Screen.height;
            float safeAreaTop = 1f - safeAreaMax.y;
            float safeAreaBottom = safeAreaPos.y;
            float yMaxBoundHeader = 1f - safeAreaTop;
            float yMinBoundFooter = safeAreaBottom;
            // The bool cast uses Unity's object test. Without a CanvasScaler among the parents,
            // the 562 by 1000 default applies.
            Vector2 referenceResolution = (bool)theScaler ? theScaler.referenceResolution : DefaultReferenceResolution;

            if(Header)
            {
                // Requires a child named HeaderContent, because Find returns null when it is
                // missing; Footer likewise needs FooterContent.
                RectTransform headerContent = Header.Find("HeaderContent").GetComponent<RectTransform>();
                yMaxBoundHeader -= HeaderHeight / referenceResolution.y; // occupied area by header
                Header.anchorMin = new Vector2(0f, yMaxBoundHeader);
                Header.anchorMax = Vector2.one;
                headerContent.anchorMin = Vector2.zero;
                headerContent.anchorMax = new Vector2(1, 1f - safeAreaTop / (1f - yMaxBoundHeader));
            }
            // Also set without a Header, in which case it is just the top inset in reference
            // units.
            theTotalHeaderHeight = (1f - yMaxBoundHeader) * referenceResolution.y;
            
            if(Footer)
            {
                RectTransform footerContent = Footer.Find("FooterContent").GetComponent<RectTransform>();
                yMinBoundFooter += FooterHeight / referenceResolution.y; // occupied area by footer
                Footer.anchorMin = Vector2.zero;
                Footer.anchorMax = new Vector2(1f, yMinBoundFooter);
                // Example: safeAreaBottom 0.05 and FooterHeight 100 at reference height 1000 give
                // yMinBoundFooter 0.15, so FooterContent starts at 0.05 / 0.15, about 0.33 of the
                // footer, above the unsafe strip.
                footerContent.anchorMin = new Vector2(0f, safeAreaBottom / yMinBoundFooter);
                footerContent.anchorMax = Vector2.one;
            }
            theTotalFooterHeight = yMinBoundFooter * referenceResolution.y;

            if(Content)
            {
                // With FooterOnTop or HeaderOnTop set, content extends under that bar to the
                // screen edge.
                Content.anchorMin = new Vector2(0, FooterOnTop ? 0f : yMinBoundFooter);
                Content.anchorMax = new Vector2(1f, HeaderOnTop ? 1f : yMaxBoundHeader);
            }
        }

        void DoBannerOffsets()
        {
        }
    }
}
