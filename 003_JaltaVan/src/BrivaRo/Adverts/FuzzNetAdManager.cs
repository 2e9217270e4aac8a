/*
 * A persistent Unity singleton that loads a priority list and turns it into ad sectors that
 * callers query and show by name. Init starts the flow: GetOrLoadPriorityList fetches the list
 * from the server or falls back to a saved copy, and _HandlePrioritySetting then validates the
 * sectors, creates providers through the OnPluginCreated event, and builds FFAdSector objects.
 * isAdSectorAvailable and showAd use per-sector cooldown, daily impression cap and first-boot
 * grace rules. These rules are kept in User settings, and _ResetTimeBasedData clears them when the
 * day changes. Static fields hold the state that is shared between an advert being shown and the
 * app resuming.
 */
using AdPriority = EvneDor.AdPriority.AdPriority;
using BrivaRo.MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using EvneDor;
using UnityEngine;

namespace BrivaRo.Adverts
{
    /// <summary>
    /// The ad manager is a singleton used to manage adverts and advert sources as part
    /// of the fuzznet advert manager system for dynamic advert calls.
    /// </summary>
    public class FuzzNetAdManager : MonoBehaviour, IAdManager
    {
        //-- Enums ---------------------------//
        //------------------------------------//
        public enum LoggingMode
        {
            Silent,
            Verbose,
            /// <summary>
            /// Off is an alias for Silent, so the two values compare equal. Only Verbose produces
            /// any log output.
            /// </summary>
            Off = Silent
        }

        /// <summary>
        /// Names the result of _CompareVersion from the second version's point of view: Lesser
        /// means the second version is below the first.
        /// </summary>
        public enum VersionComparison
        {
            Lesser,
            Equal,
            Greater
        }

        /// <summary>
        /// Raised once for each newly created provider, together with every tag that any valid
        /// sector gives it. _InitProvider refuses to create providers while nothing is subscribed.
        /// </summary>
        public delegate void PluginCreated(IAdProvider lProvider, string[] tags);
        public delegate void ProcessServerFlagsDelegate(string[] lServerFlags);
        public delegate void PrePresentSectorDelegate(FFAdSector lSector);
        /// <summary>
        /// If set, it has the final say in _SectorValidForUse. It runs only after the built-in
        /// version and device checks have passed.
        /// </summary>
        public delegate bool MetaDataValidationDelegate(string lSectorName, AdPriority.AdSectorMetaData lMetaData);

        /// <summary>
        /// Holds a provider together with the list of its tags.
        /// </summary>
        private class ProviderEntry
        {
            public IAdProvider Provider;
            public string[] Tags;
        }

        //-- Events ---------------------------//
        //-------------------------------------//
        public static event PluginCreated OnPluginCreated;
        /// <summary>
        /// Raised just before a sector's advert is shown, after the cooldown callback has been set
        /// up.
        /// </summary>
        public static event PrePresentSectorDelegate OnPresentSector;
        /// <summary>
        /// Receives the comma-split AdFlags string from each priority list that is handled.
        /// </summary>
        public static event ProcessServerFlagsDelegate OnProcessServerFlags;

        //-- Constant -------------------------//
        //-------------------------------------//
        private const string PRECACHE_FILE = "PreCache/Unity5/PreCachedAdverts";
        /// <summary>
        /// User setting that holds the last server priority list, serialised.
        /// </summary>
        private const string LOCAL_CACHE_KEY = "CachedAdvertPriorityList";
        /// <summary>
        /// User setting that holds the data version of the cached list. It is sent to the server so
        /// that an unchanged list can be detected.
        /// </summary>
        private const string LOCAL_VERSION = "CachedAdvertPriorityListVersion";
        /// <summary>
        /// The sector name is appended to these prefixes to form per-sector keys. The cooldown key
        /// stores DateTime ticks and the impressions key stores an int count.
        /// </summary>
        private const string COOL_DOWN_PREFIX = "FuzzyAds_Cooldown_";
        private const string IMPRESSION_COUNT_PREFIX = "FuzzyAds_Impressions_";
        /// <summary>
        /// Stores the DateTime.DayOfYear of the last reset, used to detect that the day has
        /// changed.
        /// </summary>
        private const string LAST_INIT_DAY_KEY = "FuzzyAds_LastInit";
        /// <summary>
        /// Stores the ticks of the first reset, which is the starting point for every sector's
        /// grace period.
        /// </summary>
        private const string FIRST_BOOT_TICK_KEY = "FuzzAds_FirstInit";

        private const string CRASH_TEST_WHITE_LIST_TAG = "CRASH_TEST_WHITELIST";
        private const string CRASH_TEST_PREFIX = "CRASH_TEST_INDEX_";

