/*
 * Shared behaviour for screens that urge the player to log in to Facebook. Showing fills a grid
 * with the configured Facebook rewards, and hiding clears it. Login starts the Facebook login, and
 * a successful callback only sets m_PendingClose. Update then hides the screen once it is the top
 * screen. As a message, it is ready only while no Facebook account is associated.
 */
#pragma warning disable 108,114

using UnityEngine;
using System;




public abstract class FacebookUpsellBase<T> : UISingletonScreen<T>, MessageScreens.IMessage where T : class
{
	// Fields
	[SerializeField]
	private Boolean m_HideOnLogin;
	[SerializeField]
	private GameObject m_Grid;
	/// <summary>
	/// Set by the login success callback, read by Update and cleared by ShowMenu.
	/// </summary>
	private Boolean m_PendingClose;
	
	// Properties
	protected abstract override String m_ScreenName
    {
		get;
	}
	
	// Methods
	protected FacebookUpsellBase()
    {
		return;
	}
	
	public override void ShowMenu()
    {
		// Cleared first so that a flag left from an earlier login cannot close the newly shown
		// screen on the next Update.
		this.m_PendingClose = false;
		UISingletonScreen<FacebookReward>.Instance.PopulateGrid(this.m_Grid, SingletonMonoBehaviour<HTR2GlobalConfig>.Instance.FacebookRewards(), null, String.Empty);
		base.ShowMenu();
		// This check only logs and the screen stays shown; only the IsLoggedIn case below hides it
		// again.
		if (HugoFacebookMgr.Instance.HasFBLoggedInEver)
        {
			Debug.LogError("[FacebookUpsell] Showing upsell popup but the player has already logged in before!");
		}

		if (HugoFacebookMgr.Instance.IsLoggedIn() != false)
        {
			Debug.LogError("[FacebookUpsell] Immediately hiding facebook upsell as we\'re already logged in.");
			this.HideMenu();
		}
		
		return;
	}
	
	public override void HideMenu()
    {
		base.HideMenu();
		if (this.m_Grid != null)
        {
			// Removing the reward entries means the next ShowMenu fills the grid from an empty
			// state.
			Generic.DestroyChildren(this.m_Grid);
		}
		
		return;
	}
	
	public void Update()
    {
		if (UIScreen.TopScreen != this)
        {
			return;
		}

		// The early return above means HandleCloudAction runs only while this screen is on top.
		User.Instance.HandleCloudAction();

		if (UIScreen.TopScreen == this && this.m_PendingClose != false)
        {
			this.HideMenu();
		}
		
		return;
	}
	
	public virtual void Login()
    {
		if (this.m_HideOnLogin != false)
        {
			this.HideMenu();
		}
		HugoFacebookMgr.Instance.BeginFacebookLogin(delegate (Boolean lSuccess)
        {
			// The flag is set only on success while the screen is still active; failure and the
			// second callback change nothing.
			if (lSuccess != false && this.IsScreenActive != false)
            {
				this.m_PendingClose = true;
			}
		}, delegate
        {
		});
		
		return;
	}
	
	public void MessageSetup(MessageScreens.MessageManager.MessageData pMsg)
    {
		return;
	}
	
	public void OnTestMessage(out object pMessageData)
    {
		if (HugoFacebookMgr.Instance.HasFacebookAccount() != false)
        {
			Debug.LogWarning("FacebookUpsell won\'t show as they already have a facebook account associated");
		}
		pMessageData = null;
		
		return;
	}
	
	public Boolean ReadyToDisplayMessage()
    {
		return HugoFacebookMgr.Instance.HasFacebookAccount() == false;
	}
	
	public void OnMessageManagerWillShow()
    {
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
