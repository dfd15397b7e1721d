/*
 * Passes the end of its removal animation on to Delegate, when set.
 */
using UnityEngine;

namespace CalleRio
{
public class Beam : MonoBehaviour
{
    // PUBLIC MEMBERS
    public IBeam Delegate;

    // UNITY METHODS
    public void OnRemoveAnimationComplete()
    {
        Delegate?.OnBeamRemoved();
    }
}
}
