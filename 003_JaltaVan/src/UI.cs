/*
 * Drives the game's interface flow on top of UIBase: it resets run state, enters the front-end
 * cutscene and main menu after loading, handles pause, restart and exit behind fades to black, and
 * builds the stack of end-of-run screens. Transitions are chains of callbacks: a fade completes,
 * the run is torn down through GameController.BeginExitGame, and a completion callback restarts
 * the front end and fades back in. ResetValues zeroes the per-run counters and UpdateValues
 * reloads the boost counts from User settings. The class also keeps currency labels in step with
 * saved settings and finds sprites across a list of atlases.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;
using UnityEngine;

public class UI : UIBase<UI>
{
    private GameController.backButtonDelegate m_prevBackButtonCallback;
    /// <summary>
    /// Overwritten every frame by Update from the character controller's distance, so a value
    /// written here from elsewhere lasts at most one frame.
    /// </summary>
    [HideInInspector, NonSerialized]
    public int m_Distance;
    /// <summary>
    /// Loaded from the "Boost_BoostStart" setting by UpdateValues; this class never writes it back.
    /// </summary>
    [HideInInspector, NonSerialized]
    public int m_BoostStarts;
    [HideInInspector, NonSerialized]
    public int m_BoostsScore;
    /// <summary>
    /// Set to true by DoDoubleGemIAP when either qualifying store item has been bought; nothing in
    /// this class sets it back to false.
    /// </summary>
    private ObscuredBool m_DoubleGemIAP = false;
    public GameObject m_MainCameraGO;
    [Header("-RateThisApp-")]
    public string m_RatingAppleAppStoreURL = string.Empty;
    public string m_RatingGooglePlayURL = string.Empty;
    public string m_RatingAmazonAppStoreURL = string.Empty;
    public string m_RatingWindowsPhoneAppStoreURL = string.Empty;
    public string m_RatingWindowsAppStoreURL = string.Empty;
    public GameObject m_AvertControls;
    public CameraBehaviourFollowCutscene m_CutsceneCameraBehaviour;
    /// <summary>
    /// Per-run counter, zeroed by ResetValues together with m_PickupCounter.
    /// </summary>
    private ObscuredInt m_MagnetCoins = 0;
    private ObscuredInt m_PickupCounter = 0;
    [Header("-HUD-")]
    public UIFont m_dynamicFontCache;
    [Header("-Debug-")]
    public Transform m_DebugControlStart;
    public Transform m_DebugControlDo;
    public Transform m_DebugControlEnd;
    public GameObject m_DebugControlPanel;
    [Header("-Tutorial-")]
    public PurchaseTutorial PurchaseTutorial;
    /// <summary>
    /// Searched in array order by FindSpriteAtlas and SetSprite, so when two atlases hold the same
    /// sprite name the earlier one wins.
    /// </summary>
    public UIAtlas[] m_AtlasList;
    public AudioPoolRandomClip m_RadialMenuAudio_MoveHeavy;
    public AudioPoolRandomClip m_RadialMenuAudio_MoveLight;
    private bool m_InterstitialPending;
    private bool m_FirstBoot;
    private HUDEndlessPage m_HUDEndlessPage;
    /// <summary>
    /// Backing delegate for OnWaitBackButtonPressed; it is null until a handler is added.
    /// </summary>
    private UI.WaitBackButtonPressedDelegate m_OnWaitBackButtonPressed;

    /// <summary>
    /// Custom accessors combine and remove handlers by hand; removing a handler that was never
    /// added leaves the list unchanged.
    /// </summary>
    public event UI.WaitBackButtonPressedDelegate OnWaitBackButtonPressed
    {
        add
        {
            this.m_OnWaitBackButtonPressed = (UI.WaitBackButtonPressedDelegate)Delegate.Combine(this.m_OnWaitBackButtonPressed, value);
            MoonBug.Log("Adding callback to OnWaitBackButtonPressed", false);
        }
        remove
        {
            this.m_OnWaitBackButtonPressed = (UI.WaitBackButtonPressedDelegate)Delegate.Remove(this.m_OnWaitBackButtonPressed, value);
            MoonBug.Log("Removing callback from OnWaitBackButtonPressed", false);
        }
    }

    /// <summary>
    /// Write-only; assigning true or false shows or hides the main camera object.
    /// </summary>
    public bool MainCameraGO
    {
        set
        {
            this.m_MainCameraGO.SetActive(value);
        }
    }

    public ObscuredInt MagnetCoins
    {
        get
        {
            return this.m_MagnetCoins;
        }
        set
        {
            this.m_MagnetCoins = value;
        }
    }

    public ObscuredInt PickupCounter
    {
        get
        {
            return this.m_PickupCounter;
        }
        set
        {
            this.m_PickupCounter = value;
        }
    }

    public HUDEndlessPage GetHUDEndlessPage
    {
        get
        {
            return this.m_HUDEndlessPage;
        }
    }

    public ObscuredBool DoubleGemIAP
    {
        get
        {
            return this.m_DoubleGemIAP;
        }
    }

    /// <summary>
    /// base.Awake runs first so the UIBase setup is done before the HUD page singleton is cached.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        this.m_HUDEndlessPage = UISingletonScreen<HUDEndlessPage>.Instance;
    }

    /// <summary>
    /// Start runs after every Awake in the scene, so the HUD page cached in Awake can be
    /// initialised here.
    /// </summary>
    private void Start()
    {
        this.PrepareDynamicFont();
        UISingletonScreen<HUDEndlessPage>.Instance.Initialise();
    }

    private void Update()
    {
        // The cast truncates toward zero, so a distance of 12.9 is stored as 12.
        this.m_Distance = (int)SingletonMonoBehaviour<HugoController>.Instance.Distance;
    }

    /// <summary>
    /// ResetGame runs before the cutscene so counters and HUD tokens are cleared before the front
    /// end appears.
    /// </summary>
    public void StartFrontend()
    {
        this.ResetGame();
        this.m_MainCameraGO.SetActive(true);
        SingletonMonoBehaviour<CameraController>.Instance.BeginUse("FollowCutscene", false);
        SingletonMonoBehaviour<CutsceneManager>.Instance.PlayCutscene("Frontend", false, false);
        SingletonMonoBehaviour<HugoController>.Instance.AnimationPrefix = HugoController.eAnimationPrefix.FrontEnd;
        this.FrontendCharacterUpdate();
    }

    /// <summary>
    /// Hides the floor, shows the animated character and resets the character, its anchor and the
    /// opposing character's transform.
    /// </summary>
    public void FrontendCharacterUpdate()
    {
        SingletonMonoBehaviour<HugoController>.Instance.m_FloorTransform.gameObject.SetActive(false);
        SingletonMonoBehaviour<HugoController>.Instance.m_HugoAnimationTransform.gameObject.SetActive(true);
        Generic.ObjectReset(SingletonMonoBehaviour<HugoController>.Instance.m_HugoTransform);
        Generic.ObjectLocalReset(SingletonMonoBehaviour<HugoController>.Instance.m_CharacterAnchor);
        Generic.ObjectReset(SingletonMonoBehaviour<CharacterManager>.Instance.OppositCharacterHandler.transform);
    }

    public void WaitCancelButtonCallback()
    {
        MoonBug.Log("Running UI.WaitCancelButtonCallback", false);
        // Needs at least one subscriber, because the delegate is invoked with no null check; the
        // back button is then re-enabled, undoing ShowWaitCancelButton(true).
        this.m_OnWaitBackButtonPressed();
        SingletonMonoBehaviour<GameController>.Instance.BackButtonEnabled = true;
    }

    /// <summary>
    /// Needs a child named "BackButton" under the panel. While the panel's cancel button is
    /// visible, GameController's back-button handling is off; hiding it turns that handling back
    /// on.
    /// </summary>
    public void ShowWaitCancelButton(UIPanel lCurrentWaitPanel, bool lShow)
    {
        Transform transform = lCurrentWaitPanel.transform.FindChild("BackButton");
        transform.gameObject.SetActive(lShow);
        if (lShow)
            SingletonMonoBehaviour<GameController>.Instance.BackButtonEnabled = false;
        else
            SingletonMonoBehaviour<GameController>.Instance.BackButtonEnabled = true;
    }

    public void DisplayWaitPanelWithCancelButton(bool lShow)
    {
        // DisplayPanel returns the "Wait" panel, which is passed straight on so its cancel button
        // matches the panel's visibility.
        SingletonMonoBehaviour<UI>.Instance.ShowWaitCancelButton(SingletonMonoBehaviour<UI>.Instance.DisplayPanel("Wait", lShow), lShow);
    }

    public void BeginGame()
    {
        this.AchievmentInit();
    }

    /// <summary>
    /// The gem-doubler check runs before the front end and menu are shown, so DoubleGemIAP is
    /// already set when the menu appears; CloudSyncingEndCallback skips this check.
    /// </summary>
    public void LoadingEndCallback()
    {
        this.DoDoubleGemIAP();
        this.StartFrontend();
        this.MainMenuDisplay();
    }

    public void CloudSyncingEndCallback()
    {
        this.StartFrontend();
        this.MainMenuDisplay();
    }

    /// <summary>
    /// Only the first ResetAnimations component found under each panel is reset.
    /// </summary>
    private void ResetPanelAnimations()
    {
        using (Dictionary<string, UIPanel>.Enumerator enumerator = this.m_PanelList.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<string, UIPanel> current = enumerator.Current;
                ResetAnimations componentInChildren = current.Value.GetComponentInChildren<ResetAnimations>();
                if ((bool)componentInChildren)
                    componentInChildren.DoReset();
            }
        }
    }

    /// <summary>
    /// Returns false only when a required version is present and the app version compares lower
    /// than it; a missing requirement or equal versions give true. For example, a required version
    /// of 3.2 with an app version of 3.1 returns false.
    /// </summary>
    public bool CheckVersion()
    {
        if (!string.IsNullOrEmpty(SingletonMonoBehaviour<GameController>.Instance.fuzzNetter.RequiredClientVersion))
        {
            VersionNumber versionNumber1 = new VersionNumber(SingletonMonoBehaviour<GameController>.Instance.fuzzNetter.RequiredClientVersion);
            VersionNumber versionNumber2 = new VersionNumber(BuildConfig.GetData("AppVersion"));
            Debug.Log(string.Format("Check Minimum Version: Comparing version numbers (cached = {0}) (current = {1})", versionNumber1, versionNumber2));
            if (versionNumber2 > versionNumber1)
                return true;
            if (versionNumber2 < versionNumber1)
                return false;
        }
        return true;
    }

    /// <summary>
    /// The "No" handler puts this method back as BackButtonFN, so the next back press shows the
    /// quit prompt again.
    /// </summary>
    public void ExitApplicationCallback()
    {
        UISingletonScreen<Message>.Instance.DisplayYesNoMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Quit"), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("ExitMessage"), new System.Action(this.ExitApplicationYesCallback), () =>
       {
           SingletonMonoBehaviour<GameController>.Instance.BackButtonFN = new GameController.backButtonDelegate(this.ExitApplicationCallback);
       }, null);
    }

    private void ExitApplicationYesCallback()
    {
        // Calls the Android Activity method moveTaskToBack(true), which sends the app to the
        // background rather than ending the process.
        AndroidUtil.Activity.Call<bool>("moveTaskToBack", new object[1]
    {
      true
    });
    }

    private void MainMenuDisplay()
    {
        SingletonMonoBehaviour<MusicBehaviour>.Instance.playing = MusicBehaviour.Music.Menu;
        SingletonMonoBehaviour<MusicBehaviour>.Instance.PlayingAmbient = MusicBehaviour.eAmbient.Menu;
        // The callback passed to RateThisApp queues the "RateMe" message.
        RateThisApp.OpenOrResume(() =>
       {
           SingletonMonoBehaviour<MessageScreens.MessageManager>.Instance.CreateMessage("RateMe");
       });
        UISingletonScreen<MainMenuScreen>.Instance.ShowMenu();
        SingletonMonoBehaviour<ChallengeManager>.Instance.UpdateAlertValue(0);
    }

    /// <summary>
    /// When GetSetting returns false for "GameCenter" and the Android API level is 21 or higher,
    /// sign-in defaults to on. For example, with no stored setting on API 23, sign-in is tried, and
    /// if SignIn returns false the setting is stored as false so it is not enabled by default
    /// again.
    /// </summary>
    private void AchievmentInit()
    {
        bool lResult = false;
        if (!SingletonMonoBehaviour<User>.Instance.GetSetting("GameCenter", out lResult) && SingletonMonoBehaviour<PerformanceDetector>.Instance.androidApiVersion() >= 21)
            lResult = true;
        if (!lResult || SingletonMonoBehaviour<FFAchievementManager>.Instance.SignIn(new FFAchievementManager.AchievmentCallback(this.AchievmentInitCallback)))
            return;
        SingletonMonoBehaviour<User>.Instance.SetSetting("GameCenter", false);
    }

    private void AchievmentInitCallback(bool lResult)
    {
    }

    public void EarnCallback()
    {
    }

    public void WatchCallback()
    {
        SingletonMonoBehaviour<MusicBehaviour>.Instance.PauseMusic(true);
        SingletonMonoBehaviour<MiderelAdverts>.Instance.DisplayAdvert(MiderelAdverts.AdSector.MENU_OFFERS, new System.Action<BrivaRo.Adverts.AdvertDisplayResult>(this.WatchVideoCallback));
    }

    /// <summary>
    /// Music resumes whatever the advert result; only SUCCESS goes on to refresh the main menu's
    /// currency bar.
    /// </summary>
    private void WatchVideoCallback(BrivaRo.Adverts.AdvertDisplayResult lResult)
    {
        SingletonMonoBehaviour<MusicBehaviour>.Instance.PauseMusic(false);
        if (lResult != BrivaRo.Adverts.AdvertDisplayResult.SUCCESS)
            return;
        string localisation = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.TapjoyPointsEarned.ToString());
        this.RefreshCurrency("MainMenu", "TopRightBar");
    }

    public void ResetGame()
    {
        // The message goes to this GameObject and its children; DontRequireReceiver avoids an
        // error when no component handles it.
        this.BroadcastMessage("UIResetGame", SendMessageOptions.DontRequireReceiver);
        UISingletonScreen<SaveMeScreen>.Instance.Reset();
        SingletonMonoBehaviour<HugoController>.Instance.SetInitialPositionAndRotation(Vector3.zero, Quaternion.identity);
        // ResetValues runs before UpdateValues, so the boost counts are reloaded from settings
        // after the run counters are zeroed.
        this.ResetValues();
        this.UpdateValues();
        SingletonMonoBehaviour<UI>.Instance.GetHUDEndlessPage.ReturnAllTokensToPool();
    }

    public void ResetValues()
    {
        // Broadcast first so child components clear their own values before the HUD page is reset.
        this.BroadcastMessage("UIResetValues", SendMessageOptions.DontRequireReceiver);
        this.m_Distance = 0;
        this.m_MagnetCoins = 0;
        this.m_PickupCounter = 0;
        UISingletonScreen<HUDEndlessPage>.Instance.Reset();
        UISingletonScreen<HUDEndlessPage>.Instance.ResetMetrics();
    }

    public void UpdateValues()
    {
        // The out parameters write straight into the fields, so whatever GetSetting outputs for a
        // missing key becomes the stored count.
        SingletonMonoBehaviour<User>.Instance.GetSetting("Boost_BoostStart", out this.m_BoostStarts);
        SingletonMonoBehaviour<User>.Instance.GetSetting("Boost_BoostScore", out this.m_BoostsScore);
    }

    public void MainMenuChallengeButtonPressed()
    {
    }

    public void HideFacebookReward()
    {
        UISingletonScreen<FacebookReward>.Instance.HideMenu();
    }

    public void TutorialDisplay(string lName)
    {
        this.DisplayPanel(lName, true);
    }

    public void TutorialHide(string lName)
    {
        this.DisplayPanel(lName, false);
    }

    public void Pause()
    {
        SingletonMonoBehaviour<MusicBehaviour>.Instance.PauseMusic(true);
        // A time scale of zero stops all scaled time; Unpause always restores 1, not any earlier
        // scale.
        Time.timeScale = 0.0f;
    }

    public void Unpause(bool lShowResume = true)
    {
        // Reapplies the audio controller's music on/off choice before resuming, so a setting
        // changed while paused takes effect.
        SingletonMonoBehaviour<MusicBehaviour>.Instance.OnOff = SingletonMonoBehaviour<AudioController>.Instance.musicEnabled;
        SingletonMonoBehaviour<MusicBehaviour>.Instance.PauseMusic(false);
        Time.timeScale = 1.0f;
        // Clears the swipe interpreter's state before play continues.
        SingletonMonoBehaviour<SwipeInterpreter>.Instance.Reset();
        if (lShowResume)
            this.DisplayPanel("Resume", true);
    }

    /// <summary>
    /// Collects every active panel except the one named ignoreMe, panels tagged "IgnorePanel" and
    /// the "Fade" entry, and hides each one as it is collected; the returned list lets the caller
    /// show them again later.
    /// </summary>
    public List<UIPanel> GetAndDisableActivePanels(string ignoreMe)
    {
        List<UIPanel> uiPanelList = new List<UIPanel>();
        for (int index = 0; index < this.m_PanelList.Count; ++index)
        {
            using (Dictionary<string, UIPanel>.Enumerator enumerator = this.m_PanelList.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current.Value.name != ignoreMe && !(enumerator.Current.Value.gameObject.tag == "IgnorePanel") && (enumerator.Current.Value.gameObject.activeSelf && enumerator.Current.Key != "Fade"))
                    {
                        uiPanelList.Add(enumerator.Current.Value);
                        this.DisplayPanel(enumerator.Current.Value.name, false);
                    }
                }
            }
        }
        return uiPanelList;
    }

    public PickupBar CreatePickupBar(ePickups lPickup, float lTime)
    {
        return SingletonMonoBehaviour<UI>.Instance.GetHUDEndlessPage.CreatePickupBar(lPickup, lTime);
    }

    public void NearMissCallback()
    {
        this.DisplayPanel("NearMiss", true);
    }

    /// <summary>
    /// Includes inactive children; each Animation is stopped and its transform scale set back to
    /// one.
    /// </summary>
    public void ResetAnimators(GameObject lGo)
    {
        Animation[] componentsInChildren = lGo.GetComponentsInChildren<Animation>(true);
        for (int index = 0; index < componentsInChildren.Length; ++index)
        {
            componentsInChildren[index].Stop();
            componentsInChildren[index].transform.localScale = Vector3.one;
        }
    }

    public void PauseMenuExitYesCallback()
    {
        SingletonMonoBehaviour<ToastManager>.Instance.ClearAllToasts();
        // The mission results are processed straight away, while the fade is still running; the
        // rest of the exit waits for ExitGameFadedOutCallback.
        SingletonMonoBehaviour<ScreenFade>.Instance.FadeScreen(true, Color.black, new ScreenFade.UICallback(this.ExitGameFadedOutCallback), 0.0f, 0.5f);
        SingletonMonoBehaviour<MissionManager>.Instance.QuietlyProcessCompletedMissions();
    }

    public void PauseMenuRestartYesCallback()
    {
        SingletonMonoBehaviour<ToastManager>.Instance.ClearAllToasts();
        // Music and ambient sound are stopped before the fade so nothing plays under the restart.
        SingletonMonoBehaviour<MusicBehaviour>.Instance.playing = MusicBehaviour.Music.None;
        SingletonMonoBehaviour<MusicBehaviour>.Instance.PlayingAmbient = MusicBehaviour.eAmbient.None;
        SingletonMonoBehaviour<ScreenFade>.Instance.FadeScreen(true, Color.black, new ScreenFade.UICallback(this.RestartFadedOutCallback), 0.0f, 0.5f);
    }

    private void RestartFadedOutCallback()
    {
        UISingletonScreen<PauseMenu>.Instance.HideMenu();
        // The game is reset while the screen is black, then the run is torn down and
        // RestartGameTrackBuilt runs when that finishes.
        this.ResetGame();
        this.BeginExitCurrentGame(new System.Action(this.RestartGameTrackBuilt));
    }

    private void ExitGameFadedOutCallback()
    {
        UISingletonScreen<PauseMenu>.Instance.HideMenu();
        this.BeginExitCurrentGame(new System.Action(this.ExitGameTrackBuilt));
    }

    /// <summary>
    /// Steps run in order: stop the same-lane timed mission, clear pickups, end the character's run
    /// and game, end the controller's run, then begin the exit, which calls lOnComplete when done.
    /// </summary>
    private void BeginExitCurrentGame(System.Action lOnComplete)
    {
        SingletonMonoBehaviour<MissionManager>.Instance.StopTimedMission(Mission.EObjectiveType.k_runInSameLane);
        SingletonMonoBehaviour<PickupManager>.Instance.ClearPickups();
        SingletonMonoBehaviour<HugoController>.Instance.RunEnd();
        SingletonMonoBehaviour<HugoController>.Instance.EndGame();
        SingletonMonoBehaviour<GameController>.Instance.RunEnd();
        SingletonMonoBehaviour<GameController>.Instance.BeginExitGame(lOnComplete);
    }

    public void EndFlowRestartGame(System.Action lFadeOutComplete)
    {
        SingletonMonoBehaviour<ToastManager>.Instance.ClearAllToasts();
        SingletonMonoBehaviour<MusicBehaviour>.Instance.playing = MusicBehaviour.Music.None;
        SingletonMonoBehaviour<MusicBehaviour>.Instance.PlayingAmbient = MusicBehaviour.eAmbient.None;
        // When the fade ends, the caller's callback runs first and the internal restart second; a
        // null lFadeOutComplete is skipped.
        SingletonMonoBehaviour<ScreenFade>.Instance.FadeScreen(true, Color.black, () =>
       {
           if (lFadeOutComplete != null)
               lFadeOutComplete();
           this.EndflowRestartFadedOutCallback();
       }, 0.0f, 0.5f);
    }

    /// <summary>
    /// Unlike RestartFadedOutCallback, this hides the "Result" panel and goes straight to
    /// BeginExitGame without the run-end calls in BeginExitCurrentGame.
    /// </summary>
    private void EndflowRestartFadedOutCallback()
    {
        this.DisplayPanel("Result", false);
        this.ResetGame();
        SingletonMonoBehaviour<GameController>.Instance.BeginExitGame(new System.Action(this.RestartGameTrackBuilt));
    }

    private void ExitGameTrackBuilt()
    {
        this.StartFrontend();
        this.MainMenuDisplay();
        // Fades back in from black once the front end and main menu are in place.
        SingletonMonoBehaviour<ScreenFade>.Instance.FadeScreen(false, Color.black, null, 0.25f, 0.5f);
    }

    public void EndGameCompleteRestartMainMenu()
    {
        this.ExitGameTrackBuilt();
    }

    private void RestartGameTrackBuilt()
    {
        // StartFrontend runs first and the endless run is then started at once through the main
        // menu, so a restart skips the menu.
        this.StartFrontend();
        SingletonMonoBehaviour<CameraController>.Instance.StopShake();
        SingletonMonoBehaviour<ScreenFade>.Instance.FadeScreen(false, Color.black, null, 0.25f, 0.5f);
        UISingletonScreen<MainMenuScreen>.Instance.RestartEndlessStartCallback();
        SingletonMonoBehaviour<GameController>.Instance.OfflineIndicatorController.IsInsideDisplayableZone = false;
    }

    public void ResetEndGameState()
    {
        this.SetupEndGameFlow();
    }

    /// <summary>
    /// Builds an ordered list of end-of-run screens. Every entry but the last is pushed without
    /// showing, and the last, DeathCutsceneScreen, is shown at once, so ScoreEndFlow sits deepest
    /// in the stack. With no optional screens the list is ScoreEndFlow then DeathCutsceneScreen.
    /// </summary>
    public void SetupEndGameFlow()
    {
        SingletonMonoBehaviour<GameController>.Instance.Result();
        List<UIScreen> uiScreenList = new List<UIScreen>();
        if ((bool)SingletonMonoBehaviour<ToastManager>.Instance)
            SingletonMonoBehaviour<ToastManager>.Instance.ClearAllToasts();
        UIScreen.ClearStack(true);
        uiScreenList.Add(UISingletonScreen<ScoreEndFlow>.Instance);
        SingletonMonoBehaviour<MessageScreens.MessageManager>.Instance.MarkSpaceAsVisited("GameEndMessages");
        UIScreen lScreen;
        // Drains every message that is ready for the "GameEndMessages" space, adding each screen
        // in the order returned.
        while (SingletonMonoBehaviour<MessageScreens.MessageManager>.Instance.TryPrepareNextMessageScreen("GameEndMessages", out lScreen))
            uiScreenList.Add(lScreen);
        if (UISingletonScreen<GoalsEndScreen>.Instance.NeedToShow())
            uiScreenList.Add(UISingletonScreen<GoalsEndScreen>.Instance);
        if (UISingletonScreen<HuntEndFlowPage>.Instance.NeedToShow())
            uiScreenList.Add(UISingletonScreen<HuntEndFlowPage>.Instance);
        if (SingletonMonoBehaviour<HugoController>.Instance.MysteryBoxesCollectedCount > 0)
        {
            // The outer check makes the do-while safe; every collected prize is popped and queued
            // before the rewards page is added once.
            do
            {
                UISingletonScreen<MysteryBoxRewardsPage>.Instance.AddPendingMysteryBoxPrize(SingletonMonoBehaviour<HugoController>.Instance.PopFrontMysteryBoxPrize(), null, false, null);
            }
            while (SingletonMonoBehaviour<HugoController>.Instance.MysteryBoxesCollectedCount > 0);
            uiScreenList.Add(UISingletonScreen<MysteryBoxRewardsPage>.Instance);
        }
        if (UISingletonScreen<BossUnlockEndScreen>.Instance.NeedToShow())
            uiScreenList.Add(UISingletonScreen<BossUnlockEndScreen>.Instance);
        // Always added last, so the ShowMenu call below always shows this screen.
        uiScreenList.Add(UISingletonScreen<DeathCutsceneScreen>.Instance);
        for (int index = 0; index < uiScreenList.Count; ++index)
        {
            if (index == uiScreenList.Count - 1)
                uiScreenList[index].ShowMenu();
            else
                UIScreen.PushWithoutShowing(uiScreenList[index]);
        }
        SingletonMonoBehaviour<MusicBehaviour>.Instance.playing = MusicBehaviour.Music.Menu;
        SingletonMonoBehaviour<MusicBehaviour>.Instance.PlayingAmbient = MusicBehaviour.eAmbient.Menu;
    }

    public void RefreshCurrency(string lPanelName, string lPath)
    {
        // An unknown panel name does nothing.
        UIPanel panel = this.GetPanel(lPanelName);
        if (!(panel != null))
            return;
        Transform transformPanel = panel.transform;
        // With lPath "TopRightBar" this looks for "TopRightBar/Coins/Label Coins".
        this.RefreshCurrencyValue(transformPanel, string.Format("{0}/Coins/Label Coins", lPath), "Currency_Coins");
        this.RefreshCurrencyValue(transformPanel, string.Format("{0}/Gems/Label Gems", lPath), "Currency_Gems");
        this.RefreshCurrencyValue(transformPanel, string.Format("{0}/Boosts/Label Boosts", lPath), "Boost_BoostStart");
        this.RefreshCurrencyValue(transformPanel, string.Format("{0}/Boards/Label Boards", lPath), "Boost_Skateboard");
    }

    private void RefreshCurrencyValue(Transform lTransformPanel, string lPath, string lValueName)
    {
        // A missing child is skipped silently; a found child must carry a UILabel.
        Transform transform = lTransformPanel.FindChild(lPath);
        if (!(transform != null))
            return;
        int lValue = 0;
        SingletonMonoBehaviour<User>.Instance.GetSetting(lValueName, out lValue);
        transform.GetComponent<UILabel>().text = lValue.ToString();
    }

    public string CurrencyValue(string lValueName)
    {
        int lValue = 0;
        SingletonMonoBehaviour<User>.Instance.GetSetting(lValueName, out lValue);
        return lValue.ToString();
    }

    public override UIPanel GetPanel(string lName)
    {
        return base.GetPanel(lName);
    }

    internal void BossHitCallback()
    {
        UnityEngine.Debug.LogError("TODO BossHitCallback");
    }

    /// <summary>
    /// Linear search in list order; returns null when no atlas holds the sprite.
    /// </summary>
    public UIAtlas FindSpriteAtlas(string lName)
    {
        int index = 0;
        while (index < this.m_AtlasList.Length)
        {
            if (this.m_AtlasList[index].GetSprite(lName) != null)
                return this.m_AtlasList[index];
            ++index;
        }
        return null;
    }

    /// <summary>
    /// When the sprite's current atlas holds the name, only the name is set and false is returned.
    /// Otherwise the list is searched: for example, a name found only in the second listed atlas
    /// switches the sprite to that atlas and returns true. A name found nowhere leaves the sprite
    /// unchanged and returns false.
    /// </summary>
    public bool SetSprite(UISprite lSprite, string lName)
    {
        UISpriteData sprite = null;
        if (lSprite.atlas != null)
            sprite = lSprite.atlas.GetSprite(lName);
        if (sprite == null)
        {
            for (int index = 0; index < this.m_AtlasList.Length; ++index)
            {
                sprite = this.m_AtlasList[index].GetSprite(lName);
                if (sprite != null)
                {
                    if (!(lSprite.spriteName != lName) && !(lSprite.atlas != this.m_AtlasList[index]))
                        return false;
                    lSprite.atlas = this.m_AtlasList[index];
                    lSprite.spriteName = lName;
                    return true;
                }
            }
        }
        else
            lSprite.spriteName = lName;
        return false;
    }

    public void NewCameraPosition(Transform lPos, float lTime)
    {
        Vector3 lCharacterOffset = Vector3.zero;
        CameraCharacterOffset component = lPos.GetComponent<CameraCharacterOffset>();
        // The offset is picked by the current character index; if the component is missing or its
        // array is too short (index 2 with two entries), the offset stays zero.
        if (component != null && component.m_CharacterOffset.Length > SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex)
            lCharacterOffset = component.m_CharacterOffset[SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex];
        this.m_CutsceneCameraBehaviour.NewCameraPositon(lPos, lCharacterOffset, lTime);
    }

    public void PrepareDynamicFont()
    {
        // Prepares the same dynamic font at two sizes through the localisation manager.
        SingletonMonoBehaviour<LocalisationManager>.Instance.PrepareDynamicFont(this.m_dynamicFontCache.dynamicFont, 65);
        SingletonMonoBehaviour<LocalisationManager>.Instance.PrepareDynamicFont(this.m_dynamicFontCache.dynamicFont, 45);
    }

    public void DoDoubleGemIAP()
    {
        EvneDor.Store.Core.StoreItem storeItem1 = StoreManager.Instance.GetStoreItem("GemDoubler", StoreManager.Instance.GetStoreFront("BoostIAP"));
        EvneDor.Store.Core.StoreItem storeItem2 = StoreManager.Instance.GetStoreItem("DoubleCoins_Discount", StoreManager.Instance.GetStoreFront("Discounts"));
        // Returns early unless at least one of the two items exists and has been purchased; a
        // missing store item counts as not purchased.
        if ((storeItem1 == null || !SingletonMonoBehaviour<User>.Instance.CheckPurchase(storeItem1.ItemId)) && (storeItem2 == null || !SingletonMonoBehaviour<User>.Instance.CheckPurchase(storeItem2.ItemId)))
            return;
        this.m_DoubleGemIAP = true;
    }

    /// <summary>
    /// Either label may be null and is then skipped; both values come from User settings.
    /// </summary>
    public void UpdateCurrencyUI(UILabel lGemLabel, UILabel lCoinLabel)
    {
        int lResult = 0;
        if (lGemLabel != null)
        {
            SingletonMonoBehaviour<User>.Instance.GetSetting("Currency_Gems", out lResult);
            lGemLabel.text = lResult.ToString();
        }
        if (!(lCoinLabel != null))
            return;
        SingletonMonoBehaviour<User>.Instance.GetSetting("Currency_Coins", out lResult);
        lCoinLabel.text = lResult.ToString();
    }

    public delegate void WaitBackButtonPressedDelegate();
}
