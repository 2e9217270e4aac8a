/*
 * Runs the game's flow: boots scene 1 (server client, themes and their bundles, characters, the
 * endless and boss tracks) behind the loading screen, then moves between the main menu, the
 * intro, the endless run, the boss chase, death, the result screens and cloud syncing, telling
 * listeners of every change of state and of each run's start, end and reset. It also owns the
 * hardware back button, application pause, the tutorial flag, push-notification registration and
 * the request for bulletins whenever the server's connection comes up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BrivaRo.LorraNor;
using CloudSyncScreens;
using EvneDor;
using UnityEngine;

public class GameController : SingletonMonoBehaviour<GameController>
{
    public enum State
    {
        Loading,
        MainMenu,
        Intro,
        Endless,
        Boss,
        Death,
        Result,
        CloudSyncing,
    }

    public enum GameLayers
    {
        Obstacle = 14,
    }

    public delegate void backButtonDelegate();

    public delegate void StateChangeDelegate(State pOld, State pNew);

    /// <summary>
    /// What the current run has done so far, for the track's planning.
    /// </summary>
    public class RunStats
    {
        public float distanceInTheme { get; set; }
    }

    private const float kTrackBuildYieldTime = 0.03f;
    private const string kNotificationsSetting = "UserNotificationsEnabled";
    private const string kDailyVideoGemRewardsKey = "DailyVideoGemRewards";

    [SerializeField]
    private GameThemePackageSet m_GameThemePackageSet;
    [SerializeField]
    private int m_ActiveThemePackageIndex;
    [SerializeField]
    private EndlessTrackControllerData m_EndlessTrackControllerData;
    [SerializeField]
    private BossTrackController m_BossTrackController;
    /// <summary>
    /// The boss track's pieces, laid from its start each time the boss is played.
    /// </summary>
    [SerializeField]
    private TrackQueueItem[] m_BossTrackPieces;
    [SerializeField]
    private float m_BossStartVelocity = 16f;
    [SerializeField]
    private float m_BossTargetVelocity = 24f;
    [SerializeField]
    private int m_DailyVideoGemRewards = 5;
    [SerializeField]
    private float m_NotificationRegistrationDelay = 1f;

    private State m_State = State.Loading;
    private float m_StateStartTime;
    private ITrackController m_ActiveTrackController;
    private bool m_ResetLaneItemsNextFixedUpdate;
    private bool m_SkipPauseOnNextResume;
    private IEnumerator m_TrackJob;
    private readonly List<Action<Action>> m_GameExitDelegates = new List<Action<Action>>();
    private HugoController m_Hugo;

    public event StateChangeDelegate OnDidBeginState;
    public event StateChangeDelegate OnDidExitState;
    public event Action<ResourceMan.Context> OnRunWillStart;
    public event Action OnRunWillEnd;
    public event Action OnRunWillReset;
    public event Action<bool> PauseCallback;

    public State state
    {
        get { return m_State; }
    }

    public float gameStateAge
    {
        get { return Time.realtimeSinceStartup - m_StateStartTime; }
    }

    public RunStats stats { get; private set; }

    public bool isLoading { get; private set; }

    public bool isTrackIntitialised { get; private set; }

    public AuthenticatedSelnoRelter fuzzNetter { get; private set; }

    public ConnectivityMonitor.IndicatorController OfflineIndicatorController { get; private set; }

    public EndlessTrackController endlessTrackController { get; private set; }

    public ITrackController ActiveTrackController
    {
        get { return m_ActiveTrackController; }
    }

    public backButtonDelegate BackButtonFN { get; set; }

    public bool BackButtonEnabled { get; set; }

    public int BossPlayCounterThisRun { get; private set; }

    /// <summary>
    /// Runs finished this session; the saved "NumberOfRuns" is counted by the message manager as
    /// each run starts.
    /// </summary>
    public int RunCount { get; set; }

    public bool tutorialComplete
    {
        get
        {
            bool lComplete;
            User.Instance.GetSetting("TutorialComplete", out lComplete);
            return lComplete;
        }
        set
        {
            User.Instance.SetSettingCloud("TutorialComplete", value);
            MessageScreens.MessageManager.Instance.SetTutorialComplete(value);
        }
    }

    public bool UserNotificationsEnabled
    {
        get
        {
            bool lEnabled;
            User.Instance.GetSetting(kNotificationsSetting, out lEnabled);
            return lEnabled;
        }
        set
        {
            User.Instance.SetSetting(kNotificationsSetting, value);
        }
    }

    /// <summary>
    /// The gems a daily video pays: the server's configuration when it gives one, else the
    /// game's own value.
    /// </summary>
    public int dailyVideoGemRewards
    {
        get
        {
            object lValue;
            if (HTR2GlobalConfig.Instance != null && HTR2GlobalConfig.Instance.TryGetConfigValue(kDailyVideoGemRewardsKey, out lValue))
            {
                return Convert.ToInt32(lValue);
            }
            return m_DailyVideoGemRewards;
        }
    }

    public override void Awake()
    {
        base.Awake();
        stats = new RunStats();
        isLoading = true;
        BackButtonEnabled = true;
        m_StateStartTime = Time.realtimeSinceStartup;
        fuzzNetter = SelnoRelterManager.Instance.GetSelnoRelter();
        if (ConnectivityMonitor.Primary != null)
        {
            OfflineIndicatorController = new ConnectivityMonitor.IndicatorController(ConnectivityMonitor.Primary);
        }
    }

    public void Start()
    {
        m_Hugo = SingletonMonoBehaviour<HugoController>.Instance;
        MessageScreens.MessageManager.Instance.SetTutorialComplete(tutorialComplete);
        // The bulletins come with each connection to the server; the push registration follows the
        // player's choice.
        if (ConnectivityMonitor.Primary != null)
        {
            ConnectivityMonitor.Primary.OnConnectionUp += delegate { SingletonMonoBehaviour<BulletinManager>.Instance.RequestBulletins(); };
        }
        StartCoroutine(UpdatePushNotificaitonRegistration());
        StartCoroutine(Boot());
    }

    public GameThemePackage GetActiveThemePackage()
    {
        return m_GameThemePackageSet.gameThemePackages[m_ActiveThemePackageIndex];
    }

    private EndlessThemeDescriptor SavedTheme()
    {
        EndlessThemeDescriptor lTheme;
        if (!EndlessState.TryGetSavedTheme(GetActiveThemePackage().endlessThemePackage, out lTheme))
        {
            lTheme = EndlessThemeDescriptor.CreateTheme(0, 0, false);
        }
        return lTheme;
    }

    private DecorationLevel GetDecorationLevel()
    {
        PerformanceDetector lDetector = SingletonMonoBehaviour<PerformanceDetector>.Instance;
        if (lDetector == null || lDetector.performanceLevel <= PerformanceDetector.PerformanceLevel.LOW)
        {
            return DecorationLevel.Low;
        }
        return lDetector.performanceLevel == PerformanceDetector.PerformanceLevel.MEDIUM ? DecorationLevel.Medium : DecorationLevel.High;
    }

    /// <summary>
    /// Brings the game from the loading screen to the main menu: bundles and themes, the
    /// characters and the tracks.
    /// </summary>
    private IEnumerator Boot()
    {
        LoadingScreen lLoading = UISingletonScreen<LoadingScreen>.Instance;
        lLoading.ShowMenu();
        lLoading.ResetLoadingProgress();

        while (AssetBundleManager.Instance.AssetBundleManifestObject == null)
        {
            yield return null;
        }

        ThemeManager lThemes = SingletonMonoBehaviour<ThemeManager>.Instance;
        GameThemePackage lPackage = GetActiveThemePackage();
        lThemes.Initialise(lThemes.m_AssetBundledThemes, lPackage.themeAssetBundleData);

        if (lThemes.GetThemesToDownload().Length > 0)
        {
            DownloadScreen lDownload = UISingletonScreen<DownloadScreen>.Instance;
            lDownload.OnSkipPressed += lThemes.SkipDownload;
            lDownload.ShowMenu();
            yield return StartCoroutine(lThemes.DownloadThemes(lDownload.SetLoadingProgress,
                () => Debug.LogError("[GameController] Theme download failed; playing with the themes at hand")));
            lDownload.OnSkipPressed -= lThemes.SkipDownload;
            lDownload.HideMenu();
            lLoading.ShowMenu();
        }

        EndlessThemeDescriptor lTheme = SavedTheme();
        List<string> lLoadThemes;
        ThemeManager.GetThemesToLoad(lTheme, lPackage.endlessThemePackage, out lLoadThemes);
        yield return StartCoroutine(lThemes.LoadThemeAssets(lLoadThemes.ToArray(), 1, p => lLoading.SetLoadingProgress(p * 0.3f)));

        SingletonMonoBehaviour<CharacterManager>.Instance.BootCharacter();
        SingletonMonoBehaviour<TrolleyManager>.Instance.BootTrolley();

        DecorationLevel lDecoration = GetDecorationLevel();
        endlessTrackController = EndlessTrackController.Create(m_EndlessTrackControllerData);
        yield return StartCoroutine(endlessTrackController.Build(lPackage.endlessThemePackage, lTheme, lDecoration,
            new YieldTimer(kTrackBuildYieldTime), p => lLoading.SetLoadingProgress(0.3f + p * 0.5f)));
        // The saved theme's pools are left for the first run's start to finish.
        m_TrackJob = endlessTrackController.UpdatePoolsForTheme(lTheme, false, new YieldTimer(kTrackBuildYieldTime));
        if (m_BossTrackController != null)
        {
            yield return StartCoroutine(m_BossTrackController.Build(lPackage.bossThemePackage.themeContext, endlessTrackController.serviceProvider.coinStreamController,
                lDecoration, new YieldTimer(kTrackBuildYieldTime), p => lLoading.SetLoadingProgress(0.8f + p * 0.2f)));
        }
        endlessTrackController.bossExitState.OnBossTrackOffscreen += OnBossTrackOffscreen;
        m_ActiveTrackController = endlessTrackController;
        isTrackIntitialised = true;

        UI lUI = SingletonMonoBehaviour<UI>.Instance;
        lUI.BeginGame();
        lUI.CheckVersion();
        isLoading = false;
        lLoading.HideMenu();
        // Ready for the first run as ExitGame leaves it ready for the next.
        if (OnRunWillReset != null)
        {
            OnRunWillReset();
        }
        SetState(State.MainMenu);
        lUI.LoadingEndCallback();
    }

    private void SetState(State pNew)
    {
        State lOld = m_State;
        m_State = pNew;
        m_StateStartTime = Time.realtimeSinceStartup;
        MoonBug.Log(string.Format("[GameController] {0} -> {1}", lOld, pNew));
        // Listeners of the exit see the new state already.
        if (OnDidExitState != null)
        {
            OnDidExitState(lOld, pNew);
        }
        if (OnDidBeginState != null)
        {
            OnDidBeginState(lOld, pNew);
        }
    }

    /// <summary>
    /// Runs what is left of a track build (the pools for the saved theme after a run) to its end.
    /// </summary>
    public IEnumerator FinishInitialisingTrack(Action<float> pOnProgress)
    {
        while (m_TrackJob != null && m_TrackJob.MoveNext())
        {
            yield return m_TrackJob.Current;
        }
        m_TrackJob = null;
        if (pOnProgress != null)
        {
            pOnProgress(1f);
        }
    }

    public void GameIntro()
    {
        BossPlayCounterThisRun = 0;
        stats = new RunStats();
        endlessTrackController.endlessState.PushState(SavedTheme());
        endlessTrackController.endlessState.AddStartingTracks(tutorialComplete ? EndlessState.StartMode.NewGame : EndlessState.StartMode.Tutorial, 0f);
        SetState(State.Intro);
    }

    public void StartEndless()
    {
        m_ActiveTrackController = endlessTrackController;
        SetState(State.Endless);
        if (OnRunWillStart != null)
        {
            OnRunWillStart(SavedTheme().GetThemeContext(GetActiveThemePackage().endlessThemePackage));
        }
        m_Hugo.StartRunning(false);
    }

    public void StartBoss()
    {
        float lVelocity = m_Hugo.CurrentVelocity > 0f ? m_Hugo.CurrentVelocity : m_BossStartVelocity;
        BossPlayCounterThisRun++;
        m_ActiveTrackController = m_BossTrackController;
        m_BossTrackController.Reset();
        foreach (TrackQueueItem lPiece in m_BossTrackPieces)
        {
            TrackQueueItem lItem = new TrackQueueItem();
            lItem.CopyFrom(lPiece);
            lItem.themeContext = m_BossTrackController.themeContext;
            m_BossTrackController.queue.PushBack(lItem);
        }
        m_BossTrackController.AddNodesAhead();
        // The endless track waits where it is while the boss track is run.
        endlessTrackController.enabled = false;
        // The runner is put at the boss track's start, his pickups held until the chase ends.
        m_Hugo.StartBoss();
        m_Hugo.BossPickups(true);
        SetState(State.Boss);
        m_Hugo.BeginBoss(lVelocity, m_BossTargetVelocity);
    }

    /// <summary>
    /// The chase is over: the runner comes off the boss track onto the endless track where the
    /// boss track ended.
    /// </summary>
    public void EndBoss()
    {
        if (m_State != State.Boss)
        {
            return;
        }
        Vector3 lEnd = m_BossTrackController.GetEndTrackPosition();
        m_Hugo.EndBoss(lEnd);
        endlessTrackController.enabled = true;
        endlessTrackController.bossExitState.PushState(lEnd, SavedTheme());
        m_ActiveTrackController = endlessTrackController;
        SetState(State.Endless);
        m_Hugo.StartRunning(true);
        m_Hugo.BossPickups(false);
    }

    private void OnBossTrackOffscreen()
    {
        m_BossTrackController.Reset();
    }

    public void RunEnd()
    {
        if (OnRunWillEnd != null)
        {
            OnRunWillEnd();
        }
    }

    public void Result()
    {
        RunEnd();
        SetState(State.Result);
    }

    public void RegisterGameExitDelegate(Action<Action> pDelegate)
    {
        m_GameExitDelegates.Add(pDelegate);
    }

    public void DeRegisterGameExistDelegate(Action<Action> pDelegate)
    {
        m_GameExitDelegates.Remove(pDelegate);
    }

    public void BeginExitGame(Action pOnComplete)
    {
        StartCoroutine(ExitGame(pOnComplete));
    }

    /// <summary>
    /// Waits for everyone who asked to be told of the exit, resets the tracks for the next run,
    /// readies the pools of the theme the next run starts in, then returns to the main menu.
    /// </summary>
    private IEnumerator ExitGame(Action pOnComplete)
    {
        int lWaiting = m_GameExitDelegates.Count;
        foreach (Action<Action> lDelegate in m_GameExitDelegates.ToArray())
        {
            lDelegate(() => lWaiting--);
        }
        while (lWaiting > 0)
        {
            yield return null;
        }

        if (m_BossTrackController != null)
        {
            m_BossTrackController.Reset();
        }
        endlessTrackController.Reset();
        endlessTrackController.enabled = true;
        m_ActiveTrackController = endlessTrackController;
        m_TrackJob = endlessTrackController.UpdatePoolsForTheme(SavedTheme(), true, new YieldTimer(kTrackBuildYieldTime));
        yield return StartCoroutine(FinishInitialisingTrack(null));

        if (OnRunWillReset != null)
        {
            OnRunWillReset();
        }
        SetState(State.MainMenu);
        if (pOnComplete != null)
        {
            pOnComplete();
        }
    }

    public void StartCloudSync(ISyncJob pJob)
    {
        SetState(State.CloudSyncing);
        CloudSynchronisingScreen lScreen = UISingletonScreen<CloudSynchronisingScreen>.Instance;
        lScreen.InitialiseWithState(pJob);
        lScreen.ShowMenu();
    }

    public void EndCloudSync()
    {
        UISingletonScreen<CloudSynchronisingScreen>.Instance.HideMenu();
        SetState(State.MainMenu);
        SingletonMonoBehaviour<UI>.Instance.CloudSyncingEndCallback();
    }

    public void ResetTutorial()
    {
        tutorialComplete = false;
    }

    public void ResetLaneItemsNextFixedUpdate()
    {
        m_ResetLaneItemsNextFixedUpdate = true;
    }

    public void SkipPauseOnNextResume(bool pSkip)
    {
        m_SkipPauseOnNextResume = pSkip;
    }

    /// <summary>
    /// Registers for push notifications with the server after the delay when the player wants
    /// them, and unregisters otherwise.
    /// </summary>
    public IEnumerator UpdatePushNotificaitonRegistration(float pDelay = -1f)
    {
        yield return new WaitForSeconds(pDelay < 0f ? m_NotificationRegistrationDelay : pDelay);
        HugoNotificationMgr lNotifications = SingletonMonoBehaviour<HugoNotificationMgr>.Instance;
        if (UserNotificationsEnabled)
        {
            string lLanguage = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            lNotifications.RegisterForNotifications(fuzzNetter, lLanguage);
        }
        else
        {
            lNotifications.UnregisterForNotifications();
        }
    }

    /// <summary>
    /// Asks the server for the races the player's friends have run, which the friends
    /// leaderboard lets the player collect, and refreshes the main menu's badges once known.
    /// </summary>
    public void CheckCollectLeaderboard()
    {
        LeaderboardHelper.GetFriendsRunCounts(delegate(EvneDor.MiderelTrollRace2.LeaderboardOverride.FriendRunCounter[] lCounters)
        {
            if (lCounters != null)
            {
                SingletonMonoBehaviour<BadgeManager>.Instance.RefreshBadgesForScreen(SingletonMonoBehaviour<UI>.Instance.GetPanel("MainMenu"));
            }
        });
    }

    private void Update()
    {
        if (BackButtonEnabled && BackButtonFN != null && Input.GetKeyDown(KeyCode.Escape))
        {
            BackButtonFN();
        }

        if (m_Hugo == null)
        {
            return;
        }
        // Death has no caller of its own: the runner is down and the revive offer is up.
        if ((m_State == State.Endless || m_State == State.Boss) && m_Hugo.HugoState == HugoController.eState.Damaged
            && UISingletonScreen<SaveMeScreen>.Instance.IsScreenActive)
        {
            SetState(State.Death);
        }
        else if (m_State == State.Death && m_Hugo.HugoState != HugoController.eState.Damaged && m_Hugo.HugoState != HugoController.eState.Stopped)
        {
            SetState(m_Hugo.HugoState == HugoController.eState.Boss ? State.Boss : State.Endless);
        }
        // The runner's speed follows the track's speed curve over the distance run.
        if (m_State == State.Endless)
        {
            m_Hugo.TargetVelocity = endlessTrackController.GetHugoTargetVelocity();
        }
    }

    private void FixedUpdate()
    {
        if (m_ResetLaneItemsNextFixedUpdate && m_ActiveTrackController != null)
        {
            m_ResetLaneItemsNextFixedUpdate = false;
            m_ActiveTrackController.ResetLaneItems();
        }
    }

    private void OnApplicationPause(bool pPaused)
    {
        if (PauseCallback != null)
        {
            PauseCallback(pPaused);
        }
        if (!pPaused)
        {
            // A resume in the middle of a run opens the pause menu, unless asked not to once.
            if (!m_SkipPauseOnNextResume && (m_State == State.Endless || m_State == State.Boss))
            {
                UISingletonScreen<PauseMenu>.Instance.ShowMenu();
            }
            m_SkipPauseOnNextResume = false;
        }
    }
}
