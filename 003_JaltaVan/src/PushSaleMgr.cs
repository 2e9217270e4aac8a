/*
 * Tracks one push sale at a time and remembers the identifier the user last saw, keeping both in
 * user settings. Start restores a saved sale unless it was seen or has expired. OnBulletin accepts
 * new sales from BulletinManager under the same rules and posts a "PushSale" message. MarkAsSeen
 * must run while a sale is active.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.Bulletin.Core;
using EvneDor.MiderelTrollRace2.GameBulletins;
using UnityEngine;
using MiniJSON;
using EvneDor.MiderelTrollRace2.MessageTypes;
using MessageScreens;

public class PushSaleMgr : SingletonMonoBehaviour<PushSaleMgr>
{
	public PushSalesBulletin activeSale { get; private set; }

	[SerializeField]
	[Multiline]
	private string debugSalesBulletin;

	private string lastSeenIdentifier;

	public void Start()
	{
		// Load save data
		SingletonMonoBehaviour<User>.Instance.GetSetting("PushSale LastSeen", out lastSeenIdentifier);
		string lastSaleJSON;
		if (SingletonMonoBehaviour<User>.Instance.GetSetting("PushSale", out lastSaleJSON))
		{
			var lSaleBulletin = new PushSalesBulletin();
			lSaleBulletin.Deserialise(Json.Deserialize(lastSaleJSON) as Dictionary<string, object>);

			if (lastSeenIdentifier != lSaleBulletin.Identifier
				&& lSaleBulletin.EndTimestamp > FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow))
			{
				activeSale = lSaleBulletin;
				SingletonMonoBehaviour<MessageManager>.Instance.CreateMessage("PushSale", lSaleBulletin);
			}
		}
	}

	/// <summary>
	/// Unlike the flash sale path, the received EndTimestamp is used as is. A sale the user has
	/// already seen is ignored even if it is sent again.
	/// </summary>
	public void OnBulletin(PushSalesBulletin sale)
	{
		// Already have this deal active
		if ((activeSale != null && activeSale.Identifier == sale.Identifier) || lastSeenIdentifier == sale.Identifier)
		{
			return;
		}

		// Recieved an expired deal
		if (sale.EndTimestamp <= FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow))
		{
			return;
		}

		activeSale = sale;
		
		// save this deal to botht he MessageManager and User settings
		SingletonMonoBehaviour<User>.Instance.SetSetting("PushSale", sale.Serialise());

		SingletonMonoBehaviour<MessageManager>.Instance.CreateMessage("PushSale", sale);
	}

	public void MarkAsSeen()
	{
		// Storing the identifier both in memory and in settings keeps the same sale from showing
		// again in this session or after a restart.
		lastSeenIdentifier = activeSale.Identifier;
		SingletonMonoBehaviour<User>.Instance.SetSetting("PushSale LastSeen", activeSale.Identifier);
	}

	[ContextMenu("Execute Debug Bulletin")]
	public void ExecuteDebugBulletin()
	{
		TriggerDebugBulletin(debugSalesBulletin, 3f, false);
	}

	private void TriggerDebugBulletin(string pJSON, float pExpiryMinutes, bool randomId)
	{
		// Fill with random
		var bulletin = (PushSalesBulletin)EvneDorTools.ConvertObject((Dictionary<string, object>)Json.Deserialize(pJSON));
		// With randomId false every debug sale gets the same identifier, so after MarkAsSeen
		// further debug triggers are ignored.
		bulletin.Identifier = "Test Bulletin:" + (randomId ? Random.Range(0, int.MaxValue) : 0);
		bulletin.StartTimestamp = 0L;
		bulletin.EndTimestamp = FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow) + (long)(pExpiryMinutes * 60f * 1000f);
		bulletin.TimeWindow = 0;

		Debug.Log("[PushSalePopup] Triggering debug sale");

		// passes replica to our thing
		SingletonMonoBehaviour<BulletinManager>.Instance.HandleBulletins(new Bulletin[] { bulletin });
	}
}
