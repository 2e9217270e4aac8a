/*
 * Decides whether the seasonal pack offer shows and for how long, using global config start and
 * end times in milliseconds since the Unix epoch, then buys the pack through the store.
 * ShouldShowNotification must run before GetTimeRemaining on each check, because it loads the item
 * and sets the mode that GetTimeRemaining reads. After a purchase it hides the main menu banner
 * and logs the pack name. The IMessage members forward to the base popup.
 */
using System;
using System.Collections.Generic;
using EvneDor;
using EvneDor.Store.Core;
using MessageScreens;
using UnityEngine;

public class SeasonalPackPromoPopup : PromoPopup, IMessage
{
	public enum PromoPopupType
	{
		Off,
		On,
		Timed
	}

	private PromoPopupType m_PromoPopupType;

	public PromoPopupType GetPromoPopupType => m_PromoPopupType;

	public string GetPromoName
	{
		get
		{
			if (m_PromoItem != null)
			{
				return SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Store_" + m_PromoItem.Name);
			}
			return string.Empty;
		}
	}

	public override bool ShouldShowNotification()
	{
		GetItemIfNull();
		GetPromoStarted();
		switch (m_PromoPopupType)
		{
		case PromoPopupType.Off:
			return false;
		case PromoPopupType.On:
			return true;
		case PromoPopupType.Timed:
		{
			TimeSpan timeRemaining = GetTimeRemaining();
			// Timed mode shows only while time remains, because GetTimeRemaining returns minus one
			// tick once the end time has passed.
			return timeRemaining.TotalMilliseconds >= 0.0;
		}
		default:
			return false;
		}
	}

	public override TimeSpan GetTimeRemaining()
	{
		switch (m_PromoPopupType)
		{
		case PromoPopupType.Off:
			break;
		case PromoPopupType.On:
			return new TimeSpan(0L);
		case PromoPopupType.Timed:
		{
			long num = SingletonMonoBehaviour<HTR2GlobalConfig>.Instance.SeasonalPromoEndTime();
			DateTime val = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			// One millisecond is 10,000 ticks, so an end time of 1,000 becomes 10,000,000 ticks,
			// which is one second after the epoch.
			val = val.AddTicks(num * 10000);
			if (val > FuzzNetTime.UtcNow)
			{
				return val.Subtract(FuzzNetTime.UtcNow);
			}
			break;
		}
		}
		return new TimeSpan(-1L);
	}

	private void GetPromoStarted()
	{
		// A missing or already bought item means Off. A start of 0 means always On. A start in the
		// past means Timed. A future or negative start falls through to Off.
		if (m_PromoItem != null && !SingletonMonoBehaviour<User>.Instance.CheckPurchase(m_PromoItem.ItemId))
		{
			long num = SingletonMonoBehaviour<HTR2GlobalConfig>.Instance.SeasonalPromoStartTime();
			if (num == 0)
			{
				m_PromoPopupType = PromoPopupType.On;
				return;
			}
			if (num > 0)
			{
				DateTime val = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				val = val.AddTicks(num * 10000);
				if (FuzzNetTime.UtcNow > val)
				{
					m_PromoPopupType = PromoPopupType.Timed;
					return;
				}
			}
		}
		m_PromoPopupType = PromoPopupType.Off;
	}

	public override void PurchaseProduct()
	{
		StoreManager.Instance.Purchase(m_PromoItem, OnPurchaseComplete, null);
	}

	protected override void OnPurchaseComplete(StoreItem item)
	{
		UISingletonScreen<MainMenuScreen>.Instance.SetSeasonalPackPromoVisible(lEnabled: false);
		base.OnPurchaseComplete(item);
		MetricsManager.LogEventWithParameters("Purchase", new Dictionary<string, string> { { "Pack", m_PromoItem.Name } }, false);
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
