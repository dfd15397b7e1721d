/*
 * Keeps the player's gem balance and subscription state and saves them as one encrypted JSON entry
 * under "UserData" in EzPrefs. Awake loads that entry, or creates and saves a fresh profile. Gem
 * changes and Subscribe save again through Store. The subscription changes state through
 * Subscribe, server validation responses, Unsubscribe with its one-day grace window, and
 * DidSubscriptionExpire, which turns an Unsubscribed state into None and shows an alert.
 */
using UnityEngine;
using Ez.DataManager.Prefs;
using SimpleJSON;
using System;
using System.Collections.Generic;
using DoozyUI;
using UnityEngine.Events;
using TMPro;

namespace CalleRio
{

    public class User : MonoBehaviour
    {
        public class Wallet
        {
            public class WalletEvent : UnityEvent<int, int> { }

            public int Balance { get; private set; }
            public WalletEvent OnBalanceChange = new WalletEvent();

            public Wallet (int balance = 0)
            {
                Balance = balance;
            }

            /// <summary>
            /// Negative amounts are rejected with false. Adding zero returns true but raises no
            /// OnBalanceChange, because the event fires only when the balance actually changes.
            /// </summary>
            public bool Add(int amount)
            {
                if (amount >= 0)
                {
                    int oldBalance = Balance;
                    Balance += amount;
                    if (Balance != oldBalance) OnBalanceChange.Invoke(oldBalance, Balance);
                    return true;
                }
                return false;
            }

            public bool Remove(int amount)
            {
                // Fails without any change on a negative amount or an overdraft: with a balance of
                // 5, Remove(8) returns false and the balance stays 5.
                if (amount >= 0 && Balance >= amount)
                {
                    int oldBalance = Balance;
                    Balance -= amount;
                    if (Balance != oldBalance) OnBalanceChange.Invoke(oldBalance, Balance);
                    return true;
                }
                return false;
            }
        }

        public bool IsNewUser { get; private set; }
        public bool HasPlayedTutorial => EzPrefs.Load(false, "AppTutorialCompleted", false, 0);
        public int Gems => theGems.Balance;
        public Inventory Inventory { get; private set; }
        /// <summary>
        /// Counts as subscribed only in the ClientVerified or ServerVerified state.
        /// </summary>
        public bool hasSubscription => theSubscriptionState == SubscriptionState.ClientVerified || theSubscriptionState == SubscriptionState.ServerVerified;

        // To validate at certain intervals
        public DateTime lastServerValidationTime
        {
            get => theLastServerValidationTime;
            set => theLastServerValidationTime = value;
        }

        // To keep track of our iap/subscription state
        public DateTime lastPurchaseTime
        {
            get => theLastPurchaseTime;
            set => theLastPurchaseTime = value;
        }

        private Wallet theGems;
        private DateTime theLastPurchaseTime;
        private DateTime theSubscriptionStartTime;
        private DateTime theLastServerValidationTime;
        private DateTime theUnsubscribeGracePeriodTime;
        private SubscriptionState theSubscriptionState;

        void Awake()
        {
            Inventory = new Inventory();

            // When the stored data parses as JSON null, the player is treated as new and a
            // zero-gem profile is saved at once.
            JSONNode data = Util.StringToJSON(EzPrefs.Load(new JSONNull().Value, "UserData", true, 0));
            if (data.IsNull)
            {
                IsNewUser = true;
                theGems = new Wallet();
                Store();
            }
            else
            {
                IsNewUser = !HasPlayedTutorial;
                theGems = new Wallet(data["walletGems"].AsInt);
                // Times are stored as tick counts in strings and rebuilt with new DateTime(ticks).
                theLastPurchaseTime = new DateTime(long.Parse(data["lastPurchaseTime"].Value));
                // Only a boolean is saved, so the state comes back as enum value 1 if the player
                // was subscribed and 0 otherwise. Finer states such as server verification are not
                // kept between launches.
                theSubscriptionState = (SubscriptionState)(data["hasSubscriptionFlag"].AsBool ? 1 : 0);
                theSubscriptionStartTime = new DateTime(long.Parse(data["subscriptionStartTime"].Value));
                theLastServerValidationTime = new DateTime(long.Parse(data["lastServerValidationTime"].Value));
                theUnsubscribeGracePeriodTime = new DateTime(long.Parse(data["unsubscribeGracePeriodTime"].Value));
            }
        }

        public void OnServerValidatedSubscription(int responseCode)
        {
            Debug.Log($"[User] Server validation responded with #{responseCode}");
            // Stamps the check time for every response code. Only code 0 raises the state to
            // ServerVerified, and the code then goes to the error handler, which ignores 0.
            theLastServerValidationTime = DateTime.Now;
            if (responseCode == 0)
            {
                theSubscriptionState = SubscriptionState.ServerVerified;
            }

            OnHandleServerSubscriptionError(responseCode);
        }

