/*
 * Covers the world screens: placing pictures from the drawer onto an island, paying for a
 * completed world, locking worlds in order, and how island and path navigation handle taps and
 * touches. Start boots a host in the ToOverview state. When asked, it then saves every puzzle of
 * config world 0 as complete, so that world's pictures can be placed. Open walks the UI to a
 * world's enter button. Some tests call navigation and drawer methods directly with built touches.
 * The checks read the inventory, the gem count, live objects and the "[sound]" lines in the
 * report.
 */
using System;
using System.Linq;
using CalleRio;
using Example;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

namespace Tests
{
    public class WorldTests
    {
        static Inventory Inventory => Toolbox.Shared.User.Inventory;
        static WorldData World(int id) => Toolbox.Shared.PuzzleConfig.Worlds[id];
        static int Count<T>() where T : Object => Object.FindObjectsOfType<T>().Length;
        static Vector2 Center(Component c) => ScreenPrinter.ScreenCenter((RectTransform)c.transform);

        /// <summary>
        /// The puzzles are saved after Boot but before any world is opened, which is early enough
        /// for Open to find them complete.
        /// </summary>
        static TestHost Start(bool completeWorld1 = false)
        {
            var app = new TestHost().ToOverview().Boot();
            if (completeWorld1) foreach (var p in World(0).Puzzles) TestHost.SaveCompleted(p);
            return app;
        }

        /// <summary>
        /// Buttons are named from 1, so Open(app, 1) enters config world World(0).
        /// </summary>
        static void Open(TestHost app, int world) =>
            app.Run("click CreationButton", "wait 1", "click World" + world + "/EnterButton", "wait 3");

        /// <summary>
        /// Picking by screen x makes each loop pass take the drawer's current first picture,
        /// whatever order FindObjectsOfType returns.
        /// </summary>
        static WorldPlacement Leftmost() => Object.FindObjectsOfType<WorldPlacement>().OrderBy(p => Center(p).x).First();

        [Fact]
        public void PlacingEveryPicturePaysOnceAndTheWorldReopensCompleted()
        {
            using (var app = Start(true))
            {
                Open(app, 1);
                Assert.Equal(3, Count<Beam>());
                for (int i = 0; i < 3; i++)
                {
                    var placement = Leftmost();
                    var id = placement.Properties.GameId;
                    // Each picture is dragged up out of the drawer to screen point (540, 1100),
                    // well above where the drawer test drops.
                    app.Host.Drag(Center(placement), new Vector2(540f, 1100f), 20);
                    app.Run("wait 1");
                    Assert.True(Inventory.HasWorldPlacement(id));
                }
                app.Run("wait 5");
                // One select sound per placed picture, and exactly one completion sound below.
                Assert.Equal(3, app.Lines.Count(l => l == "[sound] island_art_select"));
                Assert.Equal(0, Count<Beam>() + Count<WorldPlacement>());
                Assert.Equal(3, Count<IslandPlacement>());
                Assert.True(Inventory.HasWorldCompleted(0));
                // ToOverview saves the user with 0 gems, so 25 is the single reward for completing
                // world 0.
                Assert.Equal(25, Toolbox.Shared.User.Gems);
                Assert.Single(app.Lines, l => l == "[sound] island_completed");
                Assert.NotNull(Object.FindObjectOfType<CloseupFrame>());

                app.Run("click World(Clone)/WorldCanvas/TopBar/BackButton", "wait 1");
                Assert.Null(GameObject.Find("Island_1"));
                app.Restart();
                Open(app, 1);
                Assert.Equal(0, Count<WorldPlacement>());
                Assert.Equal(3, Count<IslandPlacement>());
                Assert.NotNull(GameObject.Find("ShareButtons"));
                // After the restart the gems stay at 25 and no completion sound plays, so
                // reopening a completed world pays nothing more.
                Assert.Equal(25, Toolbox.Shared.User.Gems);
                Assert.False(app.Has("island_completed"));
            }
        }

