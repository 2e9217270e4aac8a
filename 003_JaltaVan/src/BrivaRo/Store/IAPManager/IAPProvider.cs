/*
 * A platform's in-app purchase service: buys a product by its store id, restores the player's
 * earlier purchases, and gives a product's localised price. Every purchase ends with a
 * PurchaseResult saying whether it was paid.
 */
using System;

namespace BrivaRo.Store.IAPManager
{
    public abstract class IAPProvider
    {
        public class PurchaseResult
        {
            public bool Success;
            public string CountryCode;
            public object LocalPrice;
            public string PlatformSpecificId;
        }

        public delegate void PurchaseCompleteHandler(PurchaseResult result);

        public abstract void Purchase(string lProductId, PurchaseCompleteHandler lOnComplete);

        public abstract void RestorePurchases(Action<bool> lOnComplete);

        public abstract string GetCostOfItem(string lProductId);
    }
}
