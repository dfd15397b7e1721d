/*
 * Builds the overview screen in code and returns an OverviewScreen that holds its root, its
 * Overview component and its three footer buttons. Build makes a full-screen root whose
 * ScreenLayout places a header and a footer around a vertical ScrollRect list. The list's content
 * grows to fit its children, and the Overview and OverviewUnlockHandler components on the list get
 * the inset, section and section-dummy prefabs from Content. The footer buttons are connected to
 * the UI FSM by a separate WireFooter call, which can only be made once that FSM exists.
 * BuildSection, BuildGameBox, BuildInset and BuildSectionDummy each create an object with no
 * parent, and sections and boxes carry their own small FSM graphs.
 */
using CalleRio;
using HutongGames.PlayMaker;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The overview screen (header with the gem wallet, the scrolling list of sections, footer with
    /// the creation, shop and settings buttons) and the prefabs it instantiates: section, game box,
    /// inset, section dummy, and the unlock overlay.
    /// </summary>
    public sealed class OverviewScreen
    {
        /// <summary>
        /// The object whose active state decides whether the overview is showing.
        /// </summary>
        public GameObject Root;
        public Overview Overview;
        /// <summary>
        /// Kept so that WireFooter can connect the buttons after Build has returned; CreationButton
        /// is also handed to the Overview as its TutorialCreationButton.
        /// </summary>
        public Button CreationButton, ShopButton, SettingsButton;

        /// <summary>
        /// SectionHeight is used by both BuildSection and BuildSectionDummy, so a dummy and a real
        /// section are equally tall in the list.
        /// </summary>
        public const float HeaderHeight = 160f, FooterHeight = 160f, SectionHeight = 520f;

        public static OverviewScreen Build(RectTransform canvas, Content content)
        {
            var screen = new OverviewScreen();
            var root = Ui.Stretch(canvas, "OverviewScreen");
            root.Image(Colors.Background, false);
            SettingsContent.Theme(root.GetComponent<Image>(), Colors.Background, Colors.NightBackground);
            screen.Root = root.gameObject;
            var layout = root.gameObject.AddComponent<ScreenLayout>();
            layout.HeaderHeight = HeaderHeight;
            layout.FooterHeight = FooterHeight;
            layout.HeaderOnTop = true;

            // The list runs under the header; its first inset keeps the first section clear.
            var list = Ui.Stretch(root, "Overview");
            // Horizontal scrolling is off, so the list only moves up and down.
            var scroll = list.gameObject.AddComponent<ScrollRect>();
            scroll.horizontal = false;
            var viewport = Ui.Stretch(list, "Viewport");
            // An Image with zero alpha is invisible but still a raycast target, so drags that
            // start on empty parts of the viewport still reach the ScrollRect.
            viewport.Image(new Color(1f, 1f, 1f, 0f));
            var listContent = Ui.Rect(viewport, "Content", 0f, 1f, 1f, 1f, 0f, 0f, 0f, 0f, 0.5f, 1f);
            var stack = listContent.gameObject.AddComponent<VerticalLayoutGroup>();
            // The layout group sets each section's width, so every section spans the full content
            // width.
            stack.childControlWidth = true;
            // The content's height follows the preferred height of the stacked sections; without
            // this fitter the content would keep a fixed height and the ScrollRect would have
            // nothing to scroll.
            listContent.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            scroll.content = listContent;
            scroll.viewport = viewport;
            layout.Content = list;

            // Overview sits on the list object itself and is given the viewport and content, plus
            // the header further down.
            var overview = list.gameObject.AddComponent<Overview>();
            overview.InsetPrefab = content.Inset;
            overview.GameSectionPrefab = content.Section;
            overview.Viewport = viewport;
            overview.Content = listContent;
            // The unlock handler gets the section-dummy prefab, and the Overview keeps a reference
            // to the handler.
            var unlockHandler = list.gameObject.AddComponent<OverviewUnlockHandler>();
            unlockHandler.GameSectionDummyPrefab = content.SectionDummy;
            overview.UnlockHandler = unlockHandler;
            screen.Overview = overview;

            var header = Ui.Rect(root, "Header", 0f, 1f, 1f, 1f, 0f, 0f, 0f, 0f, 0.5f, 1f);
            layout.Header = header;
            // The same header rect goes both to ScreenLayout and to the Overview.
            overview.Header = header;
            var headerContent = Ui.Stretch(header, "HeaderContent");
            headerContent.Image(Colors.Panel, false);
            Ui.Rect(headerContent, "Title", 0f, 0f, 0.6f, 1f, 30f, 0f, 0f, 0f).Text("app_name", Colors.Text, 48f);
            var wallet = Ui.Rect(headerContent, "WalletGems", 1f, 0.5f, 1f, 0.5f, -40f, 0f, 260f, 100f, 1f, 0.5f);
            Ui.Stretch(wallet, "Background").Image(Colors.Button);
            var gems = Ui.Label(wallet, "Label", "0", Colors.ButtonText, 44f);
            // The wallet's FSM rewrites the gem label; the "0" set just above is only its text
            // until that happens.
            wallet.gameObject.Fsm("Wallet", WalletGraph(gems));

            var footer = Ui.Rect(root, "Footer", 0f, 0f, 1f, 0f, 0f, 0f, 0f, 0f, 0.5f, 0f);
            layout.Footer = footer;
            var footerContent = Ui.Stretch(footer, "FooterContent");
            footerContent.Image(Colors.Panel);
            SettingsContent.Theme(footerContent.GetComponent<Image>(), Colors.Panel, SettingsContent.NightPanel);
            screen.CreationButton = Ui.Button(footerContent, "CreationButton", "button_creation", 0.5f, 0.5f, 0.5f, 0.5f, -340f, 0f, 300f, 110f);
            screen.ShopButton = Ui.Button(footerContent, "ShopButton", "popup_shop_title", 0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 300f, 110f);
            screen.SettingsButton = Ui.Button(footerContent, "SettingsButton", "button_settings", 0.5f, 0.5f, 0.5f, 0.5f, 340f, 0f, 300f, 110f);
            // The creation button doubles as the Overview's tutorial target.
            overview.TutorialCreationButton = screen.CreationButton.gameObject;
            return screen;
        }

        /// <summary>
        /// Call this only after the UI FSM exists; each button sends its event to that FSM, and the
        /// events match the transitions that the UI graph's Overview state accepts.
        /// </summary>
        public static void WireFooter(OverviewScreen screen, PlayMakerFSM ui)
        {
            screen.CreationButton.SendsEvent(ui, "OpenCreation");
            screen.ShopButton.SendsEvent(ui, "OpenShop");
            screen.SettingsButton.SendsEvent(ui, "OpenSettings");
        }

        static FsmTemplate WalletGraph(TextMeshProUGUI label)
        {
            var graph = Ui.Graph("Wallet");
            // Show has no outgoing transitions; the global GemsUpdate transition enters it again
            // from any state, so each broadcast re-reads User.Gems and rewrites the label.
            graph.State("Show", f => label.text = Toolbox.Shared.User.Gems.ToString());
            graph.Global("GemsUpdate", "Show");
            return graph;
        }

        /// <summary>The overlay that takes a section while its pack unlocks.</summary>
        public static UnlockOverlay BuildUnlockOverlay(RectTransform canvas)
        {
            // The overlay is stretched over the whole canvas and has a fully transparent
            // background.
            var rt = Ui.Stretch(canvas, "UnlockOverlay");
            var overlay = rt.gameObject.AddComponent<UnlockOverlay>();
            overlay.Background = Ui.Stretch(rt, "Background").Image(new Color(1f, 1f, 1f, 0f));
            overlay.Label = Ui.Rect(rt, "Label", 0f, 0.8f, 1f, 0.8f, 0f, 0f, 0f, 120f).Text("line_pack_unlocked", Colors.Text, 56f);
            // The Animator gets a controller with the single state UnlockPackFeedbackShow.
            var controller = Ui.Controller("UnlockOverlay");
            controller.State("UnlockPackFeedbackShow", 2.9f);
            rt.gameObject.Animator(controller);
            // The overlay is built inactive, so it stays hidden until something activates it.
            rt.gameObject.SetActive(false);
            return overlay;
        }

        public static GameObject BuildInset()
        {
            // Nothing is added to the inset here beyond what the rect call creates.
            var rt = Ui.Rect(null, "Inset", 0f, 1f, 1f, 1f, 0f, 0f, 0f, 100f, 0.5f, 1f);
            return rt.gameObject;
        }

        public static GameObject BuildSectionDummy()
        {
            return Ui.Rect(null, "GameSectionDummy", 0f, 1f, 1f, 1f, 0f, 0f, 0f, SectionHeight, 0.5f, 1f).gameObject;
        }

        /// <summary>A section: a banner with title, icon and promo, and a row of game boxes that
        /// scrolls sideways and hands mostly vertical drags to the list.</summary>
        public static GameObject BuildSection(GameObject box)
        {
            var rt = Ui.Rect(null, "GameSection", 0f, 1f, 1f, 1f, 0f, 0f, 0f, SectionHeight, 0.5f, 1f);
            // The tag must exist in the project's tag list; Unity throws when a GameObject is
            // given an undefined tag.
            rt.gameObject.tag = "GameSection";
            var section = rt.gameObject.AddComponent<OverviewGameSection>();
            // The curve falls from 1 at time 0 to 0 at time 1, easing at both ends, so it passes
            // 0.5 halfway through.
            section.CloseAnimationCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
            var content = Ui.Stretch(rt, "Content");
            section.Content = content.gameObject;

            var bannerRect = Ui.Rect(content, "Banner", 0f, 1f, 1f, 1f, 0f, 0f, 0f, 120f, 0.5f, 1f);
            var banner = bannerRect.gameObject.AddComponent<GameSectionBanner>();
            section.Banner = bannerRect;
            section.Icon = Ui.Rect(bannerRect, "Icon", 0f, 0.5f, 0f, 0.5f, 40f, 0f, 80f, 80f, 0f, 0.5f).Image(Color.white, false);
            banner.TitleLabel = Ui.Rect(bannerRect, "Title", 0f, 0f, 1f, 1f, 140f, 0f, -140f, 0f, 0f, 0.5f).Text("", Colors.Text, 40f).gameObject;
            SettingsContent.Theme(banner.TitleLabel.GetComponent<TMP_Text>(), Colors.Text, Colors.NightText);

            var scrollerRect = Ui.Rect(content, "Scroller", 0f, 0f, 1f, 1f, 0f, -60f, 0f, -120f);
            // This is transparent like the list viewport, so drags on gaps between boxes still
            // reach the row's ScrollRectExt.
            scrollerRect.Image(new Color(1f, 1f, 1f, 0f));
            var scroll = scrollerRect.gameObject.AddComponent<ScrollRectExt>();
            // Vertical scrolling is off, so this row only scrolls sideways.
            scroll.vertical = false;
            var viewport = Ui.Stretch(scrollerRect, "Viewport");
            var grid = Ui.Rect(viewport, "Grid", 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 0f, 1f);
            var layout = grid.gameObject.AddComponent<GridLayoutGroup>();
            // One fixed row of 300 by 300 cells makes the preferred width 40 + 40 padding + 300
            // per box + 20 between boxes; for three boxes that is 80 + 900 + 40 = 1020, and the
            // fitter below sets the grid to that width so the row can scroll.
            layout.cellSize = new Vector2(300f, 300f);
            layout.spacing = new Vector2(20f, 20f);
            layout.padding = new RectOffset(40, 40, 20, 20);
            layout.constraint = GridLayoutGroup.Constraint.FixedRowCount;
            layout.constraintCount = 1;
            grid.gameObject.AddComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            grid.gameObject.AddComponent<OverviewGrid>();
            scroll.content = grid;
            scroll.viewport = viewport;
            var scroller = scrollerRect.gameObject.AddComponent<GameSectionScroller>();
            // The scroller is given the box object passed to BuildSection and the grid inside the
            // row's viewport.
            scroller.GameBoxPrefab = box;
            scroller.Grid = grid;
            section.Scroller = scroller;
            // The promo lies over the row, so it takes the touches.
            banner.PromoContainer = Ui.Rect(content, "PromoContainer", 0f, 0f, 1f, 1f, 0f, -60f, 0f, -120f);

            section.UnlockEffect = Ui.Obj("UnlockEffect", rt).Particles(1.5f);
            var graph = Ui.Graph("GameSection");
            // Unlocked has no outgoing transitions, so the effect plays on the first Unlocked
            // event and the FSM then stays in that state.
            graph.State("Idle").On("Unlocked", "Unlocked");
            graph.State("Unlocked", f => f.GetComponent<OverviewGameSection>().UnlockEffect.Play());
            section.Fsm = rt.gameObject.Fsm("GameSection", graph);
            return rt.gameObject;
        }

        /// <summary>A game box: the preview, the craft icon, and the unlock icons sharing one
        /// container. Its FSM opens an unlocked puzzle, or follows the puzzle's unlock type.</summary>
        public static GameObject BuildGameBox()
        {
            var rt = Ui.Rect(null, "GameBox", 0f, 1f, 0f, 1f, 0f, 0f, 300f, 300f);
            rt.gameObject.tag = "GameBox";
            var box = rt.gameObject.AddComponent<OverviewGameBox>();
            // The button's target graphic is a transparent image on the root, so the whole box
            // area takes clicks.
            var button = rt.gameObject.AddComponent<Button>();
            button.targetGraphic = rt.Image(new Color(1f, 1f, 1f, 0f));
            var content = Ui.Stretch(rt, "Content");
            box.Content = content.gameObject;
            content.Image(Colors.Panel);
            var preview = Ui.Rect(content, "Preview", 0f, 0f, 1f, 1f, 0f, 0f, -20f, -20f);
            var image = preview.gameObject.AddComponent<RawImage>();
            // The preview does not take raycasts, so clicks on it fall through to the box's
            // button; it also starts disabled.
            image.raycastTarget = false;
            image.enabled = false;
            box.PreviewBox = preview;

            var craft = Ui.Rect(content, "CraftIcons", 1f, 1f, 1f, 1f, -10f, -10f, 60f, 60f, 1f, 1f);
            box.IconCraft = Ui.Stretch(craft, "IconCraft").Image(Colors.Button, false).gameObject;
            var icons = Ui.Rect(content, "Icons", 0f, 0f, 1f, 0f, 0f, 10f, -20f, 80f, 0.5f, 0f);
            icons.Image(Colors.Dim, false);
            box.IconUrl = Ui.Label(icons, "IconUrl", "button_follow", Colors.ButtonText, 30f).gameObject;
            box.IconPremium = Ui.Label(icons, "IconPremium", "line_premium", Colors.ButtonText, 30f).gameObject;
            box.IconVideo = Ui.Stretch(icons, "IconVideo").gameObject;
            box.IconVideoLabel = Ui.Label(box.IconVideo.transform, "Count", "0/0", Colors.ButtonText, 30f);
            // All three unlock icons start hidden; OverviewGameBox decides which one to show.
            box.IconUrl.SetActive(false);
            box.IconPremium.SetActive(false);
            box.IconVideo.SetActive(false);

            box.FSM = rt.gameObject.Fsm("GameBox", BoxGraph());
            // A click on the button becomes a Click event in the box's FSM.
            button.SendsEvent(box.FSM, "Click");
            return rt.gameObject;
        }

        static FsmTemplate BoxGraph()
        {
            var graph = Ui.Graph("GameBox");
            // Update and Idle loop back to Idle, so those events are accepted without the box
            // leaving its resting state.
            graph.State("Idle").On("Click", "Click").On("Update", "Idle").On("Idle", "Idle");
            graph.State("Click", f =>
            {
                var box = f.GetComponent<OverviewGameBox>();
                // An unlocked box opens at once and returns to Idle; a locked one is routed by
                // UnlockType, with Url and Video getting their own states and every other type
                // going to Locked.
                if (box.IsUnlocked)
                {
                    box.Open();
                    f.SendEvent("Done");
                    return;
                }
                switch (box.Properties.UnlockType)
                {
                    case PuzzleUnlockType.Url: f.SendEvent("Url"); break;
                    case PuzzleUnlockType.Video: f.SendEvent("Video"); break;
                    default: f.SendEvent("Locked"); break;
                }
            }).On("Done", "Idle").On("Url", "Url").On("Video", "Video").On("Locked", "Locked");
            // Url waits for OK and Video waits for Continue; Click is handled only in Idle, so a
            // box that is waiting ignores further taps.
            graph.State("Url", f => f.GetComponent<OverviewGameBox>().SubscribeToUnlock()).On("OK", "Idle");
            graph.State("Video", f => f.GetComponent<OverviewGameBox>().RewardedVideoUnlock()).On("Continue", "Idle");
            graph.State("Locked", f =>
            {
                // Locked shows the unlock-puzzle prompt and goes straight back to Idle.
                f.GetComponent<OverviewGameBox>().ShowUnlockPuzzle();
                f.SendEvent("Done");
            }).On("Done", "Idle");
            return graph;
        }
    }
}
