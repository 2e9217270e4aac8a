using UnityEngine;
using System;
using System.Collections.Generic;
using EvneDor;
using EvneDor.Store.Core;
using BrivaRoCommon;
using BrivaRo.LorraNor;
using MessageScreens;
using Hugo;
using StoreItems = EvneDor.MiderelTrollRace2.StoreItems;

/// <summary>
/// Popup that determines whether a buyable item is affordable, for discount/offer/etc purposes
/// </summary>
public class CanAffordPopup : ItemScreen, MessageScreens.IMessage
{
    #region Inspector Values

    [SerializeField] string m_MessageName;
    [SerializeField] string m_PopupScreenName;

    /// <summary>
    /// How the popup picks an affordable item to show, if multiple items are affordable
    /// </summary>
    [Header("-= Item Selection Mode =-")]
    [SerializeField] eSelectionMode m_Mode;

    /// <summary>
    /// If multiple items are affordable, this determines which item category it picks
    /// </summary>
    [SerializeField] CostPriorityType[] m_CurrencyPriority;

    [Header("-= Textures =-")]
    [SerializeField] UITexture m_IconTexture;

    [Header("-= Audio =-")]
    [SerializeField] UIFFPlaySound m_BuySound;

    /// <summary>
    /// Sound to play when an item is bought with Coins
    /// </summary>
    [SerializeField] string m_CoinPurchase;

    /// <summary>
    /// Sound to play when an item is bought with Gems
    /// </summary>
    [SerializeField] string m_GemPurchase;

    /// <summary>
    /// Sound to play when an item is bought with Tokens
    /// </summary>
    [SerializeField] string m_TokenPurchase;

    [Header("-= Other =-")]
    /// <summary>
    /// Container that holds our price icon and price value
    /// </summary>
    [SerializeField] PriceRewardLabel m_PriceLabel;

    /// <summary>
    /// Label to describe what the player can now afford
    /// </summary>
    [SerializeField] UILabel m_DescriptionLabel;

    /// <summary>
    /// Label for the item's name
    /// </summary>
    [SerializeField] UILabel m_ItemNameLabel;

    /// <summary>
    /// Label for the button
    /// </summary>
    [SerializeField] UILabel m_BuyLabel;

    #endregion

    #region Character

    [Header("-= Character =-")]
    List<int> m_ItemIdList;

    #endregion

    #region Private Variables

    /// <summary>
    /// Item we are currently displaying/offering
    /// </summary>
    StoreItem m_Item;

    /// <summary>
    /// Lists of items that can be bought with each respective currency
    /// </summary>
    List<StoreItem> m_CoinItems = new List<StoreItem>();

    List<StoreItem> m_GemItems = new List<StoreItem>();

    List<StoreItem> m_TokenItems = new List<StoreItem>();

    #endregion

    #region Public Getters
    /// <summary>
    /// The current item being offered
    /// </summary>
    public StoreItem CurrentItem { get { return m_Item; } }

    #endregion

    #region Overrides
    protected override string m_ScreenName
    {
        get
        {
            return m_PopupScreenName;
        }
    }

    public override void ShowMenu()
    {
        if (m_Item != null)
        {
            m_ItemName = m_Item.Name;
            base.ShowMenu();
            RefreshDisplay();
        }
    }

    public void RefreshDisplay()
    {
        if (m_Item == null)
            return;

        SetButtonSound();
        m_PriceLabel.SetFromItem(m_Item);

        if (m_IconTexture != null)
        {
            string path = m_Item.GetThumbnailPath();
            Texture2D icon = Resources.Load<Texture2D>(path);
            m_IconTexture.mainTexture = icon;
        }

		string colour = string.Empty;

        colour = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.OutfitGeneric);
        
        string currency = GetCurrencyString(m_Item);

