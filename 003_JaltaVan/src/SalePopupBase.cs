/*
 * Shows a timed sale described by a SalesBulletin, which arrives through MessageSetup or, for
 * testing, as debug JSON through OnTestMessage. SetupFromBulletin fills the name, quantity, icons,
 * price labels and buy button, and CheckReadyToUpdatePanelPrices computes a savings percentage
 * once both prices are known. The active sale and its end time are shared state. ShowMenu
 * subscribes to the store's purchase event and HideMenu unsubscribes, while Update closes the
 * popup and drops the sale once its end time has passed.
 */
using System;
using System.Text.RegularExpressions;

using OurTypes.Enums;

using MiderelTrollRace2;

using EvneDor;
using EvneDor.Store.Core;
using EvneDor.MiderelTrollRace2;
using EvneDor.MiderelTrollRace2.GameBulletins;
using EvneDor.MiderelTrollRace2.StoreItems;

using BrivaRo.Store;
using IAPManager = BrivaRo.Store.IAPManager;

using TKUtils;

using GlobalBulletin = EvneDor.Bulletin.Core.GlobalBulletin;

public abstract class SalePopupBase<T> : UISingletonScreen<T>, MessageScreens.IMessage where T : class
{
	#region Serialized Values
	[UnityEngine.Header("Sale Popup Base Variables")]
	
	[UnityEngine.SerializeField]
	private UILabel m_SaveLabel;
	
	[UnityEngine.SerializeField]
	private UISprite m_PopupIcon;
	
	[UnityEngine.SerializeField]
	private UILabel m_NameLabel;
	
	[UnityEngine.SerializeField]
	private UISprite m_ProductIcon;
	
	[UnityEngine.SerializeField]
	private PriceRewardLabel m_NewCost;

	[UnityEngine.SerializeField]
	private PriceRewardLabel m_OldCost;

	[UnityEngine.SerializeField]
	private UIButton m_BuyButton;
	
	[UnityEngine.SerializeField]
	private UILabel m_Quantity;

	#endregion

	// This is used in Debug MessageData
	[UnityEngine.SerializeField, UnityEngine.Multiline]
	private string debugSalesBulletinJSON;
	
	/// <summary>
	/// Price strings used for the savings percentage; SetupFromBulletin resets both to empty, and
	/// only an IAP old cost fills oldCostFound.
	/// </summary>
	private string	newCostFound = null;
	private string	oldCostFound = null;

	/// <summary>
	/// Sale end taken from the bulletin's EndTimestamp and compared against FuzzNetTime.UtcNow to
	/// expire the popup.
	/// </summary>
	protected DateTime				_targetTime;
	protected SalesBulletin	_activeSale;

	#region UIScreen

	public override void ShowMenu()
	{
		// Hide and clear some of the values whilst display to avoid weird logos and animations
		m_SaveLabel.text = string.Empty;
		
		CheckReadyToUpdatePanelPrices();
		// Paired with the removal in HideMenu, so each show adds one handler and each hide removes
		// it; showing twice without a hide would add it twice.
		BrivaRo.Store.IAPManager.Provider.OnPurchaseComplete += InAppPurchaseComplete;
		
		// Were we activated by showing the message?
		if(_activeSale != null)
		{
			// Re-applies the stored sale so the labels cleared above are refilled before the base
			// class shows the screen.
			SetupFromBulletin(_activeSale);
		}
		
		base.ShowMenu();
	}
	
	public override void HideMenu()
	{
		base.HideMenu();
		BrivaRo.Store.IAPManager.Provider.OnPurchaseComplete -= InAppPurchaseComplete;
	}

	void InAppPurchaseComplete(BrivaRo.Store.IAPManager.IAPProvider.PurchaseResult result)
	{
		// The purchase result is ignored; any completed purchase closes the popup.
		PurchaseComplete(null, null);
	}
	
	void PurchaseComplete(object sender, StoreItem item)
	{
		HideMenu();
		// Re-running setup on the same sale re-checks its end time and clears _activeSale if it
		// has run out.
		if(_activeSale != null)
		{
			SetupFromBulletin(_activeSale);
		}
	}
	#endregion
	
