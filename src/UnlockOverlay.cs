/*
 * Plays the unlock feedback: it activates the overlay, restarts its show animation, fades the
 * background in and hides the subsection's promo. After 2.5 s it asks the delegate to remove the
 * subsection, fades out, deactivates itself and reports UnlockEnd. Delegate may be null, and its
 * calls come in the order start, remove, end.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace CalleRio
{
    public class UnlockOverlay : MonoBehaviour
    {
        public Image Background;
        public TextMeshProUGUI Label;

        public IUnlockOverlay Delegate;

        public void Unlock(OverviewGameSection parentSection, OverviewGameSection subSection)
        {
            gameObject.SetActive(true);
            gameObject.GetComponent<Animator>().Play("UnlockPackFeedbackShow", -1, 0f);
            Delegate?.UnlockStart();
            Background.DOFade(1f, 0.4f);
            subSection.GetComponentInChildren<PromoBase>().GetComponent<Animator>().SetBool("hidden", true);

            this.DelayedCall(2.5f, () =>
            {
                Delegate?.UnlockRemoveSubSection();
                Background.DOFade(0f, 0.4f).OnComplete(() =>
                {
                    gameObject.SetActive(false);
                    Delegate?.UnlockEnd();
                });
            }, true);
        }
    }
}
