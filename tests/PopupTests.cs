/*
 * Drives alert popups, hint bubbles and localization through a booted app and checks callbacks,
 * the screen dump and the top notification. Most tests start from StoreTests.Overview, show a
 * popup through its static API, advance frames or seconds with app.Run, then read app.Screen or
 * Util.GetTopNotification to see what is still open. Across these tests a button runs just its own
 * callback and closes its popup, and with nothing open GetTopNotification returns null. The two
 * localization tests boot without reaching the overview, as they need only the loaded texts.
 */
using System.Collections.Generic;
using System.Linq;
using CalleRio;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Tests
{
    public class PopupTests
    {
        [Fact]
        public void AlertButtonsRunTheirCallbacksAndCloseIt()
        {
            using (var app = StoreTests.Overview())
            {
                // Each callback appends a tag, so both the order and the count of calls can be
                // checked against one list.
                var ran = new List<string>();
                AlertPopup.ShowAlert("Title A", "Body A", new[] { "One", "Two" },
                    new UnityAction[] { () => ran.Add("one"), () => ran.Add("two") }, () => ran.Add("close"));
                // Two frames let the popup build its buttons before the screen dump is read.
                app.Run("frames 2");
                var screen = app.Screen().ToList();
                Assert.Contains(screen, l => l.Contains("AlertPopup/Canvas/Content/Title \"Title A\""));
                Assert.Contains(screen, l => l.Contains("AlertPopup/Canvas/Content/Button2/Label \"Two\""));
                // Two labels produce exactly two buttons, so no Button3 appears.
                Assert.DoesNotContain(screen, l => l.Contains("Button3"));
                app.Run("click Button2", "frames 2");
                // Clicking Button2 runs only the second callback; neither the first nor the close
                // callback is called, yet the popup is gone.
                Assert.Equal(new[] { "two" }, ran);
                Assert.Null(Util.GetTopNotification());

                AlertPopup.ShowAlert("Title B", "Body B", new[] { "One" }, new UnityAction[] { () => ran.Add("one") }, () => ran.Add("close"));
                // The close button runs only the close callback, so the list grows from ["two"] to
                // ["two", "close"].
                app.Run("frames 2", "click CloseButton", "frames 2");
                Assert.Equal(new[] { "two", "close" }, ran);
                Assert.Null(Util.GetTopNotification());
            }
        }

        [Fact]
        public void TheNewestPopupTakesTapsAndTheBackKeyFirst()
        {
            using (var app = StoreTests.Overview())
            {
                // Clicking MonthlyButton inside the shop brings up an alert over it, leaving two
                // popups stacked.
                app.Run("click FooterContent/ShopButton", "wait 1", "click MonthlyButton", "wait 1");
                // The click aimed at the shop's close button does not close the shop while the
                // alert covers it, so the alert stays on top and the shop reappears after the
                // first escape.
                app.Run("click ShopPopup/Canvas/Content/CloseButton", "wait 1");
                Assert.Equal("AlertPopup", Util.GetTopNotification().name);
                // Each escape closes only the top popup: first the alert, then the shop.
                app.Run("key escape", "wait 1");
                Assert.Equal("ShopPopup", Util.GetTopNotification().name);
                app.Run("key escape", "wait 1");
                Assert.Null(Util.GetTopNotification());
            }
        }

        [Fact]
        public void HintBubbleClosesOnATapAndCallsBack()
        {
            using (var app = StoreTests.Overview())
            {
                var anchor = GameObject.Find("WalletGems").transform.Find("Background");
                bool shown = false, closed = false;
                // The two trailing callbacks report when the bubble has appeared and when it has
                // closed.
                var bubble = InfoText.ShowBelow("Gems live here", anchor.gameObject, true, 0f, 0f, () => shown = true, () => closed = true);
                app.Run("wait 1");
                Assert.True(shown);
                Assert.Contains(app.Screen(), l => l.Contains("InfoBox(Clone)/Label \"Gems live here\""));
                // The bubble sits below its anchor, compared by the y of their screen centres.
                Assert.True(ScreenPrinter.ScreenCenter((RectTransform)bubble.transform).y < ScreenPrinter.ScreenCenter((RectTransform)anchor).y);
                // A tap closes the bubble: IsShowing turns false at once, while the closed
                // callback and the destruction of the bubble object follow only after a wait.
                app.Run("tap 300 1840");
                Assert.False(InfoText.IsShowing);
                app.Run("wait 1");
                Assert.True(closed);
                // The comparison goes through Unity's == operator, so a destroyed object counts as
                // null.
                Assert.True(bubble == null);

                // Given no callbacks and 1f as the last argument, this bubble is gone after two
                // seconds without any tap.
                InfoText.ShowAbove("Soon gone", anchor.gameObject, false, 1f);
                app.Run("wait 2");
                Assert.False(InfoText.IsShowing);

                // A bubble destroyed with its canvas is no longer shown.
                InfoText.ShowAbove("Left behind", anchor.gameObject);
                app.Restart(0);
                Assert.False(InfoText.IsShowing);
            }
        }

        [Fact]
        public void AlertWithoutCloseButtonClosesThroughItsFirstCallback()
        {
            using (var app = StoreTests.Overview())
            {
                var ran = new List<string>();
                AlertPopup.ShowAlertWithoutCloseButton("T", "B", new[] { "One", "Two" },
                    new UnityAction[] { () => ran.Add("one"), () => ran.Add("two") });
                app.Run("frames 2");
                // Without a close button the back key is the only way out that needs no choice.
                Assert.DoesNotContain(app.Screen(), l => l.Contains("AlertPopup/Canvas/Content/CloseButton"));
                app.Run("key escape", "frames 2");
                // Escape runs the first button's callback only, and that also closes the alert.
                Assert.Equal(new[] { "one" }, ran);
                Assert.Null(Util.GetTopNotification());

                // With no buttons or callbacks given, escape still closes the alert.
                AlertPopup.ShowAlertWithoutCloseButton("T", "B");
                app.Run("frames 2", "key escape", "frames 2");
                Assert.Null(Util.GetTopNotification());
            }
        }

        [Fact]
        public void TopNotificationIsTheOneWithTheHighestSortingOrder()
        {
            using (var app = StoreTests.Overview())
            {
                Assert.Null(Util.GetTopNotification());
                // Orders -10, -3 and -7 make the second popup the highest, since -3 is the
                // largest.
                var popups = new[] { -10, -3, -7 }.Select(order =>
                {
                    var popup = AlertPopup.ShowAlert("T", "B");
                    popup.transform.Find("Canvas").GetComponent<Canvas>().sortingOrder = order;
                    return popup.transform;
                }).ToList();
                Assert.Same(popups[1], Util.GetTopNotification());
                // Dropping it to -20 leaves -7 as the highest, so the third popup is now on top;
                // the choice follows the current sortingOrder, not the order of creation.
                popups[1].Find("Canvas").GetComponent<Canvas>().sortingOrder = -20;
                Assert.Same(popups[2], Util.GetTopNotification());
            }
        }

        /// <summary>
        /// Builds a bare TextMeshPro text outside any canvas, enough for Loca to write into.
        /// </summary>
        static TMP_Text NewText() => new GameObject("Text").AddComponent<TextMeshProUGUI>();

        [Fact]
        public void LocaFillsItsTextsOnlyWhenTheListsMatch()
        {
            using (new TestHost().Boot())
            {
                var texts = new[] { NewText(), NewText() };
                var loca = new GameObject("Loca").AddComponent<Loca>();
                // The part after '|' supplies comma-separated arguments, here 25 and 3, as the
                // expected text below shows.
                loca.keys = new[] { "button_okay", "popup_not_enough_gems_body|25,3" };
                loca.textObjects = new[] { texts[0].gameObject };
                loca.UpdateLoca();
                // Two keys against one text object fill nothing; the null check covers a text that
                // was never set.
                Assert.Equal("", texts[0].text ?? "");
                loca.textObjects = texts.Select(t => t.gameObject).ToArray();
                // With equal lengths, each key fills the text at the same index.
                loca.UpdateLoca();
                Assert.Equal("Okay", texts[0].text);
                Assert.Equal("This pack costs 25 gems and you have 3. Finish pictures to earn more.", texts[1].text);
            }
        }

        [Fact]
        public void LocalizedFillsArgumentsAndGivesBackAMissingKey()
        {
            using (new TestHost().Boot())
            {
                Assert.Equal("The purchase did not go through (PaymentDeclined).", "popup_purchase_fail_body".Localized("PaymentDeclined"));
                Assert.Equal("Okay", "button_okay".Localized());
                // An unknown key comes back unchanged, with or without arguments.
                Assert.Equal("no_such_key", "no_such_key".Localized());
                Assert.Equal("no_such_key", "no_such_key".Localized("x"));
            }
        }
    }
}
