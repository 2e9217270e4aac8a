/*
 * Runs a one-hour double-coins discount offer as a queued message screen. The message manager asks
 * ReadyToDisplayMessage whether to show it, then calls OnMessageManagerWillShow, which stamps the
 * first reveal time in the user settings. From then on GetTimeRemaining counts down one hour from
 * that stamp, and Update, IsTimerValid and the main menu tile all read it. The discounted and
 * full-price store items are looked up lazily into static fields that the instance and the static
 * helpers share. Buying either item stops the offer.
 */
using UnityEngine;
using System;
using EvneDor;
using EvneDor.Store.Core;
using MessageScreens;

public class DoubleCoinsPromoPopup : UISingletonScreen<DoubleCoinsPromoPopup>, MessageScreens.IMessage
{
	const string TRIGGER_COUNTER = "DoubleCoinsPromoTriggerCount";
	const string FIRST_REVEAL_TICK = "DoubleCoinsPromoRevealTick";
	const string LAST_SHOW_DAY = "DoubleCoinsPromoRevealTick"; //Better to reuse

	#region Sale Info
	const string TIME_FORMAT = "hh\\:mm\\:ss";
	#endregion

	#region UI Fields
	[Header("-= Popup Specific =-")]

	[SerializeField]
	UILabel m_TimerLabel;
	[SerializeField]
	UILabel m_PriceLabel;
	[SerializeField]
	UILabel m_DiscountLabel;
	[SerializeField]
	GameObject m_BuyButton;
	#endregion

	#region Store
	/// <summary>
	/// Cached lookups shared by static and instance members; GetItemIfNull fills them and leaves
	/// them null when the store has no such item, so every user must check for null.
	/// </summary>
	private static EvneDor.Store.Core.StoreItem m_StoreItem;
	private static EvneDor.Store.Core.StoreItem m_NonDiscountItem;
	#endregion

	private bool m_PrevCutsceneCamera = false;
	/// <summary>
	/// OnTestMessage sets this so the next ReadyToDisplayMessage skips the purchase and timer
	/// checks; it is cleared on use, so only one check is skipped.
	/// </summary>
	private bool m_SkipConditions = false;
	private string m_Prefix;
	private bool m_IsValidPrice = false;

	// ==============
	// === PUBLIC ===
	// ==============

	protected override string m_ScreenName
	{
		get { return "DoubleCoinsPromo"; }
	}

	// ===========
	// === Update
	// ===========

	public void Update()
	{
		if (IsScreenActive)
		{
			// The label is refreshed every frame while the screen is up, so the countdown stays
			// current without a separate timer.
			m_TimerLabel.text = m_Prefix + GetTimeRemainingAsString();
		}
	}

	// ======================
	// === Message Handling
	// ======================

	public bool ReadyToDisplayMessage()
	{
		DebugLog("Processing conditions.");
		GetItemIfNull();

		// A missing discount item rules the message out even when a test has set m_SkipConditions,
		// because this check comes first.
		if (m_StoreItem == null)
		{
			DebugLog("[DoubleCoinsPromo] Could not find storeitem");
			return false;
		}

		if (m_SkipConditions)
		{
			m_SkipConditions = false;
			return true;
		}

		// Buying either the discounted or the full-price variant stops the promo from being
		// offered again.
		if(ItemsPurchased())
		{
			return false;
		}

		//Better to reuse variable unless we need it gone!
		int Timestamp = -1;
		int lastDay = DateTime.Now.DayOfYear;

		User.Instance.GetSetting(LAST_SHOW_DAY, out Timestamp);
		if (Timestamp == -1 || Timestamp != lastDay)
		{
			User.Instance.SetSetting(LAST_SHOW_DAY, lastDay);
			User.Instance.DeleteKey(FIRST_REVEAL_TICK); //Reset the first reveal state if need be.
		}
		bool ReadyToDisplay = false;
		TimeSpan? rawTimePassed = GetTimeRemaining();

		if (!rawTimePassed.HasValue)
		{
			DebugLog("Initial reveal not occurred, we can use the dispaly lag as is.");
		}
		else
		{
			DebugLog("First reveal has occured, are we within the time limit? seconds: " + rawTimePassed.Value.TotalSeconds);
			if (rawTimePassed.Value.TotalSeconds <= 0)
			{
				DebugLog("No more time left, cancel the display flag.");
				ReadyToDisplay = false;
			}
		}

		return ReadyToDisplay;
	}

	public void OnMessageManagerWillShow()
	{
		GetItemIfNull();

		// Without the discount item nothing is stamped, so the timer never starts and IsTimerValid
		// stays false.
		if (m_StoreItem != null)
		{
			// Reset Counter
			User.Instance.SetSetting(TRIGGER_COUNTER, 0);

			long tick;
			// The reveal tick is written only when absent, so later shows keep the original start
			// and do not restart the one-hour countdown.
			if (!User.Instance.GetSetting(FIRST_REVEAL_TICK, out tick))
			{
				User.Instance.SetSetting(FIRST_REVEAL_TICK, DateTime.Now.Ticks);
			}
		}
	}

	public void OnTestMessage(out System.Object pMessageData)
	{
		m_SkipConditions = true;
		pMessageData = null;
	}

