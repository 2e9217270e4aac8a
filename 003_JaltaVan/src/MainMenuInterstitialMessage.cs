/*
 * Main-menu interstitial that picks its sector from the visit count of the MainMenu message space:
 * the boot sector on the first visit, the life-lost sector after that. Leaving the Result game
 * state sets a pending flag and creates the message. The life-lost advert is only ready while that
 * flag is set, and OnMessageManagerWillShow clears it, so one exit from Result gives at most one
 * life-lost advert.
 */
using UnityEngine;
using MessageScreens;

public class MainMenuInterstitialMessage : InterstitalMessage
{
	public static void CreateMessage()
	{
		SingletonMonoBehaviour<MessageManager>.Instance.CreateMessage("Interstitial");
	}

    private bool m_LifeLostPending;

	public override void Start()
	{
		base.Start();
        SingletonMonoBehaviour<GameController>.Instance.OnDidExitState += OnGameControllerExitState;
	}

    private void OnGameControllerExitState(GameController.State pOldState, GameController.State pNewState)
    {
        if (pOldState == GameController.State.Result)
        {
            MoonBug.Log("[Adverts] LifeLost interstitial pending", false);
            m_LifeLostPending = true;
            CreateMessage();
        }
    }

    protected override MiderelAdverts.AdSector GetAdSector()
    {
        var msgSpace = SingletonMonoBehaviour<MessageManager>.Instance.FindMsgSpace("MainMenu");
        // Example: VisitCount 0 or 1 gives BOOT_INTERSTITIAL; 2 or more gives
        // LIFELOST_INTERSTITIAL.
        if (msgSpace.VisitCount <= 1)
        {
            return MiderelAdverts.AdSector.BOOT_INTERSTITIAL;
        }
        return MiderelAdverts.AdSector.LIFELOST_INTERSTITIAL;
    }

    public override bool ReadyToDisplayMessage()
    {
        // The boot sector needs no pending flag; only the life-lost case waits for a Result exit.
        if (GetAdSector() == MiderelAdverts.AdSector.LIFELOST_INTERSTITIAL && !m_LifeLostPending)
        {
            return false;
        }
        return base.ReadyToDisplayMessage();
    }

    public override void OnMessageManagerWillShow()
    {
        base.OnMessageManagerWillShow();
        if (GetAdSector() == MiderelAdverts.AdSector.LIFELOST_INTERSTITIAL)
        {
            m_LifeLostPending = false;
        }
    }
}
