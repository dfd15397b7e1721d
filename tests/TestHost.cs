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
            ((System.Collections.IList)typeof(InfoText).GetField("theBoxes", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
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

        /// <summary>Drags the first drawer piece, as a player would, from its centre to where it
        /// drops: its place on the outline, 100 canvas units (pixels here) below because a dragged
        /// piece rides above the finger.</summary>
        public void DropFirstPiece()
        {
            var game = UnityEngine.Object.FindObjectOfType<BaseGame>();
            var data = UnityEngine.Object.FindObjectOfType<PuzzleData>();
            Triangle piece = null;
            for (int i = 0; piece == null || !piece.gameObject.activeSelf; i++) piece = game.Drawer.GetTriangle(i);
            var start = ScreenPrinter.ScreenCenter((RectTransform)piece.transform);
            var place = (Vector2)game.Camera.WorldToScreenPoint(data.transform.TransformPoint(piece.TargetMesh.bounds.center));
            Host.Drag(start, place - new Vector2(0f, 100f), 20);
            Host.Frames(20);
        }

        /// <summary>Drops pieces until the open puzzle is complete.</summary>
        public void CompletePuzzle()
        {
            var data = UnityEngine.Object.FindObjectOfType<PuzzleData>();
            for (int guard = 0; !data.IsCompleted && guard < 200; guard++) DropFirstPiece();
            Assert.True(data.IsCompleted);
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
        /// preview cache warmed up (the welcome promo may still show on a start).</summary>
        public TestHost ToOverview()
        {
            EzPrefs.Save(true, "AppTutorialCompleted");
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