        if (m_DescriptionLabel != null)
        {
            m_DescriptionLabel.text = string.Format(
                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.YouCanNowAfford_Item_Body),
                GetCurrencyString(m_Item),
                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(m_Item.Name),
                colour);
        }

        if (m_ItemNameLabel != null)
        {
            m_ItemNameLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(m_Item.Name);
        }

        m_BuyLabel.text = GetBuyString(m_Item);
    }

    public override void HideMenu()
    {
        SingletonMonoBehaviour<CutsceneManager>.Instance.PlayCutscene("Frontend", false, false);

        base.HideMenu();
    }
    #endregion

    /// <summary>
    /// Pick an affordable item, and spawn a message to offer it to the player
    /// </summary>
    public void CreateMessage()
    {
        if (MessageManager.Instance != null)
        {
            if (m_Mode == eSelectionMode.List)
            {
                m_ItemIdList = SingletonMonoBehaviour<HTR2GlobalConfig>.Instance.ItempPromoList();
                SelectPromoItem();
            }
            else
            {
                CheckForAffordableItem();
            }

            if (m_Item != null)
            {
                MessageManager.Instance.CreateMessage(m_MessageName, m_Item);
            }
        }
    }

    /// <summary>
    /// Buy the currently offered item!
    /// </summary>
    public void BuyButtonPressed()
    {
        if (m_Item.Costs[0] is StoreItems.TokenPackage)
        {
            SingletonMonoBehaviour<User>.Instance.Purchase(m_Item.ItemId);
            PurchaseSuccess(m_Item);
        }
        else
        {
            StoreManager.Instance.Purchase(m_Item, PurchaseSuccess);
        }
    }

    /// <summary>
    /// Callback on a successful purchase
    /// </summary>
    /// <param name="lItem">Item that was purchased</param>
    void PurchaseSuccess(StoreItem lItem)
    {
        eAvatar character = (eAvatar)(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex);

        if (StoreManager.Instance.GetStoreFrontByItemId(lItem.ItemId).Name == "Trolley")
        {
            SingletonMonoBehaviour<User>.Instance.SetSettingCloud("Outfit_Trolley", lItem.Name);
        }
        else
        {
            SingletonMonoBehaviour<User>.Instance.SetSettingCloud("Outfit_Character", m_UICharacter.CharacterIndex);
            SingletonMonoBehaviour<User>.Instance.SetSettingCloud("Outfit_Outfit", lItem.Name);
        }

        // Update the character to include any outfits.
        SingletonMonoBehaviour<CharacterManager>.Instance.ResetCharacter(null);

        SingletonMonoBehaviour<CharacterManager>.Instance.CreateOppositeCharacter(eAvatar.None);

        if (IsScreenActive)
        {
            HideMenu();
        }
    }

    /// <summary>
    /// Determine whether one of our priority items are affordable
    /// </summary>
    public void CheckForAffordableItem()
    {
        m_CoinItems.Clear();
        m_GemItems.Clear();
        m_TokenItems.Clear();

        eAvatar character = (eAvatar)(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex);

        m_Item = null;
        PopulatePotentialItems("Outfit");

        List<StoreItem> itemList = null;
        for (int loop = 0; loop < m_CurrencyPriority.Length; ++loop)
        {
            itemList = GetItemList(loop);
            if (itemList != null && itemList.Count > 0)
            {
                m_Item = SelectItem(itemList, m_Mode);
                break;
            }
        }
    }

    /// <summary>
    /// Fill our currency lists
    /// </summary>
    /// <param name="lStoreName">The name of the store we want to check (outfit, trolley, etc.)</param>
    private void PopulatePotentialItems(string lStoreName)
    {
        StoreFront lFront = StoreManager.Instance.GetStoreFront(lStoreName);

        if (lFront != null)
        {
            for (int loop = 0; loop < lFront.Items.Length; ++loop)
            {
                if (!SingletonMonoBehaviour<User>.Instance.CheckPurchase(lFront.Items[loop].ItemId))
                {
                    List<eAvatar> lCharList = new List<eAvatar>(lFront.Items[loop].GetCharacters());
                    if (CanAfford(lFront.Items[loop]) && GetCurrencyInt(lFront.Items[loop]) > 0)
                    {
                        StorePotentialItem(lFront.Items[loop]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Get one of our item lists depending on our current sortpriority
    /// </summary>
    /// <param name="lPriority">Which item list (coins, gems, etc.) to grab</param>
    /// <returns>Item list!</returns>
    private List<StoreItem> GetItemList(int lPriority)
    {
        if (lPriority >= 0 && lPriority < m_CurrencyPriority.Length)
        {
            switch (m_CurrencyPriority[lPriority])
            {
                case CostPriorityType.Coins:
                    return m_CoinItems;
                case CostPriorityType.Gems:
                    return m_GemItems;
                case CostPriorityType.Tokens:
                    return m_TokenItems;
            }
        }

        return null;
    }

    /// <summary> Store the given item based on its currency type
    /// </summary>
    /// <param name="lItem">Item to store</param>
    private void StorePotentialItem(StoreItem lItem)
    {
        if (SingletonMonoBehaviour<AssetBundleManager>.Instance.GetLoadedState(lItem.Name) != default(AssetBundleManager.LoadedState))
        {
            if (lItem.Costs[0] is StoreItems.CoinPackage && !m_CoinItems.Contains(lItem))
            {
                m_CoinItems.Add(lItem);
            }
            else if (lItem.Costs[0] is StoreItems.GemPackage && !m_GemItems.Contains(lItem))
            {
                m_GemItems.Add(lItem);
            }
            else if (lItem.Costs[0] is StoreItems.TokenPackage && !m_TokenItems.Contains(lItem))
            {
                m_TokenItems.Add(lItem);
            }
        }
    }

    /// <summary>
    /// Selects an item from a potential list.
    /// </summary>
    /// <param name="lFromList">Potential Item list to select from</param>
    /// <param name="lMode">Selection Mode to use (random, priciest, cheapest)</param>
    /// <returns>One item from the potential list</returns>
    private StoreItem SelectItem(List<StoreItem> lFromList, eSelectionMode lMode)
    {
        StoreItem lItem = null;

        if (lFromList.Count > 0)
        {
            switch (lMode)
            {
                case eSelectionMode.Random:
                    lItem = lFromList[UnityEngine.Random.Range(0, lFromList.Count)];
                    break;
                case eSelectionMode.Priciest:
                    lItem = lFromList[0];
                    int tempI32 = GetCurrencyInt(lItem);

                    for (int loop = 1; loop < lFromList.Count; ++loop)
                    {
                        int tempCompare = GetCurrencyInt(lFromList[loop]);

                        if (tempCompare > tempI32)
                        {
                            tempI32 = tempCompare;
                            lItem = lFromList[loop];
                        }
                    }
                    break;
                case eSelectionMode.Cheapest:
                    lItem = lFromList[0];
                    int tempI32b = GetCurrencyInt(lItem);

                    for (int loop = 1; loop < lFromList.Count; ++loop)
                    {
                        int tempCompare = GetCurrencyInt(lFromList[loop]);

                        if (tempCompare < tempI32b)
                        {
                            tempI32b = tempCompare;
                            lItem = lFromList[loop];
                        }
                    }
                    break;
            }
        }

        return lItem;
    }

    private void SelectPromoItem()
    {
        m_Item = null;
        if (m_ItemIdList != null && m_ItemIdList.Count > 0)
        {
            int tempIndex = UnityEngine.Random.Range(0, m_ItemIdList.Count);
            int tempItemIndex = m_ItemIdList[tempIndex];

            bool lIsHidden = false;

            if (!SingletonMonoBehaviour<User>.Instance.CheckPurchase(tempItemIndex))
            {
                m_Item = StoreManager.Instance.GetStoreItem(tempItemIndex);
                if (CharacterManager.CheckHidden(m_Item))
                {
                    lIsHidden = true;
                }
            }
            else
            {
                lIsHidden = true; // keep everything the same to keep this clean
            }

            if (lIsHidden)
            {
                m_ItemIdList.RemoveAt(tempIndex);
                SelectPromoItem();
            }
        }
    }

    /// <summary>
    /// Change the play of our buy button based on what currency we are buying (for different sounds!)
    /// </summary>
    private void SetButtonSound()
    {
        if (m_Item != null)
        {
            if (m_Item.Costs[0] is StoreItems.CoinPackage)
            {
                m_BuySound.m_SoundName = m_CoinPurchase;
            }
            else if (m_Item.Costs[0] is StoreItems.GemPackage)
            {
                m_BuySound.m_SoundName = m_GemPurchase;
            }
            else if (m_Item.Costs[0] is StoreItems.TokenPackage)
            {
                m_BuySound.m_SoundName = m_TokenPurchase;
            }
        }
    }

    /// <summary>
    /// Does the player have enough currency to buy the given item
    /// </summary>
    /// <param name="lItem">Item to check</param>
    /// <returns>Whether the player can afford it</returns>
    #region Helper Methods
    private bool CanAfford(StoreItem lItem)
    {
        if (lItem.Costs != null && lItem.Costs.Length > 0)
        {
            if (lItem.Costs[0] is StoreItems.CoinPackage)
            {
                int lCoins = 0;
                SingletonMonoBehaviour<User>.Instance.GetSetting("Currency_Coins", out lCoins);

                return lCoins >= ((StoreItems.CoinPackage)lItem.Costs[0]).Coins;
            }
            else if (lItem.Costs[0] is StoreItems.GemPackage)
            {
                int lGems = 0;
                SingletonMonoBehaviour<User>.Instance.GetSetting("Currency_Gems", out lGems);

                return lGems >= ((StoreItems.GemPackage)lItem.Costs[0]).Gems;
            }
        }

        return false;
    }

    /// <summary>
    /// Get a localized string respective to the given item's currency cost
    /// </summary>
    /// <param name="lItem">Item to check</param>
    /// <returns>Localized currency string</returns>
    private string GetCurrencyString(StoreItem lItem)
    {
        if (lItem.Costs[0] is StoreItems.CoinPackage)
        {
            return SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Coins);
        }
        else if (lItem.Costs[0] is StoreItems.GemPackage)
        {
            return SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Gems);
        }

        return "ERROR";
    }

    /// <summary>
    /// Get a localized 'Buy' Or 'Unlock' string respective of the given item's buy type
    /// </summary>
    /// <param name="lItem">Item to check</param>
    /// <returns>Localized buy string</returns>
    private string GetBuyString(StoreItem lItem)
    {
        if (lItem.Costs[0] is StoreItems.TokenPackage)
        {
            return SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Unlock);
        }
        return SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Buy);
    }

    private int GetCurrencyInt(StoreItem lItem)
    {
        if (lItem.Costs[0] is StoreItems.CoinPackage)
        {
            return ((StoreItems.CoinPackage)lItem.Costs[0]).Coins;
        }
        else if (lItem.Costs[0] is StoreItems.GemPackage)
        {
            return ((StoreItems.GemPackage)lItem.Costs[0]).Gems;
        }
        else if (lItem.Costs[0] is StoreItems.TokenPackage)
        {
            return ((StoreItems.TokenPackage)lItem.Costs[0]).Tokens;
        }

        return 0;
    }
    #endregion

    #region Message Stuffs
    public void MessageSetup(MessageManager.MessageData pMsg)
    {
        if (pMsg.messageData != null)
        {
            m_Item = pMsg.messageData as StoreItem;
        }
    }

    public bool ReadyToDisplayMessage()
    {
        return (m_Item != null);
    }

    public void OnMessageManagerWillShow() { }

    public void OnTestMessage(out object pMessageData)
    {
        pMessageData = StoreManager.Instance.GetStoreItem("hugocharacter_adventurer_outfit", StoreManager.Instance.GetStoreFront("Outfit"));
    }

    bool MessageScreens.IMessage.IsScreenActive { get { return IsScreenActive; } }

    #endregion

    /// <summary>
    /// Types of priority going down the line
    /// </summary>
    public enum CostPriorityType
    {
        Coins,
        Gems,
        Tokens
    }

    /// <summary>
    /// Different ways to select a potential item, if there are multiple
    /// </summary>
    public enum eSelectionMode
    {
        Random,
        Priciest,
        Cheapest,
        List
    }
}
