/*
 * Turns a button into a purchase trigger for one store product. Awake looks up the product by its
 * id name; only if it is found does it hook the click, copy the amount for consumables and set the
 * button label. The label is the localized store price, or the localized custom label when one is
 * set. A click hands the product id and this component to the state machine and fires its
 * PurchaseProduct event.
 */
using DoozyUI;
using TMPro;
using UnityEngine;

namespace CalleRio
{
    public class PurchasableProduct : MonoBehaviour
    {
        public PurchaseManager.ProductId productId;
        public int amount;
        public PlayMakerFSM fsm;
        public string customPriceLabel;

        private UIButton theButton;
        private TextMeshProUGUI theButtonLabel;
        private PurchaseManager.Buyable theBuyableProduct;

        private void Awake()
        {
            theButton = transform.GetComponent<UIButton>();
            theButtonLabel = transform.GetComponentInChildren<TextMeshProUGUI>();
            
            theBuyableProduct = Toolbox.Shared.PurchaseManager.GetBuyableByProductId(productId.ToString());
            if (theBuyableProduct != null)
            {
                theButton.OnClick.AddListener(OnClick);

                if (theBuyableProduct.productType == UnityEngine.Purchasing.ProductType.Consumable)
                {
                    // For consumables the store's amount overrides the value set in the inspector.
                    amount = theBuyableProduct.amount;
                }

                if (string.IsNullOrEmpty(customPriceLabel))
                {
                    theButtonLabel.SetText(theBuyableProduct.GetLocalizedPrice());        
                }
                else
                {
                    theButtonLabel.SetText(customPriceLabel.Localized());
                }
            }
        }

        public void OnClick()
        {
            // Both variables are set before the event is sent, so the state entered on
            // PurchaseProduct can read them.
            fsm.FsmVariables.GetFsmEnum("ProductId").Value = productId;
            fsm.FsmVariables.GetFsmObject("PurchasableProduct").Value = this;
            fsm.SendEvent("PurchaseProduct");
        }
    }
}
