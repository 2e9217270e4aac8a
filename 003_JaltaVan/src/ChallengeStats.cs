/*
 * Keeps running per-challenge stat totals in memory and saves them as a JSON string in the user's
 * settings under one key after every addition. The constructor reloads that string, and the first
 * run seeds and saves an initial entry. Gameplay code reports progress through the two-argument
 * AddToStats. That call credits the daily bucket and each event challenge active at that moment.
 * Readers query single values or sums by key substring, and the clear and remove calls change only
 * memory until SaveStats runs again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using EvneDor;
using EvneDor.MiderelTrollRace2.Challenge;

public class ChallengeStats {

	public const string CHALLENGE_STATS_PREF_KEY = "ChallengeStatsData";

	public const string DAILY_CHALLENGE_ID = "DAILY";

	/// <summary>
	/// The outer key is a challenge ID: either DAILY_CHALLENGE_ID or an event challenge's numeric
	/// ID as a string. The inner map holds stat name to running total, and the whole structure is
	/// what SaveStats serializes.
	/// </summary>
	private Dictionary<string, Dictionary<string, int>> m_StatsData;

	public ChallengeStats() {

		string CachedStats = string.Empty;
		User.Instance.GetSetting(CHALLENGE_STATS_PREF_KEY, out CachedStats);
		// A missing or empty setting skips loading and leaves m_StatsData null, which sends the
		// constructor into the seeding branch below.
		if (!string.IsNullOrEmpty(CachedStats)) {
			Debug.LogWarning("Cache found, deserializing from:\n" + CachedStats);

			Dictionary<string, object> Data = Json.Deserialize(CachedStats) as Dictionary<string, object>;
			Debug.LogWarning("Deserialized dictionary of " + Data.Count + " items.");

			m_StatsData = new Dictionary<string, Dictionary<string, int>>();
			foreach (KeyValuePair<string, object> Cache in Data) {

				Dictionary<string, object> PreviousCacheData = Cache.Value as Dictionary<string, object>;

				Dictionary<string, int> NewCache = new Dictionary<string, int>();
				foreach (KeyValuePair<string, object> Stat in PreviousCacheData) {
				 	// Deserialized numbers are not boxed ints, so each one is converted to int
				 	// through its string form.
				 	NewCache.Add(Stat.Key, int.Parse(Stat.Value.ToString()));
				}

				m_StatsData.Add(Cache.Key, NewCache);
			}
		}

		// This branch is reached only when nothing was loaded. A saved "{}" still yields an empty
		// dictionary and skips the seeding.
		if (m_StatsData == null) {
			Debug.LogWarning("No stats cache, or stats cache had no content, create new dictionary.");
			m_StatsData = new Dictionary<string, Dictionary<string, int>>();

			// The placeholder stat makes the first saved JSON contain a DAILY entry.
			AddToStats(DAILY_CHALLENGE_ID, "_cacheForce", 1);
			SaveStats();
		}
	}

	/// <summary>
	/// The value is credited to DAILY and to every event challenge where start &lt;= now &lt; end.
	/// For example, reporting ("jumps", 2) while two events are live raises three totals by 2 and
	/// saves three times.
	/// </summary>
	public void AddToStats(string lStatsKey, int lStatsValue) {
		AddToStats(DAILY_CHALLENGE_ID, lStatsKey, lStatsValue);
		
        FuzznetEventChallenge Challenge = null;
        for (int Index = 0; Index < ChallengeManager.Instance.EventChallenges.Count; Index++) {
        	Challenge = ChallengeManager.Instance.EventChallenges[Index] as FuzznetEventChallenge;
            if (Challenge != null && Challenge.GetEndTime() > EvneDor.FuzzNetTime.UtcNow && Challenge.GetStartTime() <= EvneDor.FuzzNetTime.UtcNow) {
            	AddToStats(Challenge.m_ChallengeID.ToString(), lStatsKey, lStatsValue);
            }
        }
	}

	/// <summary>
	/// A bucket is created the first time a challenge ID is used, and each call saves the whole map
	/// immediately.
	/// </summary>
	public void AddToStats(string lChallengeID, string lStatsKey, int lStatsValue) {
		Dictionary<string, int> ChallengeData = _GetChallengeStats(lChallengeID);
		if (ChallengeData == null) {
			ChallengeData = new Dictionary<string, int>();
			m_StatsData.Add(lChallengeID, ChallengeData);
		}

		if (ChallengeData.ContainsKey(lStatsKey)) {
			ChallengeData[lStatsKey] += lStatsValue;
		} else {
			ChallengeData.Add(lStatsKey, lStatsValue);
		}
		SaveStats();
	}

	public int GetStatsValue(string lChallengeID, string lStatID) {
		Dictionary<string, int> ChallengeData = _GetChallengeStats(lChallengeID);
		if (ChallengeData != null) {
			if (ChallengeData.ContainsKey(lStatID)) {
				return ChallengeData[lStatID];
			}
		}
		// -1 means the challenge or the stat is absent. It lets callers tell "never recorded"
		// apart from a stored 0.
		return -1;
	}

	/// <summary>
	/// Sums every stat whose key contains the substring. For example, with coins_a=3, coins_b=4 and
	/// gems=2, the query "coins" returns 7, while "boost" returns -1 because nothing matched.
	/// </summary>
	public int GetTotalStatValueForKeysContaining(string lChallengeID, string lStatsContaining) {
		Dictionary<string, int> ChallengeData = _GetChallengeStats(lChallengeID);
		if (ChallengeData != null) {
			int Total = -1;

			foreach (KeyValuePair<string, int> Stat in ChallengeData) {
				if (Stat.Key.Contains(lStatsContaining)) {
					if (Total == -1) {
						Total = 0;
					}
					Total += Stat.Value;
				}
			}

			return Total;
		}
		return -1;
	}

	/// <summary>
	/// The default -1 clears the key from DAILY and from every listed event challenge, whatever its
	/// time window. Nothing is saved here.
	/// </summary>
	public void ClearStatsValue(string lStatsKey, int lChallengeID = -1) {
		if (lChallengeID == -1) {
			Dictionary<string, int> ChallengeData = _GetChallengeStats(DAILY_CHALLENGE_ID);
			if (ChallengeData != null) {
				ChallengeData.Remove(lStatsKey);
			}

        	for (int Index = 0; Index < ChallengeManager.Instance.EventChallenges.Count; Index++) {
        		ChallengeData = _GetChallengeStats(ChallengeManager.Instance.EventChallenges[Index].m_ChallengeID.ToString());
				if (ChallengeData != null) {
					ChallengeData.Remove(lStatsKey);
				}
			}
		} else {
			Dictionary<string, int> ChallengeData = _GetChallengeStats(lChallengeID.ToString());
			if (ChallengeData != null) {
				ChallengeData.Remove(lStatsKey);
			}
		}
	}

	public void ResetDailyStats() {
		RemoveChallenge(DAILY_CHALLENGE_ID);
	}

	/// <summary>
	/// Only the in-memory map changes, so the removal persists only through a later SaveStats call.
	/// </summary>
	public void RemoveChallenge(string lChallengeID) {
		m_StatsData.Remove(lChallengeID);
	}

	private Dictionary<string, int> _GetChallengeStats(string lChallengeID) {
		if (m_StatsData == null) {
			Debug.LogError("Stats data is null.");
		}
		if (m_StatsData.ContainsKey(lChallengeID)) {
			return m_StatsData[lChallengeID];
		}

		return null;
	}

	public void SaveStats() {
		string SaveAsJSON = Json.Serialize(m_StatsData);
		Debug.LogWarning("STATS CACHE:\n" + SaveAsJSON);

		User.Instance.SetSetting(CHALLENGE_STATS_PREF_KEY, SaveAsJSON);
	}

	public void LogStatsForGiggles() {
		Debug.Log(Json.Serialize(m_StatsData));
	}
}
