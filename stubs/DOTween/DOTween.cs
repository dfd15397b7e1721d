// Stand-in for DOTween (DG.Tweening): tweens start on the next frame and advance on scaled time,
// with real eases, delays, loops, update and completion callbacks, and killing by target.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Extension methods build a TweenerCore from a getter, a setter and a lerp, and add it to one
    /// static list that the engine's tween phase steps each frame. Tweens are stepped from a
    /// snapshot of that list, so killing or adding a tween during a step is safe for the loop. An
    /// engine reset empties the list.
    /// </summary>
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease { Unset, OutQuad, InOutQuad, OutCubic, InExpo, OutExpo, InOutExpo, InBack, OutBack }

    public abstract class Tween
    {
        internal object target;
        internal Ease ease = Ease.OutQuad;
        internal float delay, duration, elapsed;
        internal int loops = 1, completedLoops;
        internal bool started, killed;
        internal int createdFrame = Time.frameCount;
        internal TweenCallback onUpdate, onComplete;

        /// <summary>Elapsed time of the current loop, delay excluded.</summary>
        public float position { get; internal set; }

        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete) { Apply(1f); Finish(); }
            killed = true;
            TweenManager.Remove(this);
        }

        internal abstract void Startup();
        internal abstract void Apply(float t);

        void Finish()
        {
            killed = true;
            TweenManager.Remove(this);
            onComplete?.Invoke();
        }

        internal void Update(float dt)
        {
            if (target is UnityEngine.Object o && o == null) { Kill(); return; }
            elapsed += dt;
            if (elapsed < delay) return;
            if (!started) { started = true; Startup(); }
            if (killed) return;
            float t = elapsed - delay - completedLoops * duration;
            while (loops < 0 && duration > 0f && t >= duration) { completedLoops++; t -= duration; }
            if (t < duration)
            {
                position = t;
                Apply(duration > 0f ? t / duration : 1f);
                if (!killed) onUpdate?.Invoke();
                return;
            }
            completedLoops++;
            if (loops > 1 && completedLoops < loops) { position = 0f; Apply(0f); onUpdate?.Invoke(); return; }
            position = duration;
            Apply(1f);
            if (killed) return;
            onUpdate?.Invoke();
            Finish();
        }
    }

    public abstract class Tweener : Tween { }

    internal sealed class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> theGetter;
        readonly DOSetter<T> theSetter;
        readonly T theEnd;
        readonly Func<T, T, float, T> theLerp;
        T theStart;

        public TweenerCore(object target, DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Func<T, T, float, T> lerp)
        {
            this.target = target; theGetter = getter; theSetter = setter; theEnd = end; this.duration = duration; theLerp = lerp;
        }

        internal override void Startup() => Safe(() => theStart = theGetter());
        internal override void Apply(float t) => Safe(() => theSetter(theLerp(theStart, theEnd, Eases.Evaluate(ease, t))));

        /// <summary>Safe mode: a getter or setter that fails (its object is gone) kills the tween.</summary>
        void Safe(Action action)
        {
            try { action(); }
            catch (NullReferenceException) { Kill(); }
        }
    }

    internal static class TweenManager
    {
        static readonly List<Tween> theTweens = new List<Tween>();

        static TweenManager()
        {
            Engine.s_TweenPhase.Add(Update);
            Engine.s_ResetHooks.Add(theTweens.Clear);
        }

        public static T Add<T>(T tween) where T : Tween { theTweens.Add(tween); return tween; }
        public static void Remove(Tween tween) => theTweens.Remove(tween);

        static void Update()
        {
            foreach (var tween in theTweens.ToArray())
                if (!tween.killed && tween.createdFrame < Time.frameCount) Engine.Guard(() => tween.Update(Time.deltaTime));
        }

        public static int KillTarget(object target, bool complete)
        {
            int n = 0;
            foreach (var tween in theTweens.ToArray())
                if (ReferenceEquals(tween.target, target)) { tween.Kill(complete); n++; }
            return n;
        }

        internal static TweenerCore<T> Make<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Func<T, T, float, T> lerp) =>
            Add(new TweenerCore<T>(target, getter, setter, end, duration, lerp));
    }

    internal static class Eases
    {
        const float Back = 1.70158f;

        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Unset:
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.OutCubic: { float u = t - 1f; return u * u * u + 1f; }
                case Ease.InExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
                case Ease.InOutExpo:
                    if (t <= 0f) return 0f;
                    if (t >= 1f) return 1f;
                    return t < 0.5f ? 0.5f * Mathf.Pow(2f, 20f * t - 10f) : 1f - 0.5f * Mathf.Pow(2f, -20f * t + 10f);
                case Ease.InBack: return t * t * ((Back + 1f) * t - Back);
                case Ease.OutBack: { float u = t - 1f; return u * u * ((Back + 1f) * u + Back) + 1f; }
                default: return t;
            }
        }
    }

    public static class DOTween
    {
        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            TweenManager.Make(null, getter, setter, endValue, duration, Color.LerpUnclamped);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        static Vector3 Lerp3(Vector3 a, Vector3 b, float t) => Vector3.LerpUnclamped(a, b, t);
        static Vector2 Lerp2(Vector2 a, Vector2 b, float t) => Vector2.LerpUnclamped(a, b, t);

        static Rect LerpRect(Rect a, Rect b, float t) =>
            new Rect(Mathf.LerpUnclamped(a.x, b.x, t), Mathf.LerpUnclamped(a.y, b.y, t), Mathf.LerpUnclamped(a.width, b.width, t), Mathf.LerpUnclamped(a.height, b.height, t));

        /// <summary>
        /// The snapping flag is ignored by every shortcut in this class that takes one, so values
        /// are never rounded. DOTween instead snaps tweened values to whole numbers when snapping
        /// is true.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            TweenManager.Make(target, () => target.position, v => target.position = v, endValue, duration, Lerp3);

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            TweenManager.Make(target, () => target.localPosition.x, x => { var p = target.localPosition; p.x = x; target.localPosition = p; }, endValue, duration, Mathf.LerpUnclamped);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            TweenManager.Make(target, () => target.localPosition.y, y => { var p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration, Mathf.LerpUnclamped);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            TweenManager.Make(target, () => target.localScale, v => target.localScale = v, endValue, duration, Lerp3);

        public static Tweener DOScale(this Transform target, float endValue, float duration) => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScaleX(this Transform target, float endValue, float duration) =>
            TweenManager.Make(target, () => target.localScale.x, x => { var s = target.localScale; s.x = x; target.localScale = s; }, endValue, duration, Mathf.LerpUnclamped);

        public static Tweener DOScaleY(this Transform target, float endValue, float duration) =>
            TweenManager.Make(target, () => target.localScale.y, y => { var s = target.localScale; s.y = y; target.localScale = s; }, endValue, duration, Mathf.LerpUnclamped);

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            TweenManager.Make(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, Lerp2);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            TweenManager.Make(target, () => target.anchoredPosition.y, y => { var p = target.anchoredPosition; p.y = y; target.anchoredPosition = p; }, endValue, duration, Mathf.LerpUnclamped);

        public static Tweener DOAnchorPos3D(this RectTransform target, Vector3 endValue, float duration, bool snapping = false) =>
            TweenManager.Make(target, () => target.anchoredPosition3D, v => target.anchoredPosition3D = v, endValue, duration, Lerp3);

        public static Tweener DOAnchorPos3DX(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            TweenManager.Make(target, () => target.anchoredPosition3D.x, x => { var p = target.anchoredPosition3D; p.x = x; target.anchoredPosition3D = p; }, endValue, duration, Mathf.LerpUnclamped);

        public static Tweener DORect(this Camera target, Rect endValue, float duration) =>
            TweenManager.Make(target, () => target.rect, r => target.rect = r, endValue, duration, LerpRect);

        public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
            TweenManager.Make(target, () => target.color, c => target.color = c, endValue, duration, Color.LerpUnclamped);

        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            TweenManager.Make(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration, Mathf.LerpUnclamped);

        /// <summary>Kills the tweens of this target; with complete, they jump to their end first.</summary>
        public static int DOKill(this Component target, bool complete = false) => TweenManager.KillTarget(target, complete);
    }
}
