/*
 * Two-state button built on a DoozyUI UIButton. Each click flips IsOn, swaps which icon set is
 * enabled, sets the localized label and raises OnValueChanged with the new state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DoozyUI;
using TMPro;
using UnityEngine.Events;

namespace CalleRio
{
    [RequireComponent(typeof(UIButton))]
    public class ToggleButton : MonoBehaviour
    {
        [Serializable]
        public class ToggleButtonEvent : UnityEvent<bool> { }

        public TextMeshProUGUI Label;
        public Image[] OnIcons;
        public Image[] OffIcons;
        public string OnLabelText;
        public string OffLabelText;
        public ToggleButtonEvent OnValueChanged = new ToggleButtonEvent();

        private bool theOnFlag;

        public bool IsOn
        {
            get => theOnFlag;
            set
            {
                // Setting IsOn from code refreshes the UI even when the value is unchanged, but it
                // never raises OnValueChanged; only OnClick does.
                theOnFlag = value;
                UpdateUI();
            }
        }

        private void Awake()
        {
            GetComponent<UIButton>().OnClick.AddListener(OnClick);
        }

        private void Start()
        {
            // Applies the initial state so the icons and label match IsOn before the first click.
            UpdateUI();
        }

        private void OnClick()
        {
            IsOn = !IsOn;
            OnValueChanged.Invoke(IsOn);
        }

        private void UpdateIcons(Image[] icons, bool on)
        {
            for (int i = 0; i < icons.Length; ++i) icons[i].enabled = on;
        }

        private void UpdateUI()
        {
            if (IsOn)
            {
                // The opposite set is disabled before the active one is enabled, so an image
                // listed in both arrays ends up enabled.
                UpdateIcons(OffIcons, false);
                UpdateIcons(OnIcons, true);
            }
            else
            {
                UpdateIcons(OnIcons, false);
                UpdateIcons(OffIcons, true);
            }

            if (Label != null) Label.SetText(IsOn ? OnLabelText.Localized() : OffLabelText.Localized());
        }
    }
}
