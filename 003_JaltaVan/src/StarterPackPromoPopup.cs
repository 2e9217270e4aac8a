/*
 * Sells the starter pack through the store. Once the base handling has run, it hides the main menu
 * banner and logs a purchase under the fixed pack name StarterPack. The IMessage members forward
 * to the base popup.
 */
using System.Collections.Generic;
using EvneDor.Store.Core;
using MessageScreens;
using UnityEngine;

public class StarterPackPromoPopup : PromoPopup, IMessage
{
	/// <summary>
	/// The ContextMenu attribute lets the base reset be run from this component's menu in the Unity
	/// Inspector.
	/// </summary>
	[ContextMenu("StarterPackPromoPopup : Reset")]
	protected override void DebugResetPlayerPrefs()
	{
		base.DebugResetPlayerPrefs();
	}

	public override void PurchaseProduct()
	{
		StoreManager.Instance.Purchase(m_PromoItem, OnPurchaseComplete, null);
	}

	protected override void OnPurchaseComplete(StoreItem item)
	{
		base.OnPurchaseComplete(item);
		UISingletonScreen<MainMenuScreen>.Instance.SetStarterPackPromoVisible(lEnabled: false);
		MetricsManager.LogEventWithParameters("Purchase", new Dictionary<string, string> { { "Pack", "StarterPack" } }, false);
	}

	void IMessage.MessageSetup(MessageManager.MessageData pMsg)
	{
		MessageSetup(pMsg);
	}

	bool IMessage.ReadyToDisplayMessage()
	{
		return ReadyToDisplayMessage();
	}

	void IMessage.OnTestMessage(out object pMessageData)
	{
		OnTestMessage(out pMessageData);
	}

	bool IMessage.IsScreenActive => base.IsScreenActive;
}
