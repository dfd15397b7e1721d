/*
 * Wraps Unity IAP for a fixed catalog of subscriptions and one-time packs. Awake registers every
 * Buyable with the purchasing module, and OnInitialized stores the controller, attaches native
 * Product data to each Buyable and starts subscription validation. A purchase starts in
 * BuyProduct; the store then calls ProcessPurchase or OnPurchaseFailed, and HandlePurchaseResult
 * hands a Result to the single pending callback and clears it. Receipts are checked locally with
 * CrossPlatformValidator. ValidateSubscriptions groups them by the "_sub_" marker, subscribes or
 * unsubscribes the user, and asks the server to confirm when forced or after 12 hours.
 */
using System;
using System.Collections.Generic;
using Firebase.RemoteConfig;
using HutongGames.PlayMaker;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace CalleRio
{
	public class PurchaseManager : MonoBehaviour, IStoreListener 
	{
		/// <summary>
		/// Member names are sent to the store as product IDs through ToString, so renaming a member
		/// changes the ID requested from the store. The shown code never uses the numeric values.
		/// </summary>
		public enum ProductId {
			polyisland_product_unavailable	= 0,
           
            polyisland_sub_m_1			    = 1,
            polyisland_sub_y_1			    = 2,
            polyisland_sub_wt_1			    = 3,
            
            polyisland_pack_1_normal		= 4,
            polyisland_pack_1_discount		= 5,
            polyisland_pack_2_normal		= 6,
            polyisland_pack_2_discount		= 7,
            polyisland_pack_3_normal		= 8,
            polyisland_pack_3_discount		= 9,
            polyisland_pack_4_normal		= 10,
            polyisland_pack_4_discount		= 11,
            polyisland_pack_5_normal		= 12,
            polyisland_pack_5_discount		= 13,
            polyisland_pack_6_normal		= 14,
            polyisland_pack_6_discount		= 15,
            polyisland_pack_7_normal		= 16,
            polyisland_pack_7_discount		= 17,
		};

		/// <summary>
		/// True only after OnInitialized has stored both static references. Because they are
		/// static, it is already true for any instance created later, and such an instance's Awake
		/// skips setup.
		/// </summary>
		public bool IsInitialized { get { return theStoreController != null && theStoreExtensionProvider != null; } }
		/// <summary>
		/// Set once by InitValidation. ValidateSubscriptions does nothing until it is true, and
		/// that includes the forced calls from RestorePurchases.
		/// </summary>
		private bool theDidInitValidation = false;
		private List<Buyable> theBuyables;
		/// <summary>
		/// Substrings that mark a product ID as part of a subscription group. Awake adds only
		/// SUBSCRIPTION_TYPE, so ValidateSubscriptions builds exactly one validator.
		/// </summary>
		private List<String> theSubscriptionTypes;
		private CrossPlatformValidator theValidator;
		/// <summary>
		/// Outcome passed to a BuyProduct callback. The one-argument constructor leaves item null
		/// and isRestorePurchase false, and every failure path uses it.
		/// </summary>
		public class Result
		{
			public bool success{ get; private set; }
			public Buyable item{ get; private set; }
			public bool isRestorePurchase{ get; private set; }
			public Result(bool isSuccess, Buyable aBuyable, bool aRestorePurchaseFlag = false)
			{
				this.success = isSuccess;
				this.isRestorePurchase = aRestorePurchaseFlag;
				this.item = aBuyable;
			}
			public Result(bool isSuccess)
			{
				this.success = isSuccess;
			}
		}
		/// <summary>
		/// Optional listener told about each accepted purchase, including transactions the store
		/// replays when no BuyProduct call is pending.
		/// </summary>
		public IPurchaseManager BuyProductDelegate;

        /// <summary>
        /// While this is non-null, BuyProduct refuses new purchases and OnApplicationPause skips
        /// revalidation; HandlePurchaseResult clears it.
        /// </summary>
        private Action<Result> thePurchaseDelegate;
        /// <summary>
        /// Set by RestorePurchases and cleared by HandleRestorePurchaseResult. While it is set,
        /// OnPurchaseFailed may show its alert and OnApplicationPause skips revalidation.
        /// </summary>
        private Action<bool> theRestorePurchaseDelegate;
		/// <summary>
		/// Catalog entry that pairs an enum ID with its Unity product type. nativeInfo is filled in
		/// by OnInitialized, and until then, or while the product cannot be purchased, the price
		/// getters fall back to defaults.
		/// </summary>
		public class Buyable
		{
			public ProductId productId { get; private set; }
			public ProductType productType { get; private set; }
			public Product nativeInfo { get; set; }
			public int amount { get; private set; }
			public Buyable(ProductId anId, ProductType aType, int anAmount)
			{
				this.productId = anId;
				this.productType = aType;
				this.amount = anAmount;
			}
			/// <summary>
			/// Returns the store's localized price text, or defaultPrice when no native product is
			/// attached or it is not available to purchase. The overload without parameters uses
			/// "---", GetCurrencyCode uses an empty string and GetPrice uses 0.
			/// </summary>
			public String GetLocalizedPrice(String defaultPrice)
			{
				if (nativeInfo != null && nativeInfo.availableToPurchase) {
					return nativeInfo.metadata.localizedPriceString;
				}
				return defaultPrice;
			}
			public String GetLocalizedPrice()
			{
				return GetLocalizedPrice("---");
			}
			public String GetCurrencyCode()
			{
				if (nativeInfo != null && nativeInfo.availableToPurchase) {
					return nativeInfo.metadata.isoCurrencyCode;
				}
				return "";
			}
			public decimal GetPrice()
			{
				if (nativeInfo != null && nativeInfo.availableToPurchase) {
					return nativeInfo.metadata.localizedPrice;
				}
				return 0;
			}
		}

		/// <summary>
		/// Both constants hold the same marker. SUBSCRIPTION_MATCH classifies product IDs by
		/// substring, and SUBSCRIPTION_TYPE keys the validator group; for example,
		/// "polyisland_sub_m_1" contains it and "polyisland_pack_1_normal" does not.
		/// </summary>
		private const string SUBSCRIPTION_MATCH = "_sub_";
		private const string SUBSCRIPTION_TYPE = "_sub_";

		/// <summary>
		/// Collects receipts for one subscription group. Once any receipt reports active, later
		/// updates are ignored, so a single active receipt makes the group active whatever the
		/// receipt order.
		/// </summary>
		private class SubscriptionValidator {
			public bool IsActive { get; private set; }
			public IPurchaseReceipt Receipt { get; private set; }
			public SubscriptionValidator()
			{
				this.IsActive = false;
			}
			public void Update(IPurchaseReceipt aReceipt, bool anActiveFlag)
			{
				if(!this.IsActive) { // Only update while not yet active
					this.Receipt = aReceipt;
					this.IsActive = anActiveFlag;
				}
			}
		}

        /// <summary>
        /// Static so the store connection outlives this component; IsInitialized reads both fields.
        /// </summary>
        private static IStoreController theStoreController;
        private static IExtensionProvider theStoreExtensionProvider;
        
        /// <summary>
        /// Builds the validator, the subscription group list and the catalog, registers each
        /// catalog ID with its type, then starts asynchronous Unity IAP initialization with this
        /// object as listener. The result arrives in OnInitialized or OnInitializeFailed.
        /// </summary>
        private void Awake()
        {
            if (!IsInitialized) {
                
                // The validator takes the Google Play and Apple data and the app identifier; a
                // receipt that fails validation throws IAPSecurityException, which ValidateReceipt
                // catches.
                theValidator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
                theSubscriptionTypes = new List<string>();
                theSubscriptionTypes.Add(SUBSCRIPTION_TYPE);

				// The three subscriptions are registered as Subscription and the fourteen packs as
				// NonConsumable, each with amount 1. polyisland_product_unavailable is never
				// registered.
				theBuyables = new List<Buyable>();
				theBuyables.Add(new Buyable(ProductId.polyisland_sub_m_1, ProductType.Subscription, 1));
				theBuyables.Add(new Buyable(ProductId.polyisland_sub_y_1, ProductType.Subscription, 1));
				theBuyables.Add(new Buyable(ProductId.polyisland_sub_wt_1, ProductType.Subscription, 1));
				theBuyables.Add(new Buyable(ProductId.polyisland_pack_1_normal, ProductType.NonConsumable, 1));
				theBuyables.Add(new Buyable(ProductId.polyisland_pack_2_normal, ProductType.NonConsumable, 1));
				theBuyables.Add(new Buyable(ProductId.polyisland_pack_3_normal, ProductType.NonConsumable, 1));
				theBuyables.Add(new Buyable(ProductId.polyisland_pack_4_normal, ProductType.NonConsumable, 1));
                theBuyables.Add(new Buyable(ProductId.polyisland_pack_5_normal, ProductType.NonConsumable, 1));
                theBuyables.Add(new Buyable(ProductId.polyisland_pack_6_normal, ProductType.NonConsumable, 1));
                theBuyables.Add(new Buyable(ProductId.polyisland_pack_7_normal, ProductType.NonConsumable, 1));
				theBuyables.Add(new Buyable(ProductId.polyisland_pack_1_discount, ProductType.NonConsumable, 1));
				theBuyables.Add(new Buyable(ProductId.polyisland_pack_2_discount, ProductType.NonConsumable, 1));
				theBuyables.Add(new Buyable(ProductId.polyisland_pack_3_discount, ProductType.NonConsumable, 1));
				theBuyables.Add(new Buyable(ProductId.polyisland_pack_4_discount, ProductType.NonConsumable, 1));
				theBuyables.Add(new Buyable(ProductId.polyisland_pack_5_discount, ProductType.NonConsumable, 1));
				theBuyables.Add(new Buyable(ProductId.polyisland_pack_6_discount, ProductType.NonConsumable, 1));
				theBuyables.Add(new Buyable(ProductId.polyisland_pack_7_discount, ProductType.NonConsumable, 1));
				var aBuilder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
                foreach (Buyable aProduct in theBuyables) {
					aBuilder.AddProduct(aProduct.productId.ToString(), aProduct.productType);
                }
                UnityPurchasing.Initialize(this, aBuilder);
            }
        }
		/// <summary>
		/// Returns true once a store purchase has been requested, and the result arrives later
		/// through aDelegate. If the store is not initialized, another purchase is pending, or the
		/// product is missing or unavailable, it shows the not-ready alert, returns false and never
		/// calls aDelegate.
		/// </summary>
		public bool BuyProduct(ProductId aProduct, Action<Result> aDelegate)
		{
			Debug.Log("[PurchaseManager] BuyProduct " + aProduct);
			if(this.IsPaymentAllowed()) {
				if (IsInitialized && thePurchaseDelegate == null) {
                    var product = theStoreController.products.WithID(aProduct.ToString());
					if (product != null && product.availableToPurchase) {
						Debug.Log(string.Format("[PurchaseManager] Purchasing product asychronously: '{0}'", product.definition.id));
                        // Stored before InitiatePurchase so that whichever store callback follows
                        // can find it.
                        thePurchaseDelegate = aDelegate;
                        theStoreController.InitiatePurchase(product);
						return true;
					} 
		        }
				AlertPopup.ShowAlert(Extensions.Localized("popup_store_notready_title"), Extensions.Localized("popup_store_notready_body"));
			} else {
				AlertPopup.ShowAlert(Extensions.Localized("popup_store_restricted_title"), Extensions.Localized("popup_store_restricted_body"));
			}
			return false;
		}

		/// <summary>
		/// Replaces any earlier restore callback. On iOS, Apple replays transactions through
		/// ProcessPurchase, and on success subscriptions are revalidated with a forced server
		/// check. On Android, the result depends on a forced server validation. Other platforms,
		/// and a store that is not initialized, report failure at once.
		/// </summary>
		public void RestorePurchases(Action<bool> aDelegate)
		{
			Debug.Log("[PurchaseManager] RestorePurchases");
            theRestorePurchaseDelegate = aDelegate;
			if (IsInitialized) {
				if (Application.platform == RuntimePlatform.IPhonePlayer) {
					Debug.Log("[PurchaseManager] RestorePurchases started ...");
					var aPurchaseProxy = theStoreExtensionProvider.GetExtension<IAppleExtensions>();
					aPurchaseProxy.RestoreTransactions((result) => {
						Debug.Log("[PurchaseManager] RestorePurchase finished, result: " + result);
						if (result) {
				            this.ValidateSubscriptions(true);
			            }
                        HandleRestorePurchaseResult(result);
					});
				} else if (Application.platform == RuntimePlatform.Android) {
					Debug.Log("[PurchaseManager] RestorePurchases started ...");
					// Response code 0 counts as success. This callback runs only when
					// ValidateSubscriptions finds an active subscription and makes the server
					// call; otherwise HandleRestorePurchaseResult is not called from this branch.
					this.ValidateSubscriptions(true, (int aResponseCode) => {
						if (aResponseCode==0) // Server Validated
						{
                            HandleRestorePurchaseResult(true);
						} else {
							HandleRestorePurchaseResult(false);
						}
					});
				} else {
                    HandleRestorePurchaseResult(false);
				}
			}
			else 
			{
                HandleRestorePurchaseResult(false);
            }
		}
		/// <summary>
		/// Linear ordinal match of a store ID against each enum name; returns null for an ID
		/// outside the catalog.
		/// </summary>
		public Buyable GetBuyableByProductId(string aProductId)
		{
			foreach (Buyable aBuyable in theBuyables)
			{
				if(String.Equals(aBuyable.productId.ToString(), aProductId, StringComparison.Ordinal))
				{
					return aBuyable;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Substring test, so any ID containing "_sub_" anywhere counts as a subscription.
		/// </summary>
		private bool IsSubscription(string aProductId)
		{
			return aProductId.Contains(SUBSCRIPTION_MATCH);
		}

		/// <summary>
		/// Called with the group key rather than a product ID; with the single "_sub_" group, this
		/// check and the one in HandleSubscriptionExpired always pass.
		/// </summary>
		private void HandleSubscription(string aProductId)
		{
			Debug.Log("[PurchaseManager] HandleSubscription (" + aProductId + ")");
			if(aProductId.Contains(SUBSCRIPTION_MATCH)) {
				Toolbox.Shared.User.Subscribe();
			}
		}
		
		private void HandleSubscriptionExpired(string aProductId)
		{
			Debug.Log("[PurchaseManager] HandleSubscriptionExpired (" + aProductId + ")");
			if(aProductId.Contains(SUBSCRIPTION_MATCH)) {
				Toolbox.Shared.User.Unsubscribe(false);
			}
		}

		/// <summary>
		/// Runs the first subscription validation once the store is ready. OnInitialized calls it,
		/// and any later call on the same instance does nothing.
		/// </summary>
		public void InitValidation() 
		{
			Debug.Log("[PurchaseManager] InitValidation");
			if (IsInitialized && !theDidInitValidation) {
				Debug.Log("[PurchaseManager] InitValidation: true");
                theDidInitValidation = true;
			    this.ValidateSubscriptions();
            }
		}
		
		/// <summary>
		/// Validates every stored receipt locally and feeds each one to the validator of every
		/// group whose marker its product ID contains. It then subscribes the user for active
		/// groups and unsubscribes for inactive ones. aCallback receives a response code only when
		/// a server check is actually sent.
		/// </summary>
		private void ValidateSubscriptions(bool aForceServerValidateFlag = false, Action<int> aCallback = null) 
		{
			if (IsInitialized && theDidInitValidation) 
			{
				Debug.Log("[PurchaseManager] ValidateSubscriptions");
				List<IPurchaseReceipt> aValidReceipts = this.GetValidReceipts(); 
				// Empty Validators
				Dictionary<string, SubscriptionValidator> theValidators = new Dictionary<string, SubscriptionValidator>();
				// Force Server Validation after 12 hours
				DateTime aLastServerValidationTime = Toolbox.Shared.User.lastServerValidationTime;
				// For example, a last check at 08:00 means any call from 20:00 onward asks the
				// server; the forced flag skips the time test.
				bool aNeedsServerValidationFlag = aForceServerValidateFlag || DateTime.Now >= aLastServerValidationTime.AddHours(12d);
				// Add Validator for each Subscription type
				foreach (String aSubscriptionType in this.theSubscriptionTypes)
				{
					// Dictionary.Add throws if theSubscriptionTypes holds the same marker twice.
					theValidators.Add(aSubscriptionType, new SubscriptionValidator());
				}
				// Update Validators with Receipts
				foreach (IPurchaseReceipt aReceipt in aValidReceipts)
				{
					foreach (String aValidatorType in theValidators.Keys)
					{
						// A receipt updates every group whose marker its ID contains, so one
						// receipt can feed several groups.
						if(aReceipt.productID.Contains(aValidatorType))
						{
							theValidators[aValidatorType].Update(aReceipt, IsActiveSubscription(aReceipt));
						}
					}
				}
				// Report Validation States
				foreach (String aSubscriptionType in theValidators.Keys)
				{
					Debug.Log("[PurchaseManager] ValidateSubscriptions -> validator");
					if (theValidators[aSubscriptionType].IsActive) {
						Debug.Log("[PurchaseManager] ValidateSubscriptions -> HandleSubscription");
						// Server Validate at least once every 12 hours (in case of refund)
						if(aNeedsServerValidationFlag && aSubscriptionType == SUBSCRIPTION_TYPE) {
							Debug.Log("[PurchaseManager] ValidateSubscriptions -> ServerValidateSubscriptionContent");
							// Sends every raw receipt, not only subscription ones. The user's
							// server handler runs before aCallback receives the same code.
							Toolbox.Shared.CommManager.ValidateSubscription(this.GetReceiptsAsJson(), (int responseCode) => {
								Toolbox.Shared.User.OnServerValidatedSubscription(responseCode);
                                if (aCallback != null) {
                                    aCallback(responseCode);
                                }
                            });
						}
						// Runs at once, without waiting for the server reply, so the local receipt
						// decides the subscribed state until OnServerValidatedSubscription runs.
						this.HandleSubscription(aSubscriptionType);
					} else {
						this.HandleSubscriptionExpired(aSubscriptionType);
					}
				}
			}
		}
		/// <summary>
		/// A receipt whose ID lacks the marker is never active. Otherwise the receipt is read as a
		/// GooglePlayReceipt and counts as active only in the Purchased state.
		/// </summary>
		private bool IsActiveSubscription(IPurchaseReceipt aReceipt)
		{
			// Simple prechecks
			if(!this.IsSubscription(aReceipt.productID)) {
				return false;
			}
			// Platform Specific 
			 
			var aGooglePlayReceipt = ((aReceipt as GooglePlayReceipt));
			if(aGooglePlayReceipt.purchaseState == GooglePurchaseState.Purchased) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Needs an exact ID match, unlike the substring test used to group receipts.
		/// </summary>
		private bool HasProductActiveSubscription(string aProductId, IPurchaseReceipt[] aReceipts)
		{
			foreach (IPurchaseReceipt aReceipt in aReceipts)
			{
				if(aReceipt.productID.Equals(aProductId) && this.IsActiveSubscription(aReceipt))
				{
					return true;
				}
			}
			return false;
		}

		private bool HasProductReceipt(string aProductId, IPurchaseReceipt[] aReceipts)
		{
			foreach (IPurchaseReceipt aReceipt in aReceipts)
			{
				if(aReceipt.productID.Equals(aProductId))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns true unconditionally, so the restricted-store branch of BuyProduct is not taken.
		/// </summary>
		private bool IsPaymentAllowed()
		{
			return true;
		}

		/// <summary>
		/// Collects the raw receipt string of every store product that has one; the list is empty
		/// before initialization.
		/// </summary>
		private List<string> GetRawReceipts()
		{
			List<string> aReceipts = new List<string>();
			if (IsInitialized) {
				foreach (Product aProduct in theStoreController.products.all) {
					if (aProduct.hasReceipt) {
						aReceipts.Add(aProduct.receipt);
					}
				}
			}
			return aReceipts;
		}

		/// <summary>
		/// Flattens the validator output, since one raw receipt can yield several parsed receipts,
		/// while an invalid one adds nothing.
		/// </summary>
		private List<IPurchaseReceipt> GetValidReceipts()
		{
			List<IPurchaseReceipt> aValidReceipts = new List<IPurchaseReceipt>();
			if (IsInitialized) {
				foreach (string aRawReceipt in GetRawReceipts()) {
					foreach (IPurchaseReceipt aValidReceipt in ValidateReceipt(aRawReceipt)) {
						aValidReceipts.Add(aValidReceipt);
					}
				}
			}
			return aValidReceipts;
		}

		/// <summary>
		/// Turns a validation failure into an empty array, so callers treat the product as having
		/// no receipt. Only IAPSecurityException is caught; any other exception propagates.
		/// </summary>
		private IPurchaseReceipt[] ValidateReceipt(string aReceipt)
		{
			try {
				return theValidator.Validate(aReceipt);
			} catch(IAPSecurityException) {
				Debug.Log("[PurchaseManager] Invalid receipt, not unlocking content");
			}
			return new IPurchaseReceipt[0];
		}

		/// <summary>
		/// Treats a transaction as a restore unless one of the validated receipts has the same
		/// transaction ID. With an empty array from failed validation, every transaction counts as
		/// a restore.
		/// </summary>
		private bool IsRestorePurchase(string aTransactionId, IPurchaseReceipt[] aReceipts)
		{
			foreach (IPurchaseReceipt aReceipt in aReceipts)
			{
				Debug.Log("[PurchaseManager:IsRestorePurchase] transactionID: " + aReceipt.transactionID);
				if (aReceipt.transactionID == aTransactionId) {
					return false;
				}
			}
			return true;
		}



		/// <summary>
		/// Raw receipt strings sent with the server subscription check; the array is empty when the
		/// store is not initialized.
		/// </summary>
		public JSONArray GetReceiptsAsJson()
		{
			JSONArray aReceipts = new JSONArray();
			foreach (string aRawReceipt in GetRawReceipts()) {
				aReceipts.Add(aRawReceipt);
			}
			return aReceipts;
		}

		
		/// <summary>
		/// On resume, revalidates subscriptions unless a purchase or restore callback is pending;
		/// the 12-hour rule then decides whether the server is asked.
		/// </summary>
		private void OnApplicationPause(bool isPaused)
		{
			if (!isPaused && IsInitialized && thePurchaseDelegate == null && theRestorePurchaseDelegate==null)
			{
				this.ValidateSubscriptions();
			}
		}

		#region IStoreListener (StoreManager's protocols)
		/// <summary>
		/// Attaches each catalog entry's native Product so the price getters work, broadcasts
		/// PurchaseManagerReady to PlayMaker FSMs, and then runs the one-time validation. Entries
		/// the store does not return keep a null nativeInfo.
		/// </summary>
		public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
		{
			Debug.Log("[PurchaseManager] OnInitialized");
			theStoreController = controller;
			theStoreExtensionProvider = extensions;
			foreach (Buyable aBuyable in theBuyables) {
				var aNativeInfo = theStoreController.products.WithID(aBuyable.productId.ToString());
				if (aNativeInfo != null) {
					aBuyable.nativeInfo = aNativeInfo;
				}
			}
			
			PlayMakerFSM.BroadcastEvent("PurchaseManagerReady");
			this.InitValidation();
		}

		/// <summary>
		/// Only logs. IsInitialized stays false, so BuyProduct shows the not-ready alert and
		/// restores report failure.
		/// </summary>
		public void OnInitializeFailed(InitializationFailureReason error)
		{
			Debug.Log("[PurchaseManager] OnInitializeFailed errorCode: " + error);
		}

		/// <summary>
		/// Returns Complete for every purchase, even when local validation fails, so the store
		/// treats each transaction as finished.
		/// </summary>
		PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs args) {
			string aProductId = args.purchasedProduct.definition.id;
			string aTransactionId = args.purchasedProduct.transactionID;
			IPurchaseReceipt[] aReceipts = ValidateReceipt(args.purchasedProduct.receipt);
			Debug.Log("[PurchaseManager] ProcessPurchase PASS. Product: " + aProductId + " transactionId: " + aTransactionId);
			HandlePurchase(aTransactionId, aProductId, aReceipts);
			return PurchaseProcessingResult.Complete;
		}
		/// <summary>
		/// A subscription succeeds only with a receipt for the exact ID in the Purchased state; any
		/// other product needs only a receipt with its exact ID. On success it records
		/// lastPurchaseTime, notifies BuyProductDelegate and builds a successful Result, then sends
		/// analytics for non-restores and passes the Result to any pending callback.
		/// </summary>
		private void HandlePurchase(string transactionId, string productId, IPurchaseReceipt[] receipts)
		{
			Result aResult = new Result(false);
            bool isRestorePurchase = IsRestorePurchase(transactionId, receipts);
			Debug.Log("[PurchaseManager] isRestorePurchase: " + isRestorePurchase);
			if(IsSubscription(productId)) {
				Debug.Log("[PurchaseManager] IsSubscription: " + true);
				if(HasProductActiveSubscription(productId, receipts)) {
					Debug.Log("[PurchaseManager] HasProductActiveSubscription: " + true);
                    if(thePurchaseDelegate!=null) {
					    // Forces a server validation only when this instance started the purchase,
					    // not for transactions the store replays.
					    ValidateSubscriptions(true);
                    }
                    Toolbox.Shared.User.lastPurchaseTime = DateTime.UtcNow;
                    Buyable aBuyable = GetBuyableByProductId(productId);
                    if (BuyProductDelegate != null) {
						BuyProductDelegate.OnPurchaseProduct(aBuyable, isRestorePurchase);
                    }
                    aResult = new Result(true, aBuyable, isRestorePurchase);
				}
			} else if(HasProductReceipt(productId, receipts)) {
				Toolbox.Shared.User.lastPurchaseTime = DateTime.UtcNow;
				Buyable aBuyable = GetBuyableByProductId(productId);
				if (BuyProductDelegate != null) {
					BuyProductDelegate.OnPurchaseProduct(aBuyable, isRestorePurchase);
				}
				aResult = new Result(true, aBuyable, isRestorePurchase);
			}
			
			// A failed Result has isRestorePurchase false, so this branch also runs for failures,
			// passing a null item.
			if(!aResult.isRestorePurchase) {
				Toolbox.Shared.FirebaseManager.Analytics.Purchase(aResult.item); // run even if no delegate (in case of interruptions)
			}
            HandlePurchaseResult(aResult);
		}

		// OnPurchaseFailed: FAIL. Product: 'product' PurchaseFailureReason: reason
		public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) 
		{
			Debug.Log(string.Format("[PurchaseManager] OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
			// The alert appears only while a purchase or restore callback is pending, and never
			// when the user cancelled.
			if(thePurchaseDelegate!=null || theRestorePurchaseDelegate!=null) {
				if(failureReason != PurchaseFailureReason.UserCancelled) { // Do not show this naive generic Alert on Cancel
					AlertPopup.ShowAlert(Extensions.Localized("popup_purchase_fail_title"), Extensions.Localized("popup_purchase_fail_body", failureReason.ToString()), new string[] { Extensions.Localized("button_okay") });
				}
			}
			// Reports failure only to a pending purchase callback; a pending restore callback
			// stays set.
			HandlePurchaseResult(new Result(false));
		}

        /// <summary>
        /// Calls the pending purchase callback once and clears it, which lets BuyProduct start a
        /// new purchase. With nothing pending, the Result is dropped.
        /// </summary>
        private void HandlePurchaseResult(Result aResult)
        {
            if (thePurchaseDelegate != null) {
	            Debug.Log("[PurchaseManager] HandlePurchaseResult success:"+aResult.success);
				thePurchaseDelegate(aResult);
                thePurchaseDelegate = null;
            }
        }

		/// <summary>
		/// Shows a failure alert when aSuccessFlag is false, then calls the restore callback once
		/// and clears it; does nothing if no restore is pending.
		/// </summary>
		private void HandleRestorePurchaseResult(bool aSuccessFlag)
		{
			if (theRestorePurchaseDelegate != null) {
				if(!aSuccessFlag) { // Do not show this naive generic Alert on Success
					AlertPopup.ShowAlert(Extensions.Localized("popup_restore_purchase_fail_title"), Extensions.Localized("popup_restore_purchase_fail_body"), new string[] { Extensions.Localized("button_okay") });
				}
				Debug.Log("[PurchaseManager] HandlePurchaseResult");
				theRestorePurchaseDelegate(aSuccessFlag);
                theRestorePurchaseDelegate = null;
            }
		}
		#endregion // IStoreListener
    }
}
