/*
 * Prompts the player to update the app. Start localizes the title, the body and the button text,
 * and makes the button open the app's store page.
 */
using System;
using DoozyUI;
using TMPro;
using UnityEngine;

namespace CalleRio
{
    public class UpdatePopup : MonoBehaviour
    {
        public TextMeshProUGUI titleLabel;
        public TextMeshProUGUI bodyLabel;
        public TextMeshProUGUI buttonLabel;
        
        public UIButton button;

        private void Start()
        {
            titleLabel.SetText("popup_update_title".Localized());
            // The app name is localized first and passed as the argument of the message string.
            bodyLabel.SetText("popup_update_message".Localized("app_name".Localized()));
            buttonLabel.SetText("button_update".Localized());

            button.OnClick.AddListener(() =>
            {
                if (!String.IsNullOrEmpty("market://details?id=nl.callerio.polyisland"))
                {
                    Application.OpenURL("market://details?id=nl.callerio.polyisland");    
                }
            });
        }
    }
}
