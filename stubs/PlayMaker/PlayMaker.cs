// Stand-in for PlayMaker: an FSM runs the graph that the host's content gives it (states with an
// action on entry and transitions on events, plus global transitions); FsmVariables hold values.
using System;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    static readonly List<PlayMakerFSM> theLive = new List<PlayMakerFSM>();
    static PlayMakerFSM() => Engine.s_ResetHooks.Add(theLive.Clear);

    public string FsmName = "FSM";
    public FsmTemplate fsmTemplate;
    [NonSerialized] FsmVariables theVariables = new FsmVariables();
    [NonSerialized] string theState;
    [NonSerialized] string thePreviousState;

    public FsmVariables FsmVariables => theVariables;
    public string ActiveStateName => theState;

    void Awake()
    {
        theLive.Add(this);
        theState = fsmTemplate?.startState;
    }

    void Start()
    {
        if (theState != null && theState == fsmTemplate.startState) fsmTemplate.states[theState].onEnter?.Invoke(this);
    }

    void OnDestroy() => theLive.Remove(this);

    /// <summary>Takes the transition of the current state, or a global one, for the event.</summary>
    public void SendEvent(string eventName)
    {
        if (fsmTemplate == null || eventName == null) return;
        string target = null;
        if (theState != null && fsmTemplate.states.TryGetValue(theState, out var state)) state.transitions.TryGetValue(eventName, out target);
        if (target == null) fsmTemplate.globalTransitions.TryGetValue(eventName, out target);
        if (target == null) return;
        if (target != theState) Engine.Report("fsm", FsmName + ": " + eventName + " -> " + target);
        thePreviousState = theState;
        theState = target;
        fsmTemplate.states[target].onEnter?.Invoke(this);
    }

    /// <summary>Returns to the state the last transition left, without running its entry again
    /// (PlayMaker's "go to previous state").</summary>
    public void GotoPreviousState()
    {
        if (thePreviousState != null) theState = thePreviousState;
    }

    /// <summary>Sends the event to every live FSM.</summary>
    public static void BroadcastEvent(string fsmEventName)
    {
        foreach (var fsm in theLive.ToArray())
            if (UnityEngine.Object.IsAlive(fsm) && fsm.isActiveAndEnabled) fsm.SendEvent(fsmEventName);
    }
}

namespace HutongGames.PlayMaker
{
    /// <summary>Host content: an FSM graph. A state runs its action on entry and leaves on its
    /// events; global transitions apply in every state.</summary>
    public class FsmTemplate : ScriptableObject
    {
        public sealed class StateDef
        {
            public Action<PlayMakerFSM> onEnter;
            public readonly Dictionary<string, string> transitions = new Dictionary<string, string>();
            public StateDef On(string eventName, string targetState) { transitions[eventName] = targetState; return this; }
        }

        public string startState;
        public readonly Dictionary<string, StateDef> states = new Dictionary<string, StateDef>();
        public readonly Dictionary<string, string> globalTransitions = new Dictionary<string, string>();

        public StateDef State(string name, Action<PlayMakerFSM> onEnter = null)
        {
            var s = new StateDef { onEnter = onEnter };
            states[name] = s;
            startState ??= name;
            return s;
        }

        public FsmTemplate Global(string eventName, string targetState) { globalTransitions[eventName] = targetState; return this; }
    }

    public abstract class NamedVariable { }

    public sealed class FsmGameObject : NamedVariable { public GameObject Value { get; set; } }
    public sealed class FsmObject : NamedVariable { public UnityEngine.Object Value { get; set; } }
    public sealed class FsmEnum : NamedVariable { public Enum Value { get; set; } }

    /// <summary>Variables by name; asking for one that does not exist yet makes it.</summary>
    public class FsmVariables
    {
        static FsmVariables theGlobals = new FsmVariables();
        static FsmVariables() => Engine.s_ResetHooks.Add(() => theGlobals = new FsmVariables());
        public static FsmVariables GlobalVariables => theGlobals;

        readonly Dictionary<string, NamedVariable> theVariables = new Dictionary<string, NamedVariable>();

        T Get<T>(string name) where T : NamedVariable, new()
        {
            if (!theVariables.TryGetValue(name, out var v) || !(v is T)) theVariables[name] = v = new T();
            return (T)v;
        }

        public FsmGameObject GetFsmGameObject(string name) => Get<FsmGameObject>(name);
        public FsmObject GetFsmObject(string name) => Get<FsmObject>(name);
        public FsmEnum GetFsmEnum(string name) => Get<FsmEnum>(name);
    }
}
