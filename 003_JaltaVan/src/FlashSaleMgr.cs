/*
 * Keeps the single active flash sale. Start restores it from the user's saved settings. New
 * SalesBulletin objects arrive from BulletinManager.HandleBulletins; each gets start and end
 * times, is saved and posts a "FlashSale" message. The debug path builds a bulletin from inspector
 * JSON and sends it back through HandleBulletins, so it takes the same route as server data.
 */
using System;
using System.Collections.Generic;
using EvneDor;
using EvneDor.Bulletin.Core;
using EvneDor.MiderelTrollRace2.GameBulletins;
using EvneDor.MiderelTrollRace2.MessageTypes;
using UnityEngine;
using MiniJSON;
using FuzzyFullInspector;
using MessageScreens;

public class FlashSaleMgr : SingletonMonoBehaviour<FlashSaleMgr>
{
	public SalesBulletin activeSale { get; private set; }

	[MultilineAttribute]
	[SerializeField]
	private string debugSalesBulletin;
	
	private void Start()
	{
		string flashSaleJson;
		// Only the "ActiveFlashSaleV2" key is restored, and the popup is set up from it without an
		// expiry check here.
		if (SingletonMonoBehaviour<User>.Instance.GetSetting("ActiveFlashSaleV2", out flashSaleJson))
		{
			var lSaleBulletin = new SalesBulletin();
			lSaleBulletin.Deserialise(Json.Deserialize(flashSaleJson) as Dictionary<string, object>);
			activeSale = lSaleBulletin;

			UISingletonScreen<FlashSalePopup>.Instance.SetupFromBulletin(lSaleBulletin);
		}
	}

	public void OnBulletin(SalesBulletin sale)
	{
		// Already have this sale active
		if (activeSale != null && activeSale.Identifier == sale.Identifier)
		{
			return;
		}

		// The start is always reset to now on receipt, so the window counts from arrival. With
		// TimeWindow 180000 and now 1000, EndTimestamp becomes 181000. With no window, the window
		// is derived from the given end instead.
		sale.StartTimestamp = FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow);
		if (sale.TimeWindow > 0)
		{
			sale.EndTimestamp = sale.StartTimestamp + sale.TimeWindow;
		}
		else
		{
			sale.TimeWindow = (int)(sale.EndTimestamp - sale.StartTimestamp);
		}
		// Recieved an expired deal
		if (sale.EndTimestamp <= FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow))
		{
			return;
		}

		activeSale = sale;

		// save this deal to botht he MessageManager and User settings
		SingletonMonoBehaviour<User>.Instance.SetSetting("ActiveFlashSaleV2", sale.Serialise());
		// remove old -- if it exists
		SingletonMonoBehaviour<User>.Instance.DeleteKey("ActiveFlashSale");
		SingletonMonoBehaviour<User>.Instance.DeleteKey("ActiveFlashSaleExpiry");
		SingletonMonoBehaviour<User>.Instance.DeleteKey("FlashSaleStartTime");
		SingletonMonoBehaviour<MessageManager>.Instance.CreateMessage("FlashSale", sale);
	}

	public bool HasActiveSale()
	{
		// True while the end time has not passed; the exact end instant still counts as active.
		return activeSale != null && activeSale.EndTimestamp >= FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow);
	}

	[ContextMenu("Execute Debug Bulletin")]
	public void ExecuteDebugBulletin()
	{
		TriggerDebugBulletin(debugSalesBulletin, 3f);
	}

	private void TriggerDebugBulletin(string pJSON, float pExpiryMinutes)
	{
		// Fill with random
		var bulletin = (SalesBulletin)EvneDorTools.ConvertObject((Dictionary<string, object>)Json.Deserialize(pJSON));
		// A random suffix gives each debug sale a new Identifier, so OnBulletin never skips it as
		// a duplicate.
		bulletin.Identifier = "Test Bulletin:" + UnityEngine.Random.Range(0, int.MaxValue);
		bulletin.StartTimestamp = 0L;
		bulletin.EndTimestamp = FuzzNetTime.DateTimeToEpoch(DateTime.UtcNow) + (long)(pExpiryMinutes * 60f * 1000f);
		bulletin.TimeWindow = (int)(pExpiryMinutes * 60f * 1000f);
		
		Debug.Log("[FlashSalePopup] Triggering debug sale");

		// passes replica to our thing
		SingletonMonoBehaviour<BulletinManager>.Instance.HandleBulletins(new Bulletin[] { bulletin });
	}
}