        //-- Static Fields --------------------//
        //-------------------------------------//
        private static LoggingMode m_LogMode = LoggingMode.Silent;
        /// <summary>
        /// The highest provider tier allowed to start. Init requires a value of at least 1, and
        /// providers with a higher tier are skipped.
        /// </summary>
        private static int m_TierSetting = 1;
        /// <summary>
        /// Maps provider name to tier, rebuilt from AllProviders each time a priority list is
        /// handled.
        /// </summary>
        private static Dictionary<string, int> m_ProviderTiers;

        private static EvneDor.BasicSelnoRelter m_FuzzNet;
        private static string m_AppVersion;
        private static string[] FLAGS_FROM_SERVER;        
                
        private static MetaDataValidationDelegate m_CustomMetaDataValidationMethod;

        /// <summary>
        /// Set by showAd so that the next resume skips fetching the priority list again. That
        /// resume clears the flag.
        /// </summary>
        private static bool m_IgnoreNextResume = false;
        /// <summary>
        /// Non-null while a shown advert has not yet reported back. It is static so that the resume
        /// handler and the fallback coroutine can see and fail it.
        /// </summary>
        private static Action<AdvertDisplayResult> m_ActiveCallback;

        /// <summary>
        /// Filled lazily with the Android model name, then reused for every device-blacklist check.
        /// </summary>
        private static string m_DeviceModel;

        //-- Fields ---------------------------//
        //-------------------------------------//
        [SerializeField]
        private TextAsset m_PreCachedPriorityList;
        /// <summary>
        /// Keyed by lower-cased sector name, so FindSector matches names case-insensitively.
        /// </summary>
        private Dictionary<string, FFAdSector> m_Sectors;        
        private List<string> m_ProviderWhiteList;
        /// <summary>
        /// Every provider created so far, across all sectors. Each FFAdSector picks its own subset
        /// from this list.
        /// </summary>
        private List<IAdProvider> m_Providers;
        private Transform m_Transform;

        //-- Interface ------------------------//
        //-------------------------------------//
        public static LoggingMode LogMode
        {
            // The getter and setter both act on the static field, so a change affects all logging
            // at once.
            get { return m_LogMode; }
            set { m_LogMode = value; }
        }

        //-- Properties -----------------------//
        //-------------------------------------//
        public static FuzzNetAdManager Instance
        {
            get;
            private set;
        }

        public static MetaDataValidationDelegate CustomMetaDataValidationMethod
        {
            get { return m_CustomMetaDataValidationMethod; }
            set { m_CustomMetaDataValidationMethod = value; }
        }

        //-- Public Static Methods ------------//
        //-------------------------------------//

        /// <summary>
        /// Create the singleton ad manager with the specified logging mode.
        /// </summary>
        public static FuzzNetAdManager CreateInstance(LoggingMode lLogMode)
        {
            // Reuses an existing component in the scene before creating a new GameObject.
            // DontDestroyOnLoad keeps the manager alive across scene loads. Later calls return the
            // existing instance and leave the log mode unchanged.
            if (Instance == null)
            {
                m_LogMode = lLogMode;
                DebugLog("Creating FuzzNetAdManager Instance with log mode set to: " + lLogMode);
                Instance = GameObject.FindObjectOfType<FuzzNetAdManager>();
                if (Instance == null)
                {
                    GameObject go = new GameObject("FuzzNetAdManager");
                    Instance = go.AddComponent<FuzzNetAdManager>();
                }
                // m_Transform becomes the parent passed to provider factories such as
                // FFHeyZap.GetOrCreateGameObject.
                Instance.m_Transform = Instance.GetComponent<Transform>();
                DontDestroyOnLoad(Instance.gameObject);
            }
            else
            {
                DebugLog("FuzzNetAdManager Instance already exists.");
            }

            return Instance;
        }

        //-- Public Methods -------------------//
        //-------------------------------------//
        public void Init(
            BasicSelnoRelter lFuzzNetter,
            string lAppVersion,
            int lTierSetting)
        {
            // Rejects zero and negatives before any state changes. A bad call therefore leaves the
            // previous settings in place.
            if(lTierSetting < 1)
            {
                throw new ArgumentOutOfRangeException("Invalid tier setting, must be non-zero possitive integer.");
            }

            DebugLog("FuzzNetAdManager.Init() called with app version: " + lAppVersion + " and tier setting: " + lTierSetting);
            m_AppVersion = lAppVersion;
            m_TierSetting = lTierSetting;

            m_FuzzNet = lFuzzNetter;
            // The priority list can only be requested through the networker. Without one, no
            // sectors are built and every sector lookup returns null.
            if (m_FuzzNet != null)
            {
                DebugLog("Initialising FuzzNetAdManager.");
                GetOrLoadPriorityList();
            }
            else
            {
                DebugLogError("Unable to initialize FuzzNetAdManager without a valid FuzzNetter provided.");
            }
        }

