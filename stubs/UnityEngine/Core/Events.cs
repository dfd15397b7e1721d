// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners and
// persistent calls (a target object and a method name, as the editor stores them; Instantiate points
// them at the copied objects).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        /// <summary>
        /// Only a string argument is kept, whereas Unity's persistent calls also carry int, float,
        /// bool and object arguments.
        /// </summary>
        public string stringArgument;
        public bool hasArgument;

        internal void Invoke(object[] args)
        {
            if (!Object.IsAlive(target)) return;
            var methods = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.Name == methodName).ToArray();
            var method = hasArgument
                ? methods.FirstOrDefault(m => m.GetParameters().Length == 1)
                : methods.FirstOrDefault(m => m.GetParameters().Length == args.Length) ?? methods.FirstOrDefault(m => m.GetParameters().Length == 0);
            if (method == null) { Debug.LogError("Persistent call " + methodName + " not found on " + target); return; }
            var parameters = method.GetParameters().Length == 0 ? null : hasArgument ? new object[] { stringArgument } : args;
            try { method.Invoke(target, parameters); }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] readonly List<Delegate> theListeners = new List<Delegate>();

        /// <summary>Host content: a call stored with the event, as the editor's inspector makes it.</summary>
        public void AddPersistentListener(Object target, string methodName, string argument = null) =>
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, stringArgument = argument, hasArgument = argument != null });


        protected void AddDelegate(Delegate d) { if (d != null) theListeners.Add(d); }
        protected void RemoveDelegate(Delegate d) => theListeners.Remove(d);

        protected void InvokeAll(params object[] args)
        {
            foreach (var call in m_PersistentCalls.ToArray()) call.Invoke(args);
            foreach (var d in theListeners.ToArray())
            {
                try { d.DynamicInvoke(args); }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);
        public void RemoveListener(UnityAction call) => RemoveDelegate(call);
        public void Invoke() => InvokeAll();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0) => InvokeAll(arg0);
    }

    /// <summary>
    /// This stub has no RemoveListener for two-argument events, unlike Unity's UnityEvent&lt;T0,
    /// T1&gt;, which has one.
    /// </summary>
    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddDelegate(call);
        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(arg0, arg1);
    }
}
