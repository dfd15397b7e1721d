/*
 * Builds the creation screen's UI under a given canvas, plus the prefab for its list items. Build
 * hands the empty list to the CreationManager as its OverviewList. WireBack must run after Build,
 * because it reads the back button that Build sets.
 */
using CalleRio;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The creation screen: a list with one CreationOverviewItem per world, and the item prefab.
    /// </summary>
    public sealed class CreationScreen
    {
        public GameObject Root;
        public Button BackButton;

        public static CreationScreen Build(RectTransform canvas, Content content, CreationManager manager)
        {
            var root = Ui.Stretch(canvas, "CreationScreen");
            root.Image(Colors.Background);
            var top = Ui.Rect(root, "TopBar", 0f, 1f, 1f, 1f, 0f, 0f, 0f, 160f, 0.5f, 1f);
            top.Image(Colors.Panel);
            Ui.Rect(top, "Title", 0f, 0f, 1f, 1f).Text("button_creation", Colors.Text, 48f);
            var screen = new CreationScreen { Root = root.gameObject };
            screen.BackButton = Ui.Button(top, "BackButton", "button_back", 0f, 0.5f, 0f, 0.5f, 130f, 0f, 200f, 100f);
            var list = Ui.Rect(root, "List", 0f, 1f, 1f, 1f, 0f, -200f, 0f, 0f, 0.5f, 1f);
            // The layout group stacks items 40 units apart at the list's width. The size fitter
            // then grows the list's height to the items' preferred total, so the list lengthens as
            // items are added.
            var stack = list.gameObject.AddComponent<VerticalLayoutGroup>();
            stack.childControlWidth = true;
            stack.spacing = 40f;
            list.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            // The screen keeps no reference to the list; the manager holds it from here on.
            manager.OverviewList = list;
            // The screen is built hidden and appears only once something activates Root.
            root.gameObject.SetActive(false);
            return screen;
        }

        /// <summary>
        /// Reads BackButton, so it works only after Build. A click sends CreationBack to the given
        /// FSM.
        /// </summary>
        public static void WireBack(CreationScreen screen, PlayMakerFSM ui) => screen.BackButton.SendsEvent(ui, "CreationBack");

        public static GameObject BuildItem()
        {
            var rt = Ui.Rect(null, "CreationItem", 0f, 1f, 1f, 1f, 0f, 0f, 0f, 400f, 0.5f, 1f);
            var item = rt.gameObject.AddComponent<CreationOverviewItem>();
            item.ImageView = Ui.Rect(rt, "Image", 0f, 0f, 1f, 1f, 0f, 60f, -80f, -160f).Image(Color.white, false);
            // The enter button calls OnEnterButtonClick on the item's own CreationOverviewItem.
            // Its label starts empty.
            var button = Ui.Button(rt, "EnterButton", null, 0.5f, 0f, 0.5f, 0f, 0f, 70f, 500f, 110f, item, "OnEnterButtonClick");
            Ui.Stretch(button.transform, "Background").Image(Colors.Button, false);
            Ui.Label(button.transform, "Label", "", Colors.ButtonText, 36f);
            item.Button = button.gameObject;
            return rt.gameObject;
        }
    }
}
