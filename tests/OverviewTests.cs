/*
 * These tests drive the overview screen through a TestHost with scripted commands ("click",
 * "drag", "frames", "wait", "key"). They check the order of sections and rows, how drags scroll
 * them, the URL, video and premium unlock paths, which categories are open, and the band in which
 * a box counts as visible. Each test boots a fresh host through Start, and most first run
 * AnswerQuestion before touching the list. The helpers look sections, rows and boxes up in the
 * live scene, so they see the list as it is at the moment of the call.
 */
using System.Linq;
using CalleRio;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class OverviewTests
    {
        /// <summary>
        /// frames defaults to 120 boot frames; Start(0) lets a test set a switch such as
        /// Advertisement.TestOnlyLoadsFail before the first frames run and then advance them
        /// itself.
        /// </summary>
        static TestHost Start(int frames = 120)
        {
            var app = new TestHost();
            // Set before Boot, so the booted app already uses this host's data folder.
            Engine.DataDir = app.DataDir;
            app.ToOverview().Boot(frames);
            return app;
        }

        static void AnswerQuestion(TestHost app) => app.Run("click Button1", "frames 30");

        /// <summary>
        /// Searches top-level puzzles and one level of subcategory puzzles; First throws when no
        /// puzzle has that GameId.
        /// </summary>
        static PuzzleProperties Puzzle(string id) => Toolbox.Shared.PuzzleConfig.Categories
            .SelectMany(c => c.Puzzles.Concat(c.SubCategories.SelectMany(s => s.Puzzles))).First(p => p.GameId == id);

        /// <summary>
        /// Passing true also returns sections on inactive objects, so SectionNames lists hidden
        /// sections as well.
        /// </summary>
        static OverviewGameSection[] Sections() => Toolbox.Shared.Overview.Content.GetComponentsInChildren<OverviewGameSection>(true);

        /// <summary>
        /// A section without a Category is written as "promo", which is why the expected lists
        /// carry that word between categories.
        /// </summary>
        static string SectionNames() => string.Join(" ", Sections().Select(s => s.Category?.Name ?? "promo"));

        /// <summary>
        /// Boxes are found by object name, which these tests treat as the puzzle's GameId, e.g.
        /// "cat3_008".
        /// </summary>
        static OverviewGameBox Box(string id) => GameObject.Find(id).GetComponent<OverviewGameBox>();

        /// <summary>
        /// Takes the first section whose category has that name and returns its scroller's Grid; it
        /// throws if no such section exists.
        /// </summary>
        static RectTransform Row(string category) => Sections().First(s => s.Category?.Name == category).Scroller.Grid;

        [Fact]
        public void RebuildShowsASectionPerCategoryAndDragsScrollTheListAndTheRows()
        {
            using (var app = Start())
            {
                AnswerQuestion(app);
                // Subcategories follow their parent (cat3, cat3_1, cat3_2), and the promo section
                // sits between cat3_2 and cat4.
                Assert.Equal("cat1 cat2 cat3 cat3_1 cat3_2 promo cat4 cat4_1 cat4_2 cat5 cat6 cat6_1 cat7 cat7_1 cat8 cat8_1 "
                    + "cat9 cat9_1 cat10 cat10_1 cat11 cat11_1 cat12", SectionNames());
                Assert.Equal(new[] { "cat1_001", "cat1_002", "cat1_003" }, Row("cat1").Cast<Transform>().Select(t => t.name));
                Assert.Equal(8, Row("cat3").childCount);
                Assert.Contains(app.Screen(), l => l.Contains("Banner/Title \"This week\""));

                // A vertical drag that starts on a row moves the list, not the row.
                app.Run("drag 432 983 432 1583", "frames 10");
                // The 600-pixel vertical drag must move the list content by more than 500 while
                // row cat2 stays at x 0.
                Assert.True(Toolbox.Shared.Overview.Content.anchoredPosition.y > 500f);
                Assert.Equal(0f, Row("cat2").anchoredPosition.x);

                var cat3 = Row("cat3");
                // A 950-pixel leftward drag on the cat3 row scrolls that row past -500, so a box
                // further along becomes visible and cat3_018 does not.
                app.Run("drag 1000 1033 50 1033", "frames 10");
                Assert.True(cat3.anchoredPosition.x < -500f);
                Assert.False(Box("cat3_018").IsVisible);
                Assert.True(Box("cat3_008").IsVisible);

                // Safe area insets: the header grows by the top inset alone.
                var layout = Object.FindObjectOfType<ScreenLayout>();
                float header = layout.GetTotalHeaderHeight();
                layout.SafeAreaTopPixels = 96f;
                layout.SafeAreaBottomPixels = 48f;
                layout.Calculate();
                // The 96-pixel top inset is added to the header exactly (to 2 decimals), and the
                // 48-pixel bottom inset leaves it unchanged.
                Assert.Equal(header + 96f, layout.GetTotalHeaderHeight(), 2);
            }
        }

        [Fact]
        public void UrlAndVideoUnlocksOpenTheirPuzzlesAndAPremiumOneShowsTheLockedPopup()
        {
            using (var app = Start())
            {
                AnswerQuestion(app);
                // A URL puzzle unlocks on one click: the follow URL is logged and its URL icon is
                // hidden.
                app.Run("click cat2_001", "wait 1");
                Assert.True(app.Has("[url] " + Example.Config.FollowUrl));
                Assert.True(Box("cat2_001").IsUnlocked);
                Assert.False(Box("cat2_001").IconUrl.activeInHierarchy);

                // The first video was preloaded; the second click comes before the next one loaded.
                app.Run("click cat2_002", "frames 25");
                Assert.Equal("1/2", Box("cat2_002").IconVideoLabel.text);
                Assert.False(Box("cat2_002").IsUnlocked);
                // The second click comes before the next video has loaded, so AdLoadingPopup shows
                // until the load finishes.
                app.Run("click cat2_002", "frames 3");
                Assert.NotNull(GameObject.Find("AdLoadingPopup"));
                app.Run("wait 1");
                Assert.Null(GameObject.Find("AdLoadingPopup"));
                Assert.Equal(2, app.Lines.Count(l => l == "[ad] shown rewardedVideo"));
                Assert.True(Box("cat2_002").IsUnlocked);
                Assert.False(Box("cat2_002").IconVideo.activeInHierarchy);

                app.Run("click cat2_003", "wait 1");
                // A premium puzzle shows the locked popup and opens no game; escape then closes
                // the popup.
                Assert.Contains(app.Screen(), l => l.Contains("UnlockPuzzlePopup/Canvas/Content/Title \"Locked picture\""));
                Assert.Null(Toolbox.Shared.GameManager.CurrentGameProperties);
                app.Run("key escape", "wait 1");

                // Once both videos are seen, clicking opens the game; after closing it, the
                // URL-unlocked cat2_001 opens too.
                app.Run("click cat2_002", "wait 2");
                Assert.Equal("cat2_002", Toolbox.Shared.GameManager.CurrentGameProperties.GameId);
                Assert.NotNull(GameObject.Find("Game(Clone)"));
                app.Run("click CloseButton", "wait 2", "click cat2_001", "wait 2");
                Assert.Equal("cat2_001", Toolbox.Shared.GameManager.CurrentGameProperties.GameId);
            }
        }

        [Fact]
        public void RewardedVideoThatCannotLoadShowsTheAlertAndAskingAgainWorks()
        {
            using (var app = Start(0))
            {
                // Set before any frames run, so the preload also fails.
                Advertisement.TestOnlyLoadsFail = true;
                app.Run("frames 120");
                AnswerQuestion(app);
                app.Run("click cat2_002", "frames 3");
                Assert.NotNull(GameObject.Find("AdLoadingPopup"));
                app.Run("wait 1");
                Assert.Null(GameObject.Find("AdLoadingPopup"));
                // With loads failing, the loading popup gives way to an alert; Button1 dismisses
                // it, no ad is logged and the count stays "0/2".
                Assert.Contains(app.Screen(), l => l.Contains("\"No video right now\""));
                app.Run("click Button1", "wait 1");
                Assert.False(app.Has("[ad] shown"));
                Assert.Equal("0/2", Box("cat2_002").IconVideoLabel.text);

                // Once loads work again, one click shows a video and moves the count to "1/2".
                Advertisement.TestOnlyLoadsFail = false;
                app.Run("click cat2_002", "wait 1");
                Assert.True(app.Has("[ad] shown rewardedVideo"));
                Assert.Equal("1/2", Box("cat2_002").IconVideoLabel.text);
            }
        }

        [Fact]
        public void APuzzleIsUnlockedByItsCategoryAndEnoughUnlocksOrASubscription()
        {
            using (var app = Start())
            {
                // cat1 puzzles are open from the start; cat2_002 needs two Unlock calls, counted
                // across calls.
                Assert.True(ProgressData.IsGameUnlocked(Puzzle("cat1_001")));
                var video = Puzzle("cat2_002");
                Assert.False(ProgressData.IsGameUnlocked(video));
                ProgressData.Unlock(video, 1);
                Assert.False(ProgressData.IsGameUnlocked(video));
                ProgressData.Unlock(video, 1);
                Assert.True(ProgressData.IsGameUnlocked(video));

                var pack = Puzzle("cat3_1_001");
                Assert.False(ProgressData.IsGameUnlocked(pack));
                // A subscription opens cat2_003 and cat9_1_001 but not cat3_1_001, which opens
                // only once its category is added to the inventory.
                Toolbox.Shared.User.Subscribe();
                Assert.True(ProgressData.IsGameUnlocked(Puzzle("cat2_003")));
                Assert.True(ProgressData.IsGameUnlocked(Puzzle("cat9_1_001")));
                Assert.False(ProgressData.IsGameUnlocked(pack));
                Toolbox.Shared.User.Inventory.AddUnlockedCategory("cat3_1");
                Assert.True(ProgressData.IsGameUnlocked(pack));
            }
        }

        [Fact]
        public void TopCategoriesAreOpenSubCategoriesNeedAPurchaseOrASubscription()
        {
            using (var app = Start())
            {
                var inventory = Toolbox.Shared.User.Inventory;
                // Top categories are open, subcategories are not, and an unknown id such as
                // "nocat" gives false.
                Assert.True(inventory.HasCategoryUnlocked("cat5"));
                Assert.False(inventory.HasCategoryUnlocked("cat4_1"));
                Assert.False(inventory.HasCategoryUnlocked("cat9_1"));
                Assert.False(inventory.HasCategoryUnlocked("nocat"));
                inventory.AddUnlockedCategory("cat4_1");

                // The category added before Restart is still unlocked afterwards, and its section
                // no longer shows in the list.
                app.Restart(120);
                inventory = Toolbox.Shared.User.Inventory;
                Assert.True(inventory.HasCategoryUnlocked("cat4_1"));
                Assert.False(inventory.HasCategoryUnlocked("cat4_2"));
                Assert.DoesNotContain("cat4_1", SectionNames().Split(' '));

                // After subscribing, 10 frames let the list rebuild: compared with the first
                // test's list, promo, cat4_1, cat9_1, cat10_1 and cat11_1 are gone, while cat4_2
                // stays locked and listed.
                Toolbox.Shared.User.Subscribe();
                app.Run("frames 10");
                Assert.True(inventory.HasCategoryUnlocked("cat9_1"));
                Assert.False(inventory.HasCategoryUnlocked("cat4_2"));
                Assert.Equal("cat1 cat2 cat3 cat3_1 cat3_2 cat4 cat4_2 cat5 cat6 cat6_1 cat7 cat7_1 cat8 cat8_1 cat9 cat10 cat11 cat12", SectionNames());
            }
        }

        [Fact]
        public void ABoxShowsItsPreviewWithinAFifthOfTheWidthLeftOfTheScreenAnd20PercentRightOfIt()
        {
            using (var app = Start())
            {
                var row = Row("cat1");
                var box = Box("cat1_001");
                var preview = box.PreviewBox.GetComponent<RawImage>();
                Assert.NotNull(preview.texture);

                // Moves the row so that the given corner of the box lands at screen x;
                // GetWorldCorners gives 0 for bottom-left and 2 for top-right, and the shift is
                // divided by the canvas scaleFactor because anchoredPosition is in canvas units.
                void Put(OverviewGameBox b, int corner, float x)
                {
                    var c = new Vector3[4];
                    ((RectTransform)b.transform).GetWorldCorners(c);
                    var now = UI.Shared.UICamera.WorldToScreenPoint(c[corner]).x;
                    row.anchoredPosition += new Vector2((x - now) / UI.Shared.Canvas.scaleFactor, 0f);
                    app.Run("frames 3");
                }

                // On the 1080-pixel-wide screen these tests use, a fifth is 216: a right edge at
                // -210 is visible and one at -222 is not, and hiding the box drops its preview
                // texture.
                Put(box, 2, -210f);
                Assert.True(box.IsVisible);
                Put(box, 2, -222f);
                Assert.False(box.IsVisible);
                Assert.Null(preview.texture);
                // 20 percent right of the screen is 1296: a left edge at 1302 is hidden, while one
                // at 1290 is visible and the preview texture is loaded again.
                Put(box, 0, 1302f);
                Assert.False(box.IsVisible);
                Put(box, 0, 1290f);
                Assert.True(box.IsVisible);
                Assert.NotNull(preview.texture);
            }
        }
    }
}
