/*
 * These tests play puzzles end to end from the overview: placing pieces, saved progress, gem
 * rewards, reset, interstitial ads, snap distances, progress milestones, camera gestures, touch
 * routing and hints. Each test boots through Overview and opens a game either by clicking its box
 * or through Open, which calls GameManager.OpenGame directly. The statically imported TestHost
 * helpers (First, Pieces, Drag, Feed, Place, Data, CurrentGame) then act on the open game. Many
 * assertions read the host's log lines, tagged such as "[sound]", "[ad]" and "[analytics]", rather
 * than the scene.
 */
using System.Linq;
using CalleRio;
using Example;
using UnityEngine;
using Xunit;
using static Tests.TestHost;

namespace Tests;

public class PlayTests
{
    internal static TestHost Overview() => new TestHost().ToOverview().Boot();

    /// <summary>
    /// Searches only top-level category puzzles, unlike OverviewTests.Puzzle, so a subcategory id
    /// such as "cat3_1_001" throws.
    /// </summary>
    internal static PuzzleProperties Props(string id) =>
        Toolbox.Shared.PuzzleConfig.Categories.SelectMany(c => c.Puzzles).First(p => p.GameId == id);

    static void Open(TestHost app, string id)
    {
        Toolbox.Shared.GameManager.OpenGame(Props(id));
        // Two seconds of frames let the opened game load before the test acts on it.
        app.Run("wait 2");
    }

    /// <summary>Drops the pieces one by one through Triangle.Drop; returns the milestones shown.</summary>
    static string DropAll(TestHost app)
    {
        // Each pass drops First() and runs one frame, then appends the last character of every
        // feedback_progress_ sound logged in that frame; "13" means milestones 1 and 3, in that
        // order.
        var shown = "";
        while (!Data.IsCompleted)
        {
            int start = app.Lines.Count;
            First().Drop();
            app.Host.Frames(1);
            shown += string.Concat(app.Lines.Skip(start).Where(l => l.StartsWith("[sound] feedback_progress_")).Select(l => l.Last()));
        }
        return shown;
    }

    /// <summary>
    /// An outline label shows Index + 1, so piece 0 is labelled "1"; once the piece is placed, its
    /// label is no longer on screen.
    /// </summary>
    static bool Shown(TestHost app, Triangle piece) =>
        app.Screen().Any(l => l.Contains("Outline/Label") && l.Contains($"\"{piece.Index + 1}\""));

    [Fact]
    public void APieceDraggedOntoItsNumberIsPlacedAndKept()
    {
        using var app = Overview();
        app.Run("click cat1_002", "wait 2");
        var piece = First();
        int count = Pieces.Length;
        Assert.True(Shown(app, piece));
        // A zero offset drags the piece onto its own place; afterwards the label is gone, the
        // place sound is logged and the piece count is unchanged.
        Assert.True(Drag(app, piece, Vector2.zero));
        Assert.False(Shown(app, piece));
        Assert.True(app.Has("[sound] poly_place_"));
        Assert.Equal(count, Pieces.Length);

        // After a restart and reopening, the placed piece is still placed, and that one piece of
        // cat1_002 reads as 2 percent.
        app.Restart();
        app.Run("click CloseButton", "frames 30", "click cat1_002", "wait 2");
        Assert.False(Shown(app, piece));
        Assert.Equal(2, Data.PercentageCompleted);
    }

    [Fact]
    public void CompletingAPuzzlePaysItsGemsOnce()
    {
        using var app = Overview();
        app.Run("click cat1_003", "wait 2");
        // At most 20 drags are made, so cat1_003 must complete within that many pieces.
        for (int i = 0; i < 20 && !Data.IsCompleted; i++) Drag(app, First(), Vector2.zero);
        app.Run("frames 30", "click CloseButton", "frames 30");
        Assert.True(app.Has("[analytics] lvl_completed_cat1_003"));
        Assert.Contains(app.Screen(), l => l.Contains("WalletGems/Label \"5\""));

        // Reopening the finished puzzle shows the Result reset button, and the 5 gems and the
        // single lvl_completed line are not added again.
        app.Run("click cat1_003", "wait 2");
        Assert.Contains(app.Screen(), l => l.Contains("button Game(Clone)/Viewport/GameCanvas/Result/Buttons/ResetButton"));
        Assert.Equal(5, Toolbox.Shared.User.Gems);
        Assert.Single(app.Lines, l => l.Contains("lvl_completed"));
    }

