/*
 * ShopBase's purchase completion: once the shop's own buy flow has bought an item, the open tab is
 * rebuilt so prices, upgrade levels and owned items show their new state.
 */
using EvneDor.Store.Core;

public abstract partial class ShopBase
{
    protected virtual void OnPurchaseComplete(StoreItem lItem)
    {
        if (IsScreenActive && m_CurrentTab != ETabs.None)
        {
            SelectTab(m_CurrentTab, true);
        }
    }
}
