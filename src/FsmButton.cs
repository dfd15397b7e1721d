/*
 * Forwards a click to TargetFSM as an event named by the string argument.
 */
using UnityEngine;

public class FsmButton : MonoBehaviour
{
    public PlayMakerFSM TargetFSM;

    public void OnClick(string buttonName)
    {
        // Unity's object truth test skips the send when TargetFSM is unassigned or destroyed.
        if (TargetFSM)
        {
            TargetFSM.SendEvent(buttonName);
        }
    }
}
