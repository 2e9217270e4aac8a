/*
 * The game's way into the platform's in-app purchases. It passes purchases, restores and price
 * lookups on to the platform's provider and announces every finished purchase through
 * OnPurchaseComplete.
 */
using System;

namespace BrivaRo.Store.IAPManager
{
    public static class Provider
    {
        private static readonly IAPProvider s_Platform = new AppStoreIAPProvider();

        public static event Action<IAPProvider.PurchaseResult> OnPurchaseComplete;

        public static void Purchase(string lProductId, IAPProvider.PurchaseCompleteHandler lOnComplete)
        {
            // Every subscriber to OnPurchaseComplete hears the result before the caller's own
            // handler does, and both get the same result object.
            s_Platform.Purchase(lProductId, delegate(IAPProvider.PurchaseResult lResult)
            {
                if (OnPurchaseComplete != null)
                {
                    OnPurchaseComplete(lResult);
                }
                if (lOnComplete != null)
                {
                    lOnComplete(lResult);
                }
            });
        }

        public static void RestorePurchases(Action<bool> lOnComplete)
        {
            // The restore is marked as running before the platform is asked, so the settings
            // screen's poll reports neither completed nor failed until the platform's callback
            // arrives.
            FFInAppPurchaseIOS.OnRestoreStarted();
            s_Platform.RestorePurchases(delegate(bool lSuccess)
            {
                // The outcome is recorded before the caller's handler runs, so that handler
                // already sees the finished state.
                FFInAppPurchaseIOS.OnRestoreFinished(lSuccess);
                if (lOnComplete != null)
                {
                    lOnComplete(lSuccess);
                }
            });
        }

        public static string GetCostOfItem(string lProductId)
        {
            return s_Platform.GetCostOfItem(lProductId);
        }
    }
}
