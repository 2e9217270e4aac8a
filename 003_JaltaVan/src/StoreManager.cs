/*
 * Runs store purchases for the game. Coin and gem costs are charged against the user's cloud
 * currency settings, and items whose first cost is an in-app purchase go to the base store through
 * a wrapper that handles the platform result. Only the first entry of an item's Costs chooses the
 * path. Coin and gem successes apply rewards and ownership directly, while a shortfall opens the
 * NeedMore popup, whose callback retries Purchase. In-app purchases show a wait panel and start a
 * coroutine that offers a cancel button after a timeout, and m_delayedCancelButtonSafetyId links
 * that coroutine to HidePurchaseWaitScreen so a finished purchase suppresses the late button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvneDor.MiderelTrollRace2.StoreItems;
using UnityEngine;
using BrivaRo.Store;
using EvneDor;
using EvneDor.Store.Core;
using BrivaRo.Store.IAPManager;
using Store.Unity;
using Debug = UnityEngine.Debug;

/// <summary>
/// Main singleton class for the store.
///
/// The store defines a collection of items that can be put into store fronts.
/// 
/// Store items can be spend gems or coins (with a quantity) OR they can be purchased using platform IAP.
/// Rewards can be defined for each store item and each reward will be given to the player when the player purchases the item.
/// 
/// When a player makes a purchase they must have enough currency or they will be prompted with the NeedMore popup screen.
/// </summary>
public class StoreManager : StoreManagerBase
{
	public delegate void PurchaseSuccessHandler(StoreItem item);

	public delegate void PurchaseFailureHandler(StoreItem item);
    
	public enum StoreLocation
	{
		Unknown,
		Menu_Store,
		Results_Store,
		Popup,
	}

	public StoreLocation ActiveStoreLocation;
	
    static public StoreManager Instance
    {
        get; private set;
    }
    
    public StoreFront[] StoreFrontList
    {
        get
        {
            return m_StoreFronts;
        }
    }

	/// <summary>
	/// Creates the single instance the first time the type is used, so Instance is set before any
	/// caller reads it.
	/// </summary>
	static StoreManager()
	{
		Instance = new StoreManager();
	}
	
	public StoreManager() : base()
	{
	}

	public override void Purchase( StoreItem lStoreItem, IAPProvider.PurchaseCompleteHandler lOnComplete = null) 
	{
		// Wraps the platform result for in-app purchases. It logs metrics, hides the wait screen,
		// re-enables back, and shows feedback before forwarding the result to lOnComplete.
		IAPProvider.PurchaseCompleteHandler commonSuccessHandler = delegate (BrivaRo.Store.IAPManager.IAPProvider.PurchaseResult result) {
			if( result.Success ) {
				EvneDor.Store.Core.InAppPurchaseCost iapPack = (EvneDor.Store.Core.InAppPurchaseCost)lStoreItem.Costs[0];

				MetricsManager.LogStorePurchase( result.PlatformSpecificId, result.CountryCode, Convert.ToDouble( result.LocalPrice ) );
				MetricsManager.LogLocationOfPurchase( true, result.PlatformSpecificId, ActiveStoreLocation.ToString() );	
				
				HidePurchaseWaitScreen();
				// Refreshes the UI values and then reports to the caller. The toast branch runs
				// this at once, while the message branch runs it only after the message is
				// dismissed.
				Action postPurchaseMessage = delegate {
					UI.Instance.UpdateValues();
					if( lOnComplete != null )
						lOnComplete(result);
				};
				GameController.Instance.BackButtonEnabled = true;	//re-enable

				// During an endless run or on the death screen with no pause menu open, a toast is
				// queued instead of a blocking message.
				if( PauseMenu.Instance.IsScreenActive != true && 
			   		(GameController.Instance.state == GameController.State.Endless ||
			   			GameController.Instance.state == GameController.State.Death))
				{
					ToastManager.Instance.QueueToast(ToastMessageData.CreateStoreItem(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.PurchaseComplete.ToString()), lStoreItem ));		

					postPurchaseMessage();
				} else {
					Message.Instance.DisplaySimpleMessage(
				        LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Success.ToString()),
				        LocalisationManager.Instance.GetLocalisation(LocalisationEnum.PurchaseComplete.ToString()),
				        postPurchaseMessage);
				}
			} else {
				HidePurchaseWaitScreen();
				GameController.Instance.BackButtonEnabled = true;	//re-enable
				Message.Instance.DisplaySimpleMessage(
				    LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()),
				    LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Connectivity.ToString()),
				    delegate {
						if(lOnComplete != null)
						{
							lOnComplete(result);
						}
					});
			}
		};
		// For any cost that is not an in-app purchase, the wrapper is replaced by the caller's
		// callback. Coin and gem results and NeedMore retries then go straight to lOnComplete,
		// without IAP metrics or messages.
		if( (lStoreItem.Costs[0] is EvneDor.Store.Core.InAppPurchaseCost) == false ) {
			commonSuccessHandler = lOnComplete;
		}

		if( lStoreItem != null )
		{
			int result = 0;
			if (lStoreItem.Costs[0] is CoinPackage)
			{
                result = User.Instance.DecrementSettingCloud("Currency_Coins", ((CoinPackage)lStoreItem.Costs[0]).Coins);
				// A non-negative result from DecrementSettingCloud is treated as the player having
				// had enough coins.
				if( result >= 0 )
				{
					if (lStoreItem.Consumable == false)
						MarkAsPurchased(lStoreItem);
					ProcessItemRewards(lStoreItem);
					MetricsManager.LogLocationOfPurchase( false, ((ClientStoreItem)lStoreItem).Name, ActiveStoreLocation.ToString() );	
					MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_spendCoins, ((CoinPackage)lStoreItem.Costs[0]).Coins);
					commonSuccessHandler(new BrivaRo.Store.IAPManager.IAPProvider.PurchaseResult () { Success = true });
				}
                else
                {
                    // The retry passes commonSuccessHandler, which on this path is lOnComplete, so
                    // a second attempt reports to the same callback.
                    NeedMorePopup.Instance.DisplayPanel(
						NeedMorePopup.ECurrencyType.Coins,
                        ((CoinPackage)lStoreItem.Costs[0]).Coins,
						delegate {
							Purchase(lStoreItem, commonSuccessHandler);
						});
				}
				// Returning here keeps coin purchases from also reaching base.Purchase. The gem
				// branch below does the same.
				return;
			}
            else if ( lStoreItem.Costs[0] is GemPackage)
			{
                result = User.Instance.DecrementSettingCloud("Currency_Gems", ((GemPackage)lStoreItem.Costs[0]).Gems);
				if( result >= 0 )
				{
					if (lStoreItem.Consumable == false)
						MarkAsPurchased(lStoreItem);
					ProcessItemRewards(lStoreItem);
					MetricsManager.LogLocationOfPurchase( false, ((ClientStoreItem)lStoreItem).Name, ActiveStoreLocation.ToString() );		
					commonSuccessHandler(new BrivaRo.Store.IAPManager.IAPProvider.PurchaseResult () { Success = true });
				}
				else
				{
					NeedMorePopup.Instance.DisplayPanel(
						NeedMorePopup.ECurrencyType.Gems, 
						((GemPackage)lStoreItem.Costs[0]).Gems,
						delegate {
							Purchase(lStoreItem, commonSuccessHandler);
						});
				}
				return;
			}
			else if (lStoreItem.Costs[0] is EvneDor.Store.Core.InAppPurchaseCost)
			{
				// Back stays disabled until HidePurchaseWaitScreen or the result wrapper
				// re-enables it.
				GameController.Instance.BackButtonEnabled = false;	//disable back button while the user is reading the popup and such
				GameController.Instance.StartCoroutine(DisplayCancelButtonAfterTimeout());
			}
		}
		else
		{
			Debug.LogError( "StoreManager.Purchase - StoreItem = null" );
		}

		// Reached for in-app purchase costs and for any other first cost that neither branch above
		// handles.
		base.Purchase(lStoreItem, commonSuccessHandler);
	}
	
	/// <summary>
	/// Adapts the result callback into separate success and failure callbacks, each given the
	/// purchased item. Either callback may be null.
	/// </summary>
	public void Purchase( StoreItem lStoreItem, PurchaseSuccessHandler lOnPurchaseSuccess, PurchaseFailureHandler lOnPurchaseFailure)
	{
		this.Purchase( lStoreItem, delegate (BrivaRo.Store.IAPManager.IAPProvider.PurchaseResult result) {
			if( result.Success )
			{
				if( lOnPurchaseSuccess != null )
					lOnPurchaseSuccess(lStoreItem);
			}
			else
			{
				if( lOnPurchaseFailure != null )
					lOnPurchaseFailure(lStoreItem);
			}
		});
	}
	
	/// <summary>
	/// Records a non-consumable item as owned and then follows every ItemReferenceReward to mark
	/// the referenced items as well. Consumable referenced items are not recorded, but their own
	/// references are still followed.
	/// </summary>
	public void MarkAsPurchased(StoreItem lItem)
	{
		if (lItem.Consumable == false)
		{
            User.Instance.Purchase(((ClientStoreItem)lItem).ItemId);
		}
		
		for (int j = 0; j < lItem.Rewards.Length; j++)
		{
			if (lItem.Rewards[j] is ItemReferenceReward)
			{
				StoreItem localItem = this.FindItemFromReference(lItem.Rewards[j] as ItemReferenceReward);
				if (localItem != null)
				{
					MarkAsPurchased(localItem);
				}
			}
		}
	}
    
	/// <summary>
	/// Returns null for a null reference; otherwise the item is looked up by ItemRef within the
	/// store front named by StoreRef.
	/// </summary>
	public StoreItem FindItemFromReference( ItemReferenceReward lReference) 
	{
		if (lReference == null)
			return null;
		
		return base.GetStoreItem( lReference.ItemRef, GetStoreFront(lReference.StoreRef));
	}
	
	/// <summary>
	/// Returns the first item in the store front whose Name matches and whose first reward, read as
	/// a GenericUpgrade, has the given Level. It returns null when no item matches.
	/// </summary>
	public StoreItem FindItemUpgrade(StoreFront lStoreFront, string lName, int lLevel) 
	{
	    for (int i = 0; i < lStoreFront.Items.Length; i++)
	    {
			if( lStoreFront.Items[i].Rewards[0] != null )
			{
				if( ((ClientStoreItem)lStoreFront.Items[i]).Name == lName && ((GenericUpgrade)lStoreFront.Items[i].Rewards[0]).Level == lLevel)
				{
					return lStoreFront.Items[i];
				}
	    	}
		}
        return null;
    }

    void ShowMysteryBox(MysteryBox.EMysteryBoxType lTeir)
    {
		// The rewards page is flagged as a popup only when the Character or shop screen is on top.
		if(  UIScreen.TopScreen == Character.Instance || UIScreen.TopScreen == ShopMain.Instance )
        	MysteryBoxRewardsPage.Instance.m_Popup = true;
        MysteryBoxRewardsPage.Instance.AddPendingMysteryBoxPrize(MysteryBox.MysteryBoxManager.Instance.RandomPrize( lTeir, MysteryBox.EMysteryBoxStyle.Default));
        MysteryBoxRewardsPage.Instance.ShowMenu();
    }

	/// <summary>
	/// Generation counter: each new timeout and each hide of the wait screen increments it, so a
	/// stale timeout can tell it has been superseded.
	/// </summary>
	int m_delayedCancelButtonSafetyId;
	/// <summary>
	/// Shows the wait panel, then after the timeout offers a cancel button only if no hide or newer
	/// timeout has happened. Example: the call captures id 3, the purchase completes and the hide
	/// raises the counter to 4, so at the timeout 3 ≠ 4 and no button appears.
	/// </summary>
	public IEnumerator DisplayCancelButtonAfterTimeout(float timeout = 15f)
	{	
		Debug.Log( "DisplayCancelButtonAfterTimeout called" );
		UI.Instance.DisplayPanel("Wait", true);
		int safetyIdAtTimeOfIssue = ++m_delayedCancelButtonSafetyId;
		while( timeout > 0f )
		{
			// Unscaled time keeps the countdown running even when the time scale is zero, such as
			// while the game is paused.
			timeout -= Time.unscaledDeltaTime;
			yield return null;
		}	
		Debug.Log( "Timeout complete. id at issue: " + safetyIdAtTimeOfIssue + "   safety id: " + m_delayedCancelButtonSafetyId );
		if( safetyIdAtTimeOfIssue == m_delayedCancelButtonSafetyId )
		{
			UI.Instance.DisplayWaitPanelWithCancelButton(true);
			UI.Instance.OnWaitBackButtonPressed += PurchaseWaitCancelButtonPressed;	
		}
		else
			Debug.Log( "Faield safety check." );
	}
	public void HidePurchaseWaitScreen()
	{
		// Incrementing the counter invalidates any pending timeout coroutine, so it will not show
		// the cancel button afterwards.
		++m_delayedCancelButtonSafetyId;
		UI.Instance.DisplayWaitPanelWithCancelButton(false);
   		GameController.Instance.BackButtonEnabled = true;	
	}
	public void PurchaseWaitCancelButtonPressed()
	{
		// Unsubscribing first stops the handler from stacking up across repeated purchases, since
		// each timeout subscribes it again.
		UI.Instance.OnWaitBackButtonPressed -= PurchaseWaitCancelButtonPressed;	
   		HidePurchaseWaitScreen();
	}
}
