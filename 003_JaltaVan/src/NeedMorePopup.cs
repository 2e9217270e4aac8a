/*
 * Popup shown when the user lacks coins or gems for a purchase. DisplayPanel works out the
 * shortfall from the saved balance, fills the title and message, picks a currency store item to
 * offer and shows the screen. A successful purchase closes it and reruns the stored retry action.
 * While visible it sets the store location to Popup, and it resets it to Unknown on hide.
 */
using System.Collections.Generic;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;
using UnityEngine;

public class NeedMorePopup : UISingletonScreen<NeedMorePopup>
{
	public enum ECurrencyType
	{
		Coins,
		Gems
	}

	public UISprite m_dialogIcon;
	public UILabel m_title;
	public UILabel m_msg;

	public StoreItemTile m_ProductTile;

	private System.Action _retryPurchaseCallback;
	private string _currentButtonName;
	private ECurrencyType m_CurrencyType;

	protected override string m_ScreenName
	{
		get { return "NeedMorePopup"; }
	}

	public override void ShowMenu()
	{
		base.ShowMenu();
		StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Popup;
	}

	public override void HideMenu()
	{
		base.HideMenu();
		StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
	}

	public void DisplayPanel(ECurrencyType pType, int required, System.Action retryPurchaseCallback)
	{
		string lSocialMessage = string.Empty;
		string lIcon = string.Empty;
		string lKeyName = string.Empty;
		m_CurrencyType = pType;
		switch (pType)
		{
			case ECurrencyType.Coins:
				lIcon = "Icon_Graphic_Coin";
				lSocialMessage = "Coins";
				lKeyName = "Currency_Coins";
				break;
			case ECurrencyType.Gems:
				lIcon = "Icon_Graphic_Gem";
				lSocialMessage = "Gems";
				lKeyName = "Currency_Gems";
				break;
		}

		_retryPurchaseCallback = retryPurchaseCallback;

		int userCurrencyCount;
		// The balance is read from the setting key the switch chose, so the shortfall used below
		// is required minus this value.
		SingletonMonoBehaviour<User>.Instance.GetSetting(lKeyName, out userCurrencyCount);

		m_title.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Need_More_Title"), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(lSocialMessage));
		m_msg.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Need_More_Msg"), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(lSocialMessage), required - userCurrencyCount);

		SingletonMonoBehaviour<UI>.Instance.SetSprite(m_dialogIcon, lIcon);

		StoreItem recommendedProduct = null;
		// minDelta holds the smallest package amount seen so far that exceeds the shortfall.
		int minDelta = int.MaxValue;

		StoreItem lNavigateProduct = null;
		int lMaxRewards = 0;

		var currencyStoreFront = StoreManager.Instance.GetStoreFront("Currency");
		for (int i = 0; i < currencyStoreFront.Items.Length; i++)
		{
			if (currencyStoreFront.Items[i].ItemEnabled)
			{
				var item = currencyStoreFront.Items[i];
				if (pType == ECurrencyType.Gems)
				{
					// Only the first reward of each enabled item is checked, so each item needs at
					// least one reward. Example: required 500 and balance 200 give a shortfall of
					// 300. Packages of 100, 350 and 1000 recommend 350, and the largest, 1000, is
					// kept as the fallback. A package exactly equal to the shortfall is not
					// recommended.
					if (item.Rewards[0] is GemRewardPackage)
					{
						GemRewardPackage greward = item.Rewards[0] as GemRewardPackage;

						if(greward.Gems > required - userCurrencyCount && greward.Gems < minDelta)
						{
							minDelta = greward.Gems;
							recommendedProduct = item;
						}
						if(greward.Gems > lMaxRewards)
						{
							lMaxRewards = greward.Gems;
							lNavigateProduct = item;
						}
					}
				}
				else if (pType == ECurrencyType.Coins)
				{
					if (item.Rewards[0] is CoinRewardPackage)
					{
						CoinRewardPackage creward = item.Rewards[0] as CoinRewardPackage;
						
						if(creward.Coins > required - userCurrencyCount && creward.Coins < minDelta)
						{
							minDelta = creward.Coins;
							recommendedProduct = item;
						}
						if(creward.Coins > lMaxRewards)
						{
							lMaxRewards = creward.Coins;
							lNavigateProduct = item;
						}
					}
				}
			}
		}

		// Reached when no package strictly exceeds the shortfall, for example a shortfall of 2000
		// with packages up to 1000.
		if (recommendedProduct == null)
		{
			// Could not find a recommended product in store, navigate the user to the store
			recommendedProduct = lNavigateProduct;

			// Clear purchase callback otherwise when the user navigates to the popup they will be forced to make a purchase
			_retryPurchaseCallback = null;
		}

		m_ProductTile.Init(recommendedProduct, "Currency", OnPurchaseSuccess);

		ShowMenu();
	}

	private void OnPurchaseSuccess(StoreItem item)
	{
		MetricsManager.LogEventWithParameters("NeedMorePurchase", new Dictionary<string, string>
		{
		  { "Item", item.Name }
		});

		// The retry action only runs if the popup was still open when the purchase completed.
		if (IsScreenActive)
		{
			// Purchased closing
			HideMenu();

            if (_retryPurchaseCallback != null)
            {
				_retryPurchaseCallback();
            }
		}
	}

	public void ShowStore_Callback()
	{
		// Closes this popup first, then opens the shop popup on the tab matching the currency
		// stored by DisplayPanel.
		CloseMenu();

		switch (m_CurrencyType)
		{
			case ECurrencyType.Coins:
				ShopMain.OpenOptions lOptions = new ShopMain.OpenOptions();
				lOptions.openTab = ShopBase.ETabs.CurrencyCoins;
            	lOptions.isPopup = true;
            	ShopMain.Instance.ShowMenuWithOptions(lOptions);
				break;
			case ECurrencyType.Gems:
				lOptions = new ShopMain.OpenOptions();
				lOptions.openTab = ShopBase.ETabs.CurrencyGems;
            	lOptions.isPopup = true;
            	ShopMain.Instance.ShowMenuWithOptions(lOptions);
				break;
		}
	}
}
