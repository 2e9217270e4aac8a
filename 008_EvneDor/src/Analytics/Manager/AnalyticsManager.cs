using EvneDor;
using EvneDor.Analytics.Events;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace EvneDor.Analytics.Manager{
	public class AnalyticsManager : MonoBehaviour {
		private const string NULL_SESSION_ID = "FAS_NULL";

		#region Initialisation etc
		private static AnalyticsManager m_Instance;
		static string m_Version;
		static string m_UserId;
		static string m_Platform;
		static bool m_VerboseLogging = false;
        static List<EventLog> m_Pending;
        static DateTime m_Epoch;

		private static DateTime Epoch {
			get {
				if(m_Epoch == default(DateTime))
				{
					m_Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				}
				return m_Epoch;
			}
		}

		static BasicSelnoRelter m_SelnoRel;
		static BasicSelnoRelter.Options m_SelnoRelOptions;
		static bool m_PrevConnectionState = false;

		static string m_OfflineCacheFile;

		static string m_SessionId = "FAS_NULL";
		static long m_SessionEndTimestamp = 0;
		static long m_SessionReuseWindow = 0;

		static bool m_CachingAllowed = true;
		public static bool AllowFileCache {
			get {
				return m_CachingAllowed;
			}
			set {
				m_CachingAllowed = value;
			}
		}
		/// <summary>
		/// Initialise the FuzzyAnalyticsManager with necessary information. 
		/// </summary>
		/// <param name="lVersion">L version.</param>
		/// <param name="lUserID">L user I.</param>
		/// <param name="lSelnoRelEndpoints">L selnorel endpoints.</param>
		/// <param name="lSessionReuseMinutes">How long should sessions within 'reuse' mode be considered valid for. If resumes from 'sleep' within this time frame, session will be reused.</param>
		/// <param name="lVerboseLogging">If set to <c>true</c> l verbose logging.</param>
		public static void Initialise(string lVersion, string lUserID, string[] lSelnoRelEndpoints, int lSessionReuseMinutes, bool lVerboseLogging = false){
			if(m_Instance == null){
				m_Instance = GameObject.FindObjectOfType<AnalyticsManager>();
				if( m_Instance == null )
				{
					var managerGO = new GameObject("FuzzAnalytics");
					DontDestroyOnLoad( managerGO );
					m_Instance = managerGO.AddComponent<AnalyticsManager>();
				}
			}
			m_Version = lVersion;
			m_Platform = Application.platform.ToString();
			m_VerboseLogging = lVerboseLogging;
			SetUserID(lUserID);

			m_SessionReuseWindow = lSessionReuseMinutes * 60 * 1000; // Get time in MS

			m_Instance._Init(lSelnoRelEndpoints);
		}
		#endregion

		private void _Init(string[] lSelnoRelEndpoints){
			m_Pending = new List<EventLog>();
			m_OfflineCacheFile = Path.Combine( Application.persistentDataPath, "FuzzyAnalytics.log" );

			m_PrevConnectionState = false;

			m_SelnoRelOptions = new BasicSelnoRelter.Options();
			m_SelnoRelOptions.networkErrorAsSelnoRelError = false;
			m_SelnoRelOptions.errorMode = BasicSelnoRelter.ErrorMode.REPORT_ERROR; // For Analytics, we will just do our own handling of a 'NULL' sessionid
			m_SelnoRel = new BasicSelnoRelter( new List<string>(lSelnoRelEndpoints), m_SelnoRelOptions, 30);
			m_SelnoRel.ClientVersion = m_Version;


			// For 'OnLoad' type events
			_StartNewSession();
		}

		static void _StartNewSession(){
			m_SessionId = NULL_SESSION_ID;

			SessionStartRequest lSessionStartReq = new SessionStartRequest();
			lSessionStartReq.ClientVersion = m_Version;
			lSessionStartReq.ClientPlatform = m_Platform;
			lSessionStartReq.UserId = m_UserId;
			lSessionStartReq.StartTime = _GetNowTimestamp();

			lSessionStartReq.fuzznetRequestCompleteCallback = (lRequest) => {
				if(lRequest.fuzznetError != null){
					_LogError("SelnoRelError: " + lRequest.fuzznetError.message);
				}
				else if(lRequest.fuzznetResponse != null){
					// Should get a response back here...	
					var lSessIdResp = lRequest.fuzznetResponse as SessionIdResponse;
					m_SessionId = lSessIdResp.SessionId;

					if(m_SessionId.Equals(NULL_SESSION_ID))
					{
						_LogError("Error: Server responded with null session ID, unable to start analytics session.");
					}
				}
				else{
					_LogError("Error: We didnt get a response back...we were expecting a response back.");
				}
			};
			m_SelnoRel.Send(lSessionStartReq, m_SelnoRelOptions);
		}

		static void _EndSession(){
			_Log("Ending session: " + m_SessionId);
			m_SessionEndTimestamp = _GetNowTimestamp();

			SessionEndRequest lSessionEndReq = new SessionEndRequest();
			lSessionEndReq.SessionId = m_SessionId;
			lSessionEndReq.Timestamp = m_SessionEndTimestamp;

			// For the session end request, we will not bother with any response handling.
			m_SelnoRel.Send(lSessionEndReq, m_SelnoRelOptions);
		}
		#region API
		public static void SetUserID(string lUserId){
			m_UserId = lUserId;
		}

		/// <summary>
		/// Log an event into the FuzzyAnalytics Project
		/// </summary>
		/// <param name="lEventKey">L event key.</param>
		/// <param name="lParameters">L parameters.</param>
		public static void LogEvent(string lEventKey, Dictionary<string, object> lParameters = null){
            m_Pending.Add(new EventLog(m_SessionId, _GetNowTimestamp(), lEventKey, lParameters));
		}

		private static long _GetNowTimestamp(){
			var lNow = DateTime.Now;
			lNow = lNow.ToUniversalTime();
			return (long)lNow.Subtract( Epoch ).TotalMilliseconds;
		}
		#endregion


		#region Unity lifecycle events
		private void Update(){
			bool lCurrentConnectionState = (Application.internetReachability != NetworkReachability.NotReachable);

			// If connected, deal with connection up.
			if(lCurrentConnectionState == true && m_PrevConnectionState == false){
				_OnConnectionUp();
			}
			else if(lCurrentConnectionState == false && m_PrevConnectionState == true){
				_OnConnectionDown();
			}
			m_PrevConnectionState = lCurrentConnectionState;

			// Do a dispatch of analytics event if connecected
			if(m_Pending != null && m_Pending.Count > 0){
				// Before dispatching events, ensure that we are connected and have a valid sessionId. 
				if(lCurrentConnectionState == true && m_SessionId.Equals(NULL_SESSION_ID) == false){ 
					// Events logged while waiting for the session belong to it
					for(int i = 0 ; i < m_Pending.Count ; ++i){
						if(m_Pending[i].SessionId == NULL_SESSION_ID) m_Pending[i].SessionId = m_SessionId;
					}
					m_SelnoRel.Send(m_Pending.ToArray(), m_SelnoRelOptions);
					m_Pending.Clear();
				}
				else{
					// If we are offline or waiting for session start (ie, we have a NULL session)
					// While offline we cache this shit to file, otherwise we keep it pending until we do get a sessionId
					if(m_CachingAllowed && lCurrentConnectionState == false)
					{
						using( StreamWriter sw = File.AppendText(m_OfflineCacheFile) )
						{
							for(int i = 0 ; i < m_Pending.Count ; ++i){
								sw.WriteLine( m_Pending[i].Serialise() );
							}
							m_Pending.Clear();
						}
					}
				}
			}
		}

		void OnApplicationPause(bool lPaused){
			_Log("OnApplicationPause Called with state: " + lPaused);

			if( lPaused == false ){
				// If resuming from a pause (background->foreground)
				// Check if the SessionEndTimestamp was within the allowed window.
				// If within allowed window, then re-use current session, otherwise create a new one.
				long lNow = _GetNowTimestamp();
				long lSleepTime = lNow - m_SessionEndTimestamp;
				if(lSleepTime < m_SessionReuseWindow){
					_Log("Session has not expired, we can re-use this session.");
					// Do nothing...
				}else{
					_Log("Session has expired, we must start a new session.");
					_StartNewSession();
				}
			}
			else if( lPaused == true ){
				// Handle Session End here
				_EndSession();
			}
		}
		#endregion

		#region Utils
		static void _Log(string lMessage){
			if(m_VerboseLogging == true){
				Debug.Log(string.Format("[FuzzyAnalytics]{0}", lMessage));
			}
		}

		static void _LogError(string lMessage){
			Debug.LogError(string.Format("[FuzzyAnalytics]{0}", lMessage));
		}
		#endregion

		#region Connection stuffs
		static void _OnConnectionUp(){
			// Check if offline cache file exists, reload all entries into pending.
			if(File.Exists( m_OfflineCacheFile ) == true)
			{
				var lLines = File.ReadAllLines( m_OfflineCacheFile );
				for(int i = 0 ; i < lLines.Length ; ++i){
					m_Pending.Add( EventLog.FromJson( lLines[i] ) );
				}
				File.Delete( m_OfflineCacheFile );
			}
		}

		static void _OnConnectionDown(){
			
		}
		#endregion
	}
}
