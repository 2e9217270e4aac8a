/*
 * A currency counter in the menus: its label shows the player's stock of the currency named by
 * m_CurrencyName (a user setting, coins by default) and follows it as it changes. Its add button
 * calls AddCoinsCallback, which opens the shop as a popup on the coins tab.
 */
using UnityEngine;

public class CurrencyContainerBase : MonoBehaviour
{
    [SerializeField] protected UILabel m_ValueLabel;

    private int m_ShownValue = -1;

    protected virtual string m_CurrencyName
    {
        get { return "Currency_Coins"; }
    }

    private void OnEnable()
    {
        m_ShownValue = -1;
        Refresh();
    }

    private void Update()
    {
        Refresh();
    }

    private void Refresh()
    {
        int lValue = 0;
        SingletonMonoBehaviour<User>.Instance.GetSetting(m_CurrencyName, out lValue);
        if (lValue != m_ShownValue)
        {
            m_ShownValue = lValue;
            m_ValueLabel.text = lValue.ToString();
        }
    }

    public virtual void AddCoinsCallback()
    {
        ShopBaseSingleton<ShopMain>.Instance.ShowMenuWithOptions(new ShopMain.OpenOptions() { openTab = ShopBase.ETabs.CurrencyCoins, isPopup = true });
    }
}