        [Fact]
        public void APictureDroppedInsideTheDrawerGoesBack()
        {
            using (var app = Start(true))
            {
                Open(app, 1);
                var placement = Leftmost();
                var rect = (RectTransform)placement.transform;
                var start = rect.anchoredPosition;
                // A lift only 120 pixels up stays inside the drawer, so the picture must spring
                // back to its exact anchored position.
                app.Host.Drag(Center(placement), Center(placement) + new Vector2(0f, 120f), 20);
                app.Run("wait 1");
                Assert.Equal(start, rect.anchoredPosition);
                Assert.False(Inventory.HasWorldPlacement(placement.Properties.GameId));
                Assert.False(app.Has("island_art_select"));
                Assert.False(placement.DrawerDelegate.IsDrawerLocked);
                Assert.Equal(3, Count<WorldPlacement>());
                Assert.Equal(0, Count<IslandPlacement>());
            }
        }

        [Fact]
        public void PathNavigationCountsInteractionLocksAndClampsGestures()
        {
            using (var app = Start())
            {
                Open(app, 1);
                var island = Object.FindObjectOfType<IslandNavigation>();
                var path = island.GetPathByIndex(0);
                Assert.False(path.IsInteractable);
                // The path gets the island's camera before it is focused.
                path.Cam = island.Cam;
                path.Focus(0f);
                Assert.True(path.IsInteractable);
                path.EnableInteraction();
                path.DisableInteraction();
                // An Enable with no Disable outstanding gives no credit, so the single Disable
                // after it still blocks interaction.
                Assert.False(path.IsInteractable);
                path.EnableInteraction();
                path.UnFocus();
                path.UnFocus();
                path.Focus(0f);
                // Two UnFocus calls in a row do not stack, so one Focus makes the path
                // interactable again.
                Assert.True(path.IsInteractable);

                // T builds a moved touch at height 900 from an x position and a delta.
                Touch T(float x, float dx, float dy) => new Touch { position = new Vector2(x, 900f), deltaPosition = new Vector2(dx, dy), phase = TouchPhase.Moved };
                // An oversized one-finger delta clamps both values, to 1 for a negative delta and
                // to 0 for a positive one.
                path.OnTouch(1, new[] { T(540f, -5000f, -5000f) });
                Assert.Equal((1f, 1f), (path.PathPosition, path.Elevation));
                path.OnTouch(1, new[] { T(540f, 5000f, 5000f) });
                Assert.Equal((0f, 0f), (path.PathPosition, path.Elevation));
                // Fingers at 0 and 1080 spreading 535 each way give 0.99, and touches at one point
                // with no motion leave it there.
                path.OnTouch(2, new[] { T(0f, -535f, 0f), T(1080f, 535f, 0f) });
                Assert.Equal(0.99f, path.Zoom);
                path.OnTouch(2, new[] { T(540f, 0f, 0f), T(540f, 0f, 0f) });
                Assert.Equal(0.99f, path.Zoom);
                // Here the fingers cross toward each other, and two such steps bring zoom down to
                // its floor of 0.
                path.OnTouch(2, new[] { T(535f, 535f, 0f), T(545f, -535f, 0f) });
                path.OnTouch(2, new[] { T(535f, 535f, 0f), T(545f, -535f, 0f) });
                Assert.Equal(0f, path.Zoom);
                path.UnFocus();
                // Once unfocused, one-finger drags no longer move the path.
                path.OnTouch(1, new[] { T(540f, -5000f, 0f) });
                Assert.Equal(0f, path.PathPosition);
            }
        }

        [Fact]
        public void IslandTapFocusesTheNearestHitOrGoesBackToTheIsland()
        {
            using (var app = Start())
            {
                // Every world-0 picture is in the inventory as placed before the world opens.
                foreach (var p in World(0).Puzzles) Inventory.AddWorldPlacement(p.GameId);
                Open(app, 1);
                var island = Object.FindObjectOfType<IslandNavigation>();
                // A tap low on the screen that hits no path focuses the island path instead.
                island.OnTap(new Vector2(540f, 1900f));
                Assert.True(island.IslandPath.IsInFocusAnimation);

                // Three spots on one ray: the nearest is neither first nor last in the island's list.
                var far = island.GetPathByIndex(0);
                var near = island.GetPathByIndex(1);
                var mid = island.GetPathByIndex(2);
                var point = (Vector2)island.Cam.WorldToScreenPoint(near.Center.position);
                var ray = island.Cam.ScreenPointToRay(point);
                // Mid and far sit 5 and 10 units behind near along the tap ray, so a tap on that
                // point must pick the closest hit.
                mid.Center.position = near.Center.position + ray.direction * 5f;
                far.Center.position = near.Center.position + ray.direction * 10f;
                island.OnTap(point);
                Assert.True(near.IsInFocusAnimation);
                Assert.False(mid.IsInFocusAnimation || far.IsInFocusAnimation || island.IslandPath.IsInFocusAnimation);

                // A second tap on the focused path keeps its PathPosition, so refocusing does not
                // reset it.
                near.PathPosition = 0.9f;
                island.OnTap(point);
                Assert.Equal(0.9f, near.PathPosition);

                ((ArtDrawer)island.ArtDrawerDelegate).LockDrawer(true);
                // While the drawer is locked, island taps start no focus.
                island.OnTap(new Vector2(540f, 1900f));
                Assert.False(island.IslandPath.IsInFocusAnimation);
            }
        }

