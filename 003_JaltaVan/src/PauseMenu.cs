/*
 * Runs the in-game pause screen as a singleton UI screen. ShowMenu hides the resume, crack and
 * current HUD panels, pauses the UI and keeps the device awake, saving the previous sleep timeout
 * for HideMenu to restore. On the frame after showing, the daily word area is filled from
 * LetterPickupManager. The back button hides the menu, re-shows the HUD that matches the game
 * state and unpauses. Restart and quit open a yes/no message whose yes callbacks live on
 * UiInstance, and Update refreshes the daily timer and the restart button while the screen is
 * active.
 */
using UnityEngine;


public class PauseMenu : UISingletonScreen<PauseMenu>
{
	[SerializeField] private GameObject m_LayoutRootDefault;
	[SerializeField] private GameObject m_RestartButton;
    
    [Header("- Old -")]
    [SerializeField] private UILabel m_DailyTimer;
    [SerializeField] private UILabel m_DailyComplete;
    [SerializeField] private DailyWordDisplay m_DailyWord;
    [SerializeField] private GameObject m_DailyAvailable;
    [SerializeField] private GameObject m_DailyUnavailable;
    [SerializeField] private GameObject m_TutorialRoot;

	[SerializeField] private GameObject m_QuestRoot;

    protected override string m_ScreenName
    {
        get { return "PauseInternal"; }
    }

    /// <summary>
    /// Set by ShowMenu so HideMenu can restore it, so it only holds a real value after ShowMenu has
    /// run.
    /// </summary>
    private int m_SleepTimeoutPrevious;


	public override void ShowMenu()
	{
		DisplayPanel("Resume", false);
		DisplayPanel("Crack", false);

        SingletonMonoBehaviour<ScreenFade>.Instance.ResetAll();

        // Hides the HUD for the current mode; PauseMenuBackCallback re-shows the same one with the
        // same state test.
        if ( SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.Endless ) 
        {
            DisplayPanel("HUDEndless", false);
        }
        else
        {
            DisplayPanel("HUDBoss", false);
        }

        m_TutorialRoot.SetActive( false );

        UiInstance.Pause();

		// Saved before forcing NeverSleep so the device can sleep normally again once HideMenu
		// restores it.
		m_SleepTimeoutPrevious = Screen.sleepTimeout;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// The quest panel stays hidden until ShowMenu_InvokeNextFrame turns it back on.
		m_QuestRoot.SetActive(false);

		base.ShowMenu();
	}

    public override void ShowMenu_InvokeNextFrame()
    {
        base.ShowMenu_InvokeNextFrame();

        // Make sure its found
        if ( m_DailyWord == null )
        {
            m_DailyWord = GetComponentInChildren<DailyWordDisplay>();
        }

        // All four daily widgets start hidden. Then exactly one of available and unavailable, and
        // at most one of complete and timer, is switched on.
        m_DailyAvailable.SetActive(false);
        m_DailyUnavailable.SetActive(false);
        m_DailyTimer.gameObject.SetActive( false );
        m_DailyComplete.gameObject.SetActive( false );

        // A null or empty current word means there is no daily challenge, so only the unavailable
        // panel shows.
        if ( string.IsNullOrEmpty( SingletonMonoBehaviour<LetterPickupManager>.Instance.CurrentWord ) == true )
        {
            m_DailyUnavailable.SetActive( true );
        }
        else
        {
            m_DailyAvailable.SetActive( true );
            m_DailyWord.SetWord(SingletonMonoBehaviour<LetterPickupManager>.Instance.CurrentWord, SingletonMonoBehaviour<LetterPickupManager>.Instance.Progress, 0.25f, null);
            if ( SingletonMonoBehaviour<LetterPickupManager>.Instance.TodayComplete == true )
            {
                m_DailyComplete.gameObject.SetActive(true);
            }
            else
            {
                m_DailyTimer.gameObject.SetActive( true );
            }
        }

		m_QuestRoot.SetActive(true);
    }


    public override void HideMenu()
    {
        // Undoes the NeverSleep setting applied in ShowMenu.
        Screen.sleepTimeout = m_SleepTimeoutPrevious;

        // Internal game UI - hud elements
        m_TutorialRoot.SetActive( true );

        base.HideMenu();
    }


	protected override void BackButton()
	{
		PauseMenuBackCallback();
	}


	public void PauseMenuBackCallback()
	{
        Debug.Log("[AdvertTest] Pause menu Exit");
        HideMenu();

        if ( SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.Endless ) 
        {
            DisplayPanel("HUDEndless", true);
        }
        else
        {
            DisplayPanel("HUDBoss", true);
        }

        UiInstance.Unpause();
    }


	public void PauseMenuRestartCallback()
	{
        // Only opens the confirmation. The restart happens in
        // UiInstance.PauseMenuRestartYesCallback on yes, and no callback is given for no.
        UISingletonScreen<Message>.Instance.DisplayYesNoMessage( SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation( "Restart" ), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation( "RestartMessage" ),

            UiInstance.PauseMenuRestartYesCallback, null );
    }


	public void PauseMenuExitCallback()
	{
        // Accepting calls UiInstance.PauseMenuExitYesCallback; declining clears all toasts.
        UISingletonScreen<Message>.Instance.DisplayYesNoMessage( SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation( "Quit" ), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation( "QuitMessage" ),

            UiInstance.PauseMenuExitYesCallback,

            () => {
                SingletonMonoBehaviour<ToastManager>.Instance.ClearAllToasts();
            }
        );
    }

	public void PauseMenuSettingsCallback()
	{
        UISingletonScreen<SettingsScreen>.Instance.ShowMenu();
    }


    public void Update()
	{
        if ( IsScreenActive == true )
        {
            if ( m_DailyTimer != null )
            {
                // The timer text is refreshed every frame while the screen is active, even when
                // the timer object itself is switched off.
                m_DailyTimer.text = SingletonMonoBehaviour<LetterPickupManager>.Instance.GetDailyChallengeTimeRemain();
            }

            // Only updated while this screen is on top, so a settings or message screen above it
            // leaves the button as it was.
            if ( UIScreen.TopScreen == this )
            {
				// True when no cloud action is pending. The restart button shows only then, and
				// SetActive is called only when that changes.
				bool requiredCloudAction = (SingletonMonoBehaviour<User>.Instance.CloudActionRequired == eCloudActionRequired.None);
                if ( requiredCloudAction != m_RestartButton.activeSelf )
                {
                    m_RestartButton.SetActive( requiredCloudAction );
                }
            }
        }
	}
}
