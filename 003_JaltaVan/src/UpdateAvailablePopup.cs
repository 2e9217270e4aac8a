/*
 * Queues an update prompt named UpdateAvailable through the message manager. When the player
 * clicks it, RateMeScreen sends them to the app store.
 */
using MessageScreens;
using UnityEngine;

public class UpdateAvailablePopup : UIScreen, MessageScreens.IMessage
{
	protected override string m_ScreenName => "UpdateAvailable";

	public void CreateMessage()
	{
		if (SingletonMonoBehaviour<MessageManager>.Instance != null)
		{
			SingletonMonoBehaviour<MessageManager>.Instance.CreateMessage("UpdateAvailable");
		}
	}

	public void MessageSetup(MessageManager.MessageData pMsg)
	{
	}

	public bool ReadyToDisplayMessage()
	{
		VersionNumber lRequiredVersion = new VersionNumber(HTR2StaticConfig.Instance.requiredServerVersion);
		VersionNumber lAppVersion = new VersionNumber(BuildConfig.GetData("AppVersion"));
		// Shows only when the server's required version is strictly greater than this build's
		// AppVersion, so equal versions do not prompt.
		if (lRequiredVersion > lAppVersion)
		{
			return true;
		}
		return false;
	}

	public void OnMessageManagerWillShow()
	{
	}

	public void OnTestMessage(out object pMessageData)
	{
		pMessageData = null;
	}

	public void OnUpdateClicked()
	{
		UISingletonScreen<RateMeScreen>.Instance.OpenAppStoreURL();
	}

	bool MessageScreens.IMessage.IsScreenActive => base.IsScreenActive;
}
