/*
 * Builds three promo panels on one shared frame: a white, mostly opaque panel with PromoBase, an
 * animator that switches between Shown and Hidden on the hidden parameter, a top text, a tutorial
 * marker and a PlayMaker FSM from a graph built for that panel. The panels differ only in their
 * buttons, which send PayGems, PurchaseProduct or OpenShop to that FSM. Idle routes these events
 * to Pay, Buy and Shop, and every path from those ends in Unlock or back in Idle. A
 * PurchaseManagerReady event leads to Prices, which refreshes the promo's price labels.
 */
using CalleRio;
using DoozyUI;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The promos shown over a locked section's row: a pack (paid with gems or bought in the
    /// store), a subscription-only category, and the subscription promo section.
    /// </summary>
    public static class PromoContent
    {
        /// <summary>The promo's panel, text, hide animation and FSM.</summary>
        static (RectTransform root, PromoBase promo, PlayMakerFSM fsm) Frame(string name, string textKey)
        {
            // Created without a parent, so the stretch anchors fill nothing until the caller
            // places the returned root under a parent.
            var rt = Ui.Stretch(null, name);
            // Raycast stays on, which is the Image helper's default, so taps on the panel land on
            // it rather than on the row behind it.
            rt.Image(new Color(1f, 1f, 1f, 0.85f));
            var promo = rt.gameObject.AddComponent<PromoBase>();
            var controller = Ui.Controller(name, "Shown");
            controller.State("Shown");
            controller.State("Hidden", 0.5f);
            // Shown is the controller's default state, and the hidden parameter moves between the
            // two states in either direction.
            controller.On("hidden=true", "Hidden");
            controller.On("hidden=false", "Shown");
            rt.gameObject.Animator(controller);
            // A top-stretched strip with a top-centre pivot. A y of -30 puts its top edge 30 units
            // below the panel's top, and a width of -60 against the 0..1 anchors leaves 30 units
            // free on each side, e.g. 1020 wide in a 1080 panel.
            Ui.Rect(rt, "Text", 0f, 1f, 1f, 1f, 0f, -30f, -60f, 100f, 0.5f, 1f).Text(textKey, Colors.Text, 36f);
            promo.TutorialInfoPoint = Ui.Rect(rt, "TutorialInfoPoint", 0.5f, 1f, 0.5f, 1f, 0f, 0f, 10f, 10f).gameObject;
            // Each call builds a new graph, so no two promos share a template.
            return (rt, promo, rt.gameObject.Fsm(name, Graph(name)));
        }

        static FsmTemplate Graph(string name)
        {
            var g = Ui.Graph(name);
            g.State("Idle").On("PayGems", "Pay").On("PurchaseProduct", "Buy").On("OpenShop", "Shop");
            // Registered through Global rather than from Idle, this is the only way into Prices.
            g.Global("PurchaseManagerReady", "Prices");
            g.State("Prices", f =>
            {
                // Refreshes the labels, then Done returns to Idle at once.
                f.GetComponent<PromoBase>().UpdatePriceLabel();
                f.SendEvent("Done");
            }).On("Done", "Idle");
            // PayGems receives the FSM and answers with OK, which unlocks, or NOK, which shows the
            // shortage alert.
            g.State("Pay", f => f.GetComponent<PromoBase>().PayGems(f)).On("OK", "Unlock").On("NOK", "NotEnough");
            g.State("Unlock", f => f.GetComponent<PromoBase>().Unlock());
            g.State("NotEnough", f =>
            {
                // The body gets two arguments: the unlock cost and the user's current gem count,
                // both as plain numbers.
                AlertPopup.ShowAlert("popup_not_enough_gems_title".Localized(),
                    "popup_not_enough_gems_body".Localized(Settings.UnlockCost.ToString(), Toolbox.Shared.User.Gems.ToString()),
                    new[] { "button_okay".Localized() });
                f.SendEvent("Done");
            }).On("Done", "Idle");
            // A pack buys the promo's own product; the subscription promo's buttons set theirs.
            g.State("Buy", f =>
            {
                var promo = f.GetComponent<PromoBase>();
                // For a subscription, the product comes from the FSM's ProductId enum variable,
                // cast back to PurchaseManager.ProductId.
                var product = promo.IsSubscription
                    ? (PurchaseManager.ProductId)f.FsmVariables.GetFsmEnum("ProductId").Value
                    : promo.ProductId;
                // Only a successful purchase that is not a subscription sends Bought and so
                // unlocks. A failed purchase, or a successful subscription, sends Done and returns
                // to Idle.
                var started = Toolbox.Shared.PurchaseManager.BuyProduct(product, result =>
                    f.SendEvent(result.success && !promo.IsSubscription ? "Bought" : "Done"));
                // When the purchase does not start, Done is sent here so the FSM leaves Buy.
                if (!started) f.SendEvent("Done");
            }).On("Bought", "Unlock").On("Done", "Idle");
            g.State("Shop", f =>
            {
                // The shop is a DoozyUI notification, and the FSM returns to Idle without waiting
                // for it.
                UIManager.ShowNotification("ShopPopup");
                f.SendEvent("Done");
            }).On("Done", "Idle");
            return g;
        }

        /// <summary>A pack: a gem button (price in gems) and a buy button (store price).</summary>
        public static GameObject BuildPackPromo()
        {
            var (rt, promo, fsm) = Frame("PackPromo", "promo_pack_body");
            // The two buttons mirror each other about the bottom centre. Each is 400 wide, at x
            // -220 and 220, so they span -420..-20 and 20..420 with a 40-unit gap, and their
            // centres sit 110 above the bottom edge.
            var gems = Ui.UIButton(rt, "GemButton", null, 0.5f, 0f, 0.5f, 0f, -220f, 110f, 400f, 120f);
            gems.SendsEvent(fsm, "PayGems");
            promo.GemLabel = Ui.Label(gems.transform, "Label", "", Colors.ButtonText, 34f);
            var buy = Ui.UIButton(rt, "BuyButton", null, 0.5f, 0f, 0.5f, 0f, 220f, 110f, 400f, 120f);
            buy.SendsEvent(fsm, "PurchaseProduct");
            promo.PriceLabel = Ui.Label(buy.transform, "Label", "", Colors.ButtonText, 34f);
            return rt.gameObject;
        }

        /// <summary>A category that comes with the subscription: its button opens the shop.</summary>
        public static GameObject BuildSubscriptionCategoryPromo()
        {
            var (rt, promo, fsm) = Frame("SubscriptionCategoryPromo", "promo_subscription_category_body");
            // This is the only button, so this promo never pays gems or buys anything itself.
            Ui.UIButton(rt, "ShopButton", "popup_shop_title", 0.5f, 0f, 0.5f, 0f, 0f, 110f, 500f, 120f).SendsEvent(fsm, "OpenShop");
            // The banner sets prices on every locked category's promo; here nothing shows them.
            promo.GemLabel = Ui.Rect(rt, "GemLabel", 0f, 0f, 0f, 0f).Text("", Colors.Text);
            promo.PriceLabel = Ui.Rect(rt, "PriceLabel", 0f, 0f, 0f, 0f).Text("", Colors.Text);
            promo.GemLabel.gameObject.SetActive(false);
            promo.PriceLabel.gameObject.SetActive(false);
            return rt.gameObject;
        }

        /// <summary>The subscription promo section: subscribe with the monthly plan, or see the
        /// shop.</summary>
        public static GameObject BuildSubscriptionPromo()
        {
            // The frame's PromoBase is not needed here and is discarded.
            var (rt, _, fsm) = Frame("SubscriptionPromo", "promo_subscription_body");
            // The label starts as "---", which does not match the Text helper's key pattern, so no
            // Loca is attached to it.
            var subscribe = Ui.UIButton(rt, "SubscribeButton", "---", 0.5f, 0f, 0.5f, 0f, -220f, 110f, 400f, 120f);
            var purchasable = subscribe.gameObject.AddComponent<PurchasableProduct>();
            // The button carries the monthly product and this promo's FSM. The shop button on the
            // right, at x 220, mirrors the pack promo's layout.
            purchasable.productId = PurchaseManager.ProductId.polyisland_sub_m_1;
            purchasable.fsm = fsm;
            Ui.UIButton(rt, "ShopButton", "popup_shop_title", 0.5f, 0f, 0.5f, 0f, 220f, 110f, 400f, 120f).SendsEvent(fsm, "OpenShop");
            return rt.gameObject;
        }
    }
}
