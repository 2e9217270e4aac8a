/*
 * Signs the user into Google Play Games through Unity's Social API and, once logged in, reports
 * achievement progress and leaderboard scores. Callers use the friendly names configured in
 * m_Achievements and m_Leaderboards, and lookups turn those into service IDs. Sign-in first checks
 * Play Services availability through an Android Java call, then a coroutine starts authentication.
 * OnAuthCB records the result, stores it in the "GameCenter" user setting, loads the user's
 * achievements on success and fires the caller's callback once. All reports to the service and
 * both UI calls are skipped while not logged in.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;
using System;
using EvneDor.MiderelTrollRace2;
using LeaderboardOverride = EvneDor.MiderelTrollRace2.LeaderboardOverride;

public class FFAchievementManager : SingletonMonoBehaviour<FFAchievementManager>
{
	[System.Serializable]
	public class FAchievement
	{
		public string m_Name  = string.Empty;
		public string m_ID  = string.Empty;
		public string m_LocalisationID  = string.Empty;
		/// <summary>
		/// Target count for progress reports; it must be nonzero, since CompleteChallenge divides
		/// 100 by it.
		/// </summary>
		public int m_Count = 0;
		/// <summary>
		/// Divisor applied to the caller's current value when computing progress.
		/// </summary>
		public int m_CountScale = 1;
	}

	[System.Serializable]
	public class FLeaderboard
	{
		public string m_Name  = string.Empty;
		public string m_ID  = string.Empty;
		public string m_LocalisationID  = string.Empty;
	}

	public	FAchievement[]			m_Achievements;
	public FLeaderboard[]			m_Leaderboards;

	private	bool					m_Loggedin = false;
	private bool					m_LoggingIn = false;

	private	IAchievement[]			m_AchievementList = null;
	/// <summary>
	/// Loaded scores keyed by leaderboard friendly name; created on the first OnLoadLB.
	/// </summary>
	private Dictionary<string, IScore[]>	m_ScoreList = null;
	
	public delegate void AchievmentCallback(bool lResult);
	/// <summary>
	/// Callback for the pending sign-in; OnAuthCB invokes it once and then clears it.
	/// </summary>
	private AchievmentCallback		m_Callback = null;



	public bool LoggedIn
	{
		get { return m_Loggedin;}
	}

	public bool IsLoggingIn
	{
		get { return m_LoggingIn;}
	}
	

	/// <summary>
	/// Logs into social network SERVICE. If this fails it returns false
	/// </summary>
	public bool SignIn(AchievmentCallback lCallback)
	{

		// Any status other than SUCCESS returns false before a callback is stored, so the caller
		// hears nothing more. A true result only means authentication was started; the outcome
		// arrives through the callback.
		if (playServicesInstallState() == PlayGamesInstallState.SUCCESS)
		{
			GooglePlayGames.PlayGamesPlatform.Activate();
		}
		else
		{
			return false;
		}

		// Zero wait; Authenticate still runs only once the coroutine resumes after the yield.
		float lSecs = 0.0f;
		StartCoroutine(SignInDelay(lCallback, lSecs));
		
		return true;
	}

	/// <summary>
	/// Logs into social network SERVICE
	/// </summary>
	private IEnumerator SignInDelay(AchievmentCallback lCallback, float lWaitSeconds)
	{
		m_Callback = lCallback;
		// Set before the wait so IsLoggingIn stays true for the whole attempt until OnAuthCB
		// clears it.
		m_LoggingIn = true;

		yield return new WaitForSeconds(lWaitSeconds);
	UnityEngine.Social.localUser.Authenticate(new Action<bool>(OnAuthCB));
	}
	
	/// <summary>
	/// Logs out of social network service
	/// </summary>
	public void SignOut()
	{
		GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
		m_Loggedin = m_LoggingIn = false;
		SingletonMonoBehaviour<User>.Instance.SetSetting("GameCenter", false);
	}
	/// <summary>
	/// Logs into social network SERVICE Response
	/// </summary>
	private void OnAuthCB(bool lResult)
	{
		m_LoggingIn = false;
		// The setting is written with the result on failure as well as on success.
		SingletonMonoBehaviour<User>.Instance.SetSetting("GameCenter", lResult);
		m_Loggedin = lResult;
		
		// Achievements load only after a successful login; GetIAchievement searches that list,
		// which stays null until OnLoadAC runs.
		if(m_Loggedin)
		{
			// we need to get the achievment IKeys for the current user
			UnityEngine.Social.LoadAchievements(new Action<IAchievement[]>(OnLoadAC));
		}
		
		// Cleared after the call so a later authentication result does not reach an earlier
		// caller.
		if(m_Callback != null)
		{
			m_Callback(lResult);
			m_Callback = null;
		}
		
		DebugLog(string.Format("Got Login Response: {0}", lResult.ToString()));
	}

	public void OnLoadAC(IAchievement[] achievements) 
	{
		m_AchievementList = achievements;

		DebugLog(string.Format("Loaded Achievements: {0}", achievements.Length.ToString()));
	}

	public void OnLoadLB(IScore[] lScoreList) 
	{
		if(m_ScoreList == null)
		{
			m_ScoreList = new Dictionary<string, IScore[]>();
		}

		// Falls back to the first leaderboard's name, so m_Leaderboards needs at least one entry;
		// a null or empty score list is stored under that name. Otherwise the first score's
		// leaderboardID picks the name, and since the loop has no break, with duplicate IDs the
		// last matching entry wins.
		string lName = m_Leaderboards[0].m_Name;
		if(lScoreList != null && lScoreList.Length > 0)
		{
			for(int i = 0; i < m_Leaderboards.Length; ++i)
			{
				if(m_Leaderboards[i].m_ID == lScoreList[0].leaderboardID)
				{
					lName = m_Leaderboards[i].m_Name;
				}
			}
		}

		m_ScoreList[lName] = lScoreList;
	}

	public void CompleteChallenge(string lChallenge)
	{
		if(m_Loggedin && !string.IsNullOrEmpty(lChallenge))
		{
			DebugLog(lChallenge);

				FAchievement lAchievementHash = GetAchievement(lChallenge);

				if(lAchievementHash != null)
				{
					UnityEngine.Social.ReportProgress(lAchievementHash.m_ID, 100.0f, new Action<bool>(OnUnlockAC));
				}
				else
				{
					Debug.LogError("Connot find Achievement " + lChallenge);
				}
		}
	}

	public void CompleteChallenge(string lChallenge, int lCurrent)
	{
		if(m_Loggedin && !string.IsNullOrEmpty(lChallenge))
		{
			FAchievement lAchievementHash = GetAchievement(lChallenge);
			
				if(lAchievementHash != null)
				{
					// Float arithmetic: (100 / m_Count) * current / m_CountScale. Example: m_Count
					// 10, scale 1, current 3 gives 10 * 3 = 30; m_Count 5, scale 2, current 4
					// gives 20 * 4 / 2 = 40. Values above 100 are passed through as they are.
					double percent = (100.0f / lAchievementHash.m_Count) * lCurrent / lAchievementHash.m_CountScale;
					UnityEngine.Social.ReportProgress(lAchievementHash.m_ID, percent, new Action<bool>(OnUnlockAC));
				}
				else
				{
					Debug.LogError("Connot find Achievement " + lChallenge);
				}
		}
	}

	public void CompleteChallengeTriple(string lSetting, string lChallengeString)
	{
		// first increment the counter
		int counter = SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud(lSetting, 1);

		// lChallengeString needs a {0} placeholder: "Win{0}" becomes Win1, Win2 and Win3, each fed
		// the same counter, so tiers with different m_Count values get proportional progress. The
		// counter is incremented even when not logged in, because only the reports check login.
		CompleteChallenge(string.Format(lChallengeString, "1"), (int)counter);
		CompleteChallenge(string.Format(lChallengeString, "2"), (int)counter);
		CompleteChallenge(string.Format(lChallengeString, "3"), (int)counter);
	}


	public void CompleteChallengeTriple(int lCounter, string lChallengeString)
	{
		CompleteChallenge(string.Format(lChallengeString, "1"), lCounter);
		CompleteChallenge(string.Format(lChallengeString, "2"), lCounter);
		CompleteChallenge(string.Format(lChallengeString, "3"), lCounter);
			
		
	}
	

	private IAchievement GetIAchievement(string lChallenge)
	{
		// Matches the service's loaded achievements by ID, not by friendly name.
		for(int i = 0; i < m_AchievementList.Length; ++i)
		{
			if(m_AchievementList[i].id == lChallenge)
			{
				return m_AchievementList[i];
			}
		}
		
		return null;
	}

	private FAchievement GetAchievement(string lChallenge)
	{
		// The first entry with a matching friendly name wins; a null result makes the callers log
		// an error.
		for(int i = 0; i < m_Achievements.Length; ++i)
		{
			if(m_Achievements[i].m_Name == lChallenge)
			{
				return m_Achievements[i];
			}
		}
		
		return null;
	}

	public void OnUnlockAC(bool lResult)
	{
		DebugLog(string.Format("OnUnlockAC {0}", lResult.ToString()));
	}
	
	/// <summary>
	/// Shows the Achievments
	/// </summary>
	public void ShowAchievements()
	{
		if(m_Loggedin)
			UnityEngine.Social.ShowAchievementsUI();
	}

	/// <summary>
	/// Shows the Leaderboards
	/// </summary>
	public void ShowLeaderboards()
	{
		if(m_Loggedin)
			UnityEngine.Social.ShowLeaderboardUI();
	}

	/// <summary>
	/// Updates the leaderboard with the score.
	/// /// </summary>
	public void UpdateLeaderboard(string lName, int lScore)
	{
		if(m_Loggedin)
		{
			FLeaderboard lLeaderboard= GetLeaderboard(lName);
			
			if(lLeaderboard != null)
			{
				UnityEngine.Social.ReportScore(lScore, lLeaderboard.m_ID, new Action<bool>(OnUnlockAC));
			}
			else
			{
				Debug.LogError("Connot find Leaderboard " + lName);
			}
		}
	}

	/// <summary>
	/// Gets the leaderboard by name.
	/// /// </summary>
	private FLeaderboard GetLeaderboard(string lName)
	{
		for(int i = 0; i < m_Leaderboards.Length; ++i)
		{
			if(m_Leaderboards[i].m_Name == lName)
			{
				return m_Leaderboards[i];
			}
		}
		return null;
	}
	

	/// <summary>
	/// Returns the name of the user
	/// </summary>
	public string GetName()
	{
		// Falls back to "Guest" while not logged in.
		if(m_Loggedin)
			return UnityEngine.Social.localUser.userName;
		else
			return "Guest";
	}

	public string GetLeaderboardId(LeaderboardOverride.LeaderboardType lLeaderboardType)
	{
		// The enum member's name serves as the friendly name, so each member needs an entry with
		// that m_Name; otherwise this logs an error and returns null.
		string leaderboardName = lLeaderboardType.ToString();

		for(int i = 0; i < m_Leaderboards.Length; ++i)
		{
			if(m_Leaderboards[i].m_Name == leaderboardName)
			{
				return m_Leaderboards[i].m_ID;
			}
		}

		Debug.LogError("[Achievement]Could not find leaderboard with friendly name '" + leaderboardName + "'.");
		return null;
	}


	public void DebugLog(string lLog)
	{
		MoonBug.Log(string.Format("[Achievment]{0}", lLog), false);
	}

	enum PlayGamesInstallState
	{
		/// <summary>
		/// Values mirror the status codes of isGooglePlayServicesAvailable; SignIn proceeds only on
		/// SUCCESS.
		/// </summary>
		INVALID_PLATFORM = -1,
		SUCCESS = 0,
		SERVICE_MISSING =   1,
		SERVICE_UPDATE_REQUIRED =   2,
		SERVICE_DISABLED =  3,
		SERVICE_INVALID =   9,
		SERVICE_UPDATING =   18,
	}
	
	private PlayGamesInstallState playServicesInstallState() 
	{
		AndroidJavaClass lUnityClass = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
		AndroidJavaObject lActivity = lUnityClass.GetStatic<AndroidJavaObject>( "currentActivity" );
		AndroidJavaClass lApiAvailibilityClass = new AndroidJavaClass( "com.google.android.gms.common.GooglePlayServicesUtil" );
		int status = lApiAvailibilityClass.CallStatic<int>( "isGooglePlayServicesAvailable", lActivity );
		// Codes outside the listed members are still cast to this enum and simply fail the SUCCESS
		// check.
		return (PlayGamesInstallState)status;
	}
}