	void CheckReadyToUpdatePanelPrices()
	{
		UnityEngine.Debug.Log("[FLASHSALE] CheckReadyToShow");
		if(ReadyToDisplayMessage())
		{
			UnityEngine.Debug.Log("[FLASHSALE] Got old and new cost so making visible");

			// Compares the runtime types of the first new cost and the first old cost; a
			// percentage is only meaningful when both are the same kind, such as two IAP prices.
			if(_activeSale.RewardItem.Costs[0].GetType() != _activeSale.OldCosts[0].GetType())
			{
				// We don't have a valid suitable comparison to use so hide and return
				m_SaveLabel.text = string.Empty;
			}
			else
			{
				decimal originalCost, newCost;
				// The regex strips everything except digits, '.', ',' and '-', so a price written
				// with a currency symbol, such as £4.99, becomes 4.99 before parsing.
				bool goodOld = decimal.TryParse(Regex.Replace(oldCostFound, "[^0-9.,\\-]",string.Empty), out originalCost);
				bool goodNew = decimal.TryParse(Regex.Replace(newCostFound,"[^0-9.,\\-]",string.Empty), out newCost);
				
				if(goodOld && goodNew)
				{
					// Example: an old cost of 10.00 and a new cost of 7.50 give (1 - 0.75) * 100 =
					// 25, shown through the localised SavePercent format with its newlines
					// replaced by spaces.
					int salePercentage = UnityEngine.Mathf.RoundToInt((float)((1.0m - newCost/originalCost) * 100.0m));
					m_SaveLabel.text = string.Format(
						SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("SavePercent").Replace('\n',' '),
						salePercentage);
				}
				else
				{
					m_SaveLabel.text = string.Empty;
				}
			}
		}
	}
	
	public bool IsReadyToDisplay()
	{
		// Both fields are non-null after the first SetupFromBulletin call, because it resets them
		// to string.Empty rather than null.
		return oldCostFound != null && newCostFound != null;
	}

	#region Exposed
	
	public virtual void Update()
	{ 
		if(!IsScreenActive)
			return;
		
		// Check to see if we are expired
		if(_targetTime < FuzzNetTime.UtcNow)
		{
			// Hiding also unsubscribes from purchase events; clearing the sale stops ShowMenu from
			// setting it up again.
			HideMenu();
			_activeSale = null;
		}
	}

	#endregion

	#region IMessage

	public virtual void MessageSetup(MessageScreens.MessageManager.MessageData pMsg)
	{
		if(pMsg != null)
		{
			if(pMsg.messageData == null)
			{
				UnityEngine.Debug.LogError("[SalePopupBase] Expected some server data with the MessageManager MessageData for:" + name, gameObject);
				return;
			}
			
			// The cast yields null for message data of any other type.
			_activeSale = pMsg.messageData as SalesBulletin;
			
			SetupFromBulletin(_activeSale);
			CheckReadyToUpdatePanelPrices();
		}
	}

	public void OnTestMessage(out object pMessageData)
	{
		pMessageData = GetDebugBulletin();
	}

	public virtual SalesBulletin GetDebugBulletin()
	{
		SalesBulletin sb = new SalesBulletin();
		if(string.IsNullOrEmpty(debugSalesBulletinJSON))
		{
			UnityEngine.Debug.LogError("Debug sales bulletin is empty in " + name + " set this with JSON from the Server to test", gameObject);
		}
		// The JSON is parsed into a dictionary for Deserialise, and the start and end timestamps
		// are then overwritten so the test sale is live from now.
		sb.Deserialise(MiniJSON.Json.Deserialize(debugSalesBulletinJSON) as System.Collections.Generic.Dictionary<string, object>);
		sb.StartTimestamp = FuzzNetTime.DateTimeToEpoch(DateTime.Now);
		sb.EndTimestamp = FuzzNetTime.DateTimeToEpoch(DateTime.Now + new TimeSpan(0,60,0)); // Valid for 1 hour
		return sb;
	}
	
