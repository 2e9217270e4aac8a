/*
 * The revive offer shown when the runner goes down. A timer runs while this screen is on top;
 * when it runs out, or the player declines, the run ends and the end-of-run screens follow
 * (UI.SetupEndGameFlow). The player can revive by paying gems, at a cost that climbs with each
 * revive in the same run, or by watching a video while the run has had fewer than
 * HTR2GlobalConfig.MaxSaveMeVideos video revives. A revive resumes the endless run, or the boss
 * chase when the runner went down there. A player who never had gems first gets the gem tutorial,
 * which pauses the timer until it calls ResumeTimer; a player short of gems is sent to the
 * need-more popup. Reset clears the run's revive counts for a new game.
 */
using System.Collections.Generic;
using BrivaRo.Adverts;
using UnityEngine;

public class SaveMeScreen : UISingletonScreen<SaveMeScreen>
{
    [Header("-= Timer =-")]
    [SerializeField] private float m_OfferTime = 5f;
    [SerializeField] private UISprite m_TimerSprite;

    [Header("-= Gems =-")]
    /// <summary>
    /// Gem cost of the first, second, ... revive in a run; later revives cost the last entry.
    /// </summary>
    [SerializeField] private int[] m_GemCosts = new int[] { 1, 2, 4, 8 };
    [SerializeField] private UIButton m_GemButton;
    [SerializeField] private UILabel m_GemCostLabel;

    [Header("-= Video =-")]
    [SerializeField] private UIButton m_VideoButton;

    [SerializeField] private UIButton m_DeclineButton;

    [Header("-= Labels =-")]
    [SerializeField] private UILabel m_TitleLabel;

    private bool m_OfferActive;
    private bool m_TimerPaused;
    private float m_TimeLeft;
    private bool m_BossDeath;
    private int m_RevivesThisRun;
    private int m_VideosThisRun;

    protected override string m_ScreenName
    {
        get { return "SaveMe"; }
    }

    private int GemCost
    {
        get { return m_GemCosts[Mathf.Min(m_RevivesThisRun, m_GemCosts.Length - 1)]; }
    }

    private bool VideoAvailable
    {
        get
        {
            return m_VideosThisRun < SingletonMonoBehaviour<HTR2GlobalConfig>.Instance.MaxSaveMeVideos()
                && SingletonMonoBehaviour<MiderelAdverts>.Instance.IsAdSectorAvailable(MiderelAdverts.AdSector.SAVE_ME);
        }
    }

    public override void ShowMenu()
    {
        // Showing again after a screen on top of it closes continues the same offer.
        if (!m_OfferActive)
        {
            m_OfferActive = true;
            m_TimerPaused = false;
            m_TimeLeft = m_OfferTime;
            m_BossDeath = SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.Boss;
        }

        base.ShowMenu();

        if (m_TitleLabel != null)
        {
            m_TitleLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.SaveMe.ToString());
        }
        m_GemCostLabel.text = GemCost.ToString();
        m_GemButton.onClick = new List<EventDelegate> { new EventDelegate(GemsCallback) };
        m_VideoButton.gameObject.SetActive(VideoAvailable);
        m_VideoButton.onClick = new List<EventDelegate> { new EventDelegate(VideoCallback) };
        m_DeclineButton.onClick = new List<EventDelegate> { new EventDelegate(DeclineCallback) };
        UpdateTimer();
    }

    public override void ShowMenu_InvokeNextFrame()
    {
        base.ShowMenu_InvokeNextFrame();

        // The gem tutorial only shows while the player has never had gems.
        UISingletonScreen<GemTutorial>.Instance.ShowMenu();
        if (UISingletonScreen<GemTutorial>.Instance.IsScreenActive)
        {
            m_TimerPaused = true;
        }
    }

    /// <summary>
    /// Clears the revive counts for a new game.
    /// </summary>
    public void Reset()
    {
        m_OfferActive = false;
        m_TimerPaused = false;
        m_RevivesThisRun = 0;
        m_VideosThisRun = 0;
    }

    public void ResumeTimer()
    {
        m_TimerPaused = false;
    }

    private void Update()
    {
        if (!m_OfferActive || !IsScreenActive || m_TimerPaused || UIScreen.TopScreen != this)
        {
            return;
        }

        // Unscaled, as the game may be slowed or stopped while the runner is down.
        m_TimeLeft -= Time.unscaledDeltaTime;
        UpdateTimer();
        if (m_TimeLeft <= 0f)
        {
            Decline();
        }
    }

    private void UpdateTimer()
    {
        if (m_TimerSprite != null)
        {
            m_TimerSprite.fillAmount = Mathf.Clamp01(m_TimeLeft / m_OfferTime);
        }
    }

    private void GemsCallback()
    {
        if (!m_OfferActive)
        {
            return;
        }

        int lCost = GemCost;
        if (SingletonMonoBehaviour<User>.Instance.DecrementSettingCloud("Currency_Gems", lCost) >= 0)
        {
            Revive();
        }
        else
        {
            UISingletonScreen<NeedMorePopup>.Instance.DisplayPanel(NeedMorePopup.ECurrencyType.Gems, lCost, GemsCallback);
        }
    }

    private void VideoCallback()
    {
        if (!m_OfferActive)
        {
            return;
        }

        m_TimerPaused = true;
        SingletonMonoBehaviour<MiderelAdverts>.Instance.DisplayAdvert(MiderelAdverts.AdSector.SAVE_ME, VideoResultCallback);
    }

    private void VideoResultCallback(AdvertDisplayResult lResult)
    {
        if (lResult == AdvertDisplayResult.DISPLAYED)
        {
            m_VideosThisRun++;
            Revive();
        }
        else
        {
            m_TimerPaused = false;
            m_VideoButton.gameObject.SetActive(VideoAvailable);
            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Error_Title"), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("NoAd"));
        }
    }

    /// <summary>
    /// The no-thanks button: the run ends now.
    /// </summary>
    private void DeclineCallback()
    {
        if (m_OfferActive)
        {
            Decline();
        }
    }

    protected override void BackButton()
    {
        DeclineCallback();
    }

    private void Revive()
    {
        m_OfferActive = false;
        m_RevivesThisRun++;
        HideMenu();

        if (m_BossDeath)
        {
            SingletonMonoBehaviour<HugoController>.Instance.SaveMeBossResumeGame();
        }
        else
        {
            SingletonMonoBehaviour<HugoController>.Instance.SaveMeResumeGame();
        }
    }

    private void Decline()
    {
        m_OfferActive = false;
        SingletonMonoBehaviour<UI>.Instance.SetupEndGameFlow();
    }
}
