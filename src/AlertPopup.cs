/*
 * Shows a notification-based alert dialog with a title, a body, action buttons up to the number of
 * slots in the prefab, and an optional close callback. The static helpers ask the UI manager for
 * the notification named "AlertPopup", then call Set on its AlertPopup component. Set fills the
 * labels and wires each shown button to OnButtonClick. A click runs the caller's callback first
 * and then sends the button's name as an event to the attached state machine. OnClose runs the
 * stored close callback.
 */
using DoozyUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CalleRio
{
    public class AlertPopup : MonoBehaviour
    {
        /// <summary>
        /// Stored by Set and run only from OnClose, so each call to Set replaces the previous close
        /// callback.
        /// </summary>
        private UnityAction theCloseCallback;
        public PlayMakerFSM fsm;
        public GameObject titleLabel;
        public GameObject bodyLabel;
        public GameObject closeButton;
        public GameObject[] actionButtons;

        public static UINotification ShowAlert(string aTitle, string aBody, string[] aButtonNames = null,
            UnityAction[] aButtonCallbacks = null, UnityAction aCloseCallback = null)
        {
            var popup = UIManager.ShowNotification("AlertPopup");
            popup.gameObject.GetComponent<AlertPopup>().Set(aTitle, aBody, aButtonNames, aButtonCallbacks,
                aCloseCallback);
            return popup;
        }

        public static UINotification ShowAlertWithoutCloseButton(string aTitle, string aBody,
            string[] aButtonNames = null, UnityAction[] aButtonCallbacks = null)
        {
            // The first button callback is reused as the close callback, and the close button is
            // hidden afterwards.
            var popup = ShowAlert(aTitle, aBody, aButtonNames, aButtonCallbacks , aButtonCallbacks?[0]);
            popup.GetComponent<AlertPopup>().closeButton.SetActive(false);
            return popup;
        }

        public void Set(string title, string body, string[] buttonNames = null,
            UnityAction[] callbacks = null, UnityAction closeCallback = null)
        {
            theCloseCallback = closeCallback;

            titleLabel.SetTMPComponentText(title);
            bodyLabel.SetTMPComponentText(body);

            // Slots beyond the supplied names are hidden. For example, with three slots and names
            // {"Yes","No"}, slots 0 and 1 are shown and slot 2 is disabled. A null names array
            // hides every slot.
            for (var i = 0; i < actionButtons.Length; i++)
            {
                if (buttonNames != null && i < buttonNames.Length)
                {
                    // Copied into a local so each lambda captures its own index rather than the
                    // shared loop variable.
                    var index = i;
                    // A null or shorter callbacks array leaves that button with a null callback;
                    // clicking it still sends the state machine event.
                    var cb = callbacks != null && index < callbacks.Length ? callbacks[index] : null;

                    actionButtons[i].SetActive(true);
                    actionButtons[i].GetComponentInChildren<TMPro.TextMeshProUGUI>().SetText(buttonNames[i]);

                    actionButtons[i].GetComponent<UIButton>().OnClick.AddListener(() => OnButtonClick(actionButtons[index], cb));
                }
                else
                {
                    actionButtons[i].SetActive(false);
                }
            }
        }

        private void OnButtonClick(GameObject button, UnityAction callback)
        {
            callback?.Invoke();
            // Sent after the callback, so the callback's effects are in place before the state
            // machine reacts.
            fsm.SendEvent(button?.GetComponent<UIButton>().buttonName);
        }

        public void OnClose()
        {
            theCloseCallback?.Invoke();
        }
    }
}
