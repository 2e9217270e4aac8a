/*
 * Runs a popup that offers the "GemDoubler" item from the "BoostIAP" storefront. The first
 * ShowMenu looks up the item and writes its price into priceTag, then caches the item in
 * _storeItem for later shows and for purchases. While the popup is shown the store location is
 * Popup, and hiding resets it to Unknown and raises OnHidden. A successful purchase applies the
 * doubler through UI and closes the popup if it is still open.
 */
using System;
using EvneDor.Store.Core;
using UnityEngine;

public class DoubleGemsPopup : UISingletonScreen<DoubleGemsPopup>
{
	public UILabel priceTag;

	private StoreItem _storeItem;

	public Action<DoubleGemsPopup> OnHidden;

	public DoubleGemsPopup()
	{
	}

	protected override string m_ScreenName
	{
		get
		{
			return "DoubleGemsPopup";
		}
	}

	public override void ShowMenu()
	{
		base.ShowMenu();
		// Lookup and price fetch happen once; later shows reuse the cached item and the label
		// already set.
		if (this._storeItem == null)
		{
			this._storeItem = DoubleGemsPopup.FindStoreItem();
			base.GetPriceFromStore(this._storeItem, this.priceTag);
		}
		StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Popup;
	}

	public override void HideMenu()
	{
		base.HideMenu();
		StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
		if (this.OnHidden != null)
		{
			this.OnHidden(this);
		}
	}

	public static StoreItem FindStoreItem()
	{
		return StoreManager.Instance.GetStoreItem("GemDoubler", StoreManager.Instance.GetStoreFront("BoostIAP"));
	}

	public void PurchaseProduct()
	{
		Debug.Log("PurchaseProduct");
		// Relies on ShowMenu having filled _storeItem first.
		StoreManager.Instance.Purchase(this._storeItem, new StoreManager.PurchaseSuccessHandler(this.Instance_PurchaseComplete), null);
	}

	private void Instance_PurchaseComplete(StoreItem item)
	{
		Debug.Log("Instance_PurchaseComplete");
		SingletonMonoBehaviour<UI>.Instance.DoDoubleGemIAP();
		// The guard stops HideMenu, and so OnHidden, from running again when the popup was already
		// closed before the purchase finished.
		if (base.IsScreenActive)
		{
			this.HideMenu();
		}
	}
}