        //-- Private Methods ------------------//
        //-------------------------------------//
        private void _InitSectorProviders(AdPriority.AdSector lSector, Dictionary<string, List<string>> lPluginTags)
        {
            // Creates the shared provider list on first use. _InitProvider does nothing when this
            // list is null.
            if (m_Providers == null)
            {
                m_Providers = new List<IAdProvider>(lSector._providers.Length);
            }

            for (int i = 0; i < lSector._providers.Length; ++i)
            {
                DebugLog("FNAP - Provider: " + lSector._providers[i]);                

                // A provider is skipped only if it is listed with a tier above the setting. For
                // example, with setting 1 a tier-2 provider is skipped. A provider missing from
                // m_ProviderTiers is always allowed.
                if (m_ProviderTiers.ContainsKey(lSector._providers[i]) && m_ProviderTiers[lSector._providers[i]] > m_TierSetting)
                {
                    DebugLog("Provider: " + lSector._providers[i] + " does not meet the tier requirements, will not initialize");                    
                    continue;
                }

                string[] tags;
                // A provider that no sector tagged still starts, but with an empty tag array.
                if (lPluginTags.ContainsKey(lSector._providers[i]))
                {
                    tags = lPluginTags[lSector._providers[i]].ToArray();
                }
                else
                {
                    tags = new string[0];
                }
                _InitProvider(lSector._providers[i], tags);
            }
        }

        private void _InitProvider(string lProvider, string[] lTags)
        {
            // Providers are created only through the event handler. Without a subscriber nothing
            // is created, and sectors will later be skipped because m_Providers stays empty.
            if (OnPluginCreated == null)
            {
                DebugLogError("Unable to initialize providers unless a callback is supplied for FuzzNetAdManager.OnPluginCreated");
                return;
            }

            if (m_Providers != null)
            {
                // Names are compared case-insensitively, so a provider shared by several sectors
                // is created once. The tags from the first sector's call are the ones passed to
                // it.
                for (int j = 0; j < m_Providers.Count; ++j)
                {
                    if (lProvider.ToLower().Equals(m_Providers[j].getName().ToLower()))
                    {
                        DebugLog("FNAP - Not initialising " + m_Providers[j].getName() + " as it is already initialised");
                        return;
                    }
                }

                DebugLog("FNAP - Generating game object for provider: " + lProvider);

                IAdProvider generatedProvider = null;                

                // Only the name "heyzap" maps to a factory. Any other name gives a null provider
                // and is silently not added.
                if (lProvider.ToLower().Equals("heyzap"))
                {
                    Debug.Log("[hzai] FuzzNetAdManager InitProvider 3: " + lProvider);
                    generatedProvider = FFHeyZap.GetOrCreateGameObject(m_Transform);
                }               
                if (generatedProvider != null)
                {
                    // Subscribers see the provider before it joins m_Providers.
                    OnPluginCreated(generatedProvider, lTags);
                    m_Providers.Add(generatedProvider);
                }
            }
        }

        /// <summary>
        /// With a network connection, asks the server for the list and sends the cached data
        /// version. Any error, missing response, or matching version falls back to the saved list.
        /// Only a different version is processed and then saved over the cache. Without a network
        /// connection, it goes straight to the saved list.
        /// </summary>
        public void GetOrLoadPriorityList()
        {
            DebugLogWarning("GetOrLoadPriorityList() called.");
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                AdPriority.GetAdPriority lPriorityRequest = new AdPriority.GetAdPriority(_GetPlatformCode());
                // A version of -1 means no cached version exists, which should make the server
                // send a full list.
                if (!User.Instance.GetSetting(LOCAL_VERSION, out lPriorityRequest.DataVersion))
                {
                    lPriorityRequest.DataVersion = -1;
                }

                DebugLog("Request lists client data version as: " + lPriorityRequest.DataVersion);

                lPriorityRequest.fuzznetRequestCompleteCallback =
                    (EvneDor.FuzzNetRequest request) =>
                    {
                        if (request.fuzznetError != null)
                        {
                            DebugLogWarning("FuzzNetError: " + request.fuzznetError.message);
                            _LoadCachedPriorityList();
                        }
                        else if (request.fuzznetResponse != null)
                        {
                            DebugLogWarning("Fuzznet response acquired, casting response and processing.");
                            AdPriority.GetAdPriorityResponse priorityResponse = request.fuzznetResponse as AdPriority.GetAdPriorityResponse;
                            // Equal versions mean the server has nothing newer. The response is
                            // then not used, and the local copy is rebuilt instead.
                            if (priorityResponse.DataVersion == lPriorityRequest.DataVersion)
                            {
                                DebugLogWarning("Fuzznet response indicates local data is up to date, reverting to cached priority data.");
                                _LoadCachedPriorityList();
                            }
                            else
                            {
                                //Fuzznet response is valid and holds something, handle it in _HandlePrioritySetting. second boolean parameter forcing override of local cached settings.
                                _HandlePrioritySetting(priorityResponse, true);
                            }
                        }
                        else
                        {
                            DebugLogWarning("Failed to return PriorityResponse object.");
                            _LoadCachedPriorityList();
                        }
                    };
                // networkErrorAsSelnoRelError is passed so that network failures come back through
                // the same callback as server errors. The error branch can then handle both by
                // loading the cache.
                m_FuzzNet.Send(lPriorityRequest,
                    new BasicSelnoRelter.Options() { networkErrorAsSelnoRelError = true });
            }
            else
            {
                DebugLogWarning("No connection, going straight to load cached priority list.");
                _LoadCachedPriorityList();
            }
        }

