/*
 * Runs the results screen shown after a run, moving through the State sequence. ShowMenu credits
 * the run once through ResultInitCallbackOld (score submission, coins, challenge stats), builds
 * the friends leaderboard and starts the score progress bar. It then waits for StartCounting. The
 * score count-up ends in ShowCompleteScore, which plays the layout tweens and, for a new best, the
 * high-score celebration. Next lets a tap skip the current stage, and BottomTweenComplete snaps
 * every tween to its end. Progress-bar state persists in the "ScoreProgress.Level" and
 * "ScoreProgress.Score" user settings, and collecting a full bar hands a mystery box prize to
 * MysteryBoxRewardsPage.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BrivaRo.Adverts;
using EvneDor;
using EvneDor.MiderelTrollRace2.LeaderboardOverride;
using LeaderboardOverride = EvneDor.MiderelTrollRace2.LeaderboardOverride;
using EvneDor.MiderelTrollRace2.AchievementOverride;
using EvneDor.MiderelTrollRace2;
using Facebook.Unity;
using EvneDor.MiderelTrollRace2.OldCharacterIds;
using UnityEngine.Analytics;
using MysteryBox;
using MessageScreens;

public class ScoreEndFlow : EndFlowPage<ScoreEndFlow>
{
    /// <summary>
    /// Stages of the screen in order; Next uses the current stage to decide what a tap skips, and
    /// InitialIntro and Complete ignore taps.
    /// </summary>
    private enum State
    {
        InitialIntro,
        Counting,
        BottomTween,
        Complete
    };

    protected override string m_ScreenName { get { return "ScoreEndFlowInner"; } }

    [SerializeField] [Header("-= Score Group =-")] private GameObject m_ScoreGroup;
    [SerializeField] private BlurCounter m_ScoreLabel;
    [SerializeField] private TweenPosition m_InitialScoreTween;
    [SerializeField] private GameObject m_HighScoreBanner;
    [SerializeField] private GameObject m_ScoreBanner;    
    /// <summary>
    /// Seconds the score label takes to count up; a value of zero or less makes ShowMenu start
    /// counting at once.
    /// </summary>
    [SerializeField] private float m_CountingTime;
    [SerializeField] [Header("-= Bottom Group =-")] private TweenPosition m_BottomIntroTween;
    [SerializeField] private GameObject m_TileGroup;
    [SerializeField] private UITable m_TileGrid;
    [SerializeField] private BlurCounter m_GoldLabel;
    [SerializeField] private GameObject m_DoubleButton;
    [SerializeField] private GameObject m_ShareButton;
    [SerializeField] private UIGrid m_ButtonGrid;
    [SerializeField] private GameObject m_ButtonGridRestartButton;
    [SerializeField] private RunCountLeaderboardTile m_ScoreTileTemplate;
    [SerializeField] private ColourData m_NormalColour;
    [SerializeField] private ColourData m_MeColour;
    [SerializeField] private GameObject m_LoggedInGroup;
    [SerializeField] private GameObject m_LoggedOutGroup;
    [SerializeField] private GameObject m_ErrorGroup;
    [SerializeField] private FFGrid m_FFGrid;
    [SerializeField][Header("-= Score Progress Bar =-")] private ClippedProgressBar m_ScoreProgressOld;
    [SerializeField] private ClippedProgressBar m_ScoreProgressNew;
    [SerializeField] private UISprite m_ScoreProgressChest;
    [SerializeField] private UISprite m_ScoreProgressCompleteChest;
    [SerializeField] private AudioPoolClip m_BarFillAudio;
    [SerializeField] private AudioPoolClip m_BarEndAudio;
    [SerializeField] private AudioPoolClip m_BarFullAudio;
    [SerializeField] private float m_ScoreProgressTime;
    [SerializeField] private ParticleSystem m_ScoreProgressParticle;
    /// <summary>
    /// Serialized default levels, replaced in ShowMenu whenever the global config returns a
    /// non-null array; it must hold at least one entry because SetupScoreProgress indexes it.
    /// </summary>
    [SerializeField][Header("-= Downloaded From Server =-")] private HTR2GlobalConfig.ScoreProgressLevel[] m_ScoreProgressLevels;
    
    [SerializeField][Header("-= Character Rendering =-")] private Transform m_FocalControllerHugo;
    private Transform m_FocalController;
    private TweenPosition m_FocalPositionTween;
    private TweenScale m_FocalScaleTween;
    [SerializeField][Header("-= Particles =-")] private float m_HighScoreDuration;
    [SerializeField] private float m_ParticleDelayStep;
    [SerializeField] private ParticleSystem[] m_HighScoreParticles;
    [SerializeField][Header("-= Audio =-")] private AudioSource m_HighScoreAudio;
    
    /// <summary>
    /// Filled in ShowMenu from children, inactive ones included.
    /// </summary>
    private SaveMeTile[] m_SaveMeTiles;
    private TweenScale m_ScoreScaleTween;
    private TweenPosition m_ScorePositionTween;
    /// <summary>
    /// Set once a show has credited the run, so ShowMenu and ResultInitCallbackOld skip the upsell
    /// check and the submissions if ShowMenu runs again before HideMenu clears it.
    /// </summary>
    private bool m_Awarded;
    private State m_CurrentState;
    /// <summary>
    /// Stored best score minus this run's score, read before the run is credited; a negative value
    /// means a new high score, e.g. best 1000 and score 1200 give -200.
    /// </summary>
    private int m_HighScoreDiff;
    /// <summary>
    /// Set by StartTutorialStep so the purchase tutorial UI waits until the bottom tweens have
    /// finished.
    /// </summary>
    private bool tutorialWaitingForButtonTween;
    private float m_Timer;
    /// <summary>
    /// Time since the last Idle was queued; Update queues another Idle each time it reaches the
    /// Idle clip length, and it can start negative to cover a clip queued ahead of it.
    /// </summary>
    private float m_AnimTimer;
    /// <summary>
    /// Name of the leaderboard tile to centre on, or null when the list has five or fewer entries.
    /// </summary>
    string m_MeTransform = null;

    public override void ShowMenu()
    {        
        // Server-supplied levels take precedence, and the serialized array is kept when the config
        // has none.
        HTR2GlobalConfig.ScoreProgressLevel[] progLvls = SingletonMonoBehaviour<HTR2GlobalConfig>.Instance.GetScoreProgressLevels();
        if (progLvls != null)
        {
            m_ScoreProgressLevels = progLvls;
        }

        m_CurrentState = State.InitialIntro;
        m_ShareButton.SetActive(false);
        
        m_ButtonGrid.Reposition();
        m_ButtonGrid.repositionNow = true;
        // Must be computed before ResultInitCallbackOld runs below, while the stored best still
        // reflects earlier runs.
        m_HighScoreDiff = SingletonMonoBehaviour<User>.Instance.BestScore - UISingletonScreen<HUDEndlessPage>.Instance.Score;
        m_HighScoreBanner.SetActive(false);

        m_GoldLabel.ShowValue(UISingletonScreen<HUDEndlessPage>.Instance.Coins);

        m_SaveMeTiles = GetComponentsInChildren<SaveMeTile>(true);

        // The double-coins offer only appears when the video ad sector can serve an ad and the run
        // earned at least one coin.
        m_DoubleButton.SetActive(SingletonMonoBehaviour<MiderelAdverts>.Instance.IsAdSectorAvailable(MiderelAdverts.AdSector.DOUBLE_VIDEO) && UISingletonScreen<HUDEndlessPage>.Instance.Coins > 0);

        m_ScoreLabel.ShowValue(0);

        //load start values
        m_ScoreScaleTween = m_ScoreGroup.GetComponent<TweenScale>();
        // The score group tweens are rewound and disabled so they only play when ShowCompleteScore
        // starts them.
        m_ScoreScaleTween.ResetToBeginning();
        m_ScoreScaleTween.enabled = false;

        m_ScorePositionTween = m_ScoreGroup.GetComponent<TweenPosition>();
        m_ScorePositionTween.ResetToBeginning();
        m_ScorePositionTween.enabled = false;

        m_ScoreBanner.SetActive(true);

        //show facebook screen once!
        if (!m_Awarded)
        {
            //only show after at least 4 runs are completed

            bool firstRunUpsellShown = false;
            SingletonMonoBehaviour<User>.Instance.GetSetting("ShownFirstRunUpsell", out firstRunUpsellShown);
            int resultsPagesSeen = 0;
            SingletonMonoBehaviour<User>.Instance.GetSetting("ResultsPageCounter", out resultsPagesSeen);

            // Shows the upsell when the counter is about to reach 4 or when it has never been
            // shown, and only once the purchase tutorial is done; e.g. a stored counter of 3 gives
            // 3+1 >= 4, so the counter resets to 0.
            if ((resultsPagesSeen + 1 >= 4 || firstRunUpsellShown == false) && UISingletonScreen<PurchaseTutorial>.Instance.IsTutorialComplete())
            {
                //reset after 4 goes
                SingletonMonoBehaviour<User>.Instance.SetSetting("ShownFirstRunUpsell", true); // only show once
                SingletonMonoBehaviour<User>.Instance.SetSetting("ResultsPageCounter", 0); // restart counter

                //only show message if they haven't logged in yet
                if (!SingletonMonoBehaviour<HugoFacebookMgr>.Instance.HasFBLoggedInEver)
                {
                    SingletonMonoBehaviour<MessageManager>.Instance.CreateMessage("FacebookUpsell");
                }
            }
            else
            {
                // Otherwise the counter advances, e.g. 1 becomes 2; this also happens while the
                // tutorial is incomplete.
                SingletonMonoBehaviour<User>.Instance.SetSetting("ResultsPageCounter", ++resultsPagesSeen);
            }
        }

        // Runs while m_Awarded is still false, so the score, coins and stats are credited before
        // the flag is set below.
        ResultInitCallbackOld();
        _InitialiseTiles();

        m_Awarded = true;

        m_FocalController = m_FocalControllerHugo;

        m_FocalPositionTween = m_FocalController.GetComponent<TweenPosition>();
        m_FocalScaleTween = m_FocalController.GetComponent<TweenScale>();

        if (m_FocalPositionTween != null)
        {
            m_FocalPositionTween.enabled = false;
        }

        if (m_FocalScaleTween != null)
        {
            m_FocalScaleTween.enabled = false;
        }

        DisplayCharacter(true);
        SingletonMonoBehaviour<HugoController>.Instance.PlayAnimationInstant("Idle", true);

        m_AnimTimer = 0f;

        m_HighScoreAudio.gameObject.SetActive(false);
        // Particles are reparented to the focal controller so they follow the character when its
        // tweens move and scale it.
        for(int i=0; i<m_HighScoreParticles.Length; i++)
        {
            m_HighScoreParticles[i].Stop();
            m_HighScoreParticles[i].gameObject.SetActive(false);
            m_HighScoreParticles[i].transform.parent = m_FocalController;
        }

        // With no counting time there is nothing to wait for, so the count finishes through the
        // CountUp callback straight away.
        if (m_CountingTime <= 0)
        {
            StartCounting();
        }

        SetupScoreProgress();

        // Hands screen dimming back to the device setting.
        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        base.ShowMenu();
        
    }

    public override void HideMenu()
    {
        base.HideMenu();

        // Cancels any pending invocations of the progress-bar finish handlers by name, so they
        // cannot fire after the screen is hidden.
        CancelInvoke("DisplayCompleteDelayed");
        CancelInvoke("DisplayEndDelayed");
        UiInstance.DisplayPanel("ScoreProgress_Normal", false);
        UiInstance.DisplayPanel("ScoreProgress_Complete", false);

        // Tiles are rebuilt on every show, so the old ones are destroyed here.
        Generic.DestroyChildren(m_TileGrid.gameObject);
        m_BottomIntroTween.ResetToBeginning();
        m_TileGroup.gameObject.SetActive(false);
        // Clearing this lets the next ShowMenu credit and submit the next run.
        m_Awarded = false;

        if (m_FocalPositionTween != null)
        {
            // The character is put back at the tween start values so the next show begins from the
            // same framing.
            m_FocalController.localPosition = m_FocalPositionTween.from;
        }

        if (m_FocalScaleTween != null)
        {
            m_FocalController.localScale = m_FocalScaleTween.from;
        }

        DisplayCharacter(false);

        if (m_ScoreProgressParticle != null)
        {
            m_ScoreProgressParticle.Stop();
            m_ScoreProgressParticle.gameObject.SetActive(false);
        }

        m_BarFillAudio.Stop();
    }

    public override void ViewChange(bool lStatus)
    {
        if (lStatus)
        {
            // Only re-shows the character window on activation; hiding is left to HideMenu.
            DisplayCharacter(true);
        }
    }

    void Update()
    {
        if (IsScreenActive)
        {
            // Pushes the focal controller's position, scale and Y rotation to the character window
            // every frame so the rendered character follows the tweens.
            SingletonMonoBehaviour<CharacterManager>.Instance.DisplayWindowPosition(new Vector2(m_FocalController.localPosition.x, m_FocalController.localPosition.y), m_FocalController.localScale.x, m_FocalController.localEulerAngles.y);

            m_AnimTimer += Time.deltaTime;
            // Re-queues Idle each time a full clip length has passed, keeping the character
            // looping.
            if (m_AnimTimer >= SingletonMonoBehaviour<HugoController>.Instance.AnimationTime("Idle"))
            {
                m_AnimTimer = 0f;
                SingletonMonoBehaviour<HugoController>.Instance.PlayAnimationQueued("Idle");
            }


            //check to see that the pending event has done its job
            if (UIScreen.TopScreen == this)
            {
                // The restart button is only offered when no cloud action is pending.
                bool bShowRestartButton = SingletonMonoBehaviour<User>.Instance.CloudActionRequired == 0;
                // The grid is only repositioned when visibility actually changes, not every frame.
                if (bShowRestartButton != m_ButtonGridRestartButton.activeSelf)
                {
                    m_ButtonGridRestartButton.SetActive(bShowRestartButton);                
                    m_ButtonGrid.Reposition();
                }

               

                // Called every frame while this screen is on top.
                SingletonMonoBehaviour<User>.Instance.HandleCloudAction();
            }            
        }

    }  

    private void _InitialiseTiles()
    {
        // Logged-out players see the login group; the friends list is only requested with a
        // Facebook session.
        if (FB.IsLoggedIn)
        {
            m_LoggedInGroup.SetActive(true);
            m_LoggedOutGroup.SetActive(false);
            m_ErrorGroup.SetActive(false);
            
            LeaderboardHelper.GetFriendsLeaderboard(true, (EvneDor.Leaderboards.Standard.LeaderboardEntry[] lResults) => 
            {
                // A null result is the failure signal and shows the error group.
                if (lResults == null)
                {
                    m_ErrorGroup.SetActive(true);
                }
                else
                {
                    m_MeTransform = null;
                    Generic.DestroyChildren(m_TileGrid.gameObject);

                    {
                        //find me and set our scores (take into account any highscore this run!)
                        bool hasResubmitted = false;
                        for(int i=0; i<lResults.Length; i++)
                        {
                            // The player's entry is raised to the stored best so a high score from
                            // this run shows before the server reflects it; only the first
                            // matching entry is changed.
                            if (lResults[i].IsMe && lResults[i].Score < SingletonMonoBehaviour<User>.Instance.BestScore)
                            {
                                lResults[i].Score = SingletonMonoBehaviour<User>.Instance.BestScore;
                                hasResubmitted = true;
                                break;
                            }
                        }

                        if (hasResubmitted)
                        {
                            //sort again!
                            lResults = LeaderboardHelper.DescendingBubbleSortByResultValue(lResults);
                        }
                    }

                    int lLength = lResults.Length;

                    // With five or fewer entries all fit, so centring is turned off.
                    if (lLength <= 5)
                    {
                        //turn off centering if less than 5 scores
                        m_FFGrid.GetComponent<UICenterOnChild>().enabled = false;
                    }
                    else
                    {
                        m_FFGrid.GetComponent<UICenterOnChild>().enabled = true;
                    }
                    for (int i = 0; i < lLength; i++)
                    {
                        RunCountLeaderboardTile gTileObject = Instantiate(m_ScoreTileTemplate) as RunCountLeaderboardTile;
                        gTileObject.name = "ScoreTile_" + i;
                        if (lResults[i].IsMe)
                        {
                            gTileObject.Init(
                            lResults[i],
                            0,
                            i + 1,
                            m_MeColour.BgColor,
                            m_MeColour.FgColor,
                            null,
                            null,
                            this);

                            //hardcoded middle
                            if (lLength > 5)
                            {

                                // Centring is clamped so the view never runs past either end. For
                                // 8 entries, indices 0 or 1 centre on ScoreTile_2, indices 6 or 7
                                // centre on ScoreTile_5, and anything between centres on the
                                // player's own tile.
                                if (i < 2)
                                {
                                    //at top
                                    m_MeTransform = "ScoreTile_2";
                                }
                                else if (i >= lLength - 2)
                                {
                                    //at bottom
                                    m_MeTransform = "ScoreTile_" + (lLength - 3);
                                }
                                else
                                {
                                    //in middle
                                    m_MeTransform = gTileObject.name;
                                }
                            }
                        }
                        else
                        {
                            gTileObject.Init(
                            lResults[i],
                            0,
                            i + 1,
                            m_NormalColour.BgColor,
                            m_NormalColour.FgColor,
                            null,
                            null,
                            this);
                        }
                        
                        Generic.ObjectAttach(gTileObject.transform, m_TileGrid.transform);
                        gTileObject.transform.localScale = Vector3.one;
                        gTileObject.gameObject.SetActive(true);
                    }

                    m_TileGrid.gameObject.SetActive(true);

                    // Layout waits a frame so the newly instantiated tiles are in the hierarchy
                    // before the grid measures them.
                    StartCoroutine(_NextFrameGridReposition());

                }

            });
        }
        else
        {
            m_LoggedInGroup.SetActive(false);
            m_LoggedOutGroup.SetActive(true);
        }
    }

    private System.Collections.IEnumerator _NextFrameGridReposition()
    {
        // Waits one frame for the new tiles before laying them out.
        yield return null;

        m_TileGrid.hideInactive = true;
        m_TileGrid.Reposition();
        m_TileGrid.repositionNow = true;

        m_TileGrid.GetComponent<FFGrid>().ResetPosition();
        // Another frame passes so the reposition has applied before centring on the stored tile
        // name.
        yield return null;
        if (string.IsNullOrEmpty(m_MeTransform) == false)
        {
            m_FFGrid.CenterOnChild(m_MeTransform);
        }
    }

    public void FacebookLoginRequest()
    {
        // The result arrives in _FacebookCallback, which rebuilds the tiles whether or not the
        // login succeeded.
        SingletonMonoBehaviour<HugoFacebookMgr>.Instance.BeginFacebookLogin((FacebookLoginOperation.LoginCompleteHandler)_FacebookCallback, null);
    }
    private void _FacebookCallback(bool lSuccess)
    {
        // Skips the rebuild if the screen was closed while the login was in progress.
        if (IsScreenActive)
        {
            _InitialiseTiles();
        }
    }



    public void StartCounting()
    {
        //have a little look at the big score 
        m_InitialScoreTween.enabled = false;
        // Snaps the intro tween to its end so the score sits in place before counting.
        m_InitialScoreTween.transform.localPosition = m_InitialScoreTween.to;

        m_CurrentState = State.Counting;

        // Halts any coroutine this component still has running before a new count starts.
        StopAllCoroutines();
        // Counts from 0 to the run score over m_CountingTime, then calls ShowCompleteScore; a tap
        // during Counting calls it early through Next.
        m_ScoreLabel.CountUp(0, UISingletonScreen<HUDEndlessPage>.Instance.Score, m_CountingTime, ShowCompleteScore);
    }

    private void ShowCompleteScore()
    {

        StopAllCoroutines();
        // Jumps the label to its final value in case the count was cut short.
        m_ScoreLabel.CompleteCountInstant(false);

        //play a twitch on Hugo and then go into idle
        SingletonMonoBehaviour<HugoController>.Instance.PlayAnimationQueued("IdleTwitch01");
        // The timer starts at minus the twitch length so Update's idle loop only counts after the
        // twitch ends; e.g. a 2 s twitch and a 3 s Idle queue the next Idle 5 s later.
        m_AnimTimer = SingletonMonoBehaviour<HugoController>.Instance.AnimationTime("IdleTwitch01");
        m_AnimTimer *= -1;

        SingletonMonoBehaviour<HugoController>.Instance.PlayAnimationQueued("Idle");

        if (m_ScoreScaleTween != null)
        {
            m_ScoreScaleTween.ResetToBeginning();
            m_ScoreScaleTween.PlayForward();
        }

        if(m_ScorePositionTween != null)
        {
            m_ScorePositionTween.ResetToBeginning();
            m_ScorePositionTween.PlayForward();
        }

        m_TileGroup.SetActive(true);

        m_BottomIntroTween.ResetToBeginning();
        m_BottomIntroTween.PlayForward();
        
        if (m_FocalPositionTween != null)
        {
            m_FocalPositionTween.ResetToBeginning();
            m_FocalPositionTween.PlayForward();
        }

        if (m_FocalScaleTween != null)
        {
            m_FocalScaleTween.ResetToBeginning();
            m_FocalScaleTween.PlayForward();
        }

        m_CurrentState = State.BottomTween;
        // Started by name, so this coroutine can also be stopped by name.
        StartCoroutine("_BottomTween_NextFrame");
    }

    private System.Collections.IEnumerator _BottomTween_NextFrame()
    {
        yield return null;
        // Repositions the buttons a frame after the bottom group becomes active, once its layout
        // is live.
        m_ButtonGrid.Reposition();
        m_ButtonGrid.repositionNow = true;
        // A negative difference means this run beat the stored best.
        if (m_HighScoreDiff < 0) //do highscore animation
        {
            m_HighScoreBanner.SetActive(true);
            m_ScoreBanner.SetActive(false);
            SingletonMonoBehaviour<HugoController>.Instance.PlayAnimationQueued("Highscore");
            m_AnimTimer -= SingletonMonoBehaviour<HugoController>.Instance.AnimationTime("Highscore");

            if (m_HighScoreAudio != null)
            {
                m_HighScoreAudio.Play();
                m_HighScoreAudio.gameObject.SetActive(true);
            }

            // Particles start one step apart, then the remaining time pads the effect to
            // m_HighScoreDuration; e.g. 3 particles, 0.5 s step and 2 s duration wait 1.5 s, then
            // 0.5 s more, and a total longer than the duration adds no extra wait.
            float lParticleDelayTotal = m_HighScoreParticles.Length * m_ParticleDelayStep;
            float lExtraDelay = Mathf.Max(m_HighScoreDuration - lParticleDelayTotal, 0);

            for (int i = 0; i < m_HighScoreParticles.Length; i++)
            {
                m_HighScoreParticles[i].gameObject.SetActive(true);
                m_HighScoreParticles[i].Play();
                yield return new WaitForSeconds(m_ParticleDelayStep);

            }

            yield return new WaitForSeconds(lExtraDelay);

        }
        else
        {
            yield return null;
        }
    }

    public void BottomTweenComplete()
    {
        // Every tween is disabled and set to its end value, so the layout is final whether the
        // tweens finished or a tap skipped them.
        m_BottomIntroTween.enabled = false;
        m_BottomIntroTween.transform.localPosition = m_BottomIntroTween.to;
        m_ScoreScaleTween.enabled = false;
        m_ScoreScaleTween.transform.localScale = m_ScoreScaleTween.to;
        m_ScorePositionTween.enabled = false;
        m_ScorePositionTween.transform.localPosition = m_ScorePositionTween.to;

        if (m_FocalScaleTween != null)
        {
            m_FocalScaleTween.enabled = false;
            m_FocalScaleTween.transform.localScale = m_FocalScaleTween.to;
        }

        if (m_FocalPositionTween != null)
        {
            m_FocalPositionTween.enabled = false;
            m_FocalPositionTween.transform.localPosition = m_FocalPositionTween.to;
        }

        m_CurrentState = State.Complete;

       // Starts the tutorial step that StartTutorialStep deferred until the layout settled.
       if(tutorialWaitingForButtonTween)
        {
            UISingletonScreen<PurchaseTutorial>.Instance.SetupTutorialUI();
            tutorialWaitingForButtonTween = false;
        }
    }

    public override void Next()
    {
        switch (m_CurrentState)
        {
            case State.InitialIntro:
                break;

            // A tap during counting finishes the count and starts the bottom tweens.
            case State.Counting:
                ShowCompleteScore();
                break;

            // A tap during the bottom tweens snaps them to their end.
            case State.BottomTween:
                BottomTweenComplete();
                break;

            case State.Complete:
            default:
                break;

        }
    }

    public void SharePressed()
    {
    }

    public void ContinuePressed()
    {
        // Fades to black first; the screen is hidden and the game exit begins only in the fade
        // callback.
        SingletonMonoBehaviour<ScreenFade>.Instance.FadeScreen(
            true, Color.black,
            delegate
            {
                HideMenu();
                SingletonMonoBehaviour<GameController>.Instance.BeginExitGame(SingletonMonoBehaviour<UI>.Instance.EndGameCompleteRestartMainMenu);
            }
            , 0.0f
            , 0.5f
        );
    }

    public void RestartPressed()
    {
        // Passes HideMenu so the restart flow can close this screen.
        SingletonMonoBehaviour<UI>.Instance.EndFlowRestartGame(HideMenu);
    }

    public void DoubleNowPressed()
    {
        SingletonMonoBehaviour<MiderelAdverts>.Instance.DisplayAdvert(MiderelAdverts.AdSector.DOUBLE_VIDEO, _DoubleVideoCallback);
    }
    private void _DoubleVideoCallback(AdvertDisplayResult lResult)
    {
        switch (lResult)
        {
            case AdvertDisplayResult.DISPLAYED:
                // The run's coins were already credited in ResultInitCallbackOld, so crediting
                // them again doubles the reward; e.g. 40 coins count up to 80.
                m_GoldLabel.CountUp(UISingletonScreen<HUDEndlessPage>.Instance.Coins, UISingletonScreen<HUDEndlessPage>.Instance.Coins * 2, 1f);

                SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud("Currency_Coins", UISingletonScreen<HUDEndlessPage>.Instance.Coins);
                // Hidden so the bonus can only be claimed once per show.
                m_DoubleButton.SetActive(false);
                break;

            default:
                // Any result other than DISPLAYED shows the no-ad message and leaves the button in
                // place.
                UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Error_Title"), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("NoAd"));
                break;
        }
    }

    public void ResultInitCallbackOld()
    {
        SingletonMonoBehaviour<LetterPickupManager>.Instance.RefreshDailyWordData();
        SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();

        // Everything in this block runs once per show, gated by m_Awarded.
        if (!m_Awarded)
        {
            //Submit score to server
            List<FuzzNetRequest> lRequests = new List<FuzzNetRequest>();

            // Only the Single leaderboard is submitted, once per run.
            CheckBestsAndSubmitToServer(LeaderboardOverride.LeaderboardType.Single, UISingletonScreen<HUDEndlessPage>.Instance.Score, lRequests); //check and submit "best score" every run            

            {
                ++SingletonMonoBehaviour<GameController>.Instance.RunCount;
                // The helper always adds a request, so this batch is sent whenever the block runs.
                if (lRequests.Count > 0)
                {
                    BasicSelnoRelter fuzzNetter = (BasicSelnoRelter)SingletonMonoBehaviour<GameController>.Instance.fuzzNetter;
                    var Options = new BasicSelnoRelter.Options();
                    Options.errorMode = BasicSelnoRelter.ErrorMode.AnyError_;
                    fuzzNetter.Send(lRequests.ToArray(), Options);
                }
            }

            int lRunTime = (int)SingletonMonoBehaviour<StatsController>.Instance.runTime;

            // Credits the coins collected in the run to the cloud-synced currency.
            SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud("Currency_Coins", UISingletonScreen<HUDEndlessPage>.Instance.Coins);
            SingletonMonoBehaviour<HugoController>.Instance.ResultMetrics();

            if (SingletonMonoBehaviour<ChallengeManager>.Instance.m_CanShowRewards && (SingletonMonoBehaviour<ChallengeManager>.Instance.Stats != null))
            {
                Debug.Log("Adding challenge stats for character: " + SingletonMonoBehaviour<CharacterManager>.Instance.CharacterEnum);
                // Stats keys are the goal type plus "_" and the character enum, so each character
                // keeps separate totals.
                string lCharacterSuffix = "_" + SingletonMonoBehaviour<CharacterManager>.Instance.CharacterEnum;

                SingletonMonoBehaviour<ChallengeManager>.Instance.Stats.AddToStats(ChallengeManager.ChallengeGoalType.Coins + lCharacterSuffix, UISingletonScreen<HUDEndlessPage>.Instance.Coins);
                SingletonMonoBehaviour<ChallengeManager>.Instance.Stats.AddToStats(ChallengeManager.ChallengeGoalType.Distance + lCharacterSuffix, UiInstance.m_Distance);
                SingletonMonoBehaviour<ChallengeManager>.Instance.Stats.AddToStats(ChallengeManager.ChallengeGoalType.Score + lCharacterSuffix, UISingletonScreen<HUDEndlessPage>.Instance.Score);
                SingletonMonoBehaviour<ChallengeManager>.Instance.CheckStatsForRewards();
            }
        }

        //Submit achievements to server
        switch (SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex)
        {
            case 0:
                SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallengeTriple("A_HugoRun", "Rank{0}_HugoIsBack");
                break;
            case 1:
                SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallengeTriple("A_HugolinaRun", "Rank{0}_HugolinaRacerQueen");
                break;
        }
        
    }

    bool CheckBestsAndSubmitToServer(LeaderboardOverride.LeaderboardType lLeaderboardType, int lScore, List<FuzzNetRequest> lLeaderboardRequests)
    {
        // The enum name is the key for the server submission and the achievement leaderboard.
        string lLeaderboardKey = lLeaderboardType.ToString();
                
        // The request is only queued here; the caller sends the batch.
        lLeaderboardRequests.Add(new SubmitScore{LeaderboardKey = lLeaderboardKey, Score = lScore});
        SingletonMonoBehaviour<FFAchievementManager>.Instance.UpdateLeaderboard(lLeaderboardType.ToString(), lScore);
        // Returns true only when the score beat the stored best.
        return CheckBests("BestScore", lScore);
    }    

    bool CheckBests(string lName, int lNewScore)
    {
        int lBestScore;
        SingletonMonoBehaviour<User>.Instance.GetSetting(lName, out lBestScore);
        // A strict comparison, so matching the best does not count as a new one.
        if (lNewScore > lBestScore)
        { 
            SingletonMonoBehaviour<User>.Instance.SetSettingCloud(lName, lNewScore);
            return true;
        }
        return false;
    }

    public void StartTutorialStep()
    {
        tutorialWaitingForButtonTween = true;
    }

    /// <summary>
    /// Showing opens the character window at the focal controller's current transform. Hiding first
    /// snaps the character to Idle, so the next show starts from a neutral pose.
    /// </summary>
    private void DisplayCharacter(bool lShow)
    {
        if (lShow)
        {
            SingletonMonoBehaviour<CharacterManager>.Instance.DisplayCharacterWindow(new Vector2(m_FocalController.localPosition.x, m_FocalController.localPosition.y), m_FocalController.localScale.x, m_FocalController.localEulerAngles.y);
        }
        else
        {
            SingletonMonoBehaviour<HugoController>.Instance.PlayAnimationInstant("Idle", true);
            SingletonMonoBehaviour<CharacterManager>.Instance.StopDisplayWindow();
        }
    }

    private void SetButtonDisabled(GameObject lTarget, bool lEnabled)
    {
        UIWidget m_ButtonWidget = lTarget.GetComponent<UIWidget>();
        // True gives full opacity and an active collider; false gives half opacity and a collider
        // that ignores taps.
        m_ButtonWidget.alpha = lEnabled ? 1f : 0.5f;
        UIButton m_Button = lTarget.GetComponent<UIButton>();
        m_Button.GetComponent<BoxCollider2D>().enabled = lEnabled;
    }

    private void SetupScoreProgress()
    {
        int lCurrentScore = 0;
        TweenProgress lOldProgressTween = null;
        TweenProgress lNewProgressTween = null;

        int lCurrentScoreLevel;
        SingletonMonoBehaviour<User>.Instance.GetSetting("ScoreProgress.Level", out lCurrentScoreLevel);
        // The saved level is clamped to the last configured level, so that level repeats once
        // every level has been passed.
        lCurrentScoreLevel = Mathf.Min(lCurrentScoreLevel, m_ScoreProgressLevels.Length-1);
        SingletonMonoBehaviour<User>.Instance.GetSetting("ScoreProgress.Score", out lCurrentScore);

        lOldProgressTween = m_ScoreProgressOld.GetComponent<TweenProgress>();
        lOldProgressTween.from = 0;
        // The old bar fills to the saved progress as a fraction of the target; e.g. 2000 of 5000
        // gives 0.4.
        lOldProgressTween.to = (1.0f / (float)m_ScoreProgressLevels[lCurrentScoreLevel].targetPoints) * lCurrentScore;
        lOldProgressTween.duration = m_ScoreProgressTime;
        lOldProgressTween.ResetToBeginning();
        lOldProgressTween.PlayForward();
        m_ScoreProgressOld.value = 0f;
        
        lNewProgressTween = m_ScoreProgressNew.GetComponent<TweenProgress>();
        lNewProgressTween.from = 0;
        lNewProgressTween.to = 0;

        UiInstance.DisplayPanel("ScoreProgress_Normal", true);

        // New points are only added while the bar is not already full.
        if (lCurrentScore < m_ScoreProgressLevels[lCurrentScoreLevel].targetPoints)
        {
            // Adds the run score to the saved total, then clamps the returned value to the target;
            // e.g. 2000 + 3500 = 5500 clamps to 5000.
            lCurrentScore = Mathf.Clamp(SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud("ScoreProgress.Score", UISingletonScreen<HUDEndlessPage>.Instance.Score), 0, m_ScoreProgressLevels[lCurrentScoreLevel].targetPoints);

            lNewProgressTween = m_ScoreProgressNew.GetComponent<TweenProgress>();
            // The new bar shows the whole total, not only this run's part; the old bar drawn with
            // it marks where the run began.
            lNewProgressTween.to = (1.0f / (float)m_ScoreProgressLevels[lCurrentScoreLevel].targetPoints) * lCurrentScore;
            lNewProgressTween.duration = m_ScoreProgressTime;
            m_ScoreProgressNew.value = 0f;

            // Reaching the target ends in the complete panel; otherwise the fill just ends with
            // the end sound.
            if (lCurrentScore >= m_ScoreProgressLevels[lCurrentScoreLevel].targetPoints)
            {
                lNewProgressTween.onFinished = new List<EventDelegate>
                {
                    new EventDelegate(DisplayCompleteDelayed)
                };
            }
            else
            {
                lNewProgressTween.onFinished = new List<EventDelegate>
                {
                    new EventDelegate(DisplayEndDelayed)
                };
            }
        }
        else
        {
            // A bar left full by an earlier unclaimed prize fills to the same point as the old bar
            // and goes straight to the complete panel.
            lNewProgressTween.onFinished = new List<EventDelegate>
            {
                new EventDelegate(DisplayCompleteDelayed)
            };
            lNewProgressTween.to = lOldProgressTween.to;
            lNewProgressTween.duration = m_ScoreProgressTime;
        }

        lNewProgressTween.ResetToBeginning();
        lNewProgressTween.PlayForward();

        if(m_ScoreProgressParticle != null)
        {
            m_ScoreProgressParticle.gameObject.SetActive(true);
            m_ScoreProgressParticle.Play();
        }

        m_BarFillAudio.PlayClip();

        // Both chest sprites use the box type of the current level, so the reward shown matches
        // the one CollectScoreProgressPrize draws.
        BoxUIData lBoxUIData = SingletonMonoBehaviour<MysteryBoxManager>.Instance.GetBoxUIData(m_ScoreProgressLevels[lCurrentScoreLevel].mysteryBoxType, EMysteryBoxStyle.Default);

        UiInstance.SetSprite(m_ScoreProgressChest, lBoxUIData.spriteName);
        UiInstance.SetSprite(m_ScoreProgressCompleteChest, lBoxUIData.spriteName);
    }

    /// <summary>
    /// Runs when a new-bar fill reaches the target; it swaps the panels and replaces the fill sound
    /// with the full sound.
    /// </summary>
    private void DisplayCompleteDelayed()
    {
        UiInstance.DisplayPanel("ScoreProgress_Normal", false);
        UiInstance.DisplayPanel("ScoreProgress_Complete", true);
        m_BarFillAudio.Stop();
        m_BarFullAudio.PlayClip();
        if (m_ScoreProgressParticle != null)
        {
            m_ScoreProgressParticle.Stop();
        }
    }

    /// <summary>
    /// Runs when a fill stops short of the target; only the sound changes and the particles stop.
    /// </summary>
    private void DisplayEndDelayed()
    {
        m_BarFillAudio.Stop();
        m_BarEndAudio.PlayClip();
        if (m_ScoreProgressParticle != null)
        {
            m_ScoreProgressParticle.Stop();
        }
    }

    public void CollectScoreProgressPrize()
    {
        DisplayCharacter(false);
        UiInstance.DisplayPanel("ScoreProgress_Complete", false);
        UiInstance.DisplayPanel("ScoreProgress_Normal", true);
        // Both bars and the saved score go back to zero for the next level.
        m_ScoreProgressOld.value = 0f;
        m_ScoreProgressNew.value = 0f;
        SingletonMonoBehaviour<User>.Instance.SetSettingCloud("ScoreProgress.Score", 0);

        int lCurrentScoreLevel;
        SingletonMonoBehaviour<User>.Instance.GetSetting("ScoreProgress.Level", out lCurrentScoreLevel);
        // The level advances but stops at the last one, which then repeats; e.g. with 3 levels,
        // level 2 stays at 2.
        int lNextLevel = Mathf.Min(m_ScoreProgressLevels.Length - 1, lCurrentScoreLevel + 1);
        SingletonMonoBehaviour<User>.Instance.SetSettingCloud("ScoreProgress.Level", lNextLevel);
        // The prize uses the box type of the level just completed, read before the advance.
        PrizeInstance lPrize = SingletonMonoBehaviour<MysteryBoxManager>.Instance.RandomPrize(m_ScoreProgressLevels[lCurrentScoreLevel].mysteryBoxType, EMysteryBoxStyle.Default);
        UISingletonScreen<MysteryBoxRewardsPage>.Instance.AddPendingMysteryBoxPrize(lPrize);
        UISingletonScreen<MysteryBoxRewardsPage>.Instance.m_Popup = true;
        // The rewards page opens as a popup over this screen.
        UISingletonScreen<MysteryBoxRewardsPage>.Instance.ShowMenu();
        SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCamera.depth = 25f; // boost UI CutsceneCamera above and beyond even message screens

    }
}
