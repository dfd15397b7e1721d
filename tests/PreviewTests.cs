/*
 * Exercises preview rendering, its disk and memory caches, and the save and share outputs of a
 * finished picture. Start points Engine.DataDir at the host's directory before booting, and Get
 * turns the callback-based GamePreview.GetTexture into a plain return after two frames. Results
 * are checked by decoding the written PNGs, comparing single pixels against a red marker and
 * reading log lines.
 */
using System.IO;
using System.Linq;
using CalleRio;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PreviewTests
    {
        static TestHost Start()
        {
            var app = new TestHost();
            // Set before Boot, so the engine reads and writes under this host's data directory
            // from its first frame.
            Engine.DataDir = app.DataDir;
            app.ToOverview().Boot(120);
            return app;
        }

        static int PngWidth(string path)
        {
            // The 2x2 size is only a placeholder; LoadImage resizes the texture to the PNG's own
            // dimensions.
            var image = new Texture2D(2, 2);
            Assert.True(image.LoadImage(File.ReadAllBytes(path)));
            return image.width;
        }

        static Texture2D Get(TestHost app, PuzzleProperties props, int size, GamePreview.Caching caching)
        {
            Texture2D result = null;
            // The result arrives through the callback; two frames give it time to run, and the
            // NotNull check fails if it has not.
            GamePreview.Shared.GetTexture(props, size, caching, t => result = t);
            app.Run("frames 2");
            Assert.NotNull(result);
            return result;
        }

        [Fact]
        public void SaveShareAndInstagramWriteTheFinishedPicture()
        {
            using (var app = Start())
            {
                // Opens a category, picks cat1_003 and completes it so the finished screen offers
                // save and share.
                app.Run("click Button1", "frames 30", "click cat1_003", "wait 2");
                app.CompletePuzzle();
                app.Run("wait 3", "click SaveButton", "wait 1");
                var saved = Directory.GetFiles(Path.Combine(app.DataDir, "gallery"), "*.png", SearchOption.AllDirectories);
                Assert.Single(saved);
                // The gallery copy is written 1024 pixels wide.
                Assert.Equal(1024, PngWidth(saved[0]));
                Assert.True(app.Has("[gallery] saved " + saved[0]));
                Assert.Contains(app.Screen(), l => l.Contains("NotePopup/Canvas/Content/Body \"Saved to your photos\""));

                app.Run("wait 2", "click ShareButton", "wait 1");
                var shared = Path.Combine(Application.temporaryCachePath, "share-image.png");
                Assert.Equal(1024, PngWidth(shared));
                Assert.True(app.Has("[share] " + shared + " subject=My picture text=Look at the picture I made!"));

                app.Run("click InstagramButton", "wait 1");
                // Substring(18) skips the prefix "[share] instagram ", which is exactly 18
                // characters, leaving the file path.
                var instagram = app.Lines.Single(l => l.StartsWith("[share] instagram ")).Substring(18);
                // The Instagram image is 640 pixels wide, unlike the 1024 of save and share.
                Assert.Equal(640, PngWidth(instagram));
            }
        }

        [Fact]
        public void DiskCacheIsReusedAtItsSizeAllUsesMemoryAndNoneAlwaysRenders()
        {
            using (var app = Start())
            {
                var props = Toolbox.Shared.PuzzleConfig.Categories[3].Puzzles[0];
                // The disk cache names its files by GameId under previews in the temporary cache
                // path.
                var file = Path.Combine(Application.temporaryCachePath, "previews", props.GameId + ".png");
                // A solid red 64x64 PNG stands in the cache slot, so a red pixel proves the file
                // was read instead of rendered.
                var marker = new Texture2D(64, 64);
                marker.SetPixels(Enumerable.Repeat(Color.red, 64 * 64).ToArray());
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, marker.EncodeToPNG());

                // Disk caching at the file's own size 64 returns the marker; None renders afresh
                // and neither rewrites the file nor fills the memory cache.
                Assert.Equal(Color.red, Get(app, props, 64, GamePreview.Caching.Disk).GetPixel(5, 5));
                Assert.NotEqual(Color.red, Get(app, props, 64, GamePreview.Caching.None).GetPixel(5, 5));
                Assert.Equal(64, PngWidth(file));
                Assert.Null(MemoryCache.Shared.Get(props.GameId));

                // At size 32 the 64-wide file is not reused: the picture is rendered, the file
                // rewritten 32 wide and the texture kept in memory, so a repeat call returns the
                // same object.
                var rendered = Get(app, props, 32, GamePreview.Caching.All);
                Assert.NotEqual(Color.red, rendered.GetPixel(5, 5));
                Assert.Equal(32, PngWidth(file));
                Assert.Same(rendered, MemoryCache.Shared.Get(props.GameId));
                Assert.Same(rendered, Get(app, props, 32, GamePreview.Caching.All));

                // Clearing removes both the file and the memory entry.
                GamePreview.Shared.ClearDiskCache(props);
                Assert.False(File.Exists(file));
                Assert.Null(MemoryCache.Shared.Get(props.GameId));
            }
        }

        [Fact]
        public void LowMemoryDropsOnlyUnreferencedTextures()
        {
            using (var app = Start())
            {
                var cache = MemoryCache.Shared;
                // a is never referenced, b ends with one reference, and c ends with one after the
                // surplus Unref.
                Texture2D a = new Texture2D(4, 4), b = new Texture2D(4, 4), c = new Texture2D(4, 4);
                cache.Set("a", a);
                cache.Set("b", b);
                cache.Set("c", c);
                cache.Ref("b");
                cache.Ref("b");
                // Two Refs and one Unref leave b with a count of one.
                cache.Unref("b");
                // An extra Unref must not cancel the next Ref.
                cache.Ref("c");
                cache.Unref("c");
                cache.Unref("c");
                cache.Ref("c");
                // lowmemory drops a, which has no reference, and keeps b and c.
                app.Run("lowmemory");
                Assert.Null(cache.Get("a"));
                Assert.Same(b, cache.Get("b"));
                Assert.Same(c, cache.Get("c"));

                // This last Unref brings b to zero, so the next lowmemory drops it.
                cache.Unref("b");
                app.Run("lowmemory");
                Assert.Null(cache.Get("b"));
            }
        }
    }
}
