/*
 * Legal information popup: it localizes its texts in Awake and sizes the scroll content to fit the
 * body text in Start. Its two link buttons are forwarded to the shared toolbox, which opens the
 * matching pages.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CalleRio
{
    public class LegalPopup : MonoBehaviour
    {
        public TextMeshProUGUI TitleLabel;
        public TextMeshProUGUI BodyLabel;
        public Button ButtonTermsOfUse;
        public Button ButtonPrivacyPolicy;
        public TextMeshProUGUI LabelTermsOfUse;
        public TextMeshProUGUI LabelPrivacyPolicy;
        public ScrollRect ScrollView;

        private void Awake()
        {
            TitleLabel.SetText("line_legal".Localized());
            BodyLabel.SetText("legal_body".Localized());
            LabelTermsOfUse.SetText("line_terms_of_use".Localized());
            LabelPrivacyPolicy.SetText("line_privacy_policy".Localized());
        }

        private void Start()
        {
            // Preferred size for the body wrapped at the content width with unlimited height; only
            // the height is applied, so the content keeps its laid-out width.
            var size = BodyLabel.GetPreferredValues(ScrollView.content.rect.width, float.PositiveInfinity);
            ScrollView.content.sizeDelta = new Vector2(ScrollView.content.sizeDelta.x, size.y);
            
            // Scrolling is enabled only after a half-second delay through the DelayedCall
            // extension.
            this.DelayedCall(0.5f, ()=>
            {
                ScrollView.enabled = true;
            }, true);
        }

        public void OnTermsOfUseTap()
        {
            Toolbox.Shared.OpenTermsOfServiceURL();
        }

        public void OnPrivacyPolicyTap()
        {
            Toolbox.Shared.OpenPrivacyPolicyURL();
        }
    }
}