    [Fact]
    public void ResetAsksThenStartsAFinishedPuzzleOver()
    {
        using var app = Overview();
        var props = Props("cat1_003");
        TestHost.SaveCompleted(props);
        // Button1 on the first reset prompt keeps the completion; Button2 on the second resets it,
        // replaces the game object and brings the first label back.
        app.Run("click cat1_003", "wait 2", "click ResetButton", "frames 30", "click Button1", "frames 30");
        Assert.True(ProgressData.IsGameCompleted(props));

        var old = CurrentGame;
        app.Run("click ResetButton", "frames 30", "click Button2", "wait 3");
        Assert.True(app.Has("[analytics] lvl_reset_cat1_003"));
        Assert.Equal(0, ProgressData.GetCompletedTriangleCount(props));
        Assert.NotSame(old, CurrentGame);
        Assert.Equal(0, Data.PercentageCompleted);
        Assert.True(Shown(app, First()));
    }

    [Fact]
    public void ClosingAGameRefreshesItsBoxAndShowsAnAdAfterTwelveDrops()
    {
        using var app = Overview();
        var preview = GameObject.Find("cat1_002").GetComponent<OverviewGameBox>().PreviewBox.GetComponent<UnityEngine.UI.RawImage>();
        var before = preview.texture;
        app.Run("click cat1_002", "wait 2");
        // Twelve placed pieces make closing show an interstitial; the box's preview texture is
        // replaced, and all 12 are saved.
        for (int i = 0; i < 12; i++) Drag(app, First(), Vector2.zero);
        app.Run("click CloseButton", "frames 10");
        Assert.True(app.Has("[ad] shown interstitial"));
        Assert.Null(CurrentGame);
        Assert.NotSame(before, preview.texture);
        Assert.Equal(12, ProgressData.GetCompletedTriangleCount(Props("cat1_002")));
    }

    [Fact]
    public void NoInterstitialBeforeTwelveDropsOrAfterACompletion()
    {
        using var app = Overview();
        Open(app, "cat1_002");
        // Eleven drops, then a full completion of cat1_003: neither close may show an
        // interstitial.
        for (int i = 0; i < 11; i++) { First().Drop(); app.Host.Frames(1); }
        app.Run("click CloseButton", "frames 10");
        Open(app, "cat1_003");
        DropAll(app);
        app.Run("wait 3", "click CloseButton", "frames 10");
        Assert.False(app.Has("[ad] shown interstitial"));
    }

    [Fact]
    public void EachSnapStyleSnapsWithinItsOwnDistance()
    {
        // SnapStyle is static and shared by every test, so it is restored in finally even when an
        // assertion fails.
        var style = PlaySettings.SnapStyle;
        try
        {
            using var app = Overview();
            float size = 0, hold = 0, release = 0;
            // size is the larger screen extent of the first piece's target; hold = max(10, size/8)
            // and release = max(20, size/5), so size 120 gives hold 15 and release 24.
            void Start(PlaySettings.TriangleSnapStyle s)
            {
                if (CurrentGame != null) app.Run("click CloseButton", "frames 10");
                PlaySettings.SnapStyle = s;
                Open(app, "cat1_002");
                var b = First().TargetMesh.bounds;
                var extent = CurrentGame.Camera.WorldToScreenPoint(b.max) - CurrentGame.Camera.WorldToScreenPoint(b.min);
                size = Mathf.Max(extent.x, extent.y);
                hold = Mathf.Max(10f, size / 8f);
                release = Mathf.Max(20f, size / 5f);
            }

            Start(PlaySettings.TriangleSnapStyle.DragImproved);
            // DragImproved: an offset 4 pixels inside hold snaps; midway between hold and release
            // (19.5 in the example) Drag gives false yet the piece ends dropped; 6 pixels beyond
            // release it is not dropped.
            Assert.True(Drag(app, First(), new Vector2(0f, 4f - hold)));
            var piece = First();
            Assert.False(Drag(app, piece, new Vector2(0f, -(hold + release) / 2f)));
            Assert.True(piece.IsDropped);
            piece = First();
            Drag(app, piece, new Vector2(0f, -release - 6f));
            Assert.False(piece.IsDropped);

            Start(PlaySettings.TriangleSnapStyle.Drag);
            Assert.True(Drag(app, First(), new Vector2(0f, 4f - hold)));
            piece = First();
            // With Drag, the same midway offset leaves the piece undropped.
            Drag(app, piece, new Vector2(0f, -(hold + release) / 2f));
            Assert.False(piece.IsDropped);

            Start(PlaySettings.TriangleSnapStyle.Drop);
            piece = First();
            // With Drop, an offset of a quarter of size drops on release and one of twice size
            // does not.
            Assert.False(Drag(app, piece, new Vector2(0f, -size / 4f)));
            Assert.True(piece.IsDropped);
            piece = First();
            Drag(app, piece, new Vector2(0f, -size * 2f));
            Assert.False(piece.IsDropped);
        }
        finally { PlaySettings.SnapStyle = style; }
    }