        [Fact]
        public void DrawerLaysPlacementsSideBySideAndLocksWhileTheyMove()
        {
            using (var app = Start())
            {
                Open(app, 1);
                var drawer = Object.FindObjectOfType<ArtDrawer>();
                var items = Enumerable.Range(0, drawer.List.childCount).Select(i => (RectTransform)drawer.List.GetChild(i)).ToList();
                // For example, with three items 200 wide: x runs 440, 640, 840, ending at 1040,
                // and the list width is 1040 + 540 - 100 = 1480, which centres both the first and
                // the last item.
                void AssertLaidOut()
                {
                    float x = 540f - items[0].rect.width / 2f;
                    foreach (var item in items)
                    {
                        Assert.Equal(x, item.anchoredPosition.x, 2);
                        x += item.rect.width;
                    }
                    Assert.Equal(x + 540f - items[2].rect.width / 2f, drawer.List.sizeDelta.x, 2);
                }
                AssertLaidOut();

                // The middle item is pushed to x 0. An animated reposition locks the drawer until
                // it finishes within half a second, and a second call with nothing out of place
                // takes no lock.
                items[1].anchoredPosition = new Vector2(0f, items[1].anchoredPosition.y);
                drawer.RepositionPlacements(true);
                Assert.True(drawer.IsDrawerLocked);
                app.Run("wait 0.5");
                Assert.False(drawer.IsDrawerLocked);
                AssertLaidOut();
                drawer.RepositionPlacements(true);
                Assert.False(drawer.IsDrawerLocked);

                // Centring moves the list from where the focus on the first picture left it.
                drawer.FocusOnCenter();
                app.Run("frames 1");
                Assert.Equal(540f, ScreenPrinter.ScreenCenter(drawer.List).x, 1);
            }
        }

        [Fact]
        public void AWorldOpensOnlyOnceTheOneBeforeIsCompleted()
        {
            using (var app = Start())
            {
                // World 2 stays shut while world 0 is incomplete: no World object appears and the
                // enter button is drawn in the grey shown.
                Open(app, 2);
                Assert.Null(Object.FindObjectOfType<World>());
                Assert.Contains(app.Screen(), l => l.Contains("World2/EnterButton/Background #B6B7AFFF"));
                Assert.False(World(0).IsLocked);

                // Marking world 0 complete and restarting is enough to open world 2.
                Inventory.AddCompletedWorld(0);
                app.Restart();
                Open(app, 2);
                Assert.NotNull(Object.FindObjectOfType<World>());
                Assert.NotNull(GameObject.Find("Island_2"));
            }
        }

        [Fact]
        public void ALockedPictureLeadsToItsPackPromoOnTheOverview()
        {
            using (var app = Start())
            {
                Inventory.AddCompletedWorld(0);
                app.Restart();
                Open(app, 2);
                app.Run("tap 540 1000", "wait 1");
                var locked = Object.FindObjectsOfType<WorldPlacement>().Single(p => p.LockIcon.activeSelf);
                // Button1 on the locked picture's dialog returns to the overview with no next game
                // queued and the pack's promo showing.
                app.Host.Tap(Center(locked));
                app.Run("frames 10", "click Button1", "wait 2");
                Assert.Null(Object.FindObjectOfType<World>());
                Assert.Null(Toolbox.Shared.GameManager.NextGameProperties);
                Assert.Contains(app.Screen(), l => l.Contains("InfoBox(Clone)/Label \"Unlock this pack to complete your island.\""));
            }
        }
    }
}