        private void _LoadCachedPriorityList()
        {
            DebugLog("Loading local cached priority list.");
            string localValue = string.Empty;
            // The saved server copy is used first. The precached resource is read only when that
            // setting is missing or empty.
            if (!User.Instance.GetSetting(LOCAL_CACHE_KEY, out localValue) || string.IsNullOrEmpty(localValue))
            {
                if (m_PreCachedPriorityList == null)
                {
                    m_PreCachedPriorityList = Resources.Load<TextAsset>(PRECACHE_FILE);
                }

                if (m_PreCachedPriorityList != null)
                {
                    // The precached JSON maps platform codes to list strings. Only the entry for
                    // _GetPlatformCode is used.
                    var d = EvneDor.MiniJSON.Json.Deserialize(m_PreCachedPriorityList.text) as Dictionary<string, object>;

                    if (d.ContainsKey(_GetPlatformCode()))
                    {
                        localValue = d[_GetPlatformCode()] as string;
                    }
                }
            }

            if (!string.IsNullOrEmpty(localValue))
            {
                AdPriority.GetAdPriorityResponse response = new AdPriority.GetAdPriorityResponse();
                response.Deserialise(Json.Deserialize(localValue) as Dictionary<string, object>);
                // false keeps the saved cache from being overwritten by data that was loaded from
                // it or from the resource file.
                _HandlePrioritySetting(response, false);
            }
            else
            {
                DebugLogError("Failed to load local cached priority list.");
            }
        }

        /// <summary>
        /// Rebuilds all sectors from a priority response. Sectors and AllProviders must both be
        /// non-null, or nothing changes. The cache is written only when lOverrideLocalCache is
        /// true. The data version is saved only when it is 0 or above, so -1 never replaces a known
        /// version.
        /// </summary>
        private void _HandlePrioritySetting(AdPriority.GetAdPriorityResponse lPriorityResponse, bool lOverrideLocalCache)
        {
            if (lPriorityResponse != null)
            {
                if (lPriorityResponse.Sectors == null)
                {
                    FuzzNetAdManager.DebugLogError("Priority response contains no sector list, reads as null.");
                    FuzzNetAdManager.DebugLogError("Priority response:\n" + lPriorityResponse.Serialise());
                    return;
                }

                if (lPriorityResponse.AllProviders == null)
                {
                    FuzzNetAdManager.DebugLogError("Priority response contains no AllProviders list, reads as null.");
                    FuzzNetAdManager.DebugLogError("Priority response:\n" + lPriorityResponse.Serialise());
                    return;
                }
                
                DebugLog("Processing priority settings.");

                if (lOverrideLocalCache)
                {
                    User.Instance.SetSetting(LOCAL_CACHE_KEY, lPriorityResponse.Serialise());
                }

                if (lPriorityResponse.DataVersion > -1)
                {
                    User.Instance.SetSetting(LOCAL_VERSION, lPriorityResponse.DataVersion);
                }
                
                _ProcessAdFlags(lPriorityResponse.AdFlags);

                if (m_Sectors == null)
                {
                    m_Sectors = new Dictionary<string, FFAdSector>(lPriorityResponse.Sectors.Length);
                }

                // Every earlier sector is dropped, so a sector that is absent from the new list or
                // fails validation becomes unavailable. Providers in m_Providers are kept.
                m_Sectors.Clear();

                //Hold a local copy of all provider names and the assigned Tier               
                m_ProviderTiers = new Dictionary<string, int>();
                for (int i = 0; i < lPriorityResponse.AllProviders.Length; ++i)
                {
                    m_ProviderTiers.Add(lPriorityResponse.AllProviders[i], lPriorityResponse.GetProviderTier(lPriorityResponse.AllProviders[i]));
                }

                //Create a list of all valid sectors before creating and registering the tags
                List<AdPriority.AdSector> validSectors = new List<AdPriority.AdSector>();                
                for (int i = 0; i < lPriorityResponse.Sectors.Length; ++i)
                {
                    AdPriority.AdSector sector = lPriorityResponse.Sectors[i];
                    DebugLog("Processing Sector: " + sector.Name);

                    if (_SectorValidForUse(sector) == false)
                    {
                        continue;
                    }

                    validSectors.Add(sector);                    
                }

                // Tags are collected from every valid sector before any provider starts, so each
                // new provider receives the tags of all sectors that use it.
                Dictionary<string, List<string>> tags = ConstructTagDictionary(validSectors);

                for (int i = 0; i < validSectors.Count; ++i)
                {
                    DebugLog("Sector'" + validSectors[i].Name + "' has passed validation checks.");

                    _InitSectorProviders(validSectors[i], tags);                    

                    // A sector is left out while no provider has been created yet. Once the first
                    // provider exists, though, later sectors are built even if none of their own
                    // providers started, and their FFAdSector then has no entries.
                    if (m_Providers == null || m_Providers.Count == 0)
                    {
                        continue;
                    }
                    DebugLog("Meta data reads sector type as " + validSectors[i].metaData.sectorType);
                    // Enum.Parse throws for a sectorType string that matches no AdType name. The
                    // full m_Providers list is passed because FFAdSector filters it using the
                    // sector's own provider order.
                    FFAdSector s = new FFAdSector(validSectors[i].Name,
                        (FFAdSector.AdType)Enum.Parse(typeof(FFAdSector.AdType), validSectors[i].metaData.sectorType),
                        validSectors[i]._providers,
                        m_Providers,
                        validSectors[i].metaData);

                    // Dictionary.Add throws if two valid sectors share a name that differs only by
                    // case.
                    m_Sectors.Add(validSectors[i].Name.ToLower(), s);

                    DebugLog("Created Sector '" + s.sectorName +
                        "' of type '" + (FFAdSector.AdType)Enum.Parse(typeof(FFAdSector.AdType), validSectors[i].metaData.sectorType) +
                        "' and provider count '" + m_Providers.Count + "'");

                    if (m_LogMode == LoggingMode.Verbose)
                    {
                        string providerLog = string.Empty;
                        for (int pc = 0; pc < validSectors[i]._providers.Length; ++pc)
                        {
                            providerLog += validSectors[i]._providers[pc] + ", ";
                        }
                        DebugLog("Created sector for: " + validSectors[i].Name + " with providers: \n" + providerLog + "\nActive plugin count: " + m_Providers.Count);
                    }
                }

                // Run after the sectors are rebuilt so that a day change clears impression and
                // cooldown data for the current sector names.
                _ResetTimeBasedData();
            }
        }

