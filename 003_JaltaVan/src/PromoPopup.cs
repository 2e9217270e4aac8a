/*
 * Base for timed store promotions whose item, store front, duration and settings keys are all set
 * in the inspector. ReadyToDisplayMessage resets the stored reveal tick whenever the calendar day
 * changes, so the countdown window restarts daily. GetTimeRemaining measures m_PromoHours from
 * that tick. The _Tick coroutine writes the remaining time to the timer label once a second, and
 * HideMenu stops it. Purchasing goes through OnPurchasePressed, while PurchaseProduct and
 * OnPurchaseComplete are virtual so a subclass supplies the actual store call.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using EvneDor;
using EvneDor.Store.Core;
using MessageScreens;

public class PromoPopup : UIScreen
{
	#region Setup Info
	[Header("-= Setup =-")]
	[SerializeField]
	protected float m_PromoHours = 4f;

	[SerializeField]
	protected string m_PanelName = string.Empty;

	[SerializeField]
	protected string m_PromoStoreFront = "BoostIAP";

	[SerializeField]
	protected string m_PromoItemID = "StarterPack";

	[SerializeField]
	protected string m_TitleString = "StarterPackPromo";

	[SerializeField]
	protected string m_MessageType = "StarterPackPromo";

	/// <summary>
	/// Settings keys for the reveal tick and the last checked day; each promo needs its own pair,
	/// or promos would share one countdown.
	/// </summary>
	[SerializeField]
	protected string m_FirstRevealTick = "StarterPromoRevealTick";

	[SerializeField]
	protected string m_LastMenuDay = "StarterPromoLastMenuDay";

	[SerializeField]
	protected string m_ItenNameExtention = string.Empty;
	#endregion

	#region UI Fields
	[SerializeField]
	[Header("-= Popup Specific =-")]

	protected UILabel m_PriceLabel;
	[SerializeField]

	protected UILabel m_ABLabel;
	[SerializeField]

	protected UILabel m_TimerLabel;
	[SerializeField]

	protected UIGrid m_Grid;
	[SerializeField]

	protected UILabel m_TitleLabel;
	[SerializeField]

	protected GameObject m_BuyButton;
	[SerializeField]

	protected GameObject m_RewardTile;
	#endregion

	protected bool m_IsValidPrice = false;

	#region SetABTestingVariables

	protected bool m_IsGroupA;
	#endregion

	#region Sale Info
	protected string m_TimePrefix;
	protected EvneDor.Store.Core.StoreItem m_PromoItem;
	/// <summary>
	/// Set by OnTestMessage and never cleared here, so once set, every later ReadyToDisplayMessage
	/// passes.
	/// </summary>
	protected bool m_SkipConditions;
	#endregion

	#region Coroutines
	/// <summary>
	/// Runs until stopped. HideMenu stops it by name, which in Unity only affects a coroutine
	/// started with StartCoroutine("_Tick").
	/// </summary>
	protected IEnumerator _Tick()
	{
		while (true)
		{
			if (m_TimerLabel != null)
			{
				m_TimerLabel.text = m_TimePrefix + GetTimeRemainingAsString();
			}

			yield return new WaitForSeconds(1f);
		}
	}
	#endregion

	#region Message Handling
	public void MessageSetup(MessageManager.MessageData pMsg)
	{

	}

	public void OnTestMessage(out System.Object pMessageData)
	{
		m_SkipConditions = true;
		pMessageData = null;
	}

	public bool ReadyToDisplayMessage()
	{
		if (m_SkipConditions)
		{
			return true;
		}
		DebugLog("Processing conditions.");

		bool ReadyToDisplay = false;
		int lastMenuDay = -1;
		int thisDayOfYear = DateTime.Now.DayOfYear;

		User.Instance.GetSetting(m_LastMenuDay, out lastMenuDay);
		// On the first check of a new day of the year the reveal tick is deleted, so the countdown
		// starts over from the next reveal.
		if (lastMenuDay == -1 || lastMenuDay != thisDayOfYear)
		{
			User.Instance.SetSetting(m_LastMenuDay, thisDayOfYear);
			User.Instance.DeleteKey(m_FirstRevealTick); //Reset the first reveal state if need be, on a per/day basis.
		}

		GetItemIfNull();
		// Check the store item is here and not purchased.

		if (
			(m_PromoItem != null && !User.Instance.CheckPurchase(m_PromoItem.ItemId))
		)
		{
			ReadyToDisplay = true;
			var timePassed = GetTimeRemaining();

			// GetTimeRemaining returns zero both before any reveal and after expiry, so a zero
			// here covers both cases.
			if (timePassed.TotalSeconds == 0)
			{
				DebugLog("Initial reveal not occurred, we can use the dispaly lag as is.");
			}
			else
			{
				DebugLog("First reveal has occured, are we within the time limit? seconds: " + timePassed.TotalSeconds);
				if (timePassed.TotalSeconds <= 0)
				{
					DebugLog("No more time left, cancel the display flag.");
					ReadyToDisplay = false;
				}
			}
		}

		return ReadyToDisplay;
	}

	protected virtual void DebugResetPlayerPrefs()
	{
		User.Instance.DeleteKey(m_FirstRevealTick);
		User.Instance.DeleteKey(m_LastMenuDay);
	}

	#region Accessors
	public virtual bool ShouldShowNotification()
	{
		GetItemIfNull();
		// True only while time remains, the item exists and it has not been bought; before any
		// reveal the remaining time is zero, so no notification shows.
		return (GetTimeRemaining().TotalMilliseconds > 0 &&
			m_PromoItem != null &&
			!User.Instance.CheckPurchase(m_PromoItem.ItemId));
	}
	#endregion

	public virtual void OnMessageManagerWillShow()
	{

	}

	protected override string m_ScreenName
	{
		get { return m_PanelName; }
	}
	#endregion

	#region Menu
	public override void HideMenu()
	{

		// The guard keeps a second call from repeating the base hide and resetting the store
		// location again.
		if (!IsScreenActive)
			return;

		base.HideMenu();
		StopCoroutine("_Tick");
		StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
	}
	#endregion

	#region Sale Info
	public virtual System.TimeSpan GetTimeRemaining()
	{
		long tick;
		if (User.Instance.GetSetting(m_FirstRevealTick, out tick))
		{
			// 36000000000 is the tick count of one hour, so with the default 4 hours the window is
			// 144000000000 ticks. A reveal one hour ago leaves 3 hours, and anything past the
			// window is clamped to zero.
			long timePassed = ((long)(m_PromoHours * 36000000000)) - (System.DateTime.Now.Ticks - tick);
			if (timePassed < 0)
			{
				timePassed = 0;
			}
			var timePassedSpan = new System.TimeSpan(timePassed);
			return timePassedSpan;
		}
		else
		{
			return new System.TimeSpan(0);
		}
	}

	public virtual string GetTimeRemainingAsString()
	{
		var span = GetTimeRemaining();
		// A zero span gives an empty label instead of a zero reading.
		if (span.Ticks > 0)
		{
			return TimeSpanString(span);
		}
		else
		{
			return string.Empty;
		}
	}

	public string TimeSpanString(TimeSpan span)
	{
		string rtnString = string.Empty;
		// Spans of a day or more use the localised days format with whole days. A minute or less
		// shows bare seconds, so 45 seconds gives "45". Anything else shows hours and two-digit
		// minutes: 2 hours 5 minutes gives "2:05", and 90 seconds gives "0:01".
		if (span.TotalDays >= 1)
		{
			rtnString = string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Days.ToString()), span.Days);
		}
		else if (span.TotalMinutes <= 1)
		{
			rtnString = string.Format("{0}", span.Seconds);
		}
		else
		{
			// Days is always zero in this branch, since a day or more is handled above.
			rtnString = string.Format("{0}:{1:00}", span.Hours + (span.Days * 24), span.Minutes);
		}
		return rtnString;
	}

	protected void GetItemIfNull()
	{
		if (m_PromoItem == null)
		{
			// Get the actual item, the reference need to be valid for timer and message process data.
			m_PromoItem = StoreManager.Instance.GetStoreItem(m_PromoItemID, StoreManager.Instance.GetStoreFront(m_PromoStoreFront));
		}
	}
	#endregion

	public void CreateMessage()
	{
		if (MessageManager.Instance != null)
		{
			MessageManager.Instance.CreateMessage(m_MessageType);
		}
	}

	#region Purchasing
	public virtual void OnPurchasePressed()
	{
		if (!m_IsValidPrice)
		{
			Message.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()),
				LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Connectivity.ToString()));
		}
		else
		{
			PurchaseProduct();
		}
	}

	public virtual void PurchaseProduct()
	{
	}

	protected virtual void OnPurchaseComplete(EvneDor.Store.Core.StoreItem item)
	{
		DebugLog("OnPurchaseComplete");
		HideMenu();
	}
	#endregion

	protected void DebugLog(string lMessage)
	{
	}
}
