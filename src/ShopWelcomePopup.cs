/*
 * Fills the trial welcome popup on Start, inserting the localized store price of one fixed
 * subscription product into the description text.
 */
using TMPro;
using UnityEngine;

namespace CalleRio
{
    public class ShopWelcomePopup : MonoBehaviour
    {
        public GameObject tryTitleLabel;
        public GameObject tryDescriptionLabel;

        private void Start()
        {
            var productId = PurchaseManager.ProductId.polyisland_sub_wt_1;
            var buyable = Toolbox.Shared.PurchaseManager.GetBuyableByProductId(productId.ToString());
            tryTitleLabel.SetTMPComponentText("popup_store_try_title".Localized());
            tryDescriptionLabel.SetTMPComponentText("popup_store_try_description".Localized(new [] {buyable.GetLocalizedPrice()}));
        }
    }
}
