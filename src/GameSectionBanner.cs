using UnityEngine;

namespace CalleRio
{
    /// <summary>
    /// The head of a section: the category's title and, for a locked category, its promo with the
    /// prices; the promo section (no category) shows the subscription promo.
    /// </summary>
    public class GameSectionBanner : MonoBehaviour
    {
        public GameObject TitleLabel;
        public Transform PromoContainer;

        public PromoBase Promo { get; private set; }

        private void Start()
        {
            var section = GetComponentInParent<OverviewGameSection>();
            var category = section.Category;
            var resources = Toolbox.Shared.ResourceManager;

            if (category == null)
            {
                TitleLabel.SetTMPComponentText("promo_title_subscription".Localized());
                Promo = Instantiate(resources.SubscriptionPromoPrefab, PromoContainer).GetComponent<PromoBase>();
                return;
            }

            TitleLabel.SetTMPComponentText(OverviewSettings.LocaKeys[category.Name].Localized());
            section.Icon.sprite = section.GetCategoryIcon();

            if (!category.IsUnlocked())
            {
                // Packs bought with gems or in the store use the first promo, subscription-only
                // categories the second.
                Promo = Instantiate(resources.PromoPrefabs[category.Subscription ? 1 : 0], PromoContainer).GetComponent<PromoBase>();
                Promo.SetRLMPrice(category);
                Promo.SetGemPrice();
            }
        }
    }
}
