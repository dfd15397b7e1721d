using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CalleRio;
using Example;
using UnityEngine;
using Ez.DataManager.Prefs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Boots the host's scene on a fresh data folder and collects the report lines. The engine
    /// stand-in is one per process, so tests run one at a time; Boot resets what a new app process
    /// would start without (the statics the game keeps between scenes).
    /// </summary>
    public sealed class TestHost : IDisposable
    {
        public readonly List<string> Lines = new List<string>();
        public readonly string DataDir;
        public Host Host { get; private set; }

        public TestHost(string dataDir = null)
        {
            DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Engine.DataDir = DataDir;
            Engine.Output = Lines.Add;
            Engine.ThrowExceptions = true;
            Debug.LogEnabled = false;
            UnityEngine.Random.InitState(1);
        }

        /// <summary>Starts the app as a new process would, then runs the given frames.</summary>
        public TestHost Boot(int frames = 60)
        {
            ResetStatic(typeof(PurchaseManager), "theStoreController", "theStoreExtensionProvider");
            Host = new Host(DataDir);
            Host.Boot();
            Host.Frames(frames);
            return this;
        }

        /// <summary>Starts again on the same data folder, as after quitting the app.</summary>
        public TestHost Restart(int frames = 60)
        {
            Lines.Clear();
            return Boot(frames);
        }

        static void ResetStatic(Type type, params string[] fields)
        {
            foreach (var name in fields) type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        public void Run(params string[] commands)
        {
            foreach (var c in commands) Host.Execute(c);
        }

        public bool Has(string text) => Lines.Any(l => l.Contains(text));

        public IEnumerable<string> Screen()
        {
            int start = Lines.Count;
            Host.Execute("screen");
            return Lines.Skip(start).ToList();
        }

        public static BaseGame CurrentGame => UnityEngine.Object.FindObjectOfType<BaseGame>();
        public static PuzzleData Data => CurrentGame.GetComponentInChildren<PuzzleData>();
        public static Triangle[] Pieces => CurrentGame.Drawer.GetComponentsInChildren<Triangle>().Where(t => t.gameObject.activeSelf).ToArray();
        public static Triangle First() => Pieces[0];

        public static Vector2 Place(Triangle piece) =>
            CurrentGame.Camera.WorldToScreenPoint(Data.transform.TransformPoint(piece.TargetMesh.bounds.center));

        public static void Feed(TestHost app, Vector2 p, Vector2 d, TouchPhase phase)
        {
            Input.FeedTouches(new Touch { position = p, deltaPosition = d, phase = phase, tapCount = 1 });
            app.Host.Frames(1);
        }

        /// <summary>Drags a piece to `off` from its place, following it, holds; true if it dropped before the lift.</summary>
        public static bool Drag(TestHost app, Triangle piece, Vector2 off, int hold = 30, bool lift = true)
        {
            var p = ScreenPrinter.ScreenCenter((RectTransform)piece.transform);
            Feed(app, p, Vector2.zero, TouchPhase.Began);
            for (int i = 0; i < 60 + hold; i++)
            {
                var n = Vector2.MoveTowards(p, Place(piece) + off - new Vector2(0f, 100f), 40f);
                Feed(app, n, n - p, n == p ? TouchPhase.Stationary : TouchPhase.Moved);
                p = n;
            }
            bool held = piece.IsDropped;
            if (lift) { Feed(app, p, Vector2.zero, TouchPhase.Ended); app.Host.Frames(20); }
            return held;
        }

        /// <summary>Drops pieces until the open puzzle is complete.</summary>
        public void CompletePuzzle()
        {
            for (int guard = 0; !Data.IsCompleted && guard < 200; guard++) Drag(this, First(), Vector2.zero);
            Assert.True(Data.IsCompleted);
        }

        /// <summary>Saves a puzzle's progress as complete, through the game's own ProgressData.</summary>
        public static void SaveCompleted(PuzzleProperties puzzle)
        {
            var mesh = MeshData.Load(puzzle).Mesh;
            var progress = new ProgressData(puzzle.GameId, mesh);
            for (int i = 0; i < mesh.triangles.Length / 3; i++) progress.Add(i);
            progress.Save();
        }

        /// <summary>Before Boot: a user past the tutorial and the notification question, with the
        /// preview cache warmed up and the welcome promo turned off by the remote config.</summary>
        public TestHost ToOverview()
        {
            Directory.CreateDirectory(DataDir);
            File.WriteAllText(Path.Combine(DataDir, "remote_config.json"), "{\"suppress_active_sub_promo\": true}");
            EzPrefs.Save(1, "AppBootAmount");
            EzPrefs.Save(true, "AppTutorialCompleted");
            // The user saved on the first start, as User.Store writes it: no gems, no subscription.
            EzPrefs.Save(EzPrefs.Encrypt("{\"walletGems\":0,\"lastPurchaseTime\":\"0\",\"hasSubscriptionFlag\":false,"
                + "\"subscriptionStartTime\":\"0\",\"lastServerValidationTime\":\"0\",\"unsubscribeGracePeriodTime\":\"0\"}", 0), "UserData");
            EzPrefs.Save(true, "PreviewCacheWarmedUp");
            EzPrefs.Save(1, "SubPromoAmount");
            PlayerPrefs.SetInt("AndroidNotificationPermission", 1);
            return this;
        }

        public void Dispose()
        {
            Engine.Output = Console.WriteLine;
            Engine.ThrowExceptions = false;
            Debug.LogEnabled = true;
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
