using UnityEngine;

/// <summary>
/// Tracks the state of a mouse button. Handles being pressed and released.
/// </summary>
public class MouseInputState
{
    /// <summary>
    /// Available states.
    /// </summary>
    public enum TouchState
    {
        /// <summary>
        /// None is idle and yields no touch. Up lasts one Track call, so a release is reported
        /// exactly once.
        /// </summary>
        None,
        Up,
        Down,
        Stationary,
        Moved
    }

    /// <summary>
    /// ID of the mouse button tracked by this instance. The left mouse button is #0, while the
    /// right mouse button is #1.
    /// </summary>
    private readonly int theButtonId;

    /// <summary>
    /// Creates a new instance tracking `buttonId`.
    /// </summary>
    /// <param name="buttonId">ID of the mouse button to be tracked. The left mouse button is #0,
    /// while the right mouse button is #1.</param>
    public MouseInputState(int buttonId)
    {
        theButtonId = buttonId;

        State = TouchState.None;
        Phase = TouchPhase.Ended;
        CtrlState = TouchState.Up;
        // CtrlPosition stays at its zero default until Control is first pressed.
        Position = Vector3.zero;
    }

    /// <summary>
    /// Position of the mouse when the Control key was pressed, shifted along with the mouse
    /// while Shift is held.
    /// </summary>
    public Vector3 CtrlPosition { get; private set; }

    /// <summary>
    /// Current mouse position.
    /// </summary>
    public Vector3 Position { get; private set; }

    /// <summary>
    /// Change in mouse position.
    /// </summary>
    public Vector3 DeltaPosition { get; private set; }

    /// <summary>
    /// Current state.
    /// </summary>
    public TouchState State { get; private set; }

    /// <summary>
    /// Touch phase of the current state.
    /// </summary>
    public TouchPhase Phase { get; private set; }

    /// <summary>
    /// Current state of the Control modifier key.
    /// </summary>
    public TouchState CtrlState { get; private set; }

    /// <summary>
    /// Tracks the state of the mouse.
    /// </summary>
    public void Track()
    {
        // The delta is taken before Position is updated. The first call measures from zero, e.g. a
        // mouse at (300,200) gives a delta of (300,200).
        DeltaPosition = (Input.mousePosition - Position);
        Position = Input.mousePosition;

        switch (CtrlState) {
            case TouchState.Up:
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
                    CtrlState = TouchState.Down;
                    // The anchor is captured only on the press, not while Control stays held.
                    CtrlPosition = Input.mousePosition;
                }
                break;

            case TouchState.Down:
                if (!Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl)) {
                    CtrlState = TouchState.Up;
                }
                break;
        }

        // Shift drags the anchor by the mouse delta, with or without Control, so the mirrored
        // contact keeps its offset.
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
            CtrlPosition += DeltaPosition;
        }

        switch (State) {
            case TouchState.None:
                // Began lasts one Track call. The next call moves to Stationary, Moved or Up.
                if (Input.GetMouseButtonDown(theButtonId)) {
                    State = TouchState.Down;
                    Phase = TouchPhase.Began;
                }
                break;

            case TouchState.Down:
            case TouchState.Stationary:
            case TouchState.Moved:
                if (Input.GetMouseButtonUp(theButtonId)) {
                    State = TouchState.Up;
                    Phase = TouchPhase.Ended;
                } else if (Mathf.Approximately(DeltaPosition.magnitude, 0f)) {
                    State = TouchState.Stationary;
                    Phase = TouchPhase.Stationary;
                } else {
                    State = TouchState.Moved;
                    Phase = TouchPhase.Moved;
                }
                break;

            case TouchState.Up:
                // A press right after the release frame restarts at Began without passing through
                // None.
                if (Input.GetMouseButtonDown(theButtonId)) {
                    State = TouchState.Down;
                    Phase = TouchPhase.Began;
                } else {
                    State = TouchState.None;
                    Phase = TouchPhase.Ended;
                }
                break;
        }
    }
}
