/*
 * Keeps the store catalogue and carries out purchases. The catalogue (store fronts and their
 * items) comes from the game's server: once the game's server client is up, the store asks for
 * the catalogue's revision and fetches the fronts when they are newer than the copy kept in the
 * player prefs, which is what the store works from while offline. A purchase paid in coins or
 * gems is taken from the player's currencies; an in-app purchase goes through the platform's
 * purchase provider, and only a paid purchase gives the item's rewards.
 */
using System.Collections.Generic;
using UnityEngine;
using EvneDor;
using EvneDor.Store.Cache;
using EvneDor.Store.Core;
using EvneDor.MiderelTrollRace2.StoreItems;
using BrivaRo.Store.IAPManager;

namespace BrivaRo.Store
{
    public class StoreManagerBase
    {
        private const string kCatalogueKey = "StoreManager.StoreFronts";
        private const string kRevisionKey = "StoreManager.StoreDataRevision";
        private const float kRetrySeconds = 30f;

        protected StoreFront[] m_StoreFronts = new StoreFront[0];

        private bool m_CatalogueRequested;
        private float m_NextRequestTime;

        public StoreManagerBase()
        {
            LoadCatalogue();
        }

        public StoreFront GetStoreFront(string lName)
        {
            RequestCatalogue();
            for (int i = 0; i < m_StoreFronts.Length; i++)
            {
                if (m_StoreFronts[i].Name == lName)
                {
                    return m_StoreFronts[i];
                }
            }
            return null;
        }

        public StoreFront GetStoreFrontByItemId(int lItemId)
        {
            RequestCatalogue();
            for (int i = 0; i < m_StoreFronts.Length; i++)
            {
                if (FindItem(m_StoreFronts[i], lItem => lItem.ItemId == lItemId) != null)
                {
                    return m_StoreFronts[i];
                }
            }
            return null;
        }

        public StoreItem GetStoreItem(string lItemName, StoreFront lStoreFront)
        {
            RequestCatalogue();
            return lStoreFront == null ? null : FindItem(lStoreFront, lItem => lItem.Name == lItemName);
        }

        public StoreItem GetStoreItem(string lItemName)
        {
            return FindInAllFronts(lItem => lItem.Name == lItemName);
        }

        public StoreItem GetStoreItem(int lItemId)
        {
            return FindInAllFronts(lItem => lItem.ItemId == lItemId);
        }

        public StoreItem GetStoreItem(int lItemId, StoreFront lStoreFront)
        {
            RequestCatalogue();
            return lStoreFront == null ? null : FindItem(lStoreFront, lItem => lItem.ItemId == lItemId);
        }

        /// <summary>
        /// Buys the item with its first cost. Coins and gems are taken from the player when they
        /// have enough, an in-app purchase is sent to the platform's provider; the handler hears
        /// whether the purchase was paid, and a paid purchase gives the item's rewards.
        /// </summary>
        public virtual void Purchase(StoreItem lStoreItem, IAPProvider.PurchaseCompleteHandler lOnComplete = null)
        {
            StoreCostPackage lCost = lStoreItem != null && lStoreItem.Costs != null && lStoreItem.Costs.Length > 0 ? lStoreItem.Costs[0] : null;
            if (lCost is InAppPurchaseCost)
            {
                Provider.Purchase(GetPlatformProductId((InAppPurchaseCost)lCost), delegate(IAPProvider.PurchaseResult lResult)
                {
                    if (lResult.Success)
                    {
                        ProcessItemRewards(lStoreItem);
                    }
                    Complete(lOnComplete, lResult);
                });
                return;
            }

            bool lPaid = false;
            if (lCost is CoinPackage)
            {
                lPaid = Pay("Currency_Coins", ((CoinPackage)lCost).Coins);
            }
            else if (lCost is GemPackage)
            {
                lPaid = Pay("Currency_Gems", ((GemPackage)lCost).Gems);
            }
            else
            {
                Debug.LogError("[StoreManagerBase] Cannot pay for " + (lStoreItem == null ? "no item" : lStoreItem.Name) + " with " + (lCost == null ? "no cost" : lCost.GetType().Name));
            }
            if (lPaid)
            {
                ProcessItemRewards(lStoreItem);
            }
            Complete(lOnComplete, new IAPProvider.PurchaseResult { Success = lPaid });
        }

        /// <summary>
        /// Buys the item as Purchase does, and calls the handler only once it is paid for.
        /// </summary>
        public void Purchase(StoreItem lStoreItem, System.Action<StoreItem> lOnSuccess)
        {
            Purchase(lStoreItem, delegate(IAPProvider.PurchaseResult lResult)
            {
                if (lResult.Success && lOnSuccess != null)
                {
                    lOnSuccess(lStoreItem);
                }
            });
        }

