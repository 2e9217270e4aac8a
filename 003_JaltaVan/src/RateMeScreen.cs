/*
 * Prompt asking the player to rate the app, with Yes, No and Later choices that each hide it and
 * log a Rate metrics event. Yes opens a store page and defers hiding and RateThisApp.UserHasRated
 * to WaitClose. No hides and records the rating at once. Later only hides and logs. It reports
 * itself always ready to the message manager.
 */
#pragma warning disable 108,114

using UnityEngine;
using System;
using System.Collections.Generic;


public class RateMeScreen : UISingletonScreen<RateMeScreen>, MessageScreens.IMessage
{
	// Fields
	private GameController.backButtonDelegate m_prevBackCallback;
	[Header("-RateThisApp-")]
	public String m_RatingAppleAppStoreURL;
	public String m_RatingGooglePlayURL;
	public String m_RatingAmazonAppStoreURL;
	public String m_RatingWindowsPhoneAppStoreURL;
	public String m_RatingWindowsAppStoreURL;
	public Vector2 m_FocalPosition;
	public Single m_FocalScale;
	public Single m_FocalRotation;
	
	// Properties
	protected override String m_ScreenName
    {
		get
        {
			return "RateThisApp";
		}
	}
	
	// Methods
	public RateMeScreen()
    {
		// The store URLs start empty, so any left unset stay empty rather than null.
		this.m_RatingAppleAppStoreURL = String.Empty;
		this.m_RatingGooglePlayURL = String.Empty;
		this.m_RatingAmazonAppStoreURL = String.Empty;
		this.m_RatingWindowsPhoneAppStoreURL = String.Empty;
		this.m_RatingWindowsAppStoreURL = String.Empty;
		this.m_FocalPosition = Vector2.zero;
		return;
	}
	
	public void OpenAppStoreURL()
    {
		// Only the Google Play URL is opened; the other store URL fields are not read here.
		Application.OpenURL(this.m_RatingGooglePlayURL);
		
		return;
	}
	
	public void RateYesCallback()
    {
		this.OpenAppStoreURL();
		// Hiding and the UserHasRated call are handed to WaitClose by name through InvokeFrameFF.
		// The event logged here is "Close", while WaitClose later logs "Yes".
		this.InvokeFrameFF("WaitClose", 1, new object[0]);
		MetricsManager.LogEventWithParameters("Rate", new Dictionary<string, string>
		{
			{
				"Close",
				"1"
			}
		}, false);
		
		return;
	}
	
	public void WaitClose()
    {
		this.HideMenu();
		MetricsManager.LogEventWithParameters("Rate", new Dictionary<string, string>
		{
			{
				"Yes",
				"1"
			}
		}, false);
		// Recorded after hiding. RateNoCallback records the same before logging its event, while
		// RateLaterCallback never calls it.
		RateThisApp.UserHasRated();
		
		return;
	}
	
	public void RateNoCallback()
    {
		this.HideMenu();
		RateThisApp.UserHasRated();
		MetricsManager.LogEventWithParameters("Rate", new Dictionary<string, string>
		{
			{
				"No",
				"1"
			}
		}, false);
		
		return;
	}
	
	public void RateLaterCallback()
    {
		this.HideMenu();
		MetricsManager.LogEventWithParameters("Rate", new Dictionary<string, string>
		{
			{
				"Later",
				"1"
			}
		}, false);
		
		return;
	}
	
	public void MessageSetup(MessageScreens.MessageManager.MessageData pMsg)
    {
		return;
	}
	
	public Boolean ReadyToDisplayMessage()
    {
		// Always ready, unlike the Facebook and notification upsells, which check account or
		// notification state.
		return true;
	}
	
	public void OnMessageManagerWillShow()
    {
		return;
	}
	
	public void OnTestMessage(out object pMessageData)
    {
		pMessageData = null;
		
		return;
	}
	
	bool MessageScreens.IMessage.IsScreenActive
    {
		get
        {
			return base.IsScreenActive;
		}
	}

}
#pragma warning restore 108,114
