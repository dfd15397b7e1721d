namespace CalleRio
{
    /// <summary>
    /// Grants the content of a bought or restored store product.
    /// </summary>
    public interface IPurchaseManager
    {
        /// <summary>
        /// True when the product was known and its content granted.
        /// </summary>
        bool OnPurchaseProduct(PurchaseManager.Buyable buyable, bool isRestorePurchase);
    }
}
