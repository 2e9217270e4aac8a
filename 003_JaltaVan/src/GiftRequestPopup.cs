/*
 * Shows a friend's gift request with their picture downloaded in the background. CreateMessage
 * queues the friend's social info as message data, and MessageSetup stores it before the screen
 * opens. ShowMenu then starts a coroutine that fetches the image and reveals it when it arrives.
 * HideMenu stops an unfinished download and frees the texture.
 */
using System.Collections;
using EvneDor;
using EvneDor.UserAccount.Common;
using MessageScreens;
using UnityEngine;

public class GiftRequestPopup : UISingletonScreen<GiftRequestPopup>, MessageScreens.IMessage
{
	[SerializeField]
	UITexture friendFace;

	[SerializeField]
	UILabel subtitle;

	IEnumerator loadPictureTask;

	protected override string m_ScreenName
	{
		get { return "GiftRequest"; }
	}

	BasicSocialUserInformation friendInfo;

	public override void ShowMenu()
	{
		base.ShowMenu();

		friendFace.gameObject.SetActive(false);
		subtitle.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.FriendGiftPopupMessage).Replace("{0}", friendInfo.DisplayName);

		friendFace.mainTexture = null;
		friendFace.gameObject.SetActive(false);
		// friendInfo must already be set by MessageSetup. The face stays hidden until the callback
		// gets a texture, and the callback clears loadPictureTask so HideMenu knows the download
		// has finished.
		loadPictureTask = LoadSocialPicture(friendInfo.ImageUrl, (Texture2D texture) =>
		{
			if (texture)
			{
				friendFace.mainTexture = texture;
				friendFace.gameObject.SetActive(true);
			}
			loadPictureTask = null;
		});

		StartCoroutine(loadPictureTask);
	}

	public override void HideMenu()
	{
		base.HideMenu();

		if (loadPictureTask != null)
		{
			StopCoroutine(loadPictureTask);
			((System.IDisposable)loadPictureTask).Dispose();
		}

		// The downloaded texture belongs to this screen, so it is unloaded and destroyed on close
		// and the field is cleared, leaving the next ShowMenu to start from an empty face.
		if (friendFace.mainTexture != null)
		{
			Resources.UnloadAsset(friendFace.mainTexture);
			Destroy(friendFace.mainTexture);
			friendFace.mainTexture = null;
		}
	}

	private static IEnumerator LoadSocialPicture(string url, System.Action<Texture2D> onComplete)
	{

		WWW getImageWWW = new WWW(url);
		try
		{
			yield return getImageWWW;

			// On a download error the callback still runs with null, which keeps the face hidden and
			// clears the pending task.
			if (!string.IsNullOrEmpty(getImageWWW.error))
			{
				MoonBug.Log("[UI] Error downloading image at url:" + url + "  error: " + getImageWWW.error);
				onComplete(null);
			}
			else
			{
				onComplete(getImageWWW.textureNonReadable);
			}
		}
		finally
		{
			getImageWWW.Dispose();
		}
		yield break;
	}


	public static void CreateMessage(BasicSocialUserInformation requestingFriend)
	{
		MessageManager.Instance.CreateMessage("GiftRequest", requestingFriend);
	}

	public void MessageSetup(MessageManager.MessageData pMsg)
	{
		friendInfo = (BasicSocialUserInformation)pMsg.messageData;
	}

	public bool ReadyToDisplayMessage()
	{
		return true;
	}

	public void OnMessageManagerWillShow()
	{

	}

	public void OnTestMessage(out System.Object pMessageData)
	{
		pMessageData = new BasicSocialUserInformation { DisplayName = "Spit the Dog", ImageUrl = "http://newsimg.bbc.co.uk/media/images/40235000/jpg/_40235533_spit203.jpg" };
	}

	bool IMessage.IsScreenActive
	{
		get
		{
			return IsScreenActive;
		}
	}
}
