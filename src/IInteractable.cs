/*
 * Contract for objects that hit-test screen points and react to touches and taps.
 */
using UnityEngine;

public interface IInteractable
{
    bool IsTouching(Vector2 screenPoint);
    void OnTouch(int touchCount, Touch[] touches);
    void OnTap(Vector2 screenPoint);
    void OnTouchEnd();
}
