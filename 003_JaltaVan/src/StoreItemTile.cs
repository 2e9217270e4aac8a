/*
 * One shop row for a store item: its localised name, icon, upgrade level (for upgrade items) and
 * price, and a buy button. Inside a shop the purchase goes through the shop, which rebuilds its
 * tab once the item is bought; elsewhere (the need-more popup) the tile buys the item itself and
 * reports a successful purchase to the callback given to Init.
 */
using System.Collections.Generic;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;
using UnityEngine;

public class StoreItemTile : MonoBehaviour
{
    [SerializeField] private UILabel m_NameLabel;
    [SerializeField] private UISprite m_IconSprite;
    [SerializeField] private UILabel m_LevelLabel;
    [SerializeField] private UIButton m_BuyButton;
    [SerializeField] private PriceRewardLabel m_PriceLabel;

    private StoreManager.PurchaseSuccessHandler m_OnPurchaseSuccess;

    public void Init(StoreItem lItem, string lStoreFrontName, StoreManager.PurchaseSuccessHandler lOnPurchaseSuccess)
    {
        m_OnPurchaseSuccess = lOnPurchaseSuccess;

        if (m_NameLabel != null)
        {
            m_NameLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(lItem.Name);
        }
        if (m_IconSprite != null)
        {
            SingletonMonoBehaviour<UI>.Instance.SetSprite(m_IconSprite, lItem.GetSpriteName());
        }
        if (m_LevelLabel != null)
        {
            GenericUpgrade lUpgrade = lItem.Rewards != null && lItem.Rewards.Length > 0 ? lItem.Rewards[0] as GenericUpgrade : null;
            m_LevelLabel.gameObject.SetActive(lUpgrade != null);
            if (lUpgrade != null)
            {
                m_LevelLabel.text = lUpgrade.Level.ToString();
            }
        }

        // The shop binds the item to this button's handler and sets its price and sounds.
        m_BuyButton.onClick = new List<EventDelegate> { new EventDelegate(this, "BuyCallback") };
        ShopBaseSingleton<ShopMain>.Instance.SetupBuyButtonFull(m_BuyButton, lItem, lStoreFrontName, m_PriceLabel);
    }

    private void BuyCallback(StoreItem lItem)
    {
        ShopBase lShop = GetComponentInParent<ShopBase>();
        if (lShop != null && m_OnPurchaseSuccess == null)
        {
            lShop.PurchaseCallback(lItem);
        }
        else
        {
            StoreManager.Instance.Purchase(lItem, m_OnPurchaseSuccess, null);
        }
    }
}
