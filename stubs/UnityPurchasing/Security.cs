// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security) and the generated
// GooglePlayTangle / AppleTangle classes: the validator reads back the receipts the stand-in store
// makes (as Google Play receipts in the Purchased state) and rejects every other text.
using System;
using System.Text.Json;

namespace UnityEngine.Purchasing.Security
{
    public interface IPurchaseReceipt
    {
        string transactionID { get; }
        string productID { get; }
    }

    public enum GooglePurchaseState { Purchased }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        internal GooglePlayReceipt(string productID, string transactionID, GooglePurchaseState purchaseState)
        {
            this.productID = productID;
            this.transactionID = transactionID;
            this.purchaseState = purchaseState;
        }

        public string productID { get; }
        public string transactionID { get; }
        public GooglePurchaseState purchaseState { get; }
    }

    public class IAPSecurityException : Exception { }

    public class CrossPlatformValidator
    {
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

        /// <summary>The receipt of a paid stand-in purchase; throws IAPSecurityException for any
        /// other text.</summary>
        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            try
            {
                using (var doc = JsonDocument.Parse(unityIAPReceipt))
                {
                    var root = doc.RootElement;
                    if (root.GetProperty("Store").GetString() == Store.ReceiptStore)
                        return new IPurchaseReceipt[]
                        {
                            new GooglePlayReceipt(root.GetProperty("ProductID").GetString(), root.GetProperty("TransactionID").GetString(), GooglePurchaseState.Purchased)
                        };
                }
            }
            catch (Exception) { }
            throw new IAPSecurityException();
        }
    }

    /// <summary>Generated class of the store's public key; there are no keys here.</summary>
    public static class GooglePlayTangle
    {
        public static byte[] Data() => new byte[0];
    }

    /// <summary>Generated class of Apple's root certificate; there are no keys here.</summary>
    public static class AppleTangle
    {
        public static byte[] Data() => new byte[0];
    }
}