        /// <summary>
        /// Merges each valid sector's provider-to-tag pairs into provider-to-distinct-tags. For
        /// example, sectors giving heyzap "a" and then "a" and "b" produce heyzap ["a","b"].
        /// </summary>
        private Dictionary<string, List<string>> ConstructTagDictionary(List<AdPriority.AdSector> lValidSectors)
        {
            Dictionary<string, List<string>> tags = new Dictionary<string, List<string>>();
            for (int i = 0; i < lValidSectors.Count; ++i)
            {
                Dictionary<string, string> sectorTags = lValidSectors[i].metaData.ParsePluginTags();
                foreach (var keypair in sectorTags)
                {
                    string provider = keypair.Key;
                    string tag = keypair.Value;

                    if (!tags.ContainsKey(provider))
                    {
                        tags.Add(provider, new List<string>());
                    }

                    List<string> storedTags = tags[provider];

                    if (!storedTags.Contains(tag))
                    {
                        storedTags.Add(tag);
                    }

                    DebugLog("Found Tag for provider:" + provider + " Tag:" + tag);
                }
            }

            return tags;
        }

        private string _GetPlatformCode()
        {
            // Always "GooglePlay". It picks both the server request platform and the entry read
            // from the precached JSON.
            return "GooglePlay";
        }

        private void _ProcessAdFlags(string lServerFlagString)
        {
            // A null flag string becomes empty, so Split yields one empty flag rather than
            // throwing.
            if (lServerFlagString == null)
            {
                lServerFlagString = string.Empty;
            }

            // The whitelist is replaced with an empty list on every call.
            m_ProviderWhiteList = new List<string>();
            string[] flags = lServerFlagString.Split(',');
            for (int i = 0; i < flags.Length; ++i)
            {
                
            }
            if (OnProcessServerFlags != null)
            {
                OnProcessServerFlags(flags);
            }
        }

        /// <summary>
        /// Acts only on resume. The daily reset always runs. The priority list is fetched again
        /// unless the resume follows a showAd call. A pending ad callback then gets a short grace
        /// window before it is failed.
        /// </summary>
        public void handleActiveStateChange(bool paused)
        {
            if (paused == false)
            {
                _ResetTimeBasedData();
                if (m_IgnoreNextResume == true)
                {
                    m_IgnoreNextResume = false;
                }
                else
                {
                    GetOrLoadPriorityList();
                }

                if (m_ActiveCallback != null)
                {
                    StartCoroutine(_FallbackToFailedAdvert());
                }
            }
        }

