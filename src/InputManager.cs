using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component that manages interaction with a player. This replaces Unity"s internal input handling
/// mechanism with a custom one able to track up to three simultaneous touches. It also endeavors to
/// normalize mouse and touch interaction on touch-enabled devices.
///
/// This normalization works by faking a secondary "contact" whenever the Control key is held down.
/// The second contact is mirrored from the primary through both vertical and horizontal axes.
/// </summary>
public class InputManager : MonoBehaviour
{
    #region Constant members
    /// <summary>
    /// Maximum number of touches to be handled by the system. This is currently set to three to
    /// handle camera zoom/rotation without unnecessarily bloating the number of touches.
    /// </summary>
    private static readonly int MaxTouches = 3;
    /// <summary>
    /// Maximum interval in seconds between the single touch and its release to be considered a tap.
    /// </summary>
    private static readonly float TapInterval = 0.5f;
    /// <summary>
    /// Maximum distance between a touch and the point where it was released for it to be considered
    /// a tap.
    /// </summary>
    private static readonly float TapDistance = 20f;
    #endregion

    /// <summary>
    /// Child object used to display mouse touches. It is destroyed on startup.
    /// </summary>
    public GameObject MouseTouches;

    #region Private members
    /// <summary>
    /// Collection of registered interactive components. This collection is kept sorted in priority
    /// order.
    /// </summary>
    private readonly List<InteractableState> theInteractableStates = new List<InteractableState>();
    /// <summary>
    /// Collection of touches assigned to their respective `InteractableState`. Entries are
    /// removed when their touch ends or is canceled.
    /// </summary>
    private readonly Dictionary<int, InteractableState> theAssignedStates = new Dictionary<int, InteractableState>();
    /// <summary>
    /// Mouse touch state tracker.
    /// </summary>
    private MouseInputState theMouseInput;
    /// <summary>
    /// Fixed collection of touches. This is essentially a reusable buffer.
    /// </summary>
    private readonly Touch[] theTouches = new Touch[MaxTouches];
    /// <summary>
    /// Number of valid touches in <c>theTouches</c>.
    /// </summary>
    private int theTouchCount;
    #endregion

    /// <summary>
    /// Singleton accessor to the input manager. If the object is not found in the scene, returns
    /// null.
    /// </summary>
    public static InputManager Instance {
        // Looks up the scene object named "InputManager" on every access, so the object must carry
        // exactly that name. Nothing is cached.
        get {
            var go = GameObject.Find(typeof(InputManager).Name);

            if (!go) {
                return null;
            }

            // Also returns null when the named object lacks this component.
            return go.GetComponent<InputManager>();
        }
    }

    /// <summary>
    /// Disables algorithmically scaling UI components as we don"t need them and don"t want them to
    /// steal input. Also removes `MouseTouches` child as we don"t need it.
    /// </summary>
    private void Awake()
    {
        Application.targetFrameRate = 60;

        // Both components must sit on this object: GetComponent returns null otherwise, and
        // setting enabled then throws.
        GetComponent<CanvasScaler>().enabled = false;
        GetComponent<Canvas>().enabled = false;

        Destroy(MouseTouches);
    }

    /// <summary>
    /// Handles inputs every frame. This is the root of this call tree:
    ///
    /// <c>Update</c>
    /// <c>MobileInput</c>
    /// <c>HandleTouches</c>
    /// </summary>
    private void Update()
    {
        MobileInput();
    }

    /// <summary>
    /// Tracks mouse state through `MouseInputState`. If pressed one or more times, generates one
    /// or more faux `Touch`es and fires registered events.
    /// </summary>
    private void MouseInput()
    {
        theTouchCount = 0;
        theMouseInput.Track();

        // With the button idle no touch is produced, but HandleTouches still runs so every state
        // flushes its buffer.
        if (theMouseInput.State != MouseInputState.TouchState.None) {
            Touch t0 = new Touch {
                fingerId = 0,
                phase = theMouseInput.Phase,
                position = theMouseInput.Position,
                deltaPosition = theMouseInput.DeltaPosition
            };

            theTouches[0] = t0;

            switch (theMouseInput.CtrlState) {
                case MouseInputState.TouchState.Up:
                    theTouchCount = 1;
                    break;

                case MouseInputState.TouchState.Down:
                    theTouchCount = 2;

                    // The second contact is the primary mirrored through CtrlPosition
                    // (2·CtrlPosition − Position): anchor (100,100) and mouse (130,80) give
                    // (70,120). Its delta is negated so the two contacts pinch or spread. While
                    // Shift is held the delta is copied instead, so both contacts move together.
                    Touch t1 = new Touch {
                        fingerId = 1,
                        phase = theMouseInput.Phase,
                        position = theMouseInput.CtrlPosition -
                                   (theMouseInput.Position - theMouseInput.CtrlPosition),
                        deltaPosition = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)
                            ? theMouseInput.DeltaPosition
                            : theMouseInput.DeltaPosition * -1f
                    };

                    theTouches[1] = t1;

                    break;
            }
        }