    [Fact]
    public void EachProgressMilestoneShowsOnceWhenThePuzzleIsBigEnough()
    {
        using var app = Overview();
        Open(app, "cat1_002");
        // The larger cat1_002 shows all five milestones, while the smaller cat3_002 and cat1_003
        // show only some.
        Assert.Equal("12345", DropAll(app));
        Assert.True(app.Has("[analytics] lvl_started_cat1_002"));
        app.Run("wait 3", "click CloseButton", "frames 10");
        Open(app, "cat3_002");
        Assert.Equal("13", DropAll(app));
        app.Run("wait 3", "click CloseButton", "frames 10");
        Open(app, "cat1_003");
        Assert.Equal("3", DropAll(app));
    }

    [Fact]
    public void GemRewardFollowsThePieceCountAndDoublesForSubscribers()
    {
        using var app = Overview();
        var outline = Toolbox.Shared.GameManager.GamePrefab.transform.Find("Viewport/Outline").gameObject;
        // Pieces run in pairs (pieces / 2 passes the expected count to Config.Model): 50 gives 5
        // gems and 52 gives 7, so the step lies between them.
        foreach (var (pieces, gems) in new[] { (50, 5), (52, 7), (102, 10), (152, 13), (202, 15), (252, 20) })
        {
            var holder = new GameObject();
            var data = Object.Instantiate(outline, holder.transform).GetComponent<PuzzleData>();
            Assert.True(data.Load(new PuzzleProperties { GameId = "g" + pieces, Model = Config.Model("g", 1, pieces / 2, 0) }));
            Assert.Equal(gems, data.GemRewardAmount);
            // Each loaded outline is destroyed with its holder, so it leaves nothing in the scene.
            Object.DestroyImmediate(holder);
        }

        Toolbox.Shared.User.Subscribe();
        Open(app, "cat1_003");
        DropAll(app);
        // cat1_003 pays 5 gems without a subscription, as CompletingAPuzzlePaysItsGemsOnce shows,
        // and 10 with one.
        Assert.Equal(10, Toolbox.Shared.User.Gems);
    }

    [Fact]
    public void ProgressKeepsTheUnlockCountAndResetDeletesIt()
    {
        using var app = Overview();
        var props = Props("cat2_001");
        var mesh = MeshData.Load(props).Mesh;
        Assert.False(ProgressData.IsGameUnlocked(props));
        ProgressData.Unlock(props, 1);
        var progress = new ProgressData(props.GameId, mesh);
        // Add gives true for a new triangle and false for a duplicate.
        Assert.True(progress.Add(3));
        Assert.False(progress.Add(3));
        progress.Save();

        var loaded = new ProgressData(props.GameId, mesh);
        Assert.Equal(new[] { 3 }, loaded.CompletedTriangles);
        Assert.DoesNotContain(3, loaded.RemainingTriangles);
        // Triangle 3's first vertex is mesh.triangles[9] (3 × 3), which shows at alpha 1, while
        // triangle 0's vertex stays at alpha 0.
        Assert.Equal(1f, loaded.ProgressMesh.colors[mesh.triangles[9]].a);
        Assert.Equal(0f, loaded.ProgressMesh.colors[mesh.triangles[0]].a);
        Assert.True(ProgressData.IsGameUnlocked(props));
        Assert.False(ProgressData.IsGameCompleted(props));

        // Reset removes the saved triangles and also the unlock count.
        loaded.Reset();
        Assert.Equal(0, ProgressData.GetUnlockedCount(props));
        Assert.Empty(new ProgressData(props.GameId, mesh).CompletedTriangles);
    }

    [Fact]
    public void TheCameraStretchesPastItsBoundsSettlesInsideAndZoomsOnTap()
    {
        using var app = Overview();
        app.Run("click cat1_002", "wait 2");
        var camera = CurrentGame.Camera;
        float high = CurrentGame.Viewport.TargetFOV, low = CurrentGame.Viewport.ZoomFactor * high;
        // A 400-pixel drag pushes the camera past its bound; after two seconds it settles at the
        // edge, and a longer drag settles at the same edge.
        app.Run("drag 300 1000 700 1000");
        float stretched = camera.transform.localPosition.x;
        app.Run("wait 2");
        float edge = camera.transform.localPosition.x;
        app.Run("drag 200 1000 900 1000", "wait 2");
        Assert.Equal(edge, camera.transform.localPosition.x, 3);
        var finger = camera.ScreenToWorldPoint(new Vector3(700f, 1000f, 10f)) - camera.ScreenToWorldPoint(new Vector3(300f, 1000f, 10f));
        // The stretch must pass the edge by at least 0.05 world units but by no more than half the
        // finger's world travel.
        Assert.InRange(stretched, edge - finger.x / 2f, edge - 0.05f);

        app.Run("pinch 540 1000 600 300");
        // Pinching overshoots the field of view by 1 to 10 degrees outside [low, high], then eases
        // back to the limit.
        Assert.InRange(camera.fieldOfView, high + 1f, high + 10f);
        app.Run("wait 2");
        Assert.Equal(high, camera.fieldOfView, 3);
        app.Run("pinch 540 1000 100 1000");
        Assert.InRange(camera.fieldOfView, low - 10f, low - 1f);
        app.Run("wait 2");
        Assert.Equal(low, camera.fieldOfView, 3);
        app.Run("tap 540 1000", "wait 2");
        // A tap at full zoom goes a quarter of the way back (high 60, ZoomFactor 0.5 give low 30
        // and then 37.5); a second tap returns to high.
        Assert.Equal(low + (high - low) / 4f, camera.fieldOfView, 3);
        app.Run("tap 540 1000", "wait 2");
        Assert.Equal(high, camera.fieldOfView, 3);
    }

