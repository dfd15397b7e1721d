/*
 * Backs a promotion for a puzzle category that can be unlocked with gems or bought as a store
 * product. SetRLMPrice stores the category and fills the price label from the matching buyable,
 * whose product depends on whether the user has a subscription. PayGems tries to spend the unlock
 * cost and reports OK or NOK to the calling state machine. Unlock plays a sound, unlocks the
 * sub-category in the overview and logs an analytics event.
 */
using DoozyUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CalleRio
{
    public class PromoBase : MonoBehaviour
    {
        private PuzzleCategoryBase theCategory;
        private PurchaseManager.Buyable theBuyable;
        
        public TextMeshProUGUI PriceLabel;
        public TextMeshProUGUI GemLabel;
        public GameObject TutorialInfoPoint;
        
        public bool IsPremium => theCategory != null && theCategory.Premium;
        /// <summary>
        /// Without a category this counts as a subscription promo, while IsPremium is false in that
        /// case.
        /// </summary>
        public bool IsSubscription => theCategory == null || theCategory.Subscription;
        public PurchaseManager.ProductId ProductId
        {
            get
            {
                var buyable = GetBuyable();
                if (buyable != null)
                {
                return buyable.productId;
                }

                // Fallback product id when no category is set or the store has no product for its
                // pack name.
                return PurchaseManager.ProductId.polyisland_product_unavailable;
            }
        }
        

        private PurchaseManager.Buyable GetBuyable()
        {
            if (theCategory != null)
            {
                // Subscribers are offered the category's reduced pack and everyone else the
                // regular pack.
                var productId = Toolbox.Shared.User.hasSubscription
                    ? theCategory.ReducedPackName
                    : theCategory.PackName;
                return Toolbox.Shared.PurchaseManager.GetBuyableByProductId(productId);
            }

            return null;
        }

        public void SetGemPrice()
        {
            GemLabel.SetText("line_gem_cost".Localized(new [] {Settings.UnlockCost.ToString()}));
        }

        public void SetRLMPrice(PuzzleCategoryBase category)
        {
            theCategory = category;

            // A null category still clears the stored one but leaves the price label unchanged.
            if (category != null)
            {
                var buyable = GetBuyable();
                if (buyable != null)
                {
                    PriceLabel.SetText(buyable.GetLocalizedPrice("button_buy".Localized()));    
                }
                else
                {
                    // Plain localized buy text when the store has no matching product.
                    PriceLabel.SetText("button_buy".Localized());
                }
            }
        }

        public void UpdatePriceLabel()
        {
            SetRLMPrice(theCategory);
        }

        public void PayGems(PlayMakerFSM sender)
        {
            // PayGems and Unlock both read the category stored earlier by SetRLMPrice.
            if (Toolbox.Shared.User.PayGems(Settings.UnlockCost, theCategory.Name))
            {
                Toolbox.Shared.User.Inventory.AddUnlockedCategory(theCategory.Name);
                sender.SendEvent("OK");
            }
            else
            {
                sender.SendEvent("NOK");     
            }
        }

        public void Unlock()
        {
            Toolbox.Shared.Audio.PlaySound("pack_unlock");
            Toolbox.Shared.Overview.UnlockSubCategory(theCategory);
            Toolbox.Shared.FirebaseManager.Analytics.PackUnlocked(theCategory.Name);
        }
    }
}
