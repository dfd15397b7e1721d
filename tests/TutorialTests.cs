/*
 * Drives the tutorial puzzle that a fresh data folder boots into. Input reaches it through the
 * helpers' Drag and console commands such as "pinch", "drag", "tap" and "wait". The checks read
 * the tutorial's step overlays, its viewport locks and the user's gems. Each test owns a TestHost
 * in a using block, so its data folder is deleted afterwards, and Restart reuses that folder to
 * check what was saved.
 */
using CalleRio;
using UnityEngine;
using Xunit;
using static Tests.PlayTests;
using static Tests.TestHost;

namespace Tests;

public class TutorialTests
{
    static TutorialGame Tutorial => Object.FindObjectOfType<TutorialGame>();

    /// <summary>
    /// Locked needs all three locks set and Free needs all three cleared, so a viewport with only
    /// some locks set is neither, as in the zoom step.
    /// </summary>
    static bool Locked(Viewport v) => v.HasPanLock && v.HasZoomLock && v.HasTapToZoomLock;
    static bool Free(Viewport v) => !v.HasPanLock && !v.HasZoomLock && !v.HasTapToZoomLock;

    [Fact]
    public void FinishingTheTutorialPaysTheStartGemsOnce()
    {
        using var app = new TestHost().Boot();
        app.Run("wait 2");
        Drag(app, First(), Vector2.zero);
        app.Run("pinch 540 1000 400 200", "wait 2");
        for (int i = 0; i < 20 && !Data.IsCompleted; i++) Drag(app, First(), Vector2.zero);
        app.Run("wait 4");
        Assert.Null(Tutorial);
        Assert.True(Toolbox.Shared.User.HasPlayedTutorial);
        // The total is 30, and after the restart the wallet label must still read "30", which
        // shows the gems were not paid a second time.
        Assert.Equal(5 + 25, Toolbox.Shared.User.Gems);

        app.Restart();
        app.Run("click CloseButton", "frames 30", "click Button1", "frames 30");
        app.Run("click cat1_003", "wait 2", "click CloseButton", "frames 30");
        Assert.True(app.Has("[sound] design_exit_sequence"));
        Assert.Contains(app.Screen(), l => l.Contains("WalletGems/Label \"30\""));
    }

    [Fact]
    public void TheStepsLockTheViewportUntilAZoom()
    {
        using var app = new TestHost().Boot();
        var viewport = Tutorial.Viewport;
        var camera = Tutorial.Camera;
        Assert.False(Tutorial.PlaceTransform.gameObject.activeSelf);
        Assert.True(viewport.HasTouchLock);
        app.Run("wait 2");
        Assert.True(Tutorial.PlaceTransform.gameObject.activeSelf);
        Assert.True(Locked(viewport));
        float fov = camera.fieldOfView;
        app.Run("pinch 540 1000 400 200", "wait 1");
        // During the place step zoom is locked, so the pinch leaves the field of view exactly as
        // it was.
        Assert.Equal(fov, camera.fieldOfView);

        Drag(app, First(), Vector2.zero);
        Assert.False(Tutorial.PlaceTransform.gameObject.activeSelf);
        Assert.True(Tutorial.ZoomTransform.gameObject.activeSelf);
        // After the first drop only the zoom lock is lifted, so the pan and tap checks below must
        // move nothing.
        Assert.True(viewport.HasPanLock && viewport.HasTapToZoomLock && !viewport.HasZoomLock);
        float x = camera.transform.localPosition.x;
        app.Run("drag 300 1000 700 1000", "tap 540 1000", "wait 1");
        Assert.Equal(x, camera.transform.localPosition.x);
        Assert.Equal(fov, camera.fieldOfView);

        app.Run("pinch 540 1000 400 200", "wait 2");
        Assert.False(Tutorial.ZoomTransform.gameObject.activeSelf);
        Assert.True(Free(viewport));
        app.Run("drag 300 1000 700 1000", "wait 1");
        Assert.NotEqual(x, camera.transform.localPosition.x);
    }

    [Fact]
    public void ATutorialLeftWithProgressSkipsTheStepsWhenReopened()
    {
        using var app = new TestHost().Boot();
        app.Run("wait 2");
        Drag(app, First(), Vector2.zero);
        // The first skip answered with Button1 keeps the tutorial open, and the second, answered
        // with Button2, leaves it.
        app.Run("click SkipButton", "frames 30", "click Button1", "frames 30");
        Assert.NotNull(Tutorial);
        app.Run("click SkipButton", "frames 30", "click Button2", "wait 2");
        Assert.Null(Tutorial);

        // Reopening it directly loads the progress saved from the single drop, which is why no
        // step overlay or lock is expected.
        Toolbox.Shared.GameManager.LoadTutorial(UI.Shared.fsm);
        app.Run("wait 2");
        Assert.True(Data.PercentageCompleted > 0f);
        Assert.False(Tutorial.PlaceTransform.gameObject.activeSelf || Tutorial.ZoomTransform.gameObject.activeSelf);
        Assert.True(Free(Tutorial.Viewport));
    }
}
