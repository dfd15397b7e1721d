// Stand-in for Unity's coroutine scheduler and yield instructions: null waits a frame,
// WaitForSeconds scaled time, WaitForSecondsRealtime unscaled time, WaitForEndOfFrame the end of the
// frame, AsyncOperation and nested coroutines their completion. A coroutine stops with its owner.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal object waiting;
        internal int yieldFrame;
        internal bool yieldedAtEnd;
        internal float resumeTime;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float theEnd;
        public WaitForSecondsRealtime(float time) { theEnd = Time.unscaledTime + time; }
        public override bool keepWaiting => Time.unscaledTime < theEnd;
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> theRunning = new List<Coroutine>();
        static bool theInEndPhase;

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            // An inactive owner gets a Coroutine already marked done in this stub, unlike Unity,
            // whose StartCoroutine logs the same error and returns null.
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                co.done = true;
                return co;
            }
            theRunning.Add(co);
            Advance(co);
            return co;
        }

        public static void Stop(Coroutine co)
        {
            if (co == null) return;
            co.done = true;
            theRunning.Remove(co);
        }

        public static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in theRunning.Where(c => c.owner == (object)owner).ToArray()) Stop(co);
        }

        public static void Clear() => theRunning.Clear();

        static void Advance(Coroutine co)
        {
            bool more = false;
            Engine.Guard(() => more = co.routine.MoveNext());
            if (!more || co.done) { Stop(co); return; }
            var current = co.routine.Current;
            co.yieldFrame = Time.frameCount;
            co.yieldedAtEnd = theInEndPhase;
            if (current is WaitForSeconds wait) co.resumeTime = Time.time + wait.seconds;
            if (current is IEnumerator nested && !(current is CustomYieldInstruction)) current = Start(co.owner, nested);
            co.waiting = current;
        }

        static bool Alive(Coroutine co) => Object.IsAlive(co.owner) && co.owner.gameObject.activeInHierarchy;

        static bool Ready(Coroutine co)
        {
            switch (co.waiting)
            {
                case null: return Time.frameCount > co.yieldFrame;
                case WaitForSeconds _: return Time.frameCount > co.yieldFrame && Time.time >= co.resumeTime;
                case WaitForEndOfFrame _: return false;
                case CustomYieldInstruction custom: return Time.frameCount > co.yieldFrame && !custom.keepWaiting;
                case AsyncOperation op: return Time.frameCount > co.yieldFrame && op.isDone;
                case Coroutine nested: return nested.done;
                default: return Time.frameCount > co.yieldFrame;
            }
        }

        /// <summary>After Update: coroutines waiting a frame, on time or on an operation.</summary>
        public static void RunFramePhase()
        {
            foreach (var co in theRunning.ToArray())
            {
                if (co.done) continue;
                if (!Alive(co)) { Stop(co); continue; }
                if (Ready(co)) Advance(co);
            }
        }

        /// <summary>At the end of the frame: coroutines waiting for WaitForEndOfFrame.</summary>
        public static void RunEndOfFramePhase()
        {
            theInEndPhase = true;
            try
            {
                foreach (var co in theRunning.ToArray())
                {
                    if (co.done || !(co.waiting is WaitForEndOfFrame)) continue;
                    if (!Alive(co)) { Stop(co); continue; }
                    if (Time.frameCount > co.yieldFrame || !co.yieldedAtEnd) Advance(co);
                }
            }
            finally { theInEndPhase = false; }
        }
    }
}