        HandleTouches();
    }

    /// <summary>
    /// Fills the `theTouches` collection with the current touches, up to `MaxTouches`.
    /// </summary>
    private void MobileInput()
    {
        // Touches beyond MaxTouches are ignored, so the fixed buffer cannot overflow.
        theTouchCount = Mathf.Min(Input.touchCount, MaxTouches);

        for (int i = 0; i < theTouchCount; i++) {
            theTouches[i] = Input.GetTouch(i);
        }

        HandleTouches();
    }

    /// <summary>
    /// First check to see if there are any `InteractableState`s attached to one or more touches.
    /// If any `Touch` is the first one with a `fingerId`, assign it to any `InteractableState`
    /// that claims it. Otherwise, look it up in the `theAssignedStates` hash and act based on what
    /// we receive.
    ///
    /// If an `InteractableState` is found and it is the first, iterate through the collection and
    /// cascade the touch through the chain, starting with highest priority first and ending with
    /// the lowest. Once claimed by an `InteractableState`, it will not be passed on to other ones.
    ///
    /// At the end, go through all registered `InteractableState`s to flush the accumulated `Touch`es
    /// for that frame.
    /// </summary>
    private void HandleTouches()
    {
        for (int i = 0; i < theTouchCount; i++) {
            Touch t = theTouches[i];
            InteractableState iState = null;

            // A touch is claimed only in its Began frame. Later phases of an unclaimed fingerId
            // reach no state.
            if (t.phase == TouchPhase.Began) {
                // The list is sorted ascending by Priority, so the lowest Priority value is asked
                // first and the first IsTouching hit wins.
                for (int j = 0; j < theInteractableStates.Count; j++) {
                    InteractableState state = theInteractableStates[j];
                    IInteractable e = state.Interactable;

                    if (e.IsTouching(t.position)) {
                        // Add throws if this fingerId is still assigned from a touch that never
                        // reported Ended or Canceled.
                        theAssignedStates.Add(t.fingerId, state);

                        state.OnFirstTouch(t);
                        iState = state;

                        break;
                    }
                }
            }
            else if (theAssignedStates.ContainsKey(t.fingerId)) {
                iState = theAssignedStates[t.fingerId];
            }

            if (iState != null) {
                iState.AddTouch(t);
            }

            // Removal comes after AddTouch so the final phase still reaches its state this frame.
            if ((t.phase == TouchPhase.Canceled || t.phase == TouchPhase.Ended) &&
                theAssignedStates.ContainsKey(t.fingerId)) {
                theAssignedStates.Remove(t.fingerId);
            }
        }

        // Every state flushes, including ones that got no touches this frame, which resets their
        // counts. Walking backward keeps the indices valid if a callback unregisters its own
        // state.
        for (int i = theInteractableStates.Count - 1; i >= 0; i--) {
            theInteractableStates[i].FlushTouches();
        }
    }

    /// <summary>
    /// Invokes `HandleTouches` when game window loses focus.
    /// </summary>
    /// <param name="focus">Whether game window is in focus.</param>
    private void OnApplicationFocus(bool focus)
    {
        if (!focus) {
            // Dispatches the touches still buffered from the last handled frame as canceled, so
            // their states end their gestures and give up their finger ids.
            for (int i = 0; i < theTouchCount; i++) theTouches[i].phase = TouchPhase.Canceled;
            HandleTouches();
        }
    }

    /// <summary>
    /// Invokes `HandleTouches` when game is paused.
    /// </summary>
    /// <param name="pause">Whether game is paused.</param>
    private void OnApplicationPause(bool pause)
    {
        if (pause) {
            for (int i = 0; i < theTouchCount; i++) theTouches[i].phase = TouchPhase.Canceled;
            HandleTouches();
        }
    }

    /// <summary>
    /// Attempts to register `IInteractable` to internal collection of `InteractableState`s. Adds
    /// and sorts.
    /// </summary>
    /// <param name="interactable">`IInteractable` to be registered.</param>
    /// <param name="priority">Priority with which the `IInteractable` will handle touch calls
    /// relative to other such `IInteractable`s.</param>
    public void RegisterInteractable(IInteractable interactable, int priority)
    {
        // Registering the same interactable twice yields two states. List.Sort is not stable, so
        // states with equal priorities may change their relative order.
        theInteractableStates.Add(new InteractableState(interactable, priority));
        theInteractableStates.Sort();
    }

    /// <summary>
    /// Removes a registered `IInteractable` from the collection and, if it was assigned one or more
    /// `Touch`es, removes those from `theAssignedStates`.
    /// </summary>
    /// <param name="interactable">`IInteractable` to be unregistered.</param>
    public void UnregisterInteractable(IInteractable interactable)
    {
        for (int i = 0; i < theInteractableStates.Count; i++) {
            InteractableState availableState = theInteractableStates[i];
            if (availableState.Interactable == interactable) {
                List<int> assignedKeys = new List<int>();
                // Keys are collected first because removing from a Dictionary while enumerating it
                // throws.
                foreach (int key in theAssignedStates.Keys) {
                    if (theAssignedStates[key] != availableState) {
                        continue;
                    }

                    assignedKeys.Add(key);
                }

                foreach (int key in assignedKeys) {
                    theAssignedStates.Remove(key);
                }

                // Only the first matching state is removed. An interactable that is not registered
                // leaves everything unchanged.
                theInteractableStates.RemoveAt(i);

                return;
            }
        }
    }

    /// <summary>
    /// Holds one frame's touches for a single interactable, plus the start time and position used
    /// to detect a tap.
    /// </summary>
    private class InteractableState : IComparable<InteractableState>
    {
        /// <summary>
        /// Maximum number of touches to be handled per `IInteractable` per frame.
        /// </summary>
        private readonly Touch[] theTouches = new Touch[MaxTouches];
        /// <summary>
        /// Last recorded first touch time.
        /// </summary>
        private float theInitialTouchTime;
        /// <summary>
        /// Last recorded first touch position.
        /// </summary>
        private Vector2 theInitialTouchPos = Vector2.zero;
        /// <summary>
        /// Number of valid touches in <c>theTouches</c>.
        /// </summary>
        private int theTouchCount;

        /// <summary>
        /// Accessor to `IInteractable` attached to this instance.
        /// </summary>
        public IInteractable Interactable { get; private set; }

        /// <summary>
        /// Priority value assigned to the `IInteractable` attached to this instance.
        /// </summary>
        public int Priority { get; private set; }

        /// <summary>
        /// Constructor for `InteractableState`.
        /// </summary>
        /// <param name="interactable">`IInteractable` that is registered.</param>
        /// <param name="priority">Priority value assigned to the `IInteractable`.</param>
        public InteractableState(IInteractable interactable, int priority)
        {
            Interactable = interactable;
            Priority = priority;
        }

        /// <summary>
        /// Records the first touch time and position.
        /// </summary>
        /// <param name="touch">The even first touch.</param>
        public void OnFirstTouch(Touch touch)
        {
            // Unscaled time keeps tap timing independent of Time.timeScale. Each Began claimed by
            // this state overwrites the start, so with several fingers the latest one counts.
            theInitialTouchTime = Time.unscaledTime;
            theInitialTouchPos = touch.position;
        }

        /// <summary>
        /// Adds a new valid `Touch` to the internal buffer.
        /// </summary>
        /// <param name="touch">Valid `Touch` event.</param>
        public void AddTouch(Touch touch)
        {
            // Cannot overflow: at most MaxTouches touches are dispatched per HandleTouches call,
            // and every call ends by flushing.
            theTouches[theTouchCount++] = touch;
        }

        /// <summary>
        /// Flushes all `Touch`es accumulated for this frame and invokes `IInteractable.OnTouch`.
        /// If the touch was both the first one and also ended, invoke `IInteractable.OnTap`.
        /// </summary>
        public void FlushTouches()
        {
            if (theTouchCount > 0) {
                // The gesture counts as ended only when every touch buffered this frame is Ended
                // or Canceled.
                bool ended = true;
                for (int i = 0; i < theTouchCount; i++) {
                    if (theTouches[i].phase != TouchPhase.Canceled && theTouches[i].phase != TouchPhase.Ended) {
                        ended = false;
                        break;
                    }
                }

                // OnTouch always precedes OnTap and OnTouchEnd within a frame.
                Interactable.OnTouch(theTouchCount, theTouches);

                if (ended) {
                    // A tap needs exactly one touch in the ending frame, within 0.5 s and 20
                    // pixels of its start. For example, a touch that began at 2.0 s at (100,100)
                    // and ended at 2.3 s at (112,109) is 15 pixels away and counts. A Canceled
                    // touch qualifies as well.
                    if (theTouchCount == 1 &&
                        Time.unscaledTime - theInitialTouchTime <= TapInterval &&
                        Vector2.Distance(theTouches[0].position, theInitialTouchPos) <= TapDistance) {
                        Interactable.OnTap(theTouches[0].position);
                    }

                    Interactable.OnTouchEnd();

                    theInitialTouchTime = 0f;
                    theInitialTouchPos = Vector2.zero;
                }
            }

            theTouchCount = 0;
        }

        /// <summary>
        /// Sort order comparer. Sorts by priority value.
        /// </summary>
        /// <param name="other">Any other `InteractableState` instance.</param>
        /// <returns>1 if this instance is a greater priority than <c>other</c>. 0 if both are
        /// equal. -1 if this instance is a lesser priority than <c>other</c>.</returns>
        public int CompareTo(InteractableState other)
        {
            // Ascending order: lower Priority values sort first.
            if (Priority > other.Priority) {
                return 1;
            }

            if (Priority < other.Priority) {
                return -1;
            }

            return 0;
        }
    }
}
