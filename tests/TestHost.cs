using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CalleRio;
using Example;
using UnityEngine;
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

        public void Dispose()
        {
            Engine.Output = Console.WriteLine;
            Engine.ThrowExceptions = false;
            Debug.LogEnabled = true;
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
