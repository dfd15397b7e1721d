/*
 * Fills the store popup's texts with localized strings on Start and shows one randomly chosen art
 * sprite.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CalleRio
{
    public class ShopPopup : MonoBehaviour
    {
        public GameObject titleLabel;
        public GameObject descriptionLabel;

        public GameObject benefit1Label;
        public GameObject benefit2Label;
        public GameObject benefit3Label;
        public GameObject benefit4Label;
        
        public GameObject infoLabel;

        public Image artContainer;
        public Sprite[] availableArtPieces;

        private void Start()
        {
            titleLabel.SetTMPComponentText("popup_store_title".Localized());
            // The description label is optional and is skipped when unassigned.
            if (descriptionLabel != null)
            {
                descriptionLabel.SetTMPComponentText("popup_store_description".Localized());    
            }
            
            if (availableArtPieces != null && availableArtPieces.Length > 0)
            {
                // Integer Random.Range excludes the upper bound, so with 3 sprites it picks 0, 1
                // or 2. With no sprites the container keeps its existing image.
                artContainer.sprite = availableArtPieces[UnityEngine.Random.Range(0, availableArtPieces.Length)];
            }

            // The four benefit labels are fixed slots, each with its own text key.
            benefit1Label.SetTMPComponentText("popup_store_premium_remove_ads".Localized());
            benefit2Label.SetTMPComponentText("popup_store_premium_discount".Localized());
            benefit3Label.SetTMPComponentText("popup_store_premium_double_rewards".Localized());
            benefit4Label.SetTMPComponentText("popup_store_premium_unlocked_art".Localized());
            
            // The info text uses the same key on every platform.
            infoLabel.SetTMPComponentText("popup_store_info_android".Localized());
        }
    }
}