	public virtual bool SetupFromBulletin(SalesBulletin sb)
	{
		_activeSale = sb;
		
		// Reset results
		newCostFound = string.Empty;
		oldCostFound = string.Empty;
		
		// A bulletin already past its end is rejected: the sale is dropped and false is returned
		// before any label is touched.
		_targetTime = FuzzNetTime.EpochToDateTime(_activeSale.EndTimestamp);
		if(_targetTime < FuzzNetTime.UtcNow)
		{
			_activeSale = null;
			return false;
		}
		
		m_NewCost.SetFromItem(_activeSale.RewardItem);
		
		// Only the first old cost is inspected. Coin and gem costs show their amount, and an IAP
		// cost shows the loading text until the store price is looked up by the sale's identifier.
		if(_activeSale.OldCosts[0] is CoinPackage)
		{
			m_OldCost.Set(((CoinPackage)_activeSale.OldCosts[0]).Coins.ToString(), PriceRewardLabel.PriceRewardType.Coins);
		}
		else if(_activeSale.OldCosts[0] is GemPackage)
		{
			m_OldCost.Set(((GemPackage)_activeSale.OldCosts[0]).Gems.ToString(), PriceRewardLabel.PriceRewardType.Gems);
		}
		else if(_activeSale.OldCosts[0] is InAppPurchaseCost)
		{
			m_OldCost.Set(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Loading.ToString()), PriceRewardLabel.PriceRewardType.IAP);

			UnityEngine.Debug.Log("[FLASHSALE] Looking up old cost");

			string cost = IAPManager.Provider.GetCostOfItem(_activeSale.Identifier);

			UnityEngine.Debug.Log("[FLASHSALE] Found old cost " + cost);
			
			oldCostFound = cost;
			m_OldCost.Set(oldCostFound, PriceRewardLabel.PriceRewardType.IAP);
			
			// Checked again here because the IAP price is what makes ReadyToDisplayMessage true.
			CheckReadyToUpdatePanelPrices();
		}
		
		m_NameLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(string.Format("Store_{0}",_activeSale.RewardItem.Name));

		m_Quantity.text = string.Empty;
		// Only coin and gem rewards set a quantity and popup icon; any other first reward leaves
		// the quantity empty and the popup icon unchanged.
		if(_activeSale.RewardItem.Rewards[0] is CoinRewardPackage)
		{
			m_Quantity.text = "x" + ((CoinRewardPackage)_activeSale.RewardItem.Rewards[0]).Coins;
			
			SingletonMonoBehaviour<UI>.Instance.SetSprite(m_PopupIcon,"Icon_Graphic_Coin");
		}
		else if(_activeSale.RewardItem.Rewards[0] is GemRewardPackage)
		{
			m_Quantity.text = "x" + ((GemRewardPackage)_activeSale.RewardItem.Rewards[0]).Gems;

			SingletonMonoBehaviour<UI>.Instance.SetSprite(m_PopupIcon,"Icon_Graphic_Gem");
		}

		SingletonMonoBehaviour<UI>.Instance.SetSprite(m_ProductIcon, _activeSale.RewardItem.GetSpriteName());
		
		// Hands the buy button to the shop together with the sale's reward item and a FlashSale
		// tag.
		ShopBaseSingleton<ShopMain>.Instance.SetupBuyButtonFull(m_BuyButton, _activeSale.RewardItem, "FlashSale", null);
		
		return true;
	}

	public bool ReadyToDisplayMessage()
	{
		// Ready only when the old cost string is non-empty and the new cost label reports that it
		// has received its costs.
		return !string.IsNullOrEmpty(oldCostFound) && m_NewCost.HasReceivedCosts;
	}
	
	public void OnMessageManagerWillShow()
	{

	}

	/// <summary>
	/// Explicit interface member that forwards to the screen's own IsScreenActive.
	/// </summary>
	bool MessageScreens.IMessage.IsScreenActive
	{
		get { return IsScreenActive; }
	}
	
	#endregion

}
