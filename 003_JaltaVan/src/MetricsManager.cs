/*
 * Routes game analytics events to Flurry, Google Analytics, Unity Analytics and the MAT SDK from
 * static methods, with a singleton component that sets the services up in Awake and Start. Start
 * reads the persisted reduced-analytics flag before InitGoogleAnalytics, because that flag picks
 * the Google tracking ID and decides whether Flurry and MAT start at all. Timed Google events are
 * kept in a shared pending dictionary between LogEvent and EndTimedEvent. LogEventWithParameters
 * first runs ValidateCategoryMasks, which can switch the whole manager into reduced mode, persist
 * that choice and rebuild Google Analytics mid-session.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using EvneDor;
using Facebook.Unity;
using Assets.Code.Libraries.CrashLogging;
using System.Text;

/// <summary>
/// Most logging goes through static members, so callers need no instance, but the static state is
/// only ready once Start has run InitGoogleAnalytics.
/// </summary>
public class MetricsManager : SingletonMonoBehaviour<MetricsManager>
{
	/// <summary>
	/// Shared by every static logging method; each one checks it for null and logs an error instead
	/// of sending a Google hit.
	/// </summary>
	static GoogleAnalyticsV3 m_GoogleAnalytics;
	/// <summary>
	/// Maps an event name to its start time and parameters until EndTimedEvent reports it;
	/// InitGoogleAnalytics replaces it with an empty dictionary, which drops any events still
	/// pending.
	/// </summary>
	static Dictionary<string, GaTimedEventData> m_GaTimedEventsPending;
	/// <summary>
	/// Character codes read as zero-separated names by ValidateCategoryMasks, which also writes
	/// parsed numbers into the zero slots as scratch space and restores them afterwards.
	/// </summary>
	static int[] _analyticsCsum = { 82, 117, 110, 95, 68, 105, 115, 116, 97, 110, 99, 101, 0, 82, 117, 110, 95, 67, 111, 105, 110, 115, 0 };
	static bool _useReducedAnalytics = false;
	/// <summary>
	/// Only event names in this list are also sent to Unity Analytics by LogEventWithParameters.
	/// </summary>
	static List<string> m_UnityAnalyticsWhiteList = new List<string>() { "Death", "Results", "Save Me", "Advert", "Purchase", "Purchase_IAP", "Boss", "Cosmetic_Equip", "Facebook", "Daily Word", "Rate", "Screen", "Mission_Complete", "Hunt Week Completed 1", "Hunt Week Completed 2", "Hunt Week Completed 3", "All Hunt Weeks Completed", "Hunt Week Completed" };

	public override void Awake ()
	{
        // The version is formatted as "AppVersion.BuildNumber" from the build config.
        UnityEngine.CrashLog.CrashReporting.Init(BuildConfig.GetData("UnityID"), string.Format("{0}.{1}", BuildConfig.GetData("AppVersion"), BuildConfig.GetData("BuildNumber")), string.Empty);
	}

	void Start ()
	{
		// Must run before InitGoogleAnalytics, which reads this flag to choose between the normal
		// and the reduced tracking ID.
		User.Instance.GetSetting("ReducedAnalytics", out _useReducedAnalytics);
		InitGoogleAnalytics ();
        if (!_useReducedAnalytics)
        {
            FlurryAnalytics.startSession(BuildConfig.GetData("FlurryKey"));
            string sv_SubjectId=EvneDor.AnonymousIdentifierManager.AnonymousIdentifier;
            MATSDK.MATBinding.Init("MAT_ADVERTISER_ID", "MAT_CONVERSION_KEY");
            MATSDK.MATBinding.SetPackageName("com.garlavio.projectarnold");
            MATSDK.MATBinding.SetUserId(sv_SubjectId);
            MATSDK.MATBinding.MeasureSession();
            MATSDK.MATBinding.CheckForDeferredDeeplink();
            MATSDK.MATBinding.AutomateIapEventMeasurement(false);
        }

		// Hooks session start and stop to the game's pause events handled by ApplicationPause.
		GameController.Instance.PauseCallback += ApplicationPause;

		//Facebook App Link Set Up...
		StartCoroutine(_FacebookDeepLinkCheck());
	}
    /// <summary>
    /// Polls once per frame until Facebook is initialised, then asks for a deferred deep link.
    /// </summary>
    IEnumerator _FacebookDeepLinkCheck()
    {
		while(!FacebookLoginManager.IsInitialized())
		{
			yield return null;
		}
		FacebookLoginManager.CheckForDeferredDeepLink(HandleAppLinks);
	}
	/// <summary>
	/// Url takes priority over TargetUrl; only one of them is passed on to MAT.
	/// </summary>
	private void HandleAppLinks(IAppLinkResult lResult)
	{
		if(!string.IsNullOrEmpty(lResult.Url))
		{
			MATSDK.MATBinding.SetDeepLink(lResult.Url);
			Debug.Log("Url detected in FacebookDeepLink, setting on MATBinding");
		}
		else if(!string.IsNullOrEmpty(lResult.TargetUrl))
		{
			MATSDK.MATBinding.SetDeepLink(lResult.TargetUrl);
			Debug.Log("TargetUrl detected in FacebookDeepLink, setting on MATBinding");
		}
		else
		{
			Debug.Log("Failed to detect Url or TargetUrl in FacebookDeepLink, unable to SetDeepLink on MATBinding.");
		}
	}
	
	/// <summary>
	/// Pausing ends the Google session and resuming starts a new one; MAT is re-measured only on
	/// resume.
	/// </summary>
	void ApplicationPause(bool paused)
	{
		if (m_GoogleAnalytics != null)
		{
			if (paused)
			{
				m_GoogleAnalytics.StopSession();
			}
			else
			{
				m_GoogleAnalytics.StartSession();
			}
		}

		if(!paused)
		{
			MATSDK.MATBinding.MeasureSession();
		}
    }
    void OnDispose()
    {
        if (m_GoogleAnalytics != null)
        {
            m_GoogleAnalytics.StopSession();
            m_GoogleAnalytics.Dispose();
        }
    }
    /// <summary>
    /// Start time in DateTime ticks, plus parameters that EndTimedEvent merges in when the event
    /// ends.
    /// </summary>
    class GaTimedEventData
    {
        public long startTick;
        public Dictionary<string, string> eventParams;
    }

    /// <summary>
    /// Flurry always gets the event unless reduced mode is on, while Google gets either a
    /// category-only hit or, when timed, a pending entry that EndTimedEvent later turns into a
    /// timing hit.
    /// </summary>
    public static void LogEvent (string lEventName, bool lIsTimed = false, bool lLogGoogle = true)
	{
        if (!_useReducedAnalytics)
        {
            FlurryAnalytics.logEvent(lEventName, lIsTimed);
        }
        
		if (lLogGoogle)
		{
			if (lIsTimed)
			{
				// A second start for the same name is refused and the first start time is kept.
				if (m_GaTimedEventsPending.ContainsKey (lEventName))
				{
					MoonBug.LogError ("[Metrics]Unable to start timed event, time event with this name already pending, end that timed event first.");
				}
				else
				{
                    GaTimedEventData eventData = new GaTimedEventData() 
                    { 
                        eventParams = null,
                        startTick = System.DateTime.Now.Ticks
                    };
                    
					m_GaTimedEventsPending.Add (lEventName, eventData);
				}
			}
			else
			{
				if (m_GoogleAnalytics != null)
				{
					m_GoogleAnalytics.LogEvent(new EventHitBuilder()
						.SetEventCategory(lEventName)
					);
				}
				else
				{
					MoonBug.LogError (string.Format("Google analytics isn't initialised but tried to log event: {0}", lEventName));
				}
			}
		}

		MoonBug.Log (string.Format("[Metrics] {0} {1}", lEventName, (lIsTimed ? " Timed Begin..." : string.Empty)));
    }

	/// <summary>
	/// Events rejected by ValidateCategoryMasks or carrying more than 10 parameters are dropped
	/// without reaching any service.
	/// </summary>
	public static void LogEventWithParameters(string lEventName, Dictionary<string, string> lParameters, bool lIsTimed = false)
	{
		if (!ValidateCategoryMasks(lParameters))
			return;

		if (lParameters.Count > 10)
		{
			Debug.LogError("Max parameters for flurry (10) exceeded for event:" + lEventName + " Parameter count:" + lParameters.Count);
			return;			
		}
		Dictionary<string, string>.Enumerator eventEnum = lParameters.GetEnumerator ();
		while (eventEnum.MoveNext())
		{
			// Values over 255 characters are only reported; the event is still sent with them.
			if (eventEnum.Current.Value.Length > 255)
			{
				Debug.LogError("Event parameter length is longer than 255! Parameter: " + eventEnum.Current.Key + " Value Length:" + eventEnum.Current.Value.Length + " Value:\"" + eventEnum.Current.Value + "\"");
			}
		}

        // Reduced mode is not checked here because ValidateCategoryMasks already returns false
        // when it is on.
        FlurryAnalytics.logEvent(lEventName, lParameters, lIsTimed);

        if (m_UnityAnalyticsWhiteList.Contains(lEventName))
        {
            // Copies the string values into an object dictionary, the type Unity's CustomEvent
            // accepts.
            var paramDict = new Dictionary<string, object>();
            eventEnum = lParameters.GetEnumerator();
            while (eventEnum.MoveNext())
            {
                paramDict.Add(eventEnum.Current.Key, eventEnum.Current.Value);
            }
            var result = UnityEngine.Analytics.Analytics.CustomEvent(lEventName, paramDict);
        }
    }

	/// <summary>
	/// Uses the action as the label as well.
	/// </summary>
	public static void LogGoogleEvent(string lEventName, string lAction, long lValue = 0)
	{
		LogGoogleEvent(lEventName, lAction, lAction, lValue);
	}

	public static void LogGoogleEvent(string lEventName, string lAction, string lLabel, long lValue = 0)
	{
        if (!_useReducedAnalytics)
        {
            Dictionary<string, string> FlurryParams = new Dictionary<string, string>() { { "Action", lAction }, { "Label", lLabel }, { "Value", lValue.ToString() } };
            FlurryAnalytics.logEvent(lEventName, FlurryParams);
        }

		if(m_GoogleAnalytics != null)
		{
			m_GoogleAnalytics.LogEvent(new EventHitBuilder()
	            .SetEventCategory(lEventName)
	            .SetEventAction(lAction)
	            .SetEventLabel(lLabel)
	            .SetEventValue(lValue)
	        );
        }
		else
		{
			MoonBug.LogError(string.Format("Google analytics isn't initialised but tried to log event: {0}", lEventName));
		}
		MoonBug.Log (string.Format ("[Metrics] {0} parameters:\n Action:{1}\n Label:{2}\n Value:{3}", lEventName, lAction, lLabel, lValue));
	}

    /// <summary>
    /// Elapsed time is measured in whole seconds from the pending entry; each merged parameter
    /// becomes its own timing hit named by its key and labelled by its value.
    /// </summary>
    public static void EndTimedEvent(string lEventName, Dictionary<string, string> lParameters = null)
    {
        if (!_useReducedAnalytics)
        {
            FlurryAnalytics.endTimedEvent(lEventName, lParameters);
        }

		if(m_GoogleAnalytics != null)
		{
			// Pending events are only looked up while Google Analytics exists, so without it the
			// entry stays in the dictionary.
			if(m_GaTimedEventsPending.ContainsKey(lEventName))
			{
		        GaTimedEventData eventData = m_GaTimedEventsPending[lEventName];
				// Ticks are 100 ns, so dividing by 10,000,000 gives seconds, truncated: 29,000,000
				// ticks gives 2, not 2.9.
				long timeElapsed = (System.DateTime.Now.Ticks - eventData.startTick) / 10000000;

				if(lParameters != null)
				{
					if (eventData.eventParams == null)
						eventData.eventParams = new Dictionary<string, string>();
			        foreach (KeyValuePair<string, string> item in lParameters)
			        {
			            // Parameters passed at the end overwrite any already stored under the same
			            // key.
			            if (eventData.eventParams.ContainsKey(item.Key))
			                eventData.eventParams[item.Key] = item.Value;
			            else
			                eventData.eventParams.Add(item.Key, item.Value);
			        }
				}

		        if(eventData.eventParams != null)
		        {
			        foreach (KeyValuePair<string, string> item in eventData.eventParams)
			        {
			        	m_GoogleAnalytics.LogTiming(new TimingHitBuilder()
			        		.SetTimingCategory(lEventName)
			        		.SetTimingName(item.Key)
			        		.SetTimingLabel(item.Value)
			        		.SetTimingInterval(timeElapsed)
			        	);
					}
				}
				else
				{
					m_GoogleAnalytics.LogTiming(new TimingHitBuilder()
			        		.SetTimingCategory(lEventName)
			        		.SetTimingInterval(timeElapsed)
			        	);
				}
				// Removing the entry lets LogEvent start a timed event with this name again.
				m_GaTimedEventsPending.Remove(lEventName);
			}
			else
			{
				MoonBug.LogError("[Metrics]Unable to end timed event, no event with this name in pending list.");
			}
		}

		if(lParameters == null)
			MoonBug.Log (string.Format("[Metrics] ... {0} ended.", lEventName));
		else
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(string.Format("[Metrics] ... {0} ended with parameters:\n", lEventName));
			Dictionary<string, string>.Enumerator eventParams = lParameters.GetEnumerator();
			while (eventParams.MoveNext())
			{
				sb.AppendLine(string.Format("{0} \t: {1}", eventParams.Current.Key,  eventParams.Current.Value));
			}
			MoonBug.Log(sb.ToString());
		}
              
    }

    public static void SetAge(int age)
    {
            FlurryAnalytics.setAge(age);
    }

    /// <summary>
    /// Sends product, currency and value to Flurry, but the Google hit carries only the product
    /// name as action and label, with value 1.
    /// </summary>
    public static void LogStorePurchase(string productName, string currency, double value)
    {
        if (!_useReducedAnalytics)
        {
            FlurryAnalytics.logEvent("StorePurchase", new Dictionary<string, string>() { { "Product", productName }, { "Currency", currency }, { "Value", value.ToString() } });
        }
        LogGoogleEvent("Purchase_IAP", productName, 1);
    }

    public static void LogLocationOfPurchase(bool lIsIAP, string lProductName, string lPurchaseLocation)
    {
		FlurryAnalytics.logEvent(lIsIAP ? "Purchase_Location_IAP" : "Purchase_Location", new Dictionary<string, string>() { { "ItemId", lProductName }, { "Location", lPurchaseLocation } });
    }

	/// <summary>
	/// The receipt and signature are passed to Unity only when a receipt is given; MAT then gets a
	/// one-item event with the price converted to double.
	/// </summary>
	public static void LogTransactionUnity(string lProductId, decimal lPrice, string lCurrency, string lReceipt = null, string lSignature = null)
	{
		if(lReceipt != null)
		{
            UnityEngine.Analytics.Analytics.Transaction(lProductId, lPrice, lCurrency, lReceipt, lSignature);
		}
		else
		{
            UnityEngine.Analytics.Analytics.Transaction(lProductId, lPrice, lCurrency);
		}

        //for MAT
        MATSDK.MATItem[] items = new MATSDK.MATItem[] {
                                new MATSDK.MATItem(lProductId)
                                };
        
        MATSDK.MATBinding.MeasureEvent(new MATSDK.MATEvent("IAP_Purchase")
        {
            eventItems = items,
            revenue = (double)lPrice,
            currencyCode = lCurrency
        });
    }

    /// <summary>
    /// Writes the event and its counts only to the local MoonBug log; no analytics service is
    /// called.
    /// </summary>
    public static void GlobalStatS(string lEventName, Dictionary<string, int> lParameters = null)
    {
        if (lParameters != null)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("[Metrics] GLOBAL {0} parameters:\n", lEventName));
            Dictionary<string, int>.Enumerator eventParams = lParameters.GetEnumerator();
            while (eventParams.MoveNext())
            {
                sb.AppendLine(string.Format("{0} \t: {1}", eventParams.Current.Key, eventParams.Current.Value));
            }
            MoonBug.Log(sb.ToString(), false);
        }
        else
        {
            MoonBug.Log("[Metrics] GLOBAL " + lEventName, false);
        }
    }
    /// <summary>
    /// The Conditional attribute removes every call to this method in builds where UNITY_EDITOR is
    /// not defined.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public static void ValidateJSONConversion(Dictionary<string, string> parameters)
    {
        bool validity = true;

        // Round-trips the parameters through JSON and reports decoded pairs whose key or value
        // can't be found in the original.
        string jsonString = parameters.toJson();
        Dictionary<string, object> decoded = jsonString.dictionaryFromJson();
        Dictionary<string, object>.Enumerator newItem = decoded.GetEnumerator();

        while (newItem.MoveNext())
        {
            string object_value = newItem.Current.Value as string;
            string object_key = newItem.Current.Key;
            Dictionary<string, string>.Enumerator parmItem = parameters.GetEnumerator();

            bool found_value = false;
            bool found_key = false;
            // Key and value are searched for separately, so a decoded pair passes if its key
            // matches one entry and its value matches any entry.
            while (parmItem.MoveNext())
            {
                if (parmItem.Current.Value == object_value)
                {
                    found_value = true;
                }
                if (parmItem.Current.Key == object_key)
                {
                    found_key = true;
                }
            }
            if (!(found_value && found_key))
            {
                if (!found_value && !found_key)
                {
                    Debug.LogError("Malformed dictionary to json conversion. Malformed Key:" + object_key + " Malformed Value:" + object_value);
                }
                else if (!found_key)
                {
                    Debug.LogError("Malformed dictionary to json conversion. Valid Key:" + object_key + " Malformed Value:" + object_value);
                }
                else if (!found_value)
                {
                    Debug.LogError("Malformed dictionary to json conversion. Malformed Key:" + object_key + " Valid Value:" + object_value);
                }
                validity = false;
            }
        }

    }
    /// <summary>
    /// Returns false to drop the event, and may switch on reduced mode; a null User, a negative
    /// "ReducedAnalyticsIdx" or null parameters let the event through.
    /// </summary>
    static bool ValidateCategoryMasks(Dictionary<string, string> lParameters = null)
    {
		if(User.Instance == null)
        {
            return true;
        }

        int coookieTheMonster;
        User.Instance.GetSetting("ReducedAnalyticsIdx", out coookieTheMonster);
		if (coookieTheMonster < 0)
        {
            return true;
        }
		
		if(_useReducedAnalytics)
		{
			return false;
		}

		if(lParameters != null)
		{
			int currentSubIdx = 0;
			string currentSubString = string.Empty;
			// Builds a name from the character codes up to each zero, and stops with true as soon
			// as that name is missing from the parameters, clearing the first scratch slot if it
			// was already filled.
			for(int i = 0; i < _analyticsCsum.Length; i++)
			{
				if(_analyticsCsum[i] == 0)
				{
					if(!lParameters.ContainsKey(currentSubString))
					{
						if(currentSubIdx != 0)
							_analyticsCsum[currentSubIdx] = 0;
						return true;
					}
					// The parsed number goes into the zero slot itself; a failed parse stores 0.
					int.TryParse(lParameters[currentSubString], out _analyticsCsum[i]);
					// At the first zero the name restarts and that slot's index is remembered for
					// the final comparison.
					if(currentSubIdx == 0)
					{
						currentSubString = string.Empty;
						currentSubIdx = i;
					}
				}
				else
				{
					currentSubString += (char)_analyticsCsum[i];
				}
			}
			int cheekyValue = _analyticsCsum[_analyticsCsum.Length - 1];
			int originalValue = _analyticsCsum[currentSubIdx];
			// Compares the second number with the first: values 7 and 5 turn on reduced mode,
			// persist it and rebuild Google Analytics with the reduced ID, while 3 and 5 pass the
			// event.
			if(_analyticsCsum[(_analyticsCsum.Length-1)] > _analyticsCsum[currentSubIdx])
			{
				_useReducedAnalytics = true;
				User.Instance.SetSetting("ReducedAnalytics", true);
				InitGoogleAnalytics();
                return false;
			}
			// Clears both scratch slots back to zero so the next call reads the names the same
			// way.
			_analyticsCsum[(_analyticsCsum.Length - 1)] = 0;
			_analyticsCsum[currentSubIdx] = 0;
		}
        return true;
	}

    /// <summary>
    /// Replaces any existing tracker and resets the pending timed events, so a switch to reduced
    /// mode mid-session starts a fresh Google session under the other tracking ID.
    /// </summary>
    private static void InitGoogleAnalytics()
    {
        if (m_GoogleAnalytics != null)
        {
            Destroy(m_GoogleAnalytics);
            m_GoogleAnalytics = null;
        }

        m_GaTimedEventsPending = new Dictionary<string, GaTimedEventData>();

        m_GoogleAnalytics = new GameObject("GAv3").AddComponent<GoogleAnalyticsV3>();

        string googleId = _useReducedAnalytics ? BuildConfig.GetData("ReducedAnalyticsID") : BuildConfig.GetData("GoogleAnalyticsID");
        
		m_GoogleAnalytics.productName       = BuildConfig.GetData("GoogleAnalyticsName");
		m_GoogleAnalytics.logLevel          = GoogleAnalyticsV3.DebugMode.WARNING;
        // The same tracking ID is used for Android, iOS and every other platform.
        m_GoogleAnalytics.androidTrackingCode = m_GoogleAnalytics.IOSTrackingCode = m_GoogleAnalytics.otherTrackingCode = googleId;
        m_GoogleAnalytics.bundleIdentifier  = "com.garlavio.hugotrollrace2";
		m_GoogleAnalytics.bundleVersion		= BuildConfig.GetData("AppVersion");
		m_GoogleAnalytics.StartSession ();
    
        MoonBug.Log("[Metrics]GoogleAnalytics object created and set up.");
	}
}
