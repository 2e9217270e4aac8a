/*
 * Wraps an ad manager for the game. At start it creates the manager and subscribes to its
 * provider-init, pre-show and server-flag events, then waits in a coroutine until the game
 * controller's network object and the performance detector exist before initializing it. Callers
 * ask for ads by enum sector, and each sector is turned into a string name through a parallel
 * array. The pre-show handler and the completion wrapper share the stored master volume: the
 * handler saves and mutes it for non-interstitial sectors, and the wrapper restores it, with -1
 * meaning nothing is saved. It also keeps a per-day video view counter in user settings.
 */
using EvneDor;
using BrivaRo.Adverts;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class MiderelAdverts : SingletonMonoBehaviour<MiderelAdverts> {
    /// <summary>
    /// Order must match AdSectorNames, because GetSectorName indexes that array by the enum's
    /// integer value; for example WATERFALL (5) maps to "Waterfall".
    /// </summary>
    public enum AdSector {
        INTERSTITIAL,
        SAVE_ME,
        START_BOOST,
        MENU_OFFERS,
        SKATEBOARD_OFFER,
        WATERFALL,
        DOUBLE_VIDEO,
        BOOT_INTERSTITIAL,
        SUBMENU_INTERSTITIAL,
        LIFELOST_INTERSTITIAL,
        DOUBLE_MYSTERYBOX_VIDEO,
    }

    IAdManager _adManager;

    /// <summary>
    /// The completion wrapper reads this field when it runs, so it holds whichever sector was
    /// requested most recently at that moment.
    /// </summary>
    private AdSector m_LastSector;

    private string[] AdSectorNames = {
        "GeneralInterstitial",
        "SaveMe",
        "StartBoost",
        "MenuRewards",
        "SkateboardOffer",
        "Waterfall",
        "DoubleVideo",
        "BootupInterstitial",
        "SubMenuInterstitial",
        "LifeLostInterstitial",
        "DoubleMysteryBox"
    };

    /// <summary>
    /// Set true by DisplayAdvert and set false when the ad manager invokes the completion wrapper.
    /// </summary>
    public bool isTakeoverAdActive { get; private set; }

    [SerializeField]
    private MainMenuInterstitialMessage m_InterstitialPanel;

    private bool m_NeedToCheckInterstitialFlag = true;

    /// <summary>
    /// Master volume saved when a non-interstitial ad starts; -1 means nothing is saved, and the
    /// wrapper puts it back to -1 after restoring.
    /// </summary>
    private float m_StoredMasterVolume = -1.0f;


    // Use this for initialization
    void Start() {
        isTakeoverAdActive = false;
        var lVerboseLog = false;
        // The local flag is false, so the manager starts with logging off; the debug toggle below
        // can change the mode at runtime.
        _adManager = FuzzNetAdManager.CreateInstance(lVerboseLog ? FuzzNetAdManager.LoggingMode.Verbose : FuzzNetAdManager.LoggingMode.Off);
        FuzzNetAdManager.OnPluginCreated += _OnProviderInit;
        FuzzNetAdManager.CustomMetaDataValidationMethod = _CustomMetaDataValidation;
        // Removing the handler before adding it keeps this delegate subscribed only once.
        FuzzNetAdManager.OnPresentSector -= _OnAboutToShowSector;
        FuzzNetAdManager.OnPresentSector += _OnAboutToShowSector;
        FuzzNetAdManager.OnProcessServerFlags -= _OnProcessServerFlags;
        FuzzNetAdManager.OnProcessServerFlags += _OnProcessServerFlags;

        // Initialization is deferred because it needs objects that may not exist yet during Start.
        StartCoroutine(_DelayedInit());
        SingletonMonoBehaviour<GameController>.Instance.PauseCallback += ApplicationPause;

        // The toggle starts at the current log mode; flipping it switches the manager's mode and
        // saves the choice in user settings.
        MoonBug.AddToggle(-1, "Advert Logs", (FuzzNetAdManager.LogMode == FuzzNetAdManager.LoggingMode.Verbose), (bool lValue) => {
            FuzzNetAdManager.LogMode = lValue ? FuzzNetAdManager.LoggingMode.Verbose : FuzzNetAdManager.LoggingMode.Off;
            User.Instance.SetSetting("HugoAdverts.VerboseLogging", lValue);
        });
    }

    IEnumerator _DelayedInit() {
        // Polls once per frame until both objects exist.
        while (SingletonMonoBehaviour<GameController>.Instance.fuzzNetter == null || SingletonMonoBehaviour<PerformanceDetector>.Instance == null) {
            yield return null;
        }

        if (_adManager is FuzzNetAdManager) {
            int lTierSetting = 0;
            // Maps the detected level to a tier: UNKNOWN and HIGH give 3, MEDIUM 2, LOW 1; any
            // other value leaves 0.
            switch (PerformanceDetector.Instance.performanceLevel) {
            case PerformanceDetector.PerformanceLevel.UNKNOWN:
            case PerformanceDetector.PerformanceLevel.HIGH: // phones and tablets
                lTierSetting = 3;
                break;
            case PerformanceDetector.PerformanceLevel.MEDIUM: // ipod 4th gen
                lTierSetting = 2;
                break;
            case PerformanceDetector.PerformanceLevel.LOW: // ipod 3rd gen
                lTierSetting = 1;
                break;
            }

            FuzzNetAdManager.Instance.Init(SingletonMonoBehaviour<GameController>.Instance.fuzzNetter, BuildConfig.GetData("AppVersion"), lTierSetting);
        }
    }

	// Update is called once per frame
	void Update () {
        if (SingletonMonoBehaviour<GameController>.Instance != null) {
        }
    }

    /// <summary>
    /// Only a resume (pauseState false) is forwarded to the manager; a pause does nothing here.
    /// </summary>
    void ApplicationPause(bool pauseState) {
        if (_adManager != null) {
            if (!pauseState) {
                _adManager.handleActiveStateChange(pauseState);
            }
        }
    }

    /// <summary>
    /// Runs as each provider is created. Only a provider whose lowercased name matches the literal
    /// gets a publisher id from the build config; any other provider is initialized with an empty
    /// dictionary.
    /// </summary>
    void _OnProviderInit(IAdProvider lProvider, string[] lTags) {
        Dictionary<string, object> lDict = new Dictionary<string, object>();
        string lProvName = lProvider.getName().ToLower();

        if (lProvName.Equals("heyzap")) {
            lDict.Add("id", BuildConfig.GetData("HeyZapPublisherId"));
        }

        lProvider.init(lDict, lTags);
    }

    /// <summary>
    /// Handles flags of the form "REDUCED_ANALYTICS_IDX=n". With a stored index of 2, "=3" stores 3
    /// and sets ReducedAnalytics false, and "=2" changes nothing; a negative n is always stored.
    /// </summary>
    void _OnProcessServerFlags(string[] lFlags) {
        for (int i = 0; i < lFlags.Length; i++) {
            if (lFlags[i].Contains("REDUCED_ANALYTICS_IDX=")) {
                string lIdx = lFlags[i].Split('=')[1];
                // A value that is not an integer makes Convert.ToInt32 throw here.
                int lIdxIdx = System.Convert.ToInt32(lIdx);
                int lLastStoredIdx = -1;

                User.Instance.GetSetting("ReducedAnalyticsIdx", out lLastStoredIdx);
                if (lLastStoredIdx < lIdxIdx || lIdxIdx < 0) {
                    User.Instance.SetSetting("ReducedAnalyticsIdx", lIdxIdx);
                    User.Instance.SetSetting("ReducedAnalytics", false);
                }
            }
        }
    }

	/// <summary>
	/// The callback gets the manager's result when the ad completes, or Failed at once when there
	/// is no manager.
	/// </summary>
	public void DisplayAdvert(
        AdSector sector,
        Action<AdvertDisplayResult> callback)
    {
        if (_adManager != null) {
            
            m_LastSector = sector;
            isTakeoverAdActive = true;

            _adManager.showAd(
                GetSectorName(sector),
                (AdvertDisplayResult lResult) => {

                    UnityEngine.Debug.Log("HugoAdverts, ad complete wrapper entry.");
                    isTakeoverAdActive = false;

                    if (callback != null) {
                        callback.Invoke(lResult);
                        // Clearing the captured callback means a repeat call of this wrapper won't
                        // invoke it again.
                        callback = null;
                    }

                    // For non-interstitial sectors, _OnAboutToShowSector muted audio and paused
                    // music, so this block undoes both; interstitials leave audio alone.
                    FFAdSector lThisSector = FuzzNetAdManager.Instance.FindSector(GetSectorName(m_LastSector));
                    if (lThisSector != null) { 
                        if (lThisSector.sectorType != FFAdSector.AdType.Interstitial) {
                            if (m_StoredMasterVolume != -1.0f) {
                                UnityEngine.Debug.Log("Restored master volume for advert at:" + m_StoredMasterVolume);
                                AudioListener.volume = m_StoredMasterVolume;
                                m_StoredMasterVolume = -1.0f;

                                SingletonMonoBehaviour<MusicBehaviour>.Instance.PauseMusic(false);
                            }
                            else {
                                // Reached when no volume was saved, for example if the pre-show
                                // event did not fire; audio is left unchanged.
                                UnityEngine.Debug.LogError("HugoAdverts expected to have stored the master volume on advert start to restore now, but it has not been set.");
                            }
                        }
                    }
                }
            );
        } else if (callback != null) { callback.Invoke(AdvertDisplayResult.Failed); }
    }

    /// <summary>
    /// Returns false when there is no manager.
    /// </summary>
    public bool IsAdSectorAvailable(AdSector sector) {
        if (_adManager != null) {
            return _adManager.isAdSectorAvailable(GetSectorName(sector));
        }

        return false;
    }

    /// <summary>
    /// Indexes the array directly, so the enum order and the array order must stay aligned.
    /// </summary>
    public string GetSectorName(AdSector lSector) {
        return AdSectorNames[(int)lSector];
    }

    /// <summary>
    /// Fires before a sector is shown. For non-interstitials it saves the current volume, sets it
    /// to 0 and pauses music, which the completion wrapper later reverses.
    /// </summary>
    void _OnAboutToShowSector(FFAdSector lSector) {
        if (lSector.sectorType != FFAdSector.AdType.Interstitial) {
            UnityEngine.Debug.Log("Silencing master volume for advert...");
            m_StoredMasterVolume = AudioListener.volume;
            AudioListener.volume = 0.0f;

            SingletonMonoBehaviour<MusicBehaviour>.Instance.PauseMusic(true);
        }
    }

    /// <summary>
    /// Accepts the metadata for every sector.
    /// </summary>
    private bool _CustomMetaDataValidation(string lSectorName, EvneDor.AdPriority.AdPriority.AdSectorMetaData lMetaData) {

        return true;
    }

    static void OnTapjoyPointsEarned(int lAmount) {
    }

    /// <summary>
    /// Returns null when the manager is not a FuzzNetAdManager or when no sector has that name.
    /// </summary>
    public FFAdSector GetSector(AdSector lSector) {
        if (_adManager is FuzzNetAdManager) {
            FuzzNetAdManager lManager = _adManager as FuzzNetAdManager;
            return lManager.FindSector(GetSectorName(lSector));
        }

        return null;
    }

    public FuzzNetAdManager GetManagerHack() {
        if (_adManager is FuzzNetAdManager) {
            return _adManager as FuzzNetAdManager;
        }

        return null;
    }

    /// <summary>
    /// Compares the stored day-of-year with today's. If they differ, the counter is reset and today
    /// is recorded before returning; for example, stored day 40 with count 5, checked on day 41,
    /// returns 0.
    /// </summary>
    public int GetVideosViewedToday() {
        int lLastPlayedDay = 0;
        int lCounter = 0;

        int lVidReward = SingletonMonoBehaviour<GameController>.Instance.dailyVideoGemRewards;
        User.Instance.GetSetting("DailyVideoCounter", out lCounter);
        User.Instance.GetSetting("LastVideoDay", out lLastPlayedDay);
        if (lLastPlayedDay != System.DateTime.Now.DayOfYear) {
            lCounter = 0;
            User.Instance.SetSetting("DailyVideoCounter", 0);
            User.Instance.SetSetting("LastVideoDay", System.DateTime.Now.DayOfYear);
        }

        return lCounter;
    }

    /// <summary>
    /// No day check is made here; the reset happens only in GetVideosViewedToday.
    /// </summary>
    public void CountDailyVideoView() {
        User.Instance.IncrementSetting("DailyVideoCounter", 1);
    }

    /// <summary>
    /// Because of the Conditional attribute, calls to these helpers are removed at compile time
    /// unless HUGOADVERTS_LOG is defined.
    /// </summary>
    [Conditional("HUGOADVERTS_LOG")]
    static void DebugLog(string lLog) {
        UnityEngine.Debug.Log(string.Format("[Advert]{0}", lLog));
    }

    [Conditional("HUGOADVERTS_LOG")]
    static void DebugLogWarning(string lLog) {
        UnityEngine.Debug.LogWarning(string.Format("[Advert]{0}", lLog));
    }

    [Conditional("HUGOADVERTS_LOG")]
    static void DebugLogError(string lLog) {
        UnityEngine.Debug.LogError(string.Format("[Advert]{0}", lLog));
    }
}
