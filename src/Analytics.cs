/*
 * Sends puzzle-progress, gem and first-purchase events to Firebase Analytics, with every public
 * method first checking that the Firebase manager reports tracking enabled. Most event names are
 * built by formatting a template with a game id, world id, category name or day count. Events
 * without parameters go through CustomEvent, while the gem and world-placement events are logged
 * directly with Firebase parameters. Initialize switches Firebase collection on when tracking is
 * enabled.
 */
using Firebase.Analytics;
using UnityEngine;

namespace CalleRio {
	public class Analytics : MonoBehaviour {
		/// <summary>
		/// The {0} receives the whole number of days since install, from 0 to 14, so each day gets
		/// its own event name.
		/// </summary>
		const string EventFirstPurchaseShort = "first_purchase_d{0}";
		const string EventFirstPurchaseMedium = "first_purchase_medium";
		const string EventFirstPurchaseLong = "first_purchase_long";
		const string EventGemsReceived = "gems_received";
		const string EventGemsSpent = "gems_spent";
		const string EventPuzzleStarted = "lvl_started_{0}";
		const string EventPuzzleCompleted = "lvl_completed_{0}";
		const string EventPuzzleReset = "lvl_reset_{0}";
		const string EventWorldPlacement = "wld_placement_{0}";
		const string EventWorldCompleted = "wld_completed_{0}";
		const string EventPackUnlocked = "pack_unlocked_{0}";
		const string EventLimitAdTracking = "limit_ad_tracking_enabled";
		/// <summary>
		/// Read fresh on every call, so a change to the manager's flag applies to the next event.
		/// </summary>
		bool HasTrackingEnabled => Singleton<Toolbox>.Shared.FirebaseManager.IsEnabled;

		public void Initialize() {
			// This only turns collection on; it never turns it off.
			if(Singleton<Toolbox>.Shared.FirebaseManager.IsEnabled)
				FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);
		}

		public void FirstPiecePlaced(string gameId) {
			if(HasTrackingEnabled)
				CustomEvent(string.Format(EventPuzzleStarted, gameId));
		}

		public void PuzzleCompleted(string gameId) {
			if(HasTrackingEnabled)
				CustomEvent(string.Format(EventPuzzleCompleted, gameId));
		}

		public void PuzzleRestarted(string gameId) {
			if(HasTrackingEnabled)
				CustomEvent(string.Format(EventPuzzleReset, gameId));
		}

		public void PackUnlocked(string categoryName) {
			if(HasTrackingEnabled)
				CustomEvent(string.Format(EventPackUnlocked, categoryName));
		}

		public void Purchase(PurchaseManager.Buyable product) {
			if(HasTrackingEnabled) {
				// The stored count makes only the first purchase ever logged, and saving before
				// logging means later purchases skip this block.
				var purchaseCount = Ez.DataManager.Prefs.EzPrefs.Load(0, "PurchaseCount", false, 0);
				if(purchaseCount == 0) {
					Ez.DataManager.Prefs.EzPrefs.Save(purchaseCount + 1, "PurchaseCount");
					// Days keeps only whole days: 14 days 23 hours gives 14 and
					// "first_purchase_d14", while 15 days gives the medium event.
					var daysSinceInallment = (System.DateTime.UtcNow - Settings.AppInstallDate).Days;
					if(daysSinceInallment <= 14) {
						CustomEvent(string.Format(EventFirstPurchaseShort, daysSinceInallment)); // Iap in first 14 days
					}
					else if(daysSinceInallment <= 30) {
						CustomEvent(EventFirstPurchaseMedium); // Iap between 15 and 30 days
					}
					else {
						CustomEvent(EventFirstPurchaseLong); // Iap above day 30 and later
					}
				}
			}
		}

		public void TrackGemsReceived(int amount) {
			// Zero or negative amounts are not logged.
			if(HasTrackingEnabled && amount > 0) {
				FirebaseAnalytics.LogEvent(EventGemsReceived, new Parameter[] { new Parameter(FirebaseAnalytics.ParameterValue, (long)amount) });
			}
		}

		public void TrackGemsSpent(int amount, string spentOn) {
			if(HasTrackingEnabled && amount > 0) {
				FirebaseAnalytics.LogEvent(EventGemsSpent, new Parameter[] { new Parameter(FirebaseAnalytics.ParameterItemName, spentOn), new Parameter(FirebaseAnalytics.ParameterValue, (long)amount) });
			}
		}

		public void TrackWorldPlacement(int worldId, string gameId) {
			if(HasTrackingEnabled) {
				// The world id goes into the event name, the game id is sent as the item id, and
				// each placement counts as 1.
				FirebaseAnalytics.LogEvent(string.Format(EventWorldPlacement, worldId), new Parameter[] { new Parameter(FirebaseAnalytics.ParameterItemId, gameId), new Parameter(FirebaseAnalytics.ParameterValue, 1L) });
			}
		}
		
		public void TrackWorldCompleted(int worldId) {
			if(HasTrackingEnabled) {
				CustomEvent(string.Format(EventWorldCompleted, worldId));
			}
		}

		public void LimitedAdTracking() {
			if(HasTrackingEnabled) {
				CustomEvent(EventLimitAdTracking);
			}
		}

		// Track custom events
		void CustomEvent(string customEventName) {
			if(HasTrackingEnabled)
				FirebaseAnalytics.LogEvent(customEventName);
		}
	}
}
