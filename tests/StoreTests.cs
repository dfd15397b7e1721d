/*
 * Covers unlocking packs with gems or purchases, the decline and restore paths, the gem wallet and
 * subscription state. Overview boots to the overview and waits a second; PopupTests reuses it as
 * well. The pack tests find the first pack's promo by product id, act on it, then check the gem
 * balance, the inventory, whether the promo is gone and whether the pack's pictures join the cat3
 * row, often again after a Restart to prove the state was saved.
 */
using System;
using System.Linq;
using CalleRio;
using Ez.DataManager.Prefs;
using Example;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests
{
    public class StoreTests
    {
        internal static TestHost Overview()
        {
            // Boots, then waits one more second so the overview has settled before any click.
            var app = new TestHost().ToOverview().Boot(120);
            app.Run("wait 1");
            return app;
        }

        static PromoBase Pack1() =>
            UnityEngine.Object.FindObjectsOfType<PromoBase>().FirstOrDefault(p => p.ProductId == PurchaseManager.ProductId.polyisland_pack_1_normal);

        /// <summary>Scrolls the first pack's promo into view and taps one of its buttons.</summary>
        static void TapPack1(TestHost app, string button)
        {
            app.Run("drag 540 300 540 1500", "wait 1");
            // Taps the screen centre of the named child of the promo, which needs the promo on
            // screen first.
            app.Host.Tap(ScreenPrinter.ScreenCenter((RectTransform)Pack1().transform.Find(button)));
            app.Run("wait 5");
        }

        static bool InCat3Row(string gameId) =>
            UnityEngine.Object.FindObjectsOfType<OverviewGameBox>().Any(b => b.name == gameId && b.GetComponentInParent<OverviewGameSection>().Category.Name == "cat3");

        static User User => Toolbox.Shared.User;

        [Fact]
        public void GemsUnlockAPackThatStaysUnlockedAfterARestart()
        {
            using (var app = Overview())
            {
                User.ReceiveGems(30);
                // The pack costs 25 gems, so 30 leaves 5.
                TapPack1(app, "GemButton");
                Assert.Equal(5, User.Gems);
                Assert.Null(Pack1());
                Assert.True(InCat3Row("cat3_1_001"));
                app.Restart(120);
                Assert.Equal(5, User.Gems);
                // Restart reloads saved state, so both the balance and the unlock persist.
                Assert.True(User.Inventory.HasCategoryUnlocked("cat3_1"));
                Assert.Null(Pack1());
                Assert.True(InCat3Row("cat3_1_001"));
            }
        }

        [Fact]
        public void DeclinedPurchaseLeavesThePackLockedAndShowsTheAlert()
        {
            using (var app = Overview())
            {
                // Without the paid flag the host declines the purchase, and the failure alert
                // comes up.
                TapPack1(app, "BuyButton");
                Assert.True(app.Has("[store] declined: polyisland_pack_1_normal"));
                Assert.Contains(app.Screen(), l => l.Contains("AlertPopup/Canvas/Content/Title \"Purchase failed\""));
                Assert.False(User.Inventory.HasCategoryUnlocked("cat3_1"));
                Assert.NotNull(Pack1());
            }
        }

        [Fact]
        public void RestoreOnThisHostShowsThatNothingWasRestored()
        {
            using (var app = Overview())
            {
                app.Run("click FooterContent/ShopButton", "wait 1", "click RestoreButton", "wait 1");
                Assert.Contains(app.Screen(), l => l.Contains("AlertPopup/Canvas/Content/Title \"Nothing restored\""));
            }
        }

        [Fact]
        public void PaidPurchasesUnlockThePackAndSubscribe()
        {
            using (var app = Overview())
            {
                // From here on purchases succeed, for the pack and the subscription alike.
                UnityPurchasing.TestOnlyPurchasesArePaid = true;
                TapPack1(app, "BuyButton");
                Assert.True(User.Inventory.HasCategoryUnlocked("cat3_1"));
                Assert.Null(Pack1());
                Assert.True(InCat3Row("cat3_1_001"));
                app.Run("click SubscribeButton", "wait 2");
                Assert.True(app.Has("[store] paid: polyisland_sub_m_1"));
                Assert.True(User.hasSubscription);
                // Subscribing also unlocks cat9_1.
                Assert.True(User.Inventory.HasCategoryUnlocked("cat9_1"));
            }
        }

        [Fact]
        public void WalletTakesOnlyValidAmountsAndReportsChanges()
        {
            var wallet = new User.Wallet(10);
            var changes = new System.Collections.Generic.List<(int, int)>();
            // The listener records each change as an (old, new) balance pair.
            wallet.OnBalanceChange.AddListener((from, to) => changes.Add((from, to)));
            // Trace from 10: -1 is refused; 0 is accepted but changes nothing, so no event; +5
            // gives (10, 15); 16 exceeds the balance and -1 is negative, both refused; removing 15
            // gives (15, 0).
            Assert.False(wallet.Add(-1));
            Assert.True(wallet.Add(0));
            Assert.True(wallet.Add(5));
            Assert.False(wallet.Remove(16));
            Assert.False(wallet.Remove(-1));
            Assert.True(wallet.Remove(15));
            Assert.Equal(0, wallet.Balance);
            Assert.Equal(new[] { (10, 15), (15, 0) }, changes);
        }

        [Fact]
        public void TooFewGemsChangeNothingAndTellTheUser()
        {
            using (var app = Overview())
            {
                User.ReceiveGems(24);
                app.Run("drag 540 300 540 1500", "wait 1");
                // Sends PayGems straight to the promo's state machine instead of tapping its
                // button.
                Pack1().GetComponent<PlayMakerFSM>().SendEvent("PayGems");
                app.Run("frames 2");
                Assert.Equal(24, User.Gems);
                Assert.False(User.Inventory.HasCategoryUnlocked("cat3_1"));
                // With 24 of 25 gems nothing is spent: balance, inventory and the gems_spent log
                // stay unchanged, and the alert names both amounts.
                Assert.False(app.Has("gems_spent"));
                var screen = app.Screen().ToList();
                Assert.Contains(screen, l => l.Contains("Content/Title \"Not enough gems\""));
                Assert.Contains(screen, l => l.Contains("costs 25 gems and you have 24."));
                Assert.Contains(screen, l => l.Contains("Button1/Label \"Okay\""));
            }
        }

        [Fact]
        public void PurchasedProductsFindTheirPackByFullOrReducedName()
        {
            using (new TestHost().Boot())
            {
                var pm = Toolbox.Shared.PurchaseManager;
                // pack_1_normal unlocks cat3_1 and pack_7_discount, passed true, unlocks cat8_1;
                // the subscription product matches no pack and returns false.
                Assert.True(User.Inventory.OnPurchaseProduct(pm.GetBuyableByProductId("polyisland_pack_1_normal"), false));
                Assert.True(User.Inventory.OnPurchaseProduct(pm.GetBuyableByProductId("polyisland_pack_7_discount"), true));
                Assert.False(User.Inventory.OnPurchaseProduct(pm.GetBuyableByProductId("polyisland_sub_m_1"), false));
                // A fresh Inventory reads the saved state, proving the unlocks were persisted.
                var saved = new Inventory();
                Assert.True(saved.HasCategoryUnlocked("cat3_1"));
                Assert.True(saved.HasCategoryUnlocked("cat8_1"));
                Assert.False(saved.HasCategoryUnlocked("cat4_1"));
            }
        }

        [Fact]
        public void UnsubscribingKeepsAGraceDayAndAHardServerCodeEndsItAtOnce()
        {
            using (new TestHost().ToOverview().Boot())
            {
                User.Subscribe();
                // A subscription halves the unlock cost, using integer division.
                Assert.Equal(AppConfig.Shared.GetInt("pack_unlock_cost") / 2, Settings.UnlockCost);
                User.Unsubscribe();
                // After Unsubscribe, server code 2 keeps the subscription within its grace time,
                // while code 1 ends it at once.
                User.OnServerValidatedSubscription(2);
                Assert.True(User.hasSubscription);
                User.OnServerValidatedSubscription(1);
                Assert.False(User.hasSubscription);
            }
        }

        [Fact]
        public void ASubscriptionPastItsGraceDayEndsOnStartAndTheOverviewTellsItOnce()
        {
            using (var app = Overview())
            {
                User.Subscribe();
                // Saved a day after the store stopped listing it: the grace day has passed.
                var data = Util.StringToJSON(EzPrefs.Load("", "UserData", true, 0));
                data["unsubscribeGracePeriodTime"] = DateTime.Now.AddMinutes(-1).Ticks.ToString();
                EzPrefs.Save(EzPrefs.Encrypt(Util.JSONToString(data), 0), "UserData");
                app.Restart(120);
                // On restart the grace time is found over, so the subscription ends and the notice
                // shows.
                Assert.False(User.hasSubscription);
                Assert.Contains(app.Screen(), l => l.Contains("AlertPopup/Canvas/Content/Title \"Subscription ended\""));
                // The notice's button opens the shop.
                app.Run("click AlertPopup/Canvas/Content/Button1", "wait 1");
                Assert.NotNull(GameObject.Find("ShopPopup"));
                // Moving through the shop, settings and back raises no second notice.
                app.Run("click ShopPopup/Canvas/Content/CloseButton", "wait 1", "click SettingsButton", "wait 1", "click BackButton", "wait 1");
                Assert.Null(Util.GetTopNotification());
            }
        }
    }
}
