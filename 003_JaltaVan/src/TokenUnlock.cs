/*
 * Shows a popup for a token-reward item with its chip sprite and token count, and grants the item
 * when it is collected. Requests that arrive while one is showing are queued without duplicates,
 * and each HideMenu shows the next one. After the last, the first caller's callback runs once;
 * callbacks given with queued items are not kept.
 */
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;
using System;
using System.Collections.Generic;
using UnityEngine;

public class TokenUnlock : UISingletonItemScreen<TokenUnlock>
{
    public delegate void Callback();

    [Header("- Token Unlock -")]
    public UISprite m_TokenSprite;
    public UILabel m_TokenText;

    /// <summary>
    /// Pending item names, shown in arrival order.
    /// </summary>
    private List<string> m_Unlocks = new List<string>();
    Callback m_Callback = null;

    protected override string m_ScreenName
    {
        get { return "TokenUnlock"; }
    }

    public override void ShowMenu()
    {
        // An empty item name falls back to the knight outfit.
        if (string.IsNullOrEmpty(m_ItemName))
            m_ItemName = "hugocharacter_knight_outfit";

        if (m_TokenSprite != null)
            UiInstance.SetSprite(m_TokenSprite, "Chip_" + m_ItemName);

        if (m_TokenText != null)
        {
            StoreItem si = StoreManager.Instance.GetStoreItem(m_ItemName);
            if (si != null)
            {
                TokenPackage tp = (si.Costs[0] as TokenPackage);
                // Both sides show the package's token count, so 5 tokens gives 5/5.
                m_TokenText.text = string.Format("{0}/{0}", tp.Tokens.ToString());
            }            
        }

        base.ShowMenu();
    }

    public override void HideMenu()
    {
        base.HideMenu();
        
        // A queued item is shown before the callback runs; the callback only runs once the queue
        // is empty.
        if (m_Unlocks.Count > 0)
        {
            m_ItemName = m_Unlocks[0];
            m_Unlocks.RemoveAt(0);

            ShowMenu();
        }
        else
        {
            // Clearing the name lets the next ShowTokenUnlock open the popup instead of queueing.
            m_ItemName = string.Empty;

            Callback lCallback = m_Callback;
            m_Callback = null;
            if (lCallback != null)
                lCallback();
        }
    }

    public void ShowTokenUnlock(string lItemName, Callback lCallback)
    {
        if (!string.IsNullOrEmpty(lItemName))
        {
            if (!string.IsNullOrEmpty(m_ItemName))
            {
                if (!m_Unlocks.Contains(lItemName))
                    m_Unlocks.Add(lItemName);
            }
            else
            {
                m_ItemName = lItemName;
                m_Callback = lCallback;
                ShowMenu();
            }
            
        }
    }

    /// <summary>
    /// Purchases the item, logs a metric keyed by its name, then HideMenu moves on to the next
    /// queued unlock.
    /// </summary>
    public void CollectCallback()
    {
        StoreItem si = StoreManager.Instance.GetStoreItem(m_ItemName);
        if (si != null)
            SingletonMonoBehaviour<User>.Instance.Purchase(si.ItemId);

        MetricsManager.LogEventWithParameters("Tokens", new Dictionary<string, string> { { m_ItemName, "1" } });
        HideMenu();
    }
}
