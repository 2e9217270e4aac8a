using System.Collections.Generic;
using System.Linq;
using EvneDor;
using EvneDor.MiderelTrollRace2.Gifting;
using UnityEngine;
using EvneDor.Bulletin.Core;
using EvneDor.MiderelTrollRace2.GameBulletins;
using EvneDor.MiderelTrollRace2.MessageTypes;
using MessageScreens;

public class BulletinManager : SingletonMonoBehaviour<BulletinManager>
{
	public delegate void BulletinsLoaded();

	public event BulletinsLoaded OnBulletinsLoaded;

	private float lastBulletinReceivedTime = 0f;

	public bool bulletinsEnabled
	{
		get
		{
			return true;
		}
	}

	public List<GiftBulletin> giftList = new List<GiftBulletin>();

	private bool debugBulletinsDone = false;

	private void Start()
	{
		//
		// We subscribe to handle app pausing, a user coming back after a little time should get bulletins
		// even if their session is still alive
		//
		GameController.Instance.PauseCallback += ApplicationPause;
	}

	private void ApplicationPause(bool pPauseStatus)
	{
		if (pPauseStatus == false)
		{
			double secondsSinceLastSend = Time.realtimeSinceStartup - lastBulletinReceivedTime;
			if (secondsSinceLastSend > 180)
			{
				Debug.Log("[Bulletins] OnAppUnpause: It been " + (secondsSinceLastSend / 60) + " minutes since last bulletin received, requesting again");
				RequestBulletins();
			}
		}
	}
    /// <summary>
    /// Requests from the server and handles active bulletins -- this will pass the time offset between the local and server
    /// time to the server, so that it converts all time variables for us 
    /// </summary>
    public void RequestBulletins(long pDebugTimeOffset = 0)
	{
		var request = new GetActiveBulletins();
		request.DebugTimeOffset = pDebugTimeOffset;
		request.LocalTimeOffset = (long)((System.DateTime.Now - System.DateTime.UtcNow).TotalMilliseconds);// in ms
		var test = new System.TimeSpan(0, 0, 0, 0, (int)request.LocalTimeOffset);
		Debug.Log("[Bulletin] Localtime UTC offset (hours): " + test.TotalHours);
		request.fuzznetRequestCompleteCallback += HandleBulletinRequest;

		GameController.Instance.fuzzNetter.Send(request);
	}

    /// <summary>
    /// When debugging, you can pass a debug server document name to get specific bulletins 
    /// Note: you should always uncheck the bulletins, such that they appear on the production server
    /// </summary>
    public void RequestBulletinsDebugDocument(string pDebugServerDocumentName)
	{
		var request = new GetDebugBulletins();
		request.DebugDocumentName = pDebugServerDocumentName;
		request.fuzznetRequestCompleteCallback += HandleBulletinRequest;

		GameController.Instance.fuzzNetter.Send(request);
	}

	private void HandleBulletinRequest(FuzzNetRequest pRequest)
	{
		lastBulletinReceivedTime = Time.realtimeSinceStartup;

		// handling just this response as it's possible the fail flag is never set by the CU
		var bulletinSalesResponse = pRequest.fuzznetResponse as GetActiveBulletinsResponse;
		if(bulletinSalesResponse == null)
		{
			Debug.LogError("Could not get bulletins from server. " + pRequest.fuzznetError.message);
			return;
		}

		HandleBulletins(bulletinSalesResponse.Bulletins);
	}

	public void HandleBulletins(Bulletin[] pBulletins)
	{
		List<OutfitSaleBulletin> outfitSales = new List<OutfitSaleBulletin>();

		for (int i = 0; i < pBulletins.Length; i++)
		{
			if (pBulletins[i] == null) continue;

			var bulletinType = pBulletins[i].GetType();
			if (bulletinType == typeof(PushSalesBulletin))
			{
				SingletonMonoBehaviour<PushSaleMgr>.Instance.OnBulletin((PushSalesBulletin)pBulletins[i]);
			}
			else if (bulletinType == typeof(SalesBulletin))
			{
				// only for scripted sales
				if (bulletinsEnabled == false)
				{
					MoonBug.LogWarning("[Bulletins] Skipped bulletin as bulletinsEnabled = false", false);
				}
				else
				{
					SingletonMonoBehaviour<FlashSaleMgr>.Instance.OnBulletin((SalesBulletin)pBulletins[i]);
				}
			}
			else if (pBulletins[i] is OutfitSaleBulletin)
			{
				// only for scripted sales
				if (bulletinsEnabled == false)
				{
					MoonBug.LogWarning("[Bulletins] Skipped bulletin as bulletinsEnabled = false", false);
				}
				else
				{
					outfitSales.Add((OutfitSaleBulletin)pBulletins[i]);
				}
			}
			else if (pBulletins[i] is GiftBulletin)
			{
				if (giftList.Any(g=>g.Identifier == pBulletins[i].Identifier) == false)
				{
					giftList.Add((GiftBulletin)pBulletins[i]);
				}
			}
			else
			{
				Debug.LogWarning("Unsupported bulletin " + bulletinType);
			}
		}

		if(OnBulletinsLoaded != null)
		{
			// remember to tell always tell members to wait until their result is set, or tell us
			// when they get this to trigger a response
			OnBulletinsLoaded();
		}
	}

	private void ShowFlashSale(long pExpiry, string pActiveFlashSaleJSON)
	{
		long lEpoch = FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow);
		var data = (Dictionary<string, object>)Facebook.MiniJSON.Json.Deserialize(pActiveFlashSaleJSON);
		var bulletin = new SalesBulletin();
		bulletin.Deserialise(data);
		bulletin.TimeWindow = (int)(pExpiry - lEpoch);
		SingletonMonoBehaviour<MessageManager>.Instance.CreateMessage("FlashSale", bulletin);
	}
}