        // The server responded with an error code, which can implies error or valid responses.
        public void OnHandleServerSubscriptionError(int responseCode)
        {
            if (responseCode != 0)
            {
                Debug.Log($"[User] Server validation responded with error #{responseCode}");
                // We only consider these errors to be a hard-error
                if (responseCode == 1 ||
                    responseCode == 10 ||
                    responseCode == 11)
                {
                    Singleton<Toolbox>.Shared.User.Unsubscribe(true);
                }
            }
        }

        public bool DidSubscriptionExpire()
        {
            // Reports an expiry once: the state is reset to None, so later calls return false
            // until the next unsubscribe.
            if (theSubscriptionState == SubscriptionState.Unsubscribed)
            {
                theSubscriptionState = SubscriptionState.None;
                AlertPopup.ShowAlert
                (
                    "popup_sub_expired_title".Localized(),
                    "popup_sub_expired_body".Localized(),
                    new string[] { "popup_shop_title".Localized() },
                    new UnityAction[] { delegate { UIManager.ShowNotification("ShopPopup"); } }
                );
                return true;
            }
            return false;
        }

        public void Subscribe()
        {
            if (!hasSubscription)
            {
                Debug.Log("[User] Subscribe");
                // A tick count of 0 means no start time was recorded, so the first subscription
                // time is kept through later resubscribes.
                if (theSubscriptionStartTime.Ticks == 0) theSubscriptionStartTime = DateTime.UtcNow;
                // Clears any grace window left by an earlier Unsubscribe, so a later one starts a
                // fresh day.
                theUnsubscribeGracePeriodTime = DateTime.MinValue;
                theSubscriptionState = SubscriptionState.ClientVerified;
                if (HasPlayedTutorial) PlayMakerFSM.BroadcastEvent("SubscriptionActivated");
                Store();
            }
        }

        public void Unsubscribe(bool aForceFromServerFlag = false)
        {
            if (hasSubscription)
            {
                Debug.Log("[User] Unsubscribe");
                var gracePeriodTime = theUnsubscribeGracePeriodTime;
                // The first call while subscribed only opens a one-day grace window from now and
                // keeps the subscription. Later calls end it once the window has passed: after a
                // first call at 10:00, a call at 09:00 the next day changes nothing and a call at
                // 11:00 unsubscribes. A server-forced call ends it at once.
                if (theUnsubscribeGracePeriodTime == DateTime.MinValue)
                {
                    gracePeriodTime = DateTime.Now.AddDays(1D);
                    theUnsubscribeGracePeriodTime = gracePeriodTime;
                }
                if (aForceFromServerFlag || DateTime.Now > gracePeriodTime)
                {
                    Debug.Log("[User] Subscription expired or invalid.");
                    theUnsubscribeGracePeriodTime = DateTime.MinValue;
                    theSubscriptionState = SubscriptionState.Unsubscribed;
                    Singleton<Toolbox>.Shared.AdManager.PreloadAdvertisements();
                    PlayMakerFSM.BroadcastEvent("RebuildOverview");
                }
            }
        }

        public bool ShouldManualRestoreSubscription()
        {
            // True only on Android while the subscription is client-verified and not yet confirmed
            // by the server.
            if (Application.platform == RuntimePlatform.Android && theSubscriptionState == SubscriptionState.ClientVerified)
                return true;
            return false;
        }

        public bool PayGems(int amount, string spentOn)
        {
            if (theGems.Remove(amount))
            {
                // Paying 0 succeeds without saving or broadcasting, but it is still reported to
                // analytics.
                if (amount != 0)
                {
                    Store();
                    PlayMakerFSM.BroadcastEvent("GemsUpdate");
                }
                Singleton<Toolbox>.Shared.FirebaseManager.Analytics.TrackGemsSpent(amount, spentOn);
                return true;
            }

            return false;
        }

        public void ReceiveGems(int amount, bool track = true)
        {
            // Receiving 0 still saves and broadcasts GemsUpdate, since Add accepts it, but
            // analytics tracking happens only for positive amounts with track set. Negative
            // amounts do nothing.
            if (theGems.Add(amount))
            {
                Store();
                PlayMakerFSM.BroadcastEvent("GemsUpdate");
                if (amount > 0 & track) Singleton<Toolbox>.Shared.FirebaseManager.Analytics.TrackGemsReceived(amount);
            }
        }

        public void Store()
        {
            JSONObject data = new JSONObject();
            data.Add("walletGems", new JSONNumber(theGems.Balance));
            data.Add("lastPurchaseTime", new JSONString(theLastPurchaseTime.Ticks.ToString()));
            data.Add("hasSubscriptionFlag", new JSONBool(hasSubscription));
            data.Add("subscriptionStartTime", new JSONString(theSubscriptionStartTime.Ticks.ToString()));
            data.Add("lastServerValidationTime", new JSONString(theLastServerValidationTime.Ticks.ToString()));
            data.Add("unsubscribeGracePeriodTime", new JSONString(theUnsubscribeGracePeriodTime.Ticks.ToString()));
            // Falls back to the JSON null text when conversion returns null, then saves the result
            // encrypted.
            EzPrefs.Save(EzPrefs.Encrypt(Util.JSONToString(data) ?? new JSONNull().Value, 0), "UserData");
        }
    }
}
