/*
 * Turns a UI screen into a message that, once shown, asks the advert singleton to show an
 * interstitial for the subclass's sector and then hides itself. ReadyToDisplayMessage reports
 * whether that sector has an advert available.
 */
using UnityEngine;
using MessageScreens;

public abstract class InterstitalMessage : UIScreen, IMessage
{
	protected abstract MiderelAdverts.AdSector GetAdSector();

	protected override string m_ScreenName
	{
		get
		{
			return name;
		}
	}
	
	public override void ShowMenu()
	{
		base.ShowMenu();
        MiderelAdverts.AdSector adSector = GetAdSector();
		MoonBug.Log("[Advert] Interstitial  display message activated. triggering interstitial if we have one for sector: " + adSector, false);
		// Availability is checked again here, so a sector with no advert leaves only the
		// show-then-hide.
		if (SingletonMonoBehaviour<MiderelAdverts>.Instance.IsAdSectorAvailable(adSector))
		{
            SingletonMonoBehaviour<MiderelAdverts>.Instance.DisplayAdvert(adSector, null);
		}
		// Hiding in the same call means the screen is never left visible; UIScreen.HideMenu then
		// restores whatever screen it covered.
		HideMenu();
	}
		
	public void MessageSetup(MessageManager.MessageData pMsg)
	{
		
	}

    private float m_LastLoggedTime;
	
	public virtual bool ReadyToDisplayMessage()
	{
		MiderelAdverts.AdSector adSector = GetAdSector();
		bool value = SingletonMonoBehaviour<MiderelAdverts>.Instance.IsAdSectorAvailable(adSector);
        // Repeated calls log at most once per second of real time, which ignores the game's time
        // scale.
        if(Time.realtimeSinceStartup - m_LastLoggedTime > 1f)
        {
            MoonBug.Log("[Advert] Interstitial for sector " + adSector + " is available: " + value, false);
            m_LastLoggedTime = Time.realtimeSinceStartup;
        }
        return value;
    }

	public virtual void OnMessageManagerWillShow()
	{
		
	}
	
	public void OnTestMessage(out object pMessageData)
	{
		//we're using complex normal messages here, this isn't needed
		pMessageData = null;
	}

    bool IMessage.IsScreenActive { get { return IsScreenActive; } }
}