        /// <summary>
        /// Gives the player the item's rewards: currencies and boosts are added to their settings,
        /// an upgrade sets the level of the upgrade named like the item, and a reference to
        /// another item gives that item's rewards.
        /// </summary>
        protected void ProcessItemRewards(StoreItem lStoreItem)
        {
            if (lStoreItem.Rewards == null)
            {
                return;
            }
            User lUser = User.Instance;
            for (int i = 0; i < lStoreItem.Rewards.Length; i++)
            {
                StoreRewardPackage lReward = lStoreItem.Rewards[i];
                if (lReward is CoinRewardPackage)
                {
                    lUser.IncrementSettingCloud("Currency_Coins", ((CoinRewardPackage)lReward).Coins);
                }
                else if (lReward is GemRewardPackage)
                {
                    lUser.IncrementSettingCloud("Currency_Gems", ((GemRewardPackage)lReward).Gems);
                }
                else if (lReward is BoostStartRewardPackage)
                {
                    lUser.IncrementSettingCloud("Boost_BoostStart", ((BoostStartRewardPackage)lReward).Count);
                }
                else if (lReward is ScoreMultiplierBooster)
                {
                    lUser.IncrementSettingCloud("Boost_BoostScore", 1);
                }
                else if (lReward is GenericUpgrade)
                {
                    lUser.SetSettingCloud("Upgrade_" + lStoreItem.Name, ((GenericUpgrade)lReward).Level);
                }
                else if (lReward is ItemReferenceReward)
                {
                    ItemReferenceReward lReference = (ItemReferenceReward)lReward;
                    StoreItem lReferenced = GetStoreItem(lReference.ItemRef, GetStoreFront(lReference.StoreRef));
                    if (lReferenced != null)
                    {
                        ProcessItemRewards(lReferenced);
                    }
                }
            }
        }

        private static bool Pay(string lCurrency, int lAmount)
        {
            return User.Instance.DecrementSettingCloud(lCurrency, lAmount) >= 0;
        }

        private static void Complete(IAPProvider.PurchaseCompleteHandler lOnComplete, IAPProvider.PurchaseResult lResult)
        {
            if (lOnComplete != null)
            {
                lOnComplete(lResult);
            }
        }

        private static string GetPlatformProductId(InAppPurchaseCost lCost)
        {
            return Application.platform == RuntimePlatform.IPhonePlayer ? lCost.iOS : lCost.GooglePlay;
        }

        private StoreItem FindInAllFronts(System.Predicate<StoreItem> lMatch)
        {
            RequestCatalogue();
            for (int i = 0; i < m_StoreFronts.Length; i++)
            {
                StoreItem lItem = FindItem(m_StoreFronts[i], lMatch);
                if (lItem != null)
                {
                    return lItem;
                }
            }
            return null;
        }

        private static StoreItem FindItem(StoreFront lStoreFront, System.Predicate<StoreItem> lMatch)
        {
            if (lStoreFront.Items == null)
            {
                return null;
            }
            for (int i = 0; i < lStoreFront.Items.Length; i++)
            {
                if (lStoreFront.Items[i] != null && lMatch(lStoreFront.Items[i]))
                {
                    return lStoreFront.Items[i];
                }
            }
            return null;
        }

        private void LoadCatalogue()
        {
            string lJson = PlayerPrefs.GetString(kCatalogueKey, string.Empty);
            Dictionary<string, object> lData = string.IsNullOrEmpty(lJson) ? null : EvneDor.MiniJSON.Json.Deserialize(lJson) as Dictionary<string, object>;
            if (lData == null)
            {
                return;
            }
            GetStoreFrontsResponse lCatalogue = new GetStoreFrontsResponse();
            lCatalogue.Deserialise(lData);
            m_StoreFronts = lCatalogue.StoreFronts ?? new StoreFront[0];
        }

        // Asks the server, as soon as the game's server client exists, for the catalogue's
        // revision, and fetches the store fronts when the revision differs from the kept copy.
        // This happens once; after a failure the next lookup asks again, at most every 30 seconds.
        private void RequestCatalogue()
        {
            if (m_CatalogueRequested || Time.realtimeSinceStartup < m_NextRequestTime || GameController.Instance == null || GameController.Instance.fuzzNetter == null)
            {
                return;
            }
            m_CatalogueRequested = true;
            m_NextRequestTime = Time.realtimeSinceStartup + kRetrySeconds;

            BasicSelnoRelter lSelnoRelter = GameController.Instance.fuzzNetter;
            GetStoreDataVersion lVersionRequest = new GetStoreDataVersion();
            lVersionRequest.fuzznetRequestCompleteCallback = delegate(FuzzNetRequest lDone)
            {
                GetStoreDataVersionResponse lVersion = lDone.fuzznetResponse as GetStoreDataVersionResponse;
                if (lDone.fuzznetError != null || lVersion == null)
                {
                    Debug.LogWarning("[StoreManagerBase] Could not get the store data version; using the kept catalogue");
                    m_CatalogueRequested = false;
                    return;
                }
                if (lVersion.RevisionNumber.ToString() == PlayerPrefs.GetString(kRevisionKey, string.Empty) && m_StoreFronts.Length > 0)
                {
                    return;
                }
                GetStoreFronts lFrontsRequest = new GetStoreFronts();
                lFrontsRequest.fuzznetRequestCompleteCallback = delegate(FuzzNetRequest lFrontsDone)
                {
                    GetStoreFrontsResponse lCatalogue = lFrontsDone.fuzznetResponse as GetStoreFrontsResponse;
                    if (lFrontsDone.fuzznetError != null || lCatalogue == null)
                    {
                        Debug.LogWarning("[StoreManagerBase] Could not get the store fronts; using the kept catalogue");
                        m_CatalogueRequested = false;
                        return;
                    }
                    m_StoreFronts = lCatalogue.StoreFronts ?? new StoreFront[0];
                    PlayerPrefs.SetString(kCatalogueKey, lCatalogue.Serialise());
                    PlayerPrefs.SetString(kRevisionKey, lVersion.RevisionNumber.ToString());
                    PlayerPrefs.Save();
                };
                lSelnoRelter.Send(lFrontsRequest, new BasicSelnoRelter.Options { networkErrorAsSelnoRelError = true });
            };
            lSelnoRelter.Send(lVersionRequest, new BasicSelnoRelter.Options { networkErrorAsSelnoRelError = true });
        }
    }
}
