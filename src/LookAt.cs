/*
 * Turns this transform toward LookAtObject every frame, in edit mode too, and can move that target
 * onto another transform, either tweened or at once.
 */
using UnityEngine;
using DG.Tweening;

namespace CalleRio
{
    [ExecuteInEditMode]
    public class LookAt : MonoBehaviour
    {
        public Transform LookAtObject;

        void LateUpdate()
        {
            if (LookAtObject != null)
            {
                transform.LookAt(LookAtObject);
            }
        }

        public void MoveToTarget(Transform target, bool animated = true)
        {
            if (LookAtObject != null)
            {
                if (animated)
                {
                    // The target moves, not this object; LateUpdate keeps re-aiming during the 0.4
                    // second ease.
                    LookAtObject.DOMove(target.position, 0.4f)
                        .SetEase(Ease.InOutExpo);
                }
                else
                {
                    LookAtObject.transform.position = target.position;
                }
            }
        }
    }
}
