// Stand-in for the platform app store's in-app billing: no store is reachable, so every purchase ends unpaid, a restore fails and no price is known.
using System;
using BrivaRo.Store.IAPManager;

public class AppStoreIAPProvider : IAPProvider
{
    public override void Purchase(string lProductId, PurchaseCompleteHandler lOnComplete)
    {
        if (lOnComplete != null)
        {
            lOnComplete(new PurchaseResult { Success = false, PlatformSpecificId = lProductId });
        }
    }

    public override void RestorePurchases(Action<bool> lOnComplete)
    {
        if (lOnComplete != null)
        {
            lOnComplete(false);
        }
    }

    public override string GetCostOfItem(string lProductId)
    {
        return string.Empty;
    }
}
