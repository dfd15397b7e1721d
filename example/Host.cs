/*
 * Turns text commands into engine frames and synthetic input. Execute strips comments and splits
 * the line into words, and Run parses the arguments and calls a gesture, key, app event or
 * printing helper. Feed queues touches and steps exactly one frame, so every gesture plays one
 * phase per frame. Frames stops early once Quit is set, either by the quit command or by the
 * engine's quit request.
 */
using System;
using System.Globalization;
using System.Linq;
using CalleRio;
using DoozyUI;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// What the Unity player does: boots the main scene on a data folder, runs the frame loop and
    /// turns the commands into touches, keys and app events. Pixels count from the bottom left.
    /// </summary>
    public sealed class Host
    {
        /// <summary>Frames a drag holds still at its end before the finger lifts.</summary>
        const int HoldFrames = 20;

        public bool Quit { get; private set; }

        public Host(string dataDir)
        {
            Engine.DataDir = dataDir;
        }

        public void Boot()
        {
            Engine.Reset();
            var content = Content.Build();
            Engine.LoadMainScene(() => MainScene.Build(content));
        }

        public void Shutdown()
        {
            Engine.Report("host", "quit");
        }

        /// <summary>Runs one command line; '#' starts a comment.</summary>
        public void Execute(string line)
        {
            // Everything from the first '#' is dropped, e.g. "tap 10 20 # start" becomes "tap 10
            // 20"; a blank or comment-only line leaves no parts and returns.
            var hash = line.IndexOf('#');
            if (hash >= 0) line = line.Substring(0, hash);
            var parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return;
            // Only badly formatted numbers and too few arguments (an index past the end of a) are
            // reported; any other exception reaches the caller.
            try
            {
                Run(parts[0].ToLowerInvariant(), parts.Skip(1).ToArray());
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                Engine.Report("host", "cannot read '" + line.Trim() + "': " + e.Message);
            }
        }

        void Run(string command, string[] a)
        {
            switch (command)
            {
                case "frames": Frames(int.Parse(a[0])); break;
                // Seconds become frames, rounded up, e.g. wait 0.05 with a frame time of 0.02
                // gives ceil(2.5) = 3 frames.
                case "wait": Frames(Mathf.CeilToInt(F(a[0]) / Engine.FrameTime)); break;
                case "tap": Tap(new Vector2(F(a[0]), F(a[1]))); break;
                case "drag": Drag(new Vector2(F(a[0]), F(a[1])), new Vector2(F(a[2]), F(a[3])), a.Length > 4 ? int.Parse(a[4]) : 20); break;
                case "pinch": Pinch(new Vector2(F(a[0]), F(a[1])), F(a[2]), F(a[3]), a.Length > 4 ? int.Parse(a[4]) : 20); break;
                // The remaining words are rejoined with single spaces, so names with spaces work
                // but runs of spaces collapse to one.
                case "click": Click(string.Join(" ", a)); break;
                case "key": Key(a[0]); break;
                case "pause": Engine.SetPaused(true); Frames(1); break;
                case "resume": Engine.SetPaused(false); Frames(1); break;
                case "lowmemory": Engine.RaiseLowMemory(); Frames(1); break;
                case "screen": ScreenPrinter.Print(); break;
                case "quit": Quit = true; break;
                default: Engine.Report("host", "unknown command " + command); break;
            }
        }

        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        public void Frames(int count)
        {
            for (int i = 0; i < count && !Quit; i++)
            {
                Engine.Step();
                if (Engine.QuitRequested) Quit = true;
            }
        }

        void Feed(params Touch[] touches)
        {
            Input.FeedTouches(touches);
            Frames(1);
        }

        static Touch T(int finger, Vector2 position, Vector2 delta, TouchPhase phase) =>
            new Touch { fingerId = finger, position = position, deltaPosition = delta, phase = phase, tapCount = 1 };

        public void Tap(Vector2 p)
        {
            Feed(T(0, p, Vector2.zero, TouchPhase.Began));
            Feed(T(0, p, Vector2.zero, TouchPhase.Ended));
        }

        /// <summary>Down at the start, moved over the given frames, held still a moment, up.</summary>
        public void Drag(Vector2 from, Vector2 to, int frames)
        {
            Feed(T(0, from, Vector2.zero, TouchPhase.Began));
            var last = from;
            for (int i = 1; i <= frames; i++)
            {
                // Each point is an equal fraction of the way, and its delta is the move since the
                // last point; e.g. (0,0) to (100,0) in 4 frames gives x = 25, 50, 75, 100 with
                // deltas of 25. With frames 0 or less, no move is fed.
                var p = Vector2.Lerp(from, to, i / (float)frames);
                Feed(T(0, p, p - last, TouchPhase.Moved));
                last = p;
            }
            // A drag takes 1 down frame, the move frames, HoldFrames still frames and 1 up frame,
            // so 42 frames with the defaults.
            for (int i = 0; i < HoldFrames; i++) Feed(T(0, to, Vector2.zero, TouchPhase.Stationary));
            Feed(T(0, to, Vector2.zero, TouchPhase.Ended));
        }

        /// <summary>Two fingers side by side around the point, their distance going from d1 to d2.</summary>
        public void Pinch(Vector2 center, float d1, float d2, int frames)
        {
            // side -1 is the left finger and 1 the right, each d/2 from the centre, so their gap
            // is d.
            Vector2 Finger(int side, float d) => center + new Vector2(side * d / 2f, 0f);
            Feed(T(0, Finger(-1, d1), Vector2.zero, TouchPhase.Began), T(1, Finger(1, d1), Vector2.zero, TouchPhase.Began));
            for (int i = 1; i <= frames; i++)
            {
                // Each finger's delta is half the change in distance; e.g. d1 40 and d2 80 over 4
                // frames gives 50, 60, 70, 80, with each finger moving 5 pixels outward per frame.
                float d = Mathf.Lerp(d1, d2, i / (float)frames), previous = Mathf.Lerp(d1, d2, (i - 1) / (float)frames);
                Feed(T(0, Finger(-1, d), Finger(-1, d) - Finger(-1, previous), TouchPhase.Moved),
                     T(1, Finger(1, d), Finger(1, d) - Finger(1, previous), TouchPhase.Moved));
            }
            Feed(T(0, Finger(-1, d2), Vector2.zero, TouchPhase.Ended), T(1, Finger(1, d2), Vector2.zero, TouchPhase.Ended));
        }

        /// <summary>Taps the centre of the active button with that object name or path.</summary>
        public void Click(string name)
        {
            // A full path, the object name, or a path ending in '/' plus the name all match; the
            // first match in ActiveObjects order wins.
            var button = ScreenPrinter.Buttons().FirstOrDefault(b => ScreenPrinter.Path(b.transform) == name || b.name == name
                || ScreenPrinter.Path(b.transform).EndsWith("/" + name, StringComparison.Ordinal));
            if (button == null)
            {
                Engine.Report("host", "no active button " + name);
                Frames(1);
                return;
            }
            Tap(ScreenPrinter.ScreenCenter((RectTransform)button.transform));
        }

        void Key(string key)
        {
            // Only Escape, in any letter case, is known; other keys are reported and step no
            // frame.
            if (key.ToLowerInvariant() != "escape")
            {
                Engine.Report("host", "unknown key " + key);
                return;
            }
            Input.FeedKeyPress(KeyCode.Escape);
            Frames(1);
        }
    }
}