        public bool isAdSectorAvailable(string lSectorName)
        {
            // Offline always reports false, even for a known sector with a loaded advert.
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                FFAdSector sector = FindSector(lSectorName);
                if (sector != null)
                {
                    // All four checks run before the result is decided so that the verbose log can
                    // report each state.
                    bool coolDownActive = IsCooldownActive(sector);
                    bool withinGracePeriod = IsWithinGracePeriod(sector);
                    bool capReachedState = HasReachedImpressionsCap(sector);
                    var isReady = sector.isReady();
                    if (coolDownActive == false &&
                        withinGracePeriod == false &&
                        capReachedState == false &&
                        isReady == true)
                    {
                        return true;
                    }
                    else
                    {
                        if (LogMode == LoggingMode.Verbose)
                        {
                            DebugLog(string.Format(" Sector doesn't have available Advert. Sector:{0} isReady:{1} CoolDownActive:{2} IsWithinGracePeriod:{3} HasReachedImpressionCap:{4}", lSectorName, isReady, coolDownActive, withinGracePeriod, capReachedState));
                        }
                    }
                }
                else
                {
                    if (LogMode == LoggingMode.Verbose)
                    {
                        DebugLogWarning(string.Format(" isAdSectorAvailable Unknown Sector: {0}", lSectorName));
                    }
                }
            }
            else
            {
                //Nothing to report
            }

