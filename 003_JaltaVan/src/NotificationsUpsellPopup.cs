/*
 * Popup asking the player to enable push notifications, queued by name through the message manager
 * and offered only while notifications are off. Yes turns the setting on, starts push registration
 * and hides the popup, while Later only hides it. Either choice raises a stored view counter and
 * logs its value to metrics.
 */
#pragma warning disable 108,114

using UnityEngine;
using System;
using System.Collections.Generic;


public class NotificationsUpsellPopup : UISingletonScreen<NotificationsUpsellPopup>, MessageScreens.IMessage
{
	// Fields
	private GameController.backButtonDelegate m_prevBackCallback;
	
	// Properties
	protected override String m_ScreenName
    {
		get
        {
			return "NotificationsUpsell";
		}
	}
	
	// Methods
	public NotificationsUpsellPopup()
    {
		return;
	}
	
	public static void CreateMessage()
    {
		// Does nothing when no message manager instance exists.
		if (MessageScreens.MessageManager.Instance != null)
        {
			MessageScreens.MessageManager.Instance.CreateMessage("NotificationsUpsell");
		}
		
		return;
	}
	
	public void NotifyYesCallback()
    {
		SingletonMonoBehaviour<GameController>.Instance.UserNotificationsEnabled = true;
        // The registration coroutine is started on GameController rather than on this popup, so
        // the HideMenu call that follows does not own it.
        GameController.Instance.StartCoroutine(GameController.Instance.UpdatePushNotificaitonRegistration(0.0f));
		this.HideMenu();
		// The counter is raised inside this metrics call, so each press adds 1 and logs the value
		// IncrementSetting returns.
		MetricsManager.LogEventWithParameters("Notification Upsell", new Dictionary<string, string>
		{
			{
				"Yes",
				this.IncrementViewsCounter().ToString()
			}
		}, false);
		
		return;
	}
	
	public Int32 IncrementViewsCounter()
    {
		// Adds 1 to the stored NotificationsUpsell.Views setting and returns whatever
		// IncrementSetting gives back.
		return User.Instance.IncrementSetting("NotificationsUpsell.Views", 1);
	}
	
	public void NotifyLaterCallback()
    {
		this.HideMenu();
		MetricsManager.LogEventWithParameters("Notification Upsell", new Dictionary<string, string>
		{
			{
				"Later",
				this.IncrementViewsCounter().ToString()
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
		// Ready only while notifications are disabled, so after Yes the message is no longer
		// offered.
		return SingletonMonoBehaviour<GameController>.Instance.UserNotificationsEnabled == false;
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
