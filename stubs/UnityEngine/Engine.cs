// Stand-in for the Unity player: the control surface the host program uses to drive the engine
// stand-in (data folder, report lines). Not part of Unity's API.
using System;
using System.IO;

namespace UnityEngine
{
    public static partial class Engine
    {
        static string theDataDir = Path.Combine(Directory.GetCurrentDirectory(), "appdata");

        /// <summary>The host's data folder: prefs, persistent data and caches live under it.</summary>
        public static string DataDir
        {
            get => theDataDir;
            set { theDataDir = Path.GetFullPath(value); Directory.CreateDirectory(theDataDir); }
        }

        /// <summary>Where report lines go; the host prints them, tests may collect them.</summary>
        public static Action<string> Output = Console.WriteLine;

        /// <summary>Writes one tagged report line, e.g. "[sound] ui_click".</summary>
        public static void Report(string tag, string text)
        {
            Output?.Invoke("[" + tag + "] " + text);
        }
    }
}