	public override void HideMenu()
	{
		base.HideMenu();

		CutsceneManager.Instance.CutsceneCameraGameObject = m_PrevCutsceneCamera;

		// After closing, the main menu tile stays visible only while the countdown still has time
		// left.
		MainMenuScreen.Instance.SetDoubleCoinPromoVisible(IsTimerValid());
		StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
	}

	public static bool ItemsPurchased()
	{
		GetItemIfNull();

		if ((m_StoreItem != null && User.Instance.CheckPurchase(m_StoreItem.ItemId)) ||
			(m_NonDiscountItem != null && User.Instance.CheckPurchase(m_NonDiscountItem.ItemId)))
		{
			DebugLog("Item or non discount item already purchased.");
			return true;
		}

		return false;
	}

	public static bool IsTimerValid()
	{
		TimeSpan? time = GetTimeRemaining();
		if (time.HasValue && time.Value.TotalSeconds > 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Remaining time is one hour minus the ticks elapsed since the first reveal, clamped at zero.
	/// For example, a reveal 45 minutes ago leaves 15 minutes, and a reveal two hours ago gives
	/// zero rather than a negative span. Returns null when no reveal has been recorded, which
	/// callers treat apart from an expired timer.
	/// </summary>
	private static TimeSpan? GetTimeRemaining()
	{
		long tick;
		if (User.Instance.GetSetting(FIRST_REVEAL_TICK, out tick))
		{
			long timePassed = TimeSpan.TicksPerHour - (System.DateTime.Now.Ticks - tick);
			if (timePassed < 0)
			{
				timePassed = 0;
			}
			var timePassedSpan = new System.TimeSpan(timePassed);
			return timePassedSpan;
		}
		else
		{
			return null;
		}
	}

	public static string GetTimeRemainingAsString()
	{
		TimeSpan span;
		var time = GetTimeRemaining();

		// Before any reveal the label shows a zero span rather than failing on the null.
		if (time.HasValue)
		{
			span = time.Value;
		}
		else
		{
			span = new TimeSpan(0, 0, 0);
		}

		return span.ToReadableString();
	}

	public static void InitialMainMenuTrigger()
	{
		MainMenuScreen MenuScreen = MainMenuScreen.Instance;
		long Tick = 0;
		// With no stored tick, Tick is forced to zero so FirstShown below reads false.
		if (!User.Instance.GetSetting(FIRST_REVEAL_TICK, out Tick))
		{
			Tick = 0;
		}

		bool TimerValid = IsTimerValid();
		bool Purchased = ItemsPurchased();
		bool FirstShown = Tick != 0;
		DebugLog("Double Coins Tile Requset: FirstShown (" + FirstShown + ")  TimerValid(" + TimerValid + ")  ItemPurchased(" + Purchased + ")");
		// The tile needs all three: the popup has been revealed, the hour has not run out, and
		// neither variant is bought.
		MenuScreen.SetDoubleCoinPromoVisible(FirstShown && TimerValid && !Purchased);
	}

	public static void ResetResultsCounter()
	{
		User.Instance.SetSetting(TRIGGER_COUNTER, 0);
	}

	public static void CreateMessage()
	{
		if (MessageManager.Instance != null)
		{
			MessageManager.Instance.CreateMessage("DoubleCoinsPromo");
		}
	}

	private static void GetItemIfNull()
	{
		// Each call retries the lookup while a field is still null, so an item that appears in the
		// store later is picked up on the next call.
		if (m_StoreItem == null)
		{
			m_StoreItem = StoreManager.Instance.GetStoreItem("DoubleCoins_Discount", StoreManager.Instance.GetStoreFront("Discounts"));
			if (m_StoreItem == null)
			{
				DebugLog("Failed to locate store item variant.");
			}
		}
		if (m_NonDiscountItem == null)
		{
			m_NonDiscountItem = StoreManager.Instance.GetStoreItem("DoubleCoins", StoreManager.Instance.GetStoreFront("BoostIAP"));
			if (m_NonDiscountItem == null)
			{
				DebugLog("Failed to locate non-discount variant.");
			}
		}
	}

	public void PurchasePressed()
	{
		// m_IsValidPrice gates purchasing; when it is false a localised connectivity error is
		// shown and no purchase starts.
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

	public void PurchaseProduct()
	{
		StoreManager.Instance.Purchase(m_StoreItem, OnPurchaseComplete);
	}

	void OnPurchaseComplete(EvneDor.Store.Core.StoreItem item)
	{
		DebugLog("OnPurchaseComplete");
		// Both variants are marked bought, so ItemsPurchased reports true from either id and the
		// promo and its tile stay hidden afterwards.
		StoreManager.Instance.MarkAsPurchased(m_NonDiscountItem);
		StoreManager.Instance.MarkAsPurchased(m_StoreItem);
		UI.Instance.DoDoubleGemIAP();

		MetricsManager.LogGoogleEvent("DoubleCoinsPromo", "Purchased", 1);
		if (IsScreenActive)
		{
			HideMenu();
		}
	}

	static void DebugLog(string lMessage)
	{
	}

	public void MessageSetup(MessageManager.MessageData pMsg)
	{

	}

	bool IMessage.IsScreenActive
	{
		get
		{
			return IsScreenActive;
		}
	}
}
