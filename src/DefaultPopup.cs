/*
 * Common popup behaviour: on mobile it shrinks the content on large screens, and it hides the
 * banner ad for as long as the popup exists. It plays an opening sound on Start and shows the
 * banner again on destroy.
 */
using UnityEngine;

namespace CalleRio
{
    public class DefaultPopup : MonoBehaviour
    {
        public RectTransform Content;

        private void Awake()
        {
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // Physical size comes from pixels and dots per inch. For example, 1536x2048 at 264
                // dpi gives about 5.8 by 7.8 inches, a 9.7-inch diagonal, which lands in the 0.8
                // band.
                float screenWidthInInches = Screen.width / Screen.dpi;
                float screenHeightInInches = Screen.height / Screen.dpi;
                float screenDiagonalInInches = Mathf.Sqrt(Mathf.Pow(screenWidthInInches, 2) + Mathf.Pow(screenHeightInInches, 2));
                
                // Screens of 10 inches or more get 60 percent scale and 7 to under 10 inches get
                // 80 percent; smaller screens keep full scale.
                if (screenDiagonalInInches >= 10)
                {
                    Content.localScale *= 0.6f;
                }
                else if (screenDiagonalInInches >= 7)
                {
                    Content.localScale *= 0.8f;
                }
            }
            Toolbox.Shared.AdManager.HideBanner();
        }

        private void Start()
        {
            Toolbox.Shared.Audio.PlaySound("popup_open");
        }

        private void OnDestroy()
        {
            Toolbox.Shared.AdManager.ShowBanner();
        }
    }
}
