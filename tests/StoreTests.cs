using System;
using System.Linq;
using System.Reflection;
using CalleRio;
using Ez.DataManager.Prefs;
using Example;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using Xunit;

namespace Tests
{
    public class StoreTests
    {
        internal static TestHost Overview()
        {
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
                TapPack1(app, "GemButton");
                Assert.Equal(5, User.Gems);
                Assert.Null(Pack1());
                Assert.True(InCat3Row("cat3_1_001"));
                app.Restart(120);
                Assert.Equal(5, User.Gems);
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
                UnityPurchasing.TestOnlyPurchasesArePaid = true;
                TapPack1(app, "BuyButton");
                Assert.True(User.Inventory.HasCategoryUnlocked("cat3_1"));
                Assert.Null(Pack1());
                Assert.True(InCat3Row("cat3_1_001"));
                app.Run("click SubscribeButton", "wait 2");
                Assert.True(app.Has("[store] paid: polyisland_sub_m_1"));
                Assert.True(User.hasSubscription);
                Assert.True(User.Inventory.HasCategoryUnlocked("cat9_1"));
            }
        }

        [Fact]
        public void WalletTakesOnlyValidAmountsAndReportsChanges()
        {
            var wallet = new User.Wallet(10);
            var changes = new System.Collections.Generic.List<(int, int)>();
            wallet.OnBalanceChange.AddListener((from, to) => changes.Add((from, to)));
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
                Pack1().GetComponent<PlayMakerFSM>().SendEvent("PayGems");
                app.Run("frames 2");
                Assert.Equal(24, User.Gems);
                Assert.False(User.Inventory.HasCategoryUnlocked("cat3_1"));
                Assert.False(app.Has("gems_spent"));
                var screen = app.Screen().ToList();
                Assert.Contains(screen, l => l.Contains("Content/Title \"Not enough gems\""));
                Assert.Contains(screen, l => l.Contains("costs 25 gems and you have 24."));
                Assert.Contains(screen, l => l.Contains("Button1/Label \"Okay\""));
            }
        }

        static IPurchaseReceipt[] Receipt(string product, string transaction) =>
            new CrossPlatformValidator(null, null, null).Validate("{\"Store\":\"StandIn\",\"TransactionID\":\"" + transaction + "\",\"ProductID\":\"" + product + "\"}");

        static object Call(string method, params object[] args) =>
            typeof(PurchaseManager).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Toolbox.Shared.PurchaseManager, args);

        [Fact]
        public void HandlePurchaseRestoresPacksUncountedAndIgnoresForeignReceipts()
        {
            using (new TestHost().Boot())
            {
                var pack2 = Receipt("polyisland_pack_2_normal", "t1");
                Assert.False((bool)Call("IsRestorePurchase", "t1", pack2));
                Assert.True((bool)Call("IsRestorePurchase", "t2", pack2));
                Assert.True((bool)Call("IsRestorePurchase", "t1", new IPurchaseReceipt[0]));

                Call("HandlePurchase", "t2", "polyisland_pack_2_normal", pack2);
                Assert.True(User.Inventory.HasCategoryUnlocked("cat3_2"));
                Assert.Equal(0, EzPrefs.Load(0, "PurchaseCount"));

                Call("HandlePurchase", "t3", "polyisland_pack_4_normal", Receipt("polyisland_pack_5_normal", "t3"));
                Assert.False(User.Inventory.HasCategoryUnlocked("cat4_2"));
                Assert.False(User.Inventory.HasCategoryUnlocked("cat6_1"));

                Call("HandlePurchase", "t4", "polyisland_pack_3_discount", Receipt("polyisland_pack_3_discount", "t4"));
                Assert.True(User.Inventory.HasCategoryUnlocked("cat4_1"));
            }
        }

        [Fact]
        public void PurchasedProductsFindTheirPackByFullOrReducedName()
        {
            using (new TestHost().Boot())
            {
                var pm = Toolbox.Shared.PurchaseManager;
                Assert.True(User.Inventory.OnPurchaseProduct(pm.GetBuyableByProductId("polyisland_pack_1_normal"), false));
                Assert.True(User.Inventory.OnPurchaseProduct(pm.GetBuyableByProductId("polyisland_pack_7_discount"), true));
                Assert.False(User.Inventory.OnPurchaseProduct(pm.GetBuyableByProductId("polyisland_sub_m_1"), false));
                var saved = new Inventory();
                Assert.True(saved.HasCategoryUnlocked("cat3_1"));
                Assert.True(saved.HasCategoryUnlocked("cat8_1"));
                Assert.False(saved.HasCategoryUnlocked("cat4_1"));
            }
        }

        [Fact]
        public void UnsubscribingKeepsAGraceDayAndServerCodesEndItAtOnce()
        {
            using (var app = new TestHost().Boot())
            {
                User.Subscribe();
                Assert.Equal(AppConfig.Shared.GetInt("pack_unlock_cost") / 2, Settings.UnlockCost);
                User.Unsubscribe();
                User.Unsubscribe();
                Assert.True(User.hasSubscription);
                typeof(User).GetField("theUnsubscribeGracePeriodTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(User, DateTime.Now.AddMinutes(-1));
                User.Unsubscribe();
                Assert.False(User.hasSubscription);
                Assert.True(User.DidSubscriptionExpire());
                Assert.False(User.DidSubscriptionExpire());
                app.Run("frames 2");
                Assert.Contains(app.Screen(), l => l.Contains("Title \"Subscription ended\""));

                User.Subscribe();
                User.OnServerValidatedSubscription(0);
                User.OnServerValidatedSubscription(CommManager.NoAnswerCode);
                User.OnServerValidatedSubscription(2);
                Assert.True(User.hasSubscription);
                foreach (var code in new[] { 1, 10, 11 })
                {
                    User.Subscribe();
                    User.OnServerValidatedSubscription(code);
                    Assert.False(User.hasSubscription);
                }
            }
        }
    }
}
