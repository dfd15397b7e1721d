// Stand-in for the Unity player's frame loop and its static services: Time, Screen, Application,
// SystemInfo, Debug and Input. The host program drives the loop through Engine.Step.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static partial class Engine
    {
        /// <summary>Fixed frame time of one step (60 frames a second).</summary>
        public const float FrameTime = 1f / 60f;

        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> theStartQueue = new List<MonoBehaviour>();
        static readonly List<(Object obj, float time)> theDestroyQueue = new List<(Object, float)>();
        internal static readonly List<Action> s_TweenPhase = new List<Action>();

        public static bool QuitRequested { get; internal set; }

        /// <summary>Runs one frame: Starts, Update, coroutines, animation, tweens, LateUpdate,
        /// layout, end-of-frame coroutines, pending destroys.</summary>
        public static void Step(float deltaTime = FrameTime)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();
            foreach (var canvas in Canvas.s_Roots.ToArray()) canvas.Drive();
            RunStarts();
            foreach (var mb in s_Behaviours.ToArray())
                if (mb.m_Started && mb.isActiveAndEnabled) Guard(() => mb.SendMessageTo("Update"));
            RunStarts();
            Coroutines.RunFramePhase();
            Animator.TickAll();
            foreach (var a in s_TweenPhase.ToArray()) Guard(a);
            foreach (var mb in s_Behaviours.ToArray())
                if (mb.m_Started && mb.isActiveAndEnabled) Guard(() => mb.SendMessageTo("LateUpdate"));
            Guard(UnityEngine.UI.LayoutRebuilder.LayoutAll);
            Coroutines.RunEndOfFramePhase();
            RunDestroys();
            Input.EndFrame();
        }

        static void RunStarts()
        {
            for (int i = 0; i < theStartQueue.Count; i++)
            {
                var mb = theStartQueue[i];
                if (!Object.IsAlive(mb)) { theStartQueue.RemoveAt(i--); continue; }
                if (!mb.isActiveAndEnabled) continue;
                theStartQueue.RemoveAt(i--);
                mb.m_Started = true;
                Guard(() =>
                {
                    if (mb.SendMessageTo("Start") is System.Collections.IEnumerator routine) mb.StartCoroutine(routine);
                });
            }
        }

        internal static void QueueDestroy(Object obj, float delay) => theDestroyQueue.Add((obj, Time.time + delay));

        static void RunDestroys()
        {
            var due = theDestroyQueue.Where(d => d.time <= Time.time).ToList();
            theDestroyQueue.RemoveAll(d => d.time <= Time.time);
            foreach (var d in due) Object.DestroyNow(d.obj);
        }

        /// <summary>Calls Awake on a component whose object is live, then queues its Start.</summary>
        internal static void Awaken(Component c)
        {
            if (c.m_Awoken || c.m_Destroyed) return;
            c.m_Awoken = true;
            if (c is MonoBehaviour mb)
            {
                s_Behaviours.Add(mb);
                theStartQueue.Add(mb);
                Guard(() => mb.SendMessageTo("Awake"));
            }
            else c.OnAwake();
        }

        /// <summary>Awakes every component in the active part of the hierarchies, parents first,
        /// sorted by DefaultExecutionOrder where the attribute is given.</summary>
        internal static void AwakenHierarchy(params GameObject[] roots)
        {
            var list = new List<Component>();
            foreach (var root in roots) Collect(root, list);
            foreach (var c in list.OrderBy(ExecutionOrder)) Awaken(c);
        }

        static void Collect(GameObject go, List<Component> list)
        {
            if (!go.m_ActiveSelf || go.m_Destroyed) return;
            list.AddRange(go.m_Components.Where(c => !c.m_Awoken));
            foreach (var child in go.transform.m_Children.ToArray()) Collect(child.gameObject, list);
        }

        static int ExecutionOrder(Component c)
        {
            var attr = (DefaultExecutionOrder)Attribute.GetCustomAttribute(c.GetType(), typeof(DefaultExecutionOrder));
            return attr?.order ?? 0;
        }

        internal static void Forget(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                s_Behaviours.Remove(mb);
                theStartQueue.Remove(mb);
                Coroutines.StopAll(mb);
            }
        }

        /// <summary>Sends OnApplicationFocus and OnApplicationPause to every live script, as a device
        /// does when the app goes to the background (pause true) and comes back (pause false).</summary>
        public static void SetPaused(bool paused)
        {
            foreach (var mb in s_Behaviours.ToArray()) if (mb.isActiveAndEnabled) Guard(() => mb.SendMessageTo("OnApplicationFocus", !paused));
            foreach (var mb in s_Behaviours.ToArray()) if (mb.isActiveAndEnabled) Guard(() => mb.SendMessageTo("OnApplicationPause", paused));
        }

        /// <summary>Raises Application.lowMemory, as the operating system does.</summary>
        public static void RaiseLowMemory() => Application.RaiseLowMemory();

        /// <summary>Destroys every scene and object and resets time and input, for a new start in the
        /// same process (tests).</summary>
        public static void Reset()
        {
            // The old app's teardown reports its errors, as Unity logs them, but does not throw.
            var throwExceptions = ThrowExceptions;
            ThrowExceptions = false;
            foreach (var scene in SceneData.s_All.ToArray())
                foreach (var root in scene.roots.ToArray()) Object.DestroyNow(root);
            ThrowExceptions = throwExceptions;
            SceneData.ResetAll();
            s_Behaviours.Clear(); theStartQueue.Clear(); theDestroyQueue.Clear();
            Coroutines.Clear();
            foreach (var a in s_ResetHooks.ToArray()) a();
            Time.Reset(); Input.Reset();
            QuitRequested = false;
        }

        internal static readonly List<Action> s_ResetHooks = new List<Action>();
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            unscaledTime += dt;
            time += deltaTime;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0; timeScale = 1; frameCount = 0;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Unity reports the real screen's size and dpi, but this stub always gives 1080 by 1920
        /// pixels at 420 dpi, and its safeArea is always the whole screen.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
        public static float dpi => 420f;
        public static Rect safeArea => new Rect(0, 0, width, height);
    }

    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public enum SystemLanguage { English = 10 }

    public static class Application
    {
        /// <summary>This host's own platform: neither Android nor iPhone.</summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string version { get; set; } = "1.0.0";
        public static string identifier { get; set; } = "com.example.puzzle";
        public static int targetFrameRate { get; set; } = -1;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static string temporaryCachePath => Folder("cache");

        public delegate void LowMemoryCallback();
        public static event LowMemoryCallback lowMemory;
        internal static void RaiseLowMemory() => lowMemory?.Invoke();

        static string Folder(string name)
        {
            var path = Path.Combine(Engine.DataDir, name);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// In this stub, OpenURL only writes a "[url]" report line; Unity opens the address in the
        /// device's browser or handler.
        /// </summary>
        public static void OpenURL(string url) => Engine.Report("url", url);

        /// <summary>
        /// In this stub, Quit only writes "[app] quit" and sets Engine.QuitRequested, leaving it to
        /// the host to stop calling Step; Unity's player shuts down.
        /// </summary>
        public static void Quit()
        {
            Engine.Report("app", "quit");
            Engine.QuitRequested = true;
        }

        static Application() => Engine.s_ResetHooks.Add(() => lowMemory = null);
    }

    public static class SystemInfo
    {
        public static string operatingSystem => Environment.OSVersion.ToString();
        /// <summary>
        /// This stub always answers "Host", where Unity gives the device's model name.
        /// </summary>
        public static string deviceModel => "Host";
    }

    public static class Debug
    {
        /// <summary>Log lines are printed with the tag [log]; the host may hide them.</summary>
        public static bool LogEnabled = true;

        public static void Log(object message) { if (LogEnabled) Engine.Report("log", message?.ToString()); }
        public static void LogWarning(object message) => Engine.Report("warning", message?.ToString());
        public static void LogError(object message) => Engine.Report("error", message?.ToString());
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode { Escape = 27, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306 }

    /// <summary>Input for one frame, fed by the host: touches and keys. Touch 0 also drives the
    /// mouse, as Unity simulates the mouse from touches on a device.</summary>
    public static class Input
    {
        static Touch[] theTouches = new Touch[0];
        static readonly HashSet<KeyCode> theKeysHeld = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> theKeysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> theKeysUp = new HashSet<KeyCode>();
        static Touch[] theNextTouches;
        static readonly List<KeyCode> theNextKeysDown = new List<KeyCode>();

        public static int touchCount => theTouches.Length;
        public static Touch GetTouch(int index) => theTouches[index];

        public static Vector3 mousePosition { get; private set; }
        public static bool GetMouseButtonDown(int button) => button == 0 && theTouches.Length > 0 && theTouches[0].phase == TouchPhase.Began;
        public static bool GetMouseButtonUp(int button) => button == 0 && theTouches.Length > 0 && (theTouches[0].phase == TouchPhase.Ended || theTouches[0].phase == TouchPhase.Canceled);

        /// <summary>
        /// In this stub, nothing adds keys to theKeysHeld, so GetKey stays false even for a key fed
        /// through FeedKeyPress. In Unity, a key that reads as down this frame also reads as held.
        /// </summary>
        public static bool GetKey(KeyCode key) => theKeysHeld.Contains(key);
        public static bool GetKeyDown(KeyCode key) => theKeysDown.Contains(key);

        /// <summary>Host: the touches of the next frame.</summary>
        public static void FeedTouches(params Touch[] touches) => theNextTouches = touches;

        /// <summary>Host: a key pressed and released in the next frame.</summary>
        public static void FeedKeyPress(KeyCode key) => theNextKeysDown.Add(key);

        internal static void BeginFrame()
        {
            theTouches = theNextTouches ?? new Touch[0];
            theNextTouches = null;
            if (theTouches.Length > 0) mousePosition = theTouches[0].position;
            theKeysDown.Clear(); theKeysUp.Clear();
            foreach (var k in theNextKeysDown) { theKeysDown.Add(k); theKeysUp.Add(k); }
            theNextKeysDown.Clear();
        }

        internal static void EndFrame() { }

        internal static void Reset()
        {
            theTouches = new Touch[0]; theNextTouches = null; theKeysHeld.Clear(); theKeysDown.Clear();
            theKeysUp.Clear(); theNextKeysDown.Clear(); mousePosition = Vector3.zero;
        }
    }
}
