/*
 * Shows a price or reward as an optional icon plus a text label. Set first hides every assigned
 * child (the IAP label, the sprite, the dice object and the soft-currency label). It then turns
 * back on only the pieces that match the requested type, writes the value text and marks
 * HasReceivedCosts. Any reference left unassigned in the Inspector is skipped, so a prefab can
 * leave out pieces it doesn't use.
 */
using UnityEngine;
using System;
using Hugo;

/// <summary>
/// Combines a currency sprite and a number for proper display
/// </summary>
public partial class PriceRewardLabel : MonoBehaviour
{
    public enum PriceRewardType
    {
        Coins,
        Gems,
        IAP,
        GreenDice,
        Other
    }

    #region Inspector Values

    [SerializeField, Header("-= Images =-")] UISprite m_Sprite;
    [SerializeField] GameObject m_Dice;

    [SerializeField, Header("-= Labels =-")] UILabel m_SoftCurrencyCostLabel;
    [SerializeField] UILabel m_IAPLabel;

    #endregion

    /// <summary>
    /// Set only ever sets this to true, after its first call.
    /// </summary>
    public bool HasReceivedCosts = false;

    /// <summary>
    /// lSpriteValue is used only for Coins, Gems and Other; IAP and GreenDice ignore it.
    /// </summary>
    public void Set(String lValue, PriceRewardType lType, string lSpriteValue = null)
    {
        if (m_IAPLabel != null)
        {
            m_IAPLabel.gameObject.SetActive(false);
        }
        if (m_Sprite != null)
        {
            m_Sprite.gameObject.SetActive(false);
        }
        if (m_Dice != null)
        {
            m_Dice.gameObject.SetActive(false);
        }
        if (m_SoftCurrencyCostLabel != null)
        {
            m_SoftCurrencyCostLabel.gameObject.SetActive(false);
        }

        // Because everything was hidden above, a label reused for another type shows nothing left
        // over from the previous call.
        switch (lType)
        {
            case PriceRewardType.IAP:
                // The IAP text goes to m_IAPLabel when it is assigned, otherwise to the
                // soft-currency label, and no icon is shown in either case.
                if (m_IAPLabel != null)
                {
                    m_IAPLabel.gameObject.SetActive(true);
                    m_IAPLabel.text = lValue;
                }
                else if(m_SoftCurrencyCostLabel != null)
                {
                    m_SoftCurrencyCostLabel.gameObject.SetActive(true);
                    m_SoftCurrencyCostLabel.text = lValue;
                }
                break;
            case PriceRewardType.Coins:
            case PriceRewardType.Gems:
            case PriceRewardType.Other:
                if (m_Sprite != null)
                {
                    m_Sprite.gameObject.SetActive(true);

                    // A non-empty sprite name replaces the default icon. Other always passes
                    // lSpriteValue through, even when it is null or empty. Coins with no sprite
                    // name gets the coin icon.
                    if(lType == PriceRewardType.Other || !string.IsNullOrEmpty(lSpriteValue))
                    {
                        SingletonMonoBehaviour<UI>.Instance.SetSprite(m_Sprite, lSpriteValue);
                    }
                    else
                        SingletonMonoBehaviour<UI>.Instance.SetSprite(m_Sprite, lType == PriceRewardType.Gems ? "Icon_Graphic_Gem" : "Icon_Graphic_Coin");
                }
                if (m_SoftCurrencyCostLabel != null)
                {
                    m_SoftCurrencyCostLabel.gameObject.SetActive(true);
                    m_SoftCurrencyCostLabel.text = lValue;
                }
                break;
            case PriceRewardType.GreenDice:
                // GreenDice shows the dice object instead of the sprite.
                if (m_Dice != null)
                {
                    m_Dice.SetActive(true);
                }
                if (m_SoftCurrencyCostLabel != null)
                {
                    m_SoftCurrencyCostLabel.gameObject.SetActive(true);
                    m_SoftCurrencyCostLabel.text = lValue;
                }
                break;
        }

        HasReceivedCosts = true;
    }
}