            return false;
        }

        /// <summary>
        /// Shows only when the sector exists and a provider is ready; otherwise the caller gets
        /// Failed at once. On success the caller's callback is wrapped, so whichever result arrives
        /// first clears m_ActiveCallback and starts the sector's cooldown. That includes a Failed
        /// result reported by the provider or the fallback.
        /// </summary>
        public void showAd(string lSectorName, Action<AdvertDisplayResult> callback)
        {
            FFAdSector sector = FindSector(lSectorName);
            if (sector != null && sector.isReady())
            {
                m_ActiveCallback = (AdvertDisplayResult result) =>
                {
                    DebugLog("m_ActiveCallback has been called, nulling m_ActiveCallback to ensure fallback not used.");
                    m_ActiveCallback = null;
                    if (callback != null)
                    {
                        callback(result);
                    }
                    // The cooldown is stamped after the caller's callback returns, using the
                    // sector's own name instead of the lookup string.
                    User.Instance.SetSetting(
                        COOL_DOWN_PREFIX + sector.sectorName,
                        DateTime.Now.Ticks);
                };

                // Marks the next resume so that it does not fetch the priority list again.
                m_IgnoreNextResume = true;
                if (OnPresentSector != null)
                {
                    OnPresentSector(sector);
                }
                // Counts the impression before the provider is asked to show the advert. The count
                // therefore rises even if the provider later reports Failed.
                User.Instance.IncrementSetting(IMPRESSION_COUNT_PREFIX + sector.sectorName, 1);
                sector.showAd(m_ActiveCallback);
            }
            else
            {
                if (callback != null)
                {
                    callback(AdvertDisplayResult.Failed);
                }
            }
        }

        /// <summary>
        /// Gives the provider three end-of-frame waits after resuming to report a result. If
        /// m_ActiveCallback is still set after that, the advert is failed, which also starts the
        /// sector's cooldown through the wrapper.
        /// </summary>
        private IEnumerator _FallbackToFailedAdvert()
        {
            DebugLog("_FallbackToFailedAdvert() has started, active provider has 3 frames to resolve.");
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            if (m_ActiveCallback != null)
            {
                DebugLog("_FallbackToFailedAdvert() complete, failing advert by default.");
                m_ActiveCallback(AdvertDisplayResult.Failed);
                m_ActiveCallback = null;
            }
        }

        /// <summary>
        /// Compares the current time with the date and time when this sector was last shown to 
        /// the user. Useful for forcing cool downs on specific sectors that shouldn't be bothering
        /// the user.
        /// </summary>
        public bool IsCooldownActive(FFAdSector lSector)
        {
            // impressionsCooldown is in seconds. For example, 30 means the cooldown lasts while
            // fewer than 300,000,000 ticks have passed since the last stamp. A value of 0 or less,
            // missing metadata, or no stamp means there is no cooldown. A stamp of 0, written by
            // the daily reset, is far enough in the past to count as expired.
            if (lSector.metaData != null &&
                lSector.metaData.impressionsCooldown > 0)
            {
                long lastExecutionTimeStamp = 0;
                try
                {
                    if (User.Instance.GetSetting(COOL_DOWN_PREFIX + lSector.sectorName, out lastExecutionTimeStamp))
                    {
                        long nowTimeStamp = DateTime.Now.Ticks;
                        long diff = nowTimeStamp - lastExecutionTimeStamp;
                        if (diff < TimeSpan.TicksPerSecond * lSector.metaData.impressionsCooldown)
                        {
                            return true;                            
                        }
                    }
                }
                catch (ArgumentException ex)
                {
                    Debug.LogError(string.Format("IsCooldownActive Error checking sector: {0} Exception: {1} \n{2}", lSector.sectorName, ex.Message, ex.StackTrace));
                }
            }            

            return false;
        }

        /// <summary>
        /// Reports true once the stored count reaches the cap. For example, with a cap of 3 the
        /// fourth request is blocked at count 3. A cap of 0 or less disables the check. The count
        /// is set back to 0 when the day changes.
        /// </summary>
        public bool HasReachedImpressionsCap(FFAdSector lSector)
        {
            if (lSector.metaData != null &&
                lSector.metaData.impressionsCap > 0)
            {
                int impressionCount = 0;
                if (User.Instance.GetSetting(IMPRESSION_COUNT_PREFIX + lSector.sectorName, out impressionCount))
                {
                    if (impressionCount >= lSector.metaData.impressionsCap)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// gracePeriod is in hours and measured from the first-boot tick. For example, with 24 no
        /// adverts are available until a full day has passed since the first reset. Without a
        /// stored first-boot tick there is no grace period.
        /// </summary>
        public bool IsWithinGracePeriod(FFAdSector lSector)
        {
            if (lSector.metaData != null &&
                lSector.metaData.gracePeriod > 0)
            {
                long firstBootTick = 0;
                if (User.Instance.GetSetting(FIRST_BOOT_TICK_KEY, out firstBootTick))
                {
                    if (DateTime.Now.Ticks - firstBootTick < lSector.metaData.gracePeriod * TimeSpan.TicksPerHour)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null until the first priority list has been handled, and for unknown names. The
        /// name is lower-cased to match how the keys were stored.
        /// </summary>
        public FFAdSector FindSector(string lSectorName)
        {
            if (m_Sectors != null)
            {                
                lSectorName = lSectorName.ToLower();
                if (m_Sectors.ContainsKey(lSectorName))
                {
                    return m_Sectors[lSectorName];
                }
            }
            return null;
        }        

        /// <summary>
        /// Rejects a sector that has no metadata or no providers, that blacklists the exact app
        /// version or the device model, or whose minimum version is above the app version. The
        /// custom delegate, if set, decides last.
        /// </summary>
        private bool _SectorValidForUse(AdPriority.AdSector lSector)
        {
            if (lSector.metaData == null)
            {
                DebugLog("No meta data found for sector '" + lSector.Name + "' unable to validate");
                return false;
            }

            if (lSector._providers.Length == 0)
            {
                DebugLog("Sector '" + lSector.Name + "' has no providers.");
                return false;
            }

            if (lSector.metaData != null)
            {
                int i = 0;

                #region VERSION
                DebugLog("Sector versionBlacklist string = " + lSector.metaData.versionBlacklist);
                // The blacklist is compared whole per comma-separated item, ignoring case. Items
                // are not trimmed, so "1.0, 1.1" gives " 1.1", which only matches with its leading
                // space.
                string[] blackListedVersions = lSector.metaData.versionBlacklist.Split(',');
                for (i = 0; i < blackListedVersions.Length; ++i)
                {
                    DebugLog("Comparing appversion (" + m_AppVersion + ") against blacklist(" + blackListedVersions[i] + ")");
                    if (m_AppVersion.Equals(blackListedVersions[i], StringComparison.OrdinalIgnoreCase))
                    {
                        DebugLog("Sector '" + lSector.Name + "' invalid, app version is on the sectors blacklist.");
                        return false;
                    }
                }

                if (string.IsNullOrEmpty(lSector.metaData.minVersion) == false)
                {
                    // The minimum version is passed as the first argument, so Lesser means the app
                    // is below it. For example, minimum "2.0" with app "1.9" is rejected, while
                    // app "2.0.5" compares as Equal and passes.
                    VersionComparison versionCheck = _CompareVersion(lSector.metaData.minVersion, m_AppVersion);
                    if (versionCheck == VersionComparison.Lesser)
                    {
                        DebugLog("Sector '" + lSector.Name + "' invalid, version number failed minimum version requirement");
                        return false;
                    }
                }
                #endregion

                #region DEVICE
                if (string.IsNullOrEmpty(m_DeviceModel))
                {
                    m_DeviceModel = _GetDeviceModel();
                }
                i = 0;

                DebugLog("Meta data device blacklist string: " + lSector.metaData.deviceBlacklist);
                string[] blackListedDevices = lSector.metaData.deviceBlacklist.Split(',');
                for (i = 0; i < blackListedDevices.Length; ++i)
                {
                    DebugLog("Comparing device model (" + m_DeviceModel + ") against blacklist(" + blackListedDevices[i] + ")");
                    if (m_DeviceModel.Equals(blackListedDevices[i], StringComparison.OrdinalIgnoreCase))
                    {
                        DebugLog("Sector '" + lSector.Name + "' invalid, device model is on the sectors blacklist.");
                        return false;
                    }
                }
                #endregion
            }

            if (m_CustomMetaDataValidationMethod != null)
            {
                return m_CustomMetaDataValidationMethod(lSector.Name, lSector.metaData);
            }            

            return true;
        }

        /// <summary>
        /// Runs when a priority list is handled and on every resume. If the stored day differs from
        /// today's DayOfYear, every current sector's impression count and cooldown stamp are set to
        /// zero. Today's day is then recorded, and the first-boot tick is written only once, on the
        /// first run.
        /// </summary>
        private void _ResetTimeBasedData()
        {
            //Handle clearing of specific data if the date has changed
            int lastDay = 0;
            if (User.Instance.GetSetting(LAST_INIT_DAY_KEY, out lastDay))
            {
                // Only DayOfYear is compared, so a gap of exactly one year with the same day
                // number counts as no change.
                if (DateTime.Now.DayOfYear != lastDay)
                {
                    //Day has changed
                    if (m_Sectors != null)
                    {
                        foreach (var keypair in m_Sectors)
                        {
                            FFAdSector sector = keypair.Value;
                            if (sector != null)
                            {
                                Debug.Log("Clearing impression and cooldown data for sector: " + sector.sectorName);
                                //Clear date specific data stored for this sector, set it to zero to overwrite it
                                User.Instance.SetSetting(
                                        IMPRESSION_COUNT_PREFIX + sector.sectorName,
                                        0);
                                User.Instance.SetSetting(
                                        COOL_DOWN_PREFIX + sector.sectorName,
                                        (long)0);
                            }
                            else
                            {
                                Debug.LogError("ResetTimeBasedData: Did not expected null FFAdSector object for: " + keypair.Key);
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("ResetTimeBasedData: Did not expect sectors to be null");
                    }
                }
            }

            User.Instance.SetSetting(
                    LAST_INIT_DAY_KEY,
                    DateTime.Now.DayOfYear);
            
            long firstBootTick = 0;
            if (!User.Instance.GetSetting(FIRST_BOOT_TICK_KEY, out firstBootTick))
            {
                User.Instance.SetSetting(FIRST_BOOT_TICK_KEY, DateTime.Now.Ticks);
            }
        }

        /// <summary>
        /// Compares the dot-separated parts as integers up to the shorter length, stopping at the
        /// first difference. For example, "1.2" against "1.10" gives Greater because 10 &gt; 2. A
        /// pair of parts that is not numeric is skipped. If no pair could be compared, the result
        /// is Lesser, which means the minimum version check fails.
        /// </summary>
        private VersionComparison _CompareVersion(string lVersionNumberA, string lVersionNumberB)
        {
            string[] aComps = lVersionNumberA.Split('.');
            string[] bComps = lVersionNumberB.Split('.');
            int a = 0;
            int b = 0;
            bool anyCompared = false;
            for (int i = 0, count = (aComps.Length > bComps.Length ? bComps.Length : aComps.Length); i < count; ++i)
            {
                if (Int32.TryParse(aComps[i], out a) && Int32.TryParse(bComps[i], out b))
                {
                    if (b < a)
                    {
                        return VersionComparison.Lesser;
                    }
                    else if (b > a)
                    {
                        return VersionComparison.Greater;
                    }
                    anyCompared = true;
                }
            }
            return anyCompared ? VersionComparison.Equal : VersionComparison.Lesser;
        }

        /// <summary>
        /// Reads the static MODEL field of android.os.Build through JNI, so this only works on an
        /// Android device.
        /// </summary>
        private string _GetDeviceModel()
        {
            AndroidJavaClass build = new AndroidJavaClass("android.os.Build");
            string device = build.GetStatic<string>("MODEL");
            return device;
        }

        /// <summary>
        /// Stamps the current time under the given name, so IsCooldownActive treats that sector as
        /// if it had just shown an advert. The name is used as given, with no lower-casing.
        /// </summary>
        public void ForceCooldownTrigger(string lSector)
        {
            User.Instance.SetSetting(
                    COOL_DOWN_PREFIX + lSector,
                    DateTime.Now.Ticks);
        }

        public void ForceCooldownTrigger(FFAdSector lSector)
        {
            ForceCooldownTrigger(lSector.sectorName);
        }

        /// <summary>
        /// All three log helpers print only in Verbose mode. In Silent mode, errors are suppressed
        /// as well, and each message gets the "[Advert]" prefix.
        /// </summary>
        public static void DebugLog(string lLog)
        {
            if (m_LogMode == LoggingMode.Verbose)
            {
                Debug.Log(string.Format("[Advert]{0}", lLog));
            }
        }

        public static void DebugLogWarning(string lLog)
        {
            if (m_LogMode == LoggingMode.Verbose)
            {
                Debug.LogWarning(string.Format("[Advert]{0}", lLog));
            }
        }

        public static void DebugLogError(string lLog)
        {
            if (m_LogMode == LoggingMode.Verbose)
            {
                Debug.LogError(string.Format("[Advert]{0}", lLog));
            }
        }
    }
}
