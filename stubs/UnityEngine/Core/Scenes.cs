// Stand-in for UnityEngine.SceneManagement (additive scene loading of the scenes the host's content
// supplies), AsyncOperation, Resources and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public class TextAsset : Object
    {
        public TextAsset() { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; private set; } = "";
    }

    public static class Resources
    {
        static readonly string[] theTextExtensions = { "", ".txt", ".json", ".csv", ".bytes", ".xml" };

        /// <summary>A prefab the host registered under the path; a TextAsset from the files shipped
        /// under Resources/ beside the program; a blank placeholder for missing art or sound.</summary>
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            if (Engine.s_Resources.TryGetValue(path, out var registered) && type.IsInstanceOfType(registered)) return registered;
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                var basePath = Path.Combine(AppContext.BaseDirectory, "Resources", path);
                foreach (var ext in theTextExtensions)
                    if (File.Exists(basePath + ext)) return new TextAsset(File.ReadAllText(basePath + ext)) { name = Path.GetFileName(path) };
            }
            if (type == typeof(AudioClip) || type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(Texture))
            {
                // For a missing Texture, Texture2D, Sprite or AudioClip, this stub returns a blank
                // object named after the path; Unity's Resources.Load returns null when nothing
                // exists at the path.
                var blank = typeof(Texture).IsAssignableFrom(type) ? new Texture2D(1, 1) : (Object)Activator.CreateInstance(type, true);
                blank.name = Path.GetFileName(path);
                return blank;
            }
            return null;
        }
    }

    public static partial class Engine
    {
        internal static readonly Dictionary<string, Object> s_Resources = new Dictionary<string, Object>();
        internal static readonly Dictionary<string, Action> s_SceneBuilders = new Dictionary<string, Action>();

        /// <summary>Host content: an asset that Resources.Load finds under the path.</summary>
        public static void RegisterResource(string path, Object asset) => s_Resources[path] = asset;

        /// <summary>Host content: the builder of a scene that SceneManager.LoadSceneAsync loads.</summary>
        public static void RegisterScene(string name, Action build) => s_SceneBuilders[name] = build;
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Additive exists in this stub; Unity also has Single, which closes the loaded scenes
    /// first.
    /// </summary>
    public enum LoadSceneMode { Additive }

    public struct Scene
    {
        internal readonly SceneData m_Data;
        internal Scene(SceneData data) { m_Data = data; }

        public bool IsValid() => m_Data != null && SceneData.s_All.Contains(m_Data);
        public GameObject[] GetRootGameObjects() => m_Data?.roots.Where(g => !g.m_Destroyed).ToArray() ?? new GameObject[0];
    }

    public static class SceneManager
    {
        /// <summary>Builds the scene the host's content supplies under that name; its objects awake
        /// once all exist.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Engine.s_SceneBuilders.TryGetValue(sceneName, out var build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var data = SceneData.Create(sceneName, false);
            var previous = SceneData.Building;
            SceneData.Building = data;
            try { build(); }
            finally { SceneData.Building = previous; data.loaded = true; }
            Engine.AwakenHierarchy(data.roots.ToArray());
            // This stub builds and awakens the scene during the call and returns an operation
            // already done; in Unity, the load runs over later frames and isDone turns true only
            // then.
            return new AsyncOperation { isDone = true };
        }

        public static Scene GetSceneByName(string name) => new Scene(SceneData.s_All.FirstOrDefault(s => s.name == name && s.loaded));


        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.IsValid()) return null;
            foreach (var root in scene.m_Data.roots.ToArray()) Object.DestroyImmediate(root);
            SceneData.s_All.Remove(scene.m_Data);
            return new AsyncOperation { isDone = true };
        }
    }
}
