/*
 * Shows a store item's first cost: coins, gems, tokens (the dice), or the app store's localised
 * price of an in-app purchase.
 */
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;
using UnityEngine;

public partial class PriceRewardLabel
{
    /// <summary>
    /// Labels the item by its first cost only; a cost of any other package type leaves the label
    /// unchanged.
    /// </summary>
    public void SetFromItem(StoreItem lItem)
    {
        // A null item or a missing or empty cost list returns early, so the label keeps whatever
        // it showed before.
        if (lItem == null || lItem.Costs == null || lItem.Costs.Length == 0)
        {
            return;
        }
        StoreCostPackage lCost = lItem.Costs[0];
        if (lCost is CoinPackage)
        {
            Set(((CoinPackage)lCost).Coins.ToString(), PriceRewardType.Coins);
        }
        else if (lCost is GemPackage)
        {
            Set(((GemPackage)lCost).Gems.ToString(), PriceRewardType.Gems);
        }
        else if (lCost is TokenPackage)
        {
            Set(((TokenPackage)lCost).Tokens.ToString(), PriceRewardType.GreenDice);
        }
        else if (lCost is InAppPurchaseCost)
        {
            InAppPurchaseCost lIAP = (InAppPurchaseCost)lCost;
            // Only an iPhone player uses the iOS product id; every other platform, editor
            // included, looks up the Google Play id.
            string lProduct = Application.platform == RuntimePlatform.IPhonePlayer ? lIAP.iOS : lIAP.GooglePlay;
            Set(BrivaRo.Store.IAPManager.Provider.GetCostOfItem(lProduct), PriceRewardType.IAP);
        }
    }
}