    /// <summary>
    /// Claims every touch while Claims is set and logs the touch count per OnTouch, "T" per tap and
    /// "E" per end, so a single tap logs "11TE".
    /// </summary>
    class Probe : IInteractable
    {
        public bool Claims = true;
        public string Log = "";
        public bool IsTouching(Vector2 p) => Claims;
        public void OnTouch(int count, Touch[] touches) => Log += count;
        public void OnTap(Vector2 p) => Log += "T";
        public void OnTouchEnd() => Log += "E";
    }

    [Fact]
    public void TouchesGoToTheFirstClaimantByPriorityAndQuickStillTouchesTap()
    {
        using var app = Overview();
        Probe first = new Probe(), second = new Probe();
        InputManager.Instance.RegisterInteractable(second, 50);
        // The interactable registered with -50 gets the touch ahead of the one with 50, which logs
        // nothing.
        InputManager.Instance.RegisterInteractable(first, -50);
        app.Run("tap 1000 1200");
        Assert.Equal("11TE", first.Log);
        Assert.Equal("", second.Log);

        // A 15-pixel two-step drag still taps, while 30 pixels, a 20-step hold or a pinch do not;
        // every gesture ends with "E".
        foreach (var (command, tap) in new[] { ("drag 1000 1200 1015 1200 2", true), ("drag 1000 1200 1030 1200 2", false), ("drag 1000 1200 1000 1200 20", false), ("pinch 900 1200 100 200 2", false) })
        {
            first.Log = "";
            app.Run(command);
            Assert.Equal(tap, first.Log.Contains("T"));
            Assert.EndsWith("E", first.Log);
        }

        first.Claims = false;
        app.Run("tap 1000 1200");
        Assert.Equal("11TE", second.Log);

        // A touch down when the app pauses ends there, and its finger can touch again.
        Feed(app, new Vector2(1000f, 1200f), Vector2.zero, TouchPhase.Began);
        app.Run("pause", "resume", "tap 1000 1200");
        Assert.Equal("11TE11TE11TE", second.Log);
    }

    [Fact]
    public void APieceHeldFourSecondsShowsItsHintOnce()
    {
        using var app = Overview();
        app.Run("click cat1_001", "wait 2", "pinch 540 1000 200 1000", "drag 200 1000 900 1000", "wait 2");
        var pointer = CurrentGame.HintPointer.Pointer.gameObject;
        // After the pinch and drag, the rightmost piece lies past x 1080, off screen; it is
        // dragged on screen and held without release.
        var piece = Pieces.OrderBy(t => -Place(t).x).First();
        Assert.True(Place(piece).x > 1080f);
        Drag(app, piece, new Vector2(540f, 1100f) - Place(piece), 150, false);
        Assert.False(app.Has("[sound] poly_hint"));
        // Ninety stationary frames at the same point give exactly one hint sound, the hint effect
        // and the pointer; ending the touch removes both.
        for (int i = 0; i < 90; i++) Feed(app, new Vector2(540f, 1000f), Vector2.zero, TouchPhase.Stationary);
        Assert.Single(app.Lines, l => l == "[sound] poly_hint");
        Assert.NotNull(GameObject.Find("HintTriangleEffect(Clone)"));
        Assert.True(pointer.activeSelf);

        Feed(app, new Vector2(540f, 1000f), Vector2.zero, TouchPhase.Ended);
        app.Run("frames 2");
        Assert.Null(GameObject.Find("HintTriangleEffect(Clone)"));
        Assert.False(pointer.activeSelf);

        // With hints off, even a 300-step hold logs no further hint sound.
        Toolbox.Shared.Preferences.SetHints(false);
        Drag(app, piece, new Vector2(540f, 1100f) - Place(piece), 300);
        Assert.Single(app.Lines, l => l == "[sound] poly_hint");
    }
}
