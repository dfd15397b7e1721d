// Stand-in for Unity's built-in components the scripts use: Camera (projection math; rendering
// draws nothing), colliders with ray tests, renderers, MeshFilter, Animator (states, triggers and
// animation events from the host's content), ParticleSystem, AudioSource (plays are reported) and
// LayerMask.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { SolidColor = 2, Depth = 3 }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.SolidColor;
        public RenderTexture targetTexture { get; set; }
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public bool forceIntoRenderTexture { get; set; }
        float m_Aspect = -1f;

        public static Camera[] allCameras => SceneData.LoadedObjects().Where(g => g.activeInHierarchy)
            .Select(g => g.GetComponent<Camera>()).Where(c => c != null && c.enabled).ToArray();

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
        }


        public float aspect
        {
            get => m_Aspect > 0f ? m_Aspect : (pixelRect.height > 0f ? pixelRect.width / pixelRect.height : 1f);
            set => m_Aspect = value;
        }


        /// <summary>Half the visible height and width at one unit in front of the camera (perspective)
        /// or of the view (orthographic).</summary>
        Vector2 HalfExtent(float distance)
        {
            float h = orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var half = HalfExtent(local.z);
            if (half.x == 0f || half.y == 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(0.5f + local.x / (2f * half.x), 0.5f + local.y / (2f * half.y), local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 viewport)
        {
            var half = HalfExtent(viewport.z);
            var local = new Vector3((viewport.x - 0.5f) * 2f * half.x, (viewport.y - 0.5f) * 2f * half.y, viewport.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 v)
        {
            var r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 s)
        {
            var r = pixelRect;
            return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

        /// <summary>z of the point is the distance from the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public Ray ViewportPointToRay(Vector3 viewport)
        {
            var near = ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, nearClipPlane));
            var far = ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, farClipPlane));
            return new Ray(near, far - near);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        /// <summary>The renderer is a stand-in: rendering fills the target with the background colour.</summary>
        public void Render()
        {
            targetTexture?.Fill(backgroundColor);
        }
    }

    /// <summary>
    /// Only distance is kept in this stub; Unity's RaycastHit also carries the hit point, normal,
    /// collider and more.
    /// </summary>
    public struct RaycastHit
    {
        public float distance { get; set; }
    }

    public class Collider : Component
    {
        bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);

        /// <summary>Tests the ray against the collider's box in its own space, so a rotated or scaled
        /// box is hit where it stands in the world; distance is in world units.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!m_Enabled || !gameObject.activeInHierarchy) return false;
            var toLocal = transform.worldToLocalMatrix;
            var localRay = new Ray(toLocal.MultiplyPoint3x4(ray.origin), toLocal.MultiplyVector(ray.direction));
            if (!LocalBounds.IntersectRay(localRay, out float localDistance)) return false;
            var point = transform.localToWorldMatrix.MultiplyPoint3x4(localRay.GetPoint(localDistance));
            float distance = Vector3.Distance(ray.origin, point);
            if (distance > maxDistance) return false;
            hitInfo = new RaycastHit { distance = distance };
            return true;
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds => new Bounds(center, size);
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// In this stub mesh is the same object as sharedMesh, unlike Unity, where reading mesh
        /// makes and keeps a copy of the shared mesh for this filter.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
        /// <summary>
        /// In this stub material is the same object as sharedMaterial, unlike Unity, where reading
        /// material makes a copy for this renderer, so a change here reaches every renderer sharing
        /// it.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }

        /// <summary>World-space box of the mesh, or of the object's rect for text renderers.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local;
                // A SpriteRenderer's sprite is not read here, so without a MeshFilter or
                // RectTransform its bounds are a zero-size box at the object's position, while
                // Unity sizes a sprite renderer's bounds from its sprite.
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh != null) local = mesh.bounds;
                else if (transform is RectTransform rt) local = new Bounds(rt.rect.center, rt.rect.size);
                else return new Bounds(transform.position, Vector3.zero);
                var m = transform.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(m.MultiplyPoint3x4(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public struct LayerMask
    {
        /// <summary>Unity's built-in layers and this project's own (its tag manager).</summary>
        static readonly string[] theNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Game", "Island" };

        public static int NameToLayer(string layerName) => Array.IndexOf(theNames, layerName);
    }

    /// <summary>An animation state of the host's content: its length, the animation events it fires
    /// (as SendMessage at their times), what it sets on entry, and the state that follows it.</summary>
    [Serializable]
    public sealed class AnimationStateInfo
    {
        public float length;
        public List<(float time, string function, string argument)> events = new List<(float, string, string)>();
        public Action<Animator> onEnter;
        public string next;
    }

    /// <summary>Host content: the states of an Animator and which trigger or bool enters which.</summary>
    public class RuntimeAnimatorController : Object
    {
        public readonly Dictionary<string, AnimationStateInfo> states = new Dictionary<string, AnimationStateInfo>();
        public readonly Dictionary<string, string> triggers = new Dictionary<string, string>();
        public string defaultState;

        public AnimationStateInfo State(string name, float length = 0f, Action<Animator> onEnter = null, string next = null)
        {
            var s = new AnimationStateInfo { length = length, onEnter = onEnter, next = next };
            states[name] = s;
            return s;
        }

        /// <summary>SetTrigger(name) or SetBool(name, value) enters the state: key "name" for a
        /// trigger, "name=true" or "name=false" for a bool.</summary>
        public void On(string key, string state) => triggers[key] = state;
    }

    public sealed class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        [NonSerialized] AnimationStateInfo m_State;
        [NonSerialized] float m_Time;
        [NonSerialized] int m_NextEvent;

        static readonly List<Animator> theLive = new List<Animator>();
        static Animator() => Engine.s_ResetHooks.Add(theLive.Clear);


        internal override void OnAwake()
        {
            theLive.Add(this);
            var start = runtimeAnimatorController?.defaultState;
            if (start != null) Play(start);
        }

        internal override void OnRemoved() => theLive.Remove(this);

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            AnimationStateInfo state = null;
            // A name the controller lacks enters an empty state in this stub (no events, no next
            // state), whereas Unity warns that the state could not be found and stays where it is.
            if (runtimeAnimatorController == null || !runtimeAnimatorController.states.TryGetValue(stateName, out state))
                state = new AnimationStateInfo();
            Enter(state, float.IsInfinity(normalizedTime) ? 0f : normalizedTime * state.length);
        }

        void Enter(AnimationStateInfo state, float time)
        {
            m_State = state;
            m_Time = time;
            m_NextEvent = state.events.Count(e => e.time < time);
            state.onEnter?.Invoke(this);
        }

        /// <summary>
        /// A trigger here takes effect at once or, with no matching key, is dropped; Unity keeps a
        /// trigger set until a transition consumes it.
        /// </summary>
        public void SetTrigger(string name) => Transition(name);

        public void SetBool(string name, bool value) => Transition(name + "=" + (value ? "true" : "false"));

        void Transition(string key)
        {
            if (runtimeAnimatorController != null && runtimeAnimatorController.triggers.TryGetValue(key, out var state)) Play(state);
        }

        internal static void TickAll()
        {
            foreach (var a in theLive.ToArray())
                if (Object.IsAlive(a) && a.isActiveAndEnabled && a.m_State != null) Engine.Guard(() => a.Advance(Time.deltaTime * a.speed));
        }

        void Advance(float dt)
        {
            var state = m_State;
            m_Time += dt;
            while (m_State == state && m_NextEvent < state.events.Count && state.events[m_NextEvent].time <= m_Time)
            {
                var e = state.events[m_NextEvent++];
                SendMessage(e.function, e.argument, SendMessageOptions.DontRequireReceiver);
            }
            if (m_State == state && state.next != null && m_Time >= state.length) Play(state.next);
        }
    }

    public sealed class ParticleSystem : Component
    {
        float m_Duration = 5f;
        Color m_StartColor = Color.white;
        Mesh m_ShapeMesh;

        public MainModule main => new MainModule(this);
        public ShapeModule shape => new ShapeModule(this);

        /// <summary>Draws nothing, so playing has no effect here.</summary>
        public void Play(bool withChildren = true) { }

        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct MainModule
        {
            readonly ParticleSystem theSystem;
            internal MainModule(ParticleSystem system) { theSystem = system; }
            public float duration { get => theSystem.m_Duration; set => theSystem.m_Duration = value; }
            public MinMaxGradient startColor { get => theSystem.m_StartColor; set => theSystem.m_StartColor = value.color; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem theSystem;
            internal ShapeModule(ParticleSystem system) { theSystem = system; }
            public Mesh mesh { get => theSystem.m_ShapeMesh; set => theSystem.m_ShapeMesh = value; }
        }
    }

    /// <summary>Plays nothing: each play is reported, one-shots and plain plays as [sound], looping
    /// plays (music) as [music].</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        [NonSerialized] bool m_Playing;

        public void Play()
        {
            m_Playing = true;
            Engine.Report(loop ? "music" : "sound", (clip != null ? clip.name : "(no clip)") + (mute ? " (muted)" : ""));
        }

        public void Stop() { if (m_Playing && loop) Engine.Report("music", "stop " + clip?.name); m_Playing = false; }

        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f)
        {
            if (!mute) Engine.Report("sound", oneShot != null ? oneShot.name : "(no clip)");
        }
    }
}
