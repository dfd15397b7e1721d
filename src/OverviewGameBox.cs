/*
 * Represents one puzzle tile in a section's horizontal scroller. It holds the PuzzleProperties,
 * shows lock icons for the puzzle's unlock type, and loads its preview texture only while it is on
 * screen. CheckVisibility toggles Content: showing requests a preview from GamePreview and hiding
 * drops it, and each stored texture is paired with a MemoryCache Ref and Unref on the game id.
 * Clicks and unlock flows run through a PlayMaker FSM, which this class drives with events such as
 * Idle, Update, OK and Continue. The rewarded-video unlock uses the ad manager's listener
 * callbacks and a loading popup held in WaitPopup.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DoozyUI;

namespace CalleRio
{
	public class OverviewGameBox : MonoBehaviour, AdManager.IRewardVideoListener
	{
		public PuzzleProperties Properties { get; private set; }
		public bool IsUnlocked { get { return Properties != null && ProgressData.IsGameUnlocked(Properties);} }
		public bool IsCompleted { get { return Properties != null && ProgressData.IsGameCompleted(Properties);} }
		public bool IsCraft { get { return Properties != null && Properties.IsWorldAsset(); } }
		public bool IsVisible { get { return Content.activeInHierarchy; } }

		/// <summary>
		/// Shared scratch arrays, reused by every box, so visibility checks allocate nothing.
		/// </summary>
		static readonly Vector3[] Corners = new Vector3[4];
		static readonly Vector3[] TempPoints = new Vector3[2];
		/// <summary>
		/// Computed once, when the class is first used, from the screen width at that moment.
		/// Example: a width of 1080 gives a visible band from -216 to 1296 px, one fifth of the
		/// screen past each edge.
		/// </summary>
		static readonly float MinVisibleX = -(Screen.width / 5);
		static readonly float MaxVisibleX = (Screen.width * 1.2f);

		Texture2D theTexture;

		public PlayMakerFSM FSM;
        public Transform PreviewBox;
        public GameObject IconCraft;
		public GameObject IconUrl;
		public GameObject IconPremium;
		public GameObject IconVideo;
        public TextMeshProUGUI IconVideoLabel;
        public GameObject Content;

		/// <summary>
		/// Sets the caching mode for the next preview request. It is Disk at first and after a
		/// theme change, None after a progress update, and All once any request completes.
		/// </summary>
		GamePreview.Caching theTextureCaching = GamePreview.Caching.Disk;

        /// <summary>
        /// Holds the loading popup of a pending rewarded video. The callbacks check it for null, so
        /// events that arrive after it was handled do nothing.
        /// </summary>
        UINotification WaitPopup;

		void Awake()
		{
			// Starts empty and hidden; nothing is loaded until properties are set and a visibility
			// check shows the box.
			Properties = null;
			Hide();
		}

		public void SetAsUnlockedBox()
		{
			Show();
		}

        public void SendClick()
        {
            FSM.SendEvent("Click");
        }

        public void CheckVisibility()
        {
            // The bottom-left and top-right corners are projected to screen space. The box counts
            // as visible if either corner's x lies in the band, so a box with both corners outside
            // the band is hidden.
            GetComponent<RectTransform>().GetWorldCorners(Corners);
            TempPoints[0] = Singleton<UI>.Shared.UICamera.WorldToScreenPoint(Corners[0]);
            TempPoints[1] = Singleton<UI>.Shared.UICamera.WorldToScreenPoint(Corners[2]);

            // We check only the X coordinate because this is a horizontal scroller
            if((TempPoints[0].x >= MinVisibleX && TempPoints[0].x <= MaxVisibleX) ||
                (TempPoints[1].x >= MinVisibleX && TempPoints[1].x <= MaxVisibleX))
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

		void Show()
        {
			// A preview is requested only on the change from hidden to shown, and only when no
			// texture is held.
			if(!Content.activeInHierarchy)
			{
	            Content.SetActive(true);
	            if(theTexture == null)
	                GetPreviewImage();
			}
        }

		public void Hide()
		{
			if(Content.activeInHierarchy)
	            Content.SetActive(false);
            // Runs even when the box is already hidden, so a texture that arrived while hidden is
            // released too.
            DisposeTexture();
        }

        void DisposeTexture()
        {
            if(theTexture != null)
            {
                var img = PreviewBox.GetComponent<RawImage>();
                img.texture = null;
                img.enabled = false;
                theTexture = null;
                // Balances the Ref taken when the texture was stored, keyed by the current
                // Properties' game id.
                Singleton<MemoryCache>.Shared.Unref(Properties.GameId);
            }
        }

		void OnDestroy()
		{
            DisposeTexture();
		}

        // ON OPEN GAME DELEGATE METHODS ------------------------------------
        public void Open()
        {
            Singleton<Toolbox>.Shared.GameManager.OpenGame(Properties);
            Singleton<Toolbox>.Shared.Audio.PlaySound("ui_click");
        }

		public void SetProperties(PuzzleProperties props)
		{
			// Idle is sent after the new properties and icons are in place.
			Properties = props;
			UpdateUI();
			FSM.SendEvent("Idle");
		}

		public void UpdateUI()
		{
			if(Properties != null)
			{
				// The craft icon and its container follow IsCraft; the unlock-type icons below are
				// shown only while the puzzle is still locked.
				IconCraft.SetActive(IsCraft);
				IconCraft.transform.parent.gameObject.SetActive(IsCraft);
                switch(Properties.UnlockType)
                {
                    case PuzzleUnlockType.Premium:
                        IconPremium.SetActive(!IsUnlocked);
                        IconPremium.transform.parent.gameObject.SetActive(!IsUnlocked);
                        break;
                    case PuzzleUnlockType.Url:
                        IconUrl.SetActive(!IsUnlocked);
                        IconUrl.transform.parent.gameObject.SetActive(!IsUnlocked);
                        break;
                    case PuzzleUnlockType.Video:
                        IconVideo.SetActive(!IsUnlocked);
                        // Shows progress toward the video unlock; for example, 2 unlocks out of 3
                        // reads "2/3".
                        IconVideoLabel.SetText(ProgressData.GetUnlockedCount(Properties) + "/" + Properties.UnlockAmount);
                        IconVideo.transform.parent.gameObject.SetActive(!IsUnlocked);
                        break;
                    default:
                        // Any other unlock type hides only the premium icon's parent.
                        IconPremium.transform.parent.gameObject.SetActive(false);
                        break;                        
                }
			}
		}

		public void UpdateProgress()
		{
            // The next request uses caching mode None and then reverts to All when it completes.
            theTextureCaching = GamePreview.Caching.None;
            GetPreviewImage();
		}

		public void ThemeChanged()
		{
			theTextureCaching = GamePreview.Caching.Disk;
            // An invisible box only gets the new mode and loads a fresh preview the next time it
            // is shown.
            if(IsVisible)
                GetPreviewImage();
		}

		public void GetPreviewImage() 
		{
			if(Properties != null)
			{
				FSM.SendEvent("Update");
				// The preview is requested at a third of the screen width in whole pixels, for
				// example 360 for 1080.
				var w = Screen.width / 3;
				Singleton<GamePreview>.Shared.GetTexture(Properties, w, theTextureCaching, (Texture2D image) =>
				{
                    // Any held texture is released before a new one is stored, which keeps Ref and
                    // Unref balanced. The this != null test skips storing when the box was
                    // destroyed while the request ran.
                    DisposeTexture();
                    theTextureCaching = GamePreview.Caching.All;
					if(this != null && image != null)
					{
						Singleton<MemoryCache>.Shared.Ref(Properties.GameId);
						theTexture = image;
                        var img = PreviewBox.GetComponent<RawImage>();
                        img.texture = theTexture;
                        img.enabled = true;
					}
				});
			}
		}
		// ---

        public void ShowUnlockPuzzle()
        {
            var notificationComponent = UIManager.ShowNotification("UnlockPuzzlePopup").GetComponent<UnlockPuzzlePopup>();
            if(null != notificationComponent)
            {
                notificationComponent.SetPreviewImage(Properties);
            }
        }

        public void SubscribeToUnlock()
        {
			// Opens the unlock URL, records one unlock step straight away, refreshes the icons and
			// moves the FSM on with OK.
			Application.OpenURL(Properties.UnlockParameter);
			ProgressData.Unlock(Properties, 1);
			UpdateUI();
			FSM.SendEvent("OK");
        }

		public void RewardedVideoUnlock()
		{
			// The box passes itself as the listener, so the callbacks below report on this
			// request.
			var ad = Singleton<Toolbox>.Shared.AdManager.ShowRewardVideo(this);

			// While the ad loads, a popup is shown, and closing it sends Continue through
			// OnLoadingPopupClosed. If the ad cannot show, an alert appears whose button and
			// dismissal both send Continue. If it shows at once, OnRewardVideoFinished sends
			// Continue later.
			if (ad.IsLoading)
			{
                WaitPopup = DoozyUI.UIManager.ShowNotification("AdLoadingPopup");
                WaitPopup.notificationContainer.OnOutAnimationsStart.AddListener(OnLoadingPopupClosed);
			}
			else if (!ad.WillShow)
			{
                AlertPopup.ShowAlert(ad.LocalizedErrorTitle, ad.LocalizedErrorMessage, new[] { Extensions.Localized("button_okay") },
                    new[] { new UnityAction(() => { FSM.SendEvent("Continue"); }) }, 
                    new UnityAction(() => { FSM.SendEvent("Continue"); }));
			}
		}

        // REWARD VIDEO DELEGATE METHODS ------------------------------------
        void OnLoadingPopupClosed()
        {
            if (WaitPopup != null)
            {
                // The listener is removed and the popup reference dropped, so this runs at most
                // once per popup.
                WaitPopup.notificationContainer.OnOutAnimationsStart.RemoveListener(OnLoadingPopupClosed);
                WaitPopup = null;
                FSM.SendEvent("Continue");
            }
        }

		public void OnRewardVideoLoaded()
        {
			if (WaitPopup != null)
			{
                // The listener is removed before hiding, so closing the popup here does not send
                // Continue. The retry then shows the ad that has just loaded.
                WaitPopup.notificationContainer.OnOutAnimationsStart.RemoveListener(OnLoadingPopupClosed);
                WaitPopup.HideNotification(true);
                WaitPopup = null;
				RewardedVideoUnlock();
			}
		}

		public void OnRewardVideoLoadError()
        {
			if (WaitPopup != null)
			{
                WaitPopup.notificationContainer.OnOutAnimationsStart.RemoveListener(OnLoadingPopupClosed);
                WaitPopup.HideNotification(true);
                WaitPopup = null;
                AlertPopup.ShowAlert(Extensions.Localized("reward_video_notready_title"), 
                    Extensions.Localized("reward_video_notready_body"), new[] { Extensions.Localized("button_okay") },
                    new[] { new UnityAction(() => { FSM.SendEvent("Continue"); }) }, 
                    new UnityAction(() => { FSM.SendEvent("Continue"); }));
            }
        }

		public void OnRewardVideoRewarded(int amount)
        {
			// A zero or negative reward changes nothing; otherwise the whole amount counts toward
			// the unlock.
			if (amount > 0)
			{
				ProgressData.Unlock(Properties, amount);
				UpdateUI();
			}
		}

		public void OnRewardVideoFinished()
        {
			// Sent whether or not a reward was granted.
			FSM.SendEvent("Continue");
		}
		// ---
	}
}
