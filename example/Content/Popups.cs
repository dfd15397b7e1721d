/*
 * Builds every popup in code and registers it with UIManager under the name that ShowNotification
 * is later called with, and registers the InfoBox as an Engine resource. Each popup starts from
 * Frame, which builds the shared object tree and a PlayMaker graph with Shown, Close and Back
 * states. The builder for each popup then adds its own component, labels and buttons, and some
 * builders add more states to that same graph afterwards. PopupOrder raises a newly created
 * popup's canvas above the topmost open notification. Buy buttons carry a PurchasableProduct that
 * points at the popup's FSM, and the states added by Purchases close the popup when a purchase
 * succeeds or return to Shown when it fails.
 */
using System;
using CalleRio;
using DoozyUI;
using HutongGames.PlayMaker;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The popup prefabs, registered for UIManager.ShowNotification under the names the scripts
    /// use, each tagged Notification with a child Canvas holding its sorting order and an FSM whose
    /// close events hide it; and the InfoBox for the tutorial bubbles.
    /// </summary>
    public static class Popups
    {
        /// <summary>
        /// These names are the strings callers use, for example ShopPopup, ShopWelcomePopup and
        /// UpdatePopup from the main scene's UI graph and ShopPopup from UnlockPuzzle's Shop state,
        /// so a rename must be made everywhere.
        /// </summary>
        public static void Register()
        {
            UIManager.RegisterNotification("AlertPopup", Alert());
            UIManager.RegisterNotification("NotePopup", Note());
            UIManager.RegisterNotification("LegalPopup", Legal());
            UIManager.RegisterNotification("ShopPopup", Shop());
            UIManager.RegisterNotification("ShopWelcomePopup", ShopWelcome());
            UIManager.RegisterNotification("UpdatePopup", Update());
            UIManager.RegisterNotification("UnlockPuzzlePopup", UnlockPuzzle());
            UIManager.RegisterNotification("AdLoadingPopup", AdLoading());
            Engine.RegisterResource("InfoBox", InfoBox());
        }

        /// <summary>
        /// Holds the three pieces that the builders extend after Frame: the root, the panel for
        /// content, and the FSM for adding events and states.
        /// </summary>
        sealed class Parts
        {
            public GameObject Root;
            public RectTransform Panel;
            public PlayMakerFSM Fsm;
        }

        /// <summary>The shared frame: dimmed background, centred panel, DefaultPopup and the FSM.
        /// Its graph closes the popup on Close and the back key, and on the extra events given.</summary>
        static Parts Frame(string name, float height, params string[] closeEvents)
        {
            var root = Ui.Stretch(null, name);
            // Notification must be a defined tag; it marks each popup root as a notification.
            root.gameObject.tag = "Notification";
            var canvasRect = Ui.Stretch(root, "Canvas");
            var canvas = canvasRect.gameObject.AddComponent<Canvas>();
            // With overrideSorting set, this nested canvas sorts by its own order of 100 rather
            // than by its parent's, which gives PopupOrder a value to raise.
            canvas.overrideSorting = true;
            canvas.sortingOrder = 100;
            // A nested canvas needs its own GraphicRaycaster for the buttons inside it to receive
            // clicks.
            canvasRect.gameObject.AddComponent<GraphicRaycaster>();
            root.gameObject.AddComponent<PopupOrder>();
            Ui.Stretch(canvasRect, "Dim").Image(Colors.Dim);
            var panel = Ui.Rect(canvasRect, "Content", 0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 900f, height);
            panel.Image(Colors.Panel);

            var notification = root.gameObject.AddComponent<UINotification>();
            // The panel's UIElement is the container whose OnOutAnimationsStart the UI graph
            // listens to in order to learn that a popup is closing.
            notification.notificationContainer = panel.gameObject.AddComponent<UIElement>();
            root.gameObject.AddComponent<DefaultPopup>().Content = panel;

            var graph = Ui.Graph(name);
            // Extra close events send Shown to Close as well; Alert passes Button1, Button2 and
            // Button3, so each of those events closes it.
            var shown = graph.State("Shown").On("Close", "Close").On("BackButton", "Back");
            foreach (var e in closeEvents) shown.On(e, "Close");
            // Close and Back have no outgoing transitions; they hide the notification and the FSM
            // stays where it is.
            graph.State("Close", f => f.GetComponent<UINotification>().HideNotification());
            graph.State("Back", f =>
            {
                // Only popups that carry an AlertPopup get OnClose here, so on an alert the back
                // key goes through the same OnClose call as its X button.
                f.GetComponent<AlertPopup>()?.OnClose();
                f.GetComponent<UINotification>().HideNotification();
            });
            var fsm = root.gameObject.Fsm(name, graph);
            return new Parts { Root = root.gameObject, Panel = panel, Fsm = fsm };
        }

        /// <summary>Sorts a shown popup above the popups already open, so the newest is on top.</summary>
        sealed class PopupOrder : MonoBehaviour
        {
            void Awake()
            {
                // This popup is listed last, so on a tie the game's own pick is the older popup.
                var top = Util.GetTopNotification();
                // When this popup is already the top notification, it keeps the order of 100 set
                // in Frame.
                if (top == transform) return;
                var canvas = transform.Find("Canvas").GetComponent<Canvas>();
                // The order becomes one above the current top popup but never drops below its own
                // value: with the top at 100 the new one gets 101, and with the top at 104 it gets
                // 105.
                canvas.sortingOrder = Mathf.Max(canvas.sortingOrder, top.Find("Canvas").GetComponent<Canvas>().sortingOrder + 1);
            }
        }

        /// <summary>
        /// Makes a full-width text row in the panel; an empty key leaves the text for the popup's
        /// component to fill in.
        /// </summary>
        static TextMeshProUGUI Text(RectTransform panel, string name, float y, float h, float size = 40f, string key = "") =>
            Ui.Rect(panel, name, 0f, 1f, 1f, 1f, 0f, y, -80f, h, 0.5f, 1f).Text(key, Colors.Text, size);

        static UIButton CloseButton(Parts p)
        {
            var close = Ui.UIButton(p.Panel, "CloseButton", "X", 1f, 1f, 1f, 1f, -60f, -60f, 90f, 90f, "Close");
            // The X button sends Close to the popup's own FSM, which hides it.
            close.SendsEvent(p.Fsm, "Close");
            return close;
        }

        static GameObject Alert()
        {
            var p = Frame("AlertPopup", 700f, "Button1", "Button2", "Button3");
            var alert = p.Root.AddComponent<AlertPopup>();
            alert.fsm = p.Fsm;
            alert.titleLabel = Text(p.Panel, "Title", -60f, 100f, 48f).gameObject;
            alert.bodyLabel = Text(p.Panel, "Body", -180f, 300f).gameObject;
            var close = CloseButton(p);
            // The X button also calls OnClose on the alert, as the Back state does, so both ways
            // out run the same handler.
            close.OnClick.AddPersistentListener(alert, "OnClose");
            alert.closeButton = close.gameObject;
            // Three action buttons placed at x = -280 + 280 * i, that is -280, 0 and 280; their
            // names Button1 to Button3 match the close events given to Frame.
            alert.actionButtons = new GameObject[3];
            for (int i = 0; i < 3; i++)
                alert.actionButtons[i] = Ui.UIButton(p.Panel, "Button" + (i + 1), "", 0.5f, 0f, 0.5f, 0f, -280f + 280f * i, 100f, 260f, 110f).gameObject;
            return p.Root;
        }

        static GameObject Note()
        {
            var p = Frame("NotePopup", 260f);
            // The note has no close button; it closes only on the Close event or the back key.
            p.Root.AddComponent<NotePopup>().bodyLabel = Text(p.Panel, "Body", -60f, 140f).gameObject;
            return p.Root;
        }

        static GameObject Legal()
        {
            var p = Frame("LegalPopup", 1300f);
            var legal = p.Root.AddComponent<LegalPopup>();
            legal.TitleLabel = Text(p.Panel, "Title", -60f, 100f, 48f);
            var scrollRect = Ui.Rect(p.Panel, "ScrollView", 0f, 0f, 1f, 1f, 0f, 40f, -80f, -400f);
            scrollRect.Image(new Color(1f, 1f, 1f, 0f));
            var scroll = scrollRect.gameObject.AddComponent<ScrollRect>();
            scroll.horizontal = false;
            // The ScrollRect starts disabled and acts as its own viewport; the LegalPopup
            // component holds it as ScrollView.
            scroll.enabled = false;
            scroll.viewport = scrollRect;
            scroll.content = Ui.Rect(scrollRect, "Content", 0f, 1f, 1f, 1f, 0f, 0f, 0f, 600f, 0.5f, 1f);
            legal.ScrollView = scroll;
            legal.BodyLabel = Ui.Stretch(scroll.content, "Body").Text("", Colors.Text, 30f);
            legal.ButtonTermsOfUse = Ui.Button(p.Panel, "TermsButton", null, 0.5f, 0f, 0.5f, 0f, -220f, 110f, 400f, 110f, legal, "OnTermsOfUseTap");
            legal.LabelTermsOfUse = Ui.Label(legal.ButtonTermsOfUse.transform, "Label", "", Colors.ButtonText, 30f);
            legal.ButtonPrivacyPolicy = Ui.Button(p.Panel, "PrivacyButton", null, 0.5f, 0f, 0.5f, 0f, 220f, 110f, 400f, 110f, legal, "OnPrivacyPolicyTap");
            legal.LabelPrivacyPolicy = Ui.Label(legal.ButtonPrivacyPolicy.transform, "Label", "", Colors.ButtonText, 30f);
            CloseButton(p);
            return p.Root;
        }

        /// <summary>Buy buttons carry PurchasableProduct: a click sends PurchaseProduct to the
        /// popup's FSM, which buys the product and closes the popup on success.</summary>
        static void Purchases(Parts p)
        {
            // Purchases edits the graph that Frame already created, so it must run after Frame; it
            // adds the PurchaseProduct and Restore transitions to Shown.
            var graph = p.Fsm.fsmTemplate;
            graph.states["Shown"].On("PurchaseProduct", "Purchase").On("Restore", "Restore");
            graph.State("Purchase", f =>
            {
                // The product comes from the FSM's ProductId enum variable, which must be set
                // before PurchaseProduct is sent.
                var id = (PurchaseManager.ProductId)f.FsmVariables.GetFsmEnum("ProductId").Value;
                // A successful result closes the popup and a failed one returns to Shown; if
                // BuyProduct does not start at all, Failed is sent straight away.
                var started = Toolbox.Shared.PurchaseManager.BuyProduct(id, result => f.SendEvent(result.success ? "Close" : "Failed"));
                if (!started) f.SendEvent("Failed");
            }).On("Close", "Close").On("Failed", "Shown");
            // Restore follows the same rule: true closes the popup and false returns to Shown.
            graph.State("Restore", f => Toolbox.Shared.PurchaseManager.RestorePurchases(ok => f.SendEvent(ok ? "Close" : "Failed")))
                .On("Close", "Close").On("Failed", "Shown");
        }

        static UIButton BuyButton(Parts p, string name, PurchaseManager.ProductId product, float x, float y, string customLabel = null)
        {
            var button = Ui.UIButton(p.Panel, name, "---", 0.5f, 0f, 0.5f, 0f, x, y, 380f, 120f);
            var purchasable = button.gameObject.AddComponent<PurchasableProduct>();
            // Each buy button records its product and the popup FSM it sends to; customLabel is
            // null unless a caller passes a text key, as the welcome popup's try button does.
            purchasable.productId = product;
            purchasable.fsm = p.Fsm;
            purchasable.customPriceLabel = customLabel;
            return button;
        }

        static GameObject Shop()
        {
            var p = Frame("ShopPopup", 1500f);
            var shop = p.Root.AddComponent<ShopPopup>();
            shop.titleLabel = Text(p.Panel, "Title", -60f, 100f, 52f).gameObject;
            shop.descriptionLabel = Text(p.Panel, "Description", -170f, 120f).gameObject;
            shop.artContainer = Ui.Rect(p.Panel, "Art", 0.5f, 1f, 0.5f, 1f, 0f, -300f, 300f, 200f, 0.5f, 1f).Image(Color.white, false);
            shop.availableArtPieces = new[] { new Sprite { name = "shop_art_1" }, new Sprite { name = "shop_art_2" } };
            shop.benefit1Label = Text(p.Panel, "Benefit1", -520f, 70f, 36f).gameObject;
            shop.benefit2Label = Text(p.Panel, "Benefit2", -600f, 70f, 36f).gameObject;
            shop.benefit3Label = Text(p.Panel, "Benefit3", -680f, 70f, 36f).gameObject;
            shop.benefit4Label = Text(p.Panel, "Benefit4", -760f, 70f, 36f).gameObject;
            shop.infoLabel = Text(p.Panel, "Info", -850f, 150f, 28f).gameObject;
            // The monthly and yearly buttons sit side by side at x = -210 and 210.
            BuyButton(p, "MonthlyButton", PurchaseManager.ProductId.polyisland_sub_m_1, -210f, 330f);
            BuyButton(p, "YearlyButton", PurchaseManager.ProductId.polyisland_sub_y_1, 210f, 330f);
            // The restore button sends Restore, which is handled by the state that Purchases adds
            // below.
            Ui.UIButton(p.Panel, "RestoreButton", "button_restore_purchases", 0.5f, 0f, 0.5f, 0f, 0f, 130f, 500f, 110f).SendsEvent(p.Fsm, "Restore");
            CloseButton(p);
            Purchases(p);
            return p.Root;
        }

        static GameObject ShopWelcome()
        {
            var p = Frame("ShopWelcomePopup", 900f);
            var welcome = p.Root.AddComponent<ShopWelcomePopup>();
            welcome.tryTitleLabel = Text(p.Panel, "Title", -60f, 100f, 52f).gameObject;
            welcome.tryDescriptionLabel = Text(p.Panel, "Description", -200f, 300f).gameObject;
            // The welcome popup has a single centred buy button that uses the button_try_free text
            // key in place of the default label.
            BuyButton(p, "TryButton", PurchaseManager.ProductId.polyisland_sub_wt_1, 0f, 130f, "button_try_free");
            CloseButton(p);
            Purchases(p);
            return p.Root;
        }

        static GameObject Update()
        {
            var p = Frame("UpdatePopup", 700f);
            var update = p.Root.AddComponent<UpdatePopup>();
            update.titleLabel = Text(p.Panel, "Title", -60f, 100f, 48f);
            update.bodyLabel = Text(p.Panel, "Body", -180f, 300f);
            // The update popup has no X button; it closes only on the Close event or the back key,
            // and the UI graph's Update state returns to the previous state when its out animation
            // starts.
            update.button = Ui.UIButton(p.Panel, "UpdateButton", "", 0.5f, 0f, 0.5f, 0f, 0f, 110f, 500f, 120f);
            update.buttonLabel = update.button.GetComponentInChildren<TextMeshProUGUI>();
            return p.Root;
        }

        static GameObject UnlockPuzzle()
        {
            var p = Frame("UnlockPuzzlePopup", 1100f);
            // OpenShop is added to the Shown state so that the shop button below can leave it for
            // the Shop state.
            p.Fsm.fsmTemplate.states["Shown"].On("OpenShop", "Shop");
            var popup = p.Root.AddComponent<UnlockPuzzlePopup>();
            Text(p.Panel, "Title", -60f, 100f, 48f, "popup_unlock_puzzle_title");
            var preview = Ui.Rect(p.Panel, "Preview", 0.5f, 1f, 0.5f, 1f, 0f, -200f, 500f, 500f, 0.5f, 1f);
            // The preview's RawImage starts disabled; UnlockPuzzlePopup gets the preview object as
            // PreviewBox.
            preview.gameObject.AddComponent<RawImage>().enabled = false;
            popup.PreviewBox = preview.gameObject;
            Text(p.Panel, "Body", -730f, 120f, 40f, "popup_unlock_puzzle_body");
            Ui.UIButton(p.Panel, "ShopButton", "popup_shop_title", 0.5f, 0f, 0.5f, 0f, 0f, 110f, 500f, 120f).SendsEvent(p.Fsm, "OpenShop");
            p.Fsm.fsmTemplate.State("Shop", f =>
            {
                // This popup is hidden before the shop is shown, so the shop takes its place and
                // the two do not stay stacked.
                f.GetComponent<UINotification>().HideNotification();
                UIManager.ShowNotification("ShopPopup");
            });
            CloseButton(p);
            return p.Root;
        }

        static GameObject AdLoading()
        {
            var p = Frame("AdLoadingPopup", 400f);
            Text(p.Panel, "Body", -80f, 200f, 40f, "popup_ad_loading");
            // Apart from its text, the only control is the X button, which closes the popup the
            // same way as the back key.
            CloseButton(p);
            return p.Root;
        }

        /// <summary>The tutorial bubble: anchored to the canvas's bottom-left corner, sorted above
        /// the popups, with a pointer above and below.</summary>
        static GameObject InfoBox()
        {
            var rt = Ui.Rect(null, "InfoBox", 0f, 0f, 0f, 0f, 0f, 0f, 700f, 180f);
            var canvas = rt.gameObject.AddComponent<Canvas>();
            // An order of 200 is above the 100 that each popup canvas starts at in Frame.
            canvas.sortingOrder = 200;
            var info = rt.gameObject.AddComponent<InfoTextElement>();
            info.background = Ui.Stretch(rt, "Background").gameObject;
            info.background.GetComponent<RectTransform>().Image(Colors.Button, false);
            info.label = Ui.Rect(rt, "Label", 0f, 0f, 1f, 1f, 0f, 0f, -40f, -40f).Text("", Colors.ButtonText, 34f);
            // The bubble gets one pointer below its bottom edge and one above its top edge;
            // InfoTextElement holds both.
            info.bottomPointer = Ui.Rect(rt, "BottomPointer", 0.5f, 0f, 0.5f, 0f, 0f, -20f, 40f, 40f).Image(Colors.Button, false).gameObject;
            info.topPointer = Ui.Rect(rt, "TopPointer", 0.5f, 1f, 0.5f, 1f, 0f, 20f, 40f, 40f).Image(Colors.Button, false).gameObject;
            return rt.gameObject;
        }
    }
}
