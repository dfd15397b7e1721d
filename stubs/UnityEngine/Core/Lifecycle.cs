// Stand-in for the object lifecycle of the Unity engine: Instantiate (copying a hierarchy with its
// serialised fields), Destroy and DestroyImmediate, FindObjectOfType, scene bookkeeping, activation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object =>
            (T)Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Cloner.Clone(original, null, false, position, rotation);

        /// <summary>Takes effect at the end of the frame (or after t seconds).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsAlive(obj)) Engine.QueueDestroy(obj, t);
        }

        /// <summary>
        /// Prefab assets can be destroyed here with no check, whereas Unity refuses to destroy an
        /// asset unless destroying assets is explicitly allowed.
        /// </summary>
        public static void DestroyImmediate(Object obj) => DestroyNow(obj);

        internal static void DestroyNow(Object obj)
        {
            if (!IsAlive(obj)) return;
            // Passing a Transform destroys its whole game object in this stub, whereas Unity logs
            // that a Transform can't be destroyed and leaves the object alone.
            if (obj is GameObject go) DestroyGameObject(go, true);
            else if (obj is Transform t) DestroyGameObject(t.gameObject, true);
            else if (obj is Component c) DestroyComponent(c);
            else obj.m_Destroyed = true;
        }

        static void DestroyGameObject(GameObject go, bool detach)
        {
            if (go.m_Destroyed) return;
            foreach (var c in go.m_Components.ToArray()) CallOnDestroy(c);
            foreach (var child in go.transform.m_Children.ToArray()) DestroyGameObject(child.gameObject, false);
            go.m_Destroyed = true;
            foreach (var c in go.m_Components) { c.m_Destroyed = true; Engine.Forget(c); }
            if (detach)
            {
                var parent = go.transform.m_Parent;
                if (parent != null) parent.m_Children.Remove(go.transform);
                else go.m_Scene?.roots.Remove(go);
            }
        }

        /// <summary>
        /// No RequireComponent check is made here, whereas Unity refuses to remove a component that
        /// another component on the object depends on.
        /// </summary>
        static void DestroyComponent(Component c)
        {
            CallOnDestroy(c);
            c.m_Destroyed = true;
            Engine.Forget(c);
            c.gameObject.m_Components.Remove(c);
        }

        static void CallOnDestroy(Component c)
        {
            if (!c.m_Awoken || c.m_Destroyed) return;
            c.OnRemoved();
            if (c is MonoBehaviour mb) Engine.Guard(() => mb.SendMessageTo("OnDestroy"));
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = (target as GameObject) ?? (target as Component)?.gameObject;
            // A child object is ignored silently here, whereas Unity also logs a warning that
            // DontDestroyOnLoad only works for root objects.
            if (go == null || go.transform.m_Parent != null) return;
            go.m_Scene?.roots.Remove(go);
            go.m_Scene = SceneData.DontDestroy;
            go.m_Scene.roots.Add(go);
        }

        public static Object FindObjectOfType(Type type) =>
            SceneData.LoadedObjects().Where(go => go.activeInHierarchy).Select(go => go.GetComponent(type)).FirstOrDefault(c => c != null);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static T[] FindObjectsOfType<T>() where T : Object =>
            SceneData.LoadedObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<T>()).ToArray();
    }

    /// <summary>Copies objects as Unity's Instantiate does: the whole hierarchy of a GameObject; public
    /// and [SerializeField] fields of serialisable types (all fields of engine stand-in types, except
    /// [NonSerialized]); references to objects inside the copy pointing at their copies.</summary>
    static class Cloner
    {
        public static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            GameObject sourceRoot = (original as GameObject) ?? (original as Component)?.gameObject;
            if (sourceRoot == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, original.GetType(), map, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var root = CloneObjects(sourceRoot, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c) CopyFields(c, pair.Value, c.GetType(), map, 0);
            root.name = sourceRoot.name + "(Clone)";

            var scene = parent != null ? null : SceneData.ForNewObjects;
            root.m_Scene = scene;
            if (parent != null)
            {
                var t = root.transform;
                Vector3 pos = t.position; Quaternion rot = t.rotation;
                t.m_Parent = parent;
                parent.m_Children.Add(t);
                if (worldSpace) { t.rotation = rot; t.position = pos; }
            }
            else scene.roots.Add(root);
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            if (root.IsLive) Engine.AwakenHierarchy(root);
            return map[original];
        }

        static GameObject CloneObjects(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(true) { name = source.name, layer = source.layer, tag = source.tag };
            go.m_ActiveSelf = source.m_ActiveSelf;
            map[source] = go;
            foreach (var c in source.m_Components)
            {
                if (c.m_Destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                map[c] = copy;
                if (c is Transform t) go.SetTransform((Transform)copy);
                else { copy.m_GameObject = go; go.m_Components.Add(copy); }
            }
            foreach (var child in source.transform.m_Children)
            {
                var childCopy = CloneObjects(child.gameObject, map);
                childCopy.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(childCopy.transform);
            }
            return go;
        }

        static readonly Assembly theEngineAssembly = typeof(Object).Assembly;

        internal static void CopyFields(object source, object target, Type type, Dictionary<Object, Object> map, int depth)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == theEngineAssembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!IsSerializable(f.FieldType)) continue;
                    f.SetValue(target, CopyValue(f.GetValue(source), map, depth));
                }
            }
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsValueType) return t.Assembly == theEngineAssembly || t.IsSerializable;
            return t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t);
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                // A null field of a serialisable class type stays null in the copy, whereas
                // Unity's serialiser does not keep null for such fields and gives the copy a new
                // default instance.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var copy) ? copy : o;
                case string _: return value;
                case Array array:
                {
                    var result = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) result.SetValue(CopyValue(array.GetValue(i), map, depth), i);
                    return result;
                }
                case IList list when value.GetType().IsGenericType:
                {
                    var result = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) result.Add(CopyValue(item, map, depth));
                    return result;
                }
            }
            var type = value.GetType();
            if (type.IsValueType || depth > 8) return value;
            var instance = Activator.CreateInstance(type, true);
            CopyFields(value, instance, type, map, depth + 1);
            return instance;
        }
    }

    /// <summary>A scene's bookkeeping: its root objects and whether it is loaded. Prefab assets live in
    /// a scene that is never loaded, so they never run.</summary>
    internal sealed class SceneData
    {
        internal static readonly List<SceneData> s_All = new List<SceneData>();
        public readonly List<GameObject> roots = new List<GameObject>();
        public readonly string name;
        public bool loaded;

        SceneData(string name, bool loaded) { this.name = name; this.loaded = loaded; }

        internal static SceneData Assets;
        internal static SceneData DontDestroy;
        internal static SceneData Active;
        internal static SceneData Building;
        static bool theAssetMode;

        static SceneData() => ResetAll();

        internal static void ResetAll()
        {
            s_All.Clear();
            Assets = new SceneData("Assets", false);
            DontDestroy = Create("DontDestroyOnLoad", true);
            Active = Create("Main", true);
            Building = null;
            theAssetMode = false;
        }

        internal static SceneData Create(string name, bool loaded)
        {
            var scene = new SceneData(name, loaded);
            s_All.Add(scene);
            return scene;
        }

        /// <summary>Where new root objects go: prefab assets while the host builds them, else the
        /// scene being built, else the active scene.</summary>
        internal static SceneData ForNewObjects => theAssetMode ? Assets : Building ?? Active;

        internal static IDisposable AssetMode()
        {
            var previous = theAssetMode;
            theAssetMode = true;
            return new Scope(() => theAssetMode = previous);
        }

        internal static IEnumerable<GameObject> LoadedRoots() =>
            s_All.Where(s => s.loaded).SelectMany(s => s.roots.ToArray()).Where(go => !go.m_Destroyed);

        internal static IEnumerable<GameObject> LoadedObjects()
        {
            foreach (var root in LoadedRoots())
                foreach (var go in Walk(root)) yield return go;
        }

        static IEnumerable<GameObject> Walk(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform.m_Children.ToArray())
                foreach (var d in Walk(child.gameObject)) yield return d;
        }

        sealed class Scope : IDisposable
        {
            readonly Action theEnd;
            public Scope(Action end) { theEnd = end; }
            public void Dispose() => theEnd();
        }
    }

    public static partial class Engine
    {
        /// <summary>Within this scope, new objects are prefab assets: in no loaded scene, never awake,
        /// never found; Instantiate makes live copies of them.</summary>
        public static IDisposable PrefabScope() => SceneData.AssetMode();

        /// <summary>Creates the main scene's objects with the given builder, then loads it: Awake runs
        /// on every object once all exist, as when Unity loads a scene.</summary>
        public static void LoadMainScene(Action build)
        {
            var scene = SceneData.Active;
            scene.loaded = false;
            try { build(); }
            finally { scene.loaded = true; }
            AwakenHierarchy(scene.roots.ToArray());
        }

        internal static void ActivationChanged(GameObject go, bool wasLive)
        {
            bool isLive = go.IsLive;
            if (!wasLive && isLive) AwakenHierarchy(go);
            else if (wasLive && !isLive)
                foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true)) Coroutines.StopAll(mb);
        }

        /// <summary>Runs a script call as Unity does: an exception is reported and the frame goes on,
        /// unless ThrowExceptions is set (tests).</summary>
        public static bool ThrowExceptions;

        internal static void Guard(Action action)
        {
            if (ThrowExceptions) { action(); return; }
            try { action(); }
            catch (Exception e) { Report("exception", e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n').FirstOrDefault()?.Trim()); }
        }
    }
}
