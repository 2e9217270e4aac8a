/*
 * Shows a one-time notice when the published new-content version is newer than the version stored
 * for this player. ReadyToDisplayMessage compares the two, and HideMenu writes the published
 * version into the settings, so the notice returns only after the published number rises.
 */
using UnityEngine;
using System;
using MessageScreens;

public class NewContent : UIScreen, MessageScreens.IMessage
{
	[SerializeField]
	UILabel m_TitleLabel;

	[SerializeField]
	UILabel m_BoardLabel;

	[SerializeField]
	UILabel m_Outfit1Label;

	[SerializeField]
	UILabel m_Outfit2Label;

	// ==============
	// === PUBLIC ===
	// ==============

	protected override string m_ScreenName
	{
		get { return "NewContent"; }
	}

	// ===========
	// === Menu
	// ===========

	public override void ShowMenu()
	{
		base.ShowMenu();
	}

	public override void HideMenu()
	{
		WriteNewContentVersion();
		base.HideMenu();
	}

	public void CreateMessage()
	{
		if (!GameController.Instance.tutorialComplete)
		{
			// Write version without display, until tutorial is completed, so this only shows to experienced players
			WriteNewContentVersion();
		}
		else if (MessageManager.Instance != null)
		{
			MessageManager.Instance.CreateMessage("NewContent");
		}
	}

	// ======================
	// === Message Handling
	// ======================

	public void MessageSetup(MessageManager.MessageData pMsg)
	{

	}

	public bool ReadyToDisplayMessage()
	{
		int Publish_Version = HTR2GlobalConfig.Instance.NewContentVersion();
		int Local_Version = 0;
		User.Instance.GetSetting("NewContentVersion", out Local_Version);

		// For example, a published version 3 against a stored 2 shows the notice; after it closes
		// the stored value becomes 3, and the check fails until the config publishes 4.
		if (Publish_Version > Local_Version)
		{
			return true;
		}

		return false;
	}

	public void OnMessageManagerWillShow()
	{

	}

	public void OnTestMessage(out System.Object pMessageData)
	{
		pMessageData = null;
	}

	// ===================
	// === Version Write
	// ===================

	void WriteNewContentVersion()
	{
		User.Instance.SetSetting("NewContentVersion", HTR2GlobalConfig.Instance.NewContentVersion());
	}

	bool IMessage.IsScreenActive
	{
		get
		{
			return IsScreenActive;
		}
	}
}
