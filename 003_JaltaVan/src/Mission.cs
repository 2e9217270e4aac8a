/*
 * Tracks progress on one player objective as a float counter capped at a target taken from
 * m_ScalingTarget. Gameplay drives the counter through increments, pickup use, combo maxima or a
 * per-frame timer, and each of these clamps the counter, saves through MissionManager, then runs
 * CheckForCompletion. CheckForCompletion queues a toast once and latches m_Complete, after which
 * further progress is ignored. Progress is persisted by ParametersToJSON and RestoreFromJSON or
 * set from a remaining count by SetFromUserStore, and the display text and icon come from
 * localisation keys and sprite names chosen by objective type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Mission
{
	public enum EObjectiveType
	{
		k_slam,
		k_completeDailyChallenge,
		k_jump,
		k_runInSameLane,
		k_visit,
		k_collectPoints,
		k_collectCoins,
		k_collectPickups,
		k_collectSpeficicPickup,
		k_roll,
		k_dirt,
		k_coinMagnet,
		k_jumpCroco,
		k_spendCoins,
		k_triggerRevivals,
		k_boostStart,
		k_jumpBoulder,
		k_laneChange,
		k_flyThroughRings,
		k_highJump,
		k_bossHugo,
		k_bossHugolina,
		k_jumpSmallObstacles,
		k_duckSmallObstacles,
		k_findHiddenRoutes,
		k_noCoinsDistance,
		k_collectStarBags,
		k_defeatScylla
	}

	public enum EMissionLength
	{
		k_oneSession,
		k_multipleSessions
	}

	public enum EMissionType
	{
		Short,
		Medium,
		Long,
		Rare
	}

	public enum EMissionBonus
	{
		None,
		Gems,
		Coins,
		MysteryBox_Green,
		MysteryBox_Red,
		MysteryBox_Gold
	}

	public string m_Name = string.Empty;

	public EObjectiveType m_ObjectiveType = EObjectiveType.k_collectCoins;

	public EMissionLength m_MissionLength;

	public EMissionType m_MissionType;

	/// <summary>
	/// One target per band of five levels, indexed by GetScaledTarget; it must hold at least one
	/// element or the lookup index becomes -1 and throws.
	/// </summary>
	public int[] m_ScalingTarget = new int[0];

	/// <summary>
	/// For k_collectSpeficicPickup this holds an ePickups value, matched in UsedPickup and used to
	/// pick the text and icon.
	/// </summary>
	public int m_Param2;

	public bool m_ChinaSafe;

	public EMissionBonus m_Bonus;

	public int m_BonusCount;

	/// <summary>
	/// Float so UpdateTimedMission can add seconds; the other callers add whole counts.
	/// </summary>
	private float m_Counter;

	/// <summary>
	/// Latched by CheckForCompletion or SkipMission; cleared only by ResetMission, SetFromUserStore
	/// or RestoreFromJSON.
	/// </summary>
	private bool m_Complete;

	/// <summary>
	/// Read by UpdateTimedMission; StartTimedMission sets it only for same-lane objectives,
	/// StartSkateboard for any objective.
	/// </summary>
	private bool m_TimerStarted;

	public float CurrentCounter => m_Counter;

	public int GetSkipCost => SingletonMonoBehaviour<MissionManager>.Instance.SkipCost(m_MissionType);

	public Mission()
	{
		// These replace the field initialisers, so a new mission is a multi-session coin-magnet
		// objective with target 1.
		m_ObjectiveType = EObjectiveType.k_coinMagnet;
		m_MissionLength = EMissionLength.k_multipleSessions;
		m_ScalingTarget = new int[1]
		{
			1
		};
		m_Param2 = 1;
		m_Counter = 0f;
		m_Complete = false;
		m_TimerStarted = false;
	}

	/// <summary>
	/// Copies progress as well as definition; m_ScalingTarget is a shared array reference, so
	/// changing its elements affects both missions.
	/// </summary>
	public Mission Clone()
	{
		Mission mission = new Mission();
		mission.m_Name = m_Name;
		mission.m_ObjectiveType = m_ObjectiveType;
		mission.m_MissionLength = m_MissionLength;
		mission.m_MissionType = m_MissionType;
		mission.m_ScalingTarget = m_ScalingTarget;
		mission.m_Param2 = m_Param2;
		mission.m_ChinaSafe = m_ChinaSafe;
		mission.m_Bonus = m_Bonus;
		mission.m_BonusCount = m_BonusCount;
		mission.m_Complete = m_Complete;
		mission.m_Counter = m_Counter;
		mission.m_TimerStarted = m_TimerStarted;
		return mission;
	}

	/// <summary>
	/// Only name, progress and mission type are written; objective, targets and bonus come from the
	/// mission definition.
	/// </summary>
	public void ParametersToJSON(JSONBuilder json)
	{
		json.BeginObject();
		json.AppendValue("m_Name", m_Name);
		json.AppendValue("m_Counter", m_Counter);
		json.AppendValue("m_Complete", m_Complete);
		json.AppendValue("m_MissionType", m_MissionType.ToString());
		json.EndObject();
	}

	public void RestoreFromJSON(Dictionary<string, object> dict)
	{
		// JSON numbers arrive as double, hence the double cast before narrowing; a missing
		// m_Counter or m_Complete key throws KeyNotFoundException.
		m_Counter = (float)(double)dict["m_Counter"];
		m_Complete = (bool)dict["m_Complete"];
		// m_MissionType is optional; when absent the current type stays.
		if (dict.ContainsKey("m_MissionType"))
		{
			m_MissionType = (EMissionType)Enum.Parse(typeof(EMissionType), dict["m_MissionType"] as string);
		}
	}

	public int GetScaledTarget()
	{
		// Level 1 always selects element 0, and every completion check in this class uses this
		// overload.
		return GetScaledTarget(1);
	}

	public int GetScaledTarget(int lLevel)
	{
		// Example: level 12 gives (11/5)=2.2, floored to 2; level 0 gives -0.2, floored to -1 and
		// clamped to 0; levels beyond the array use its last element.
		return m_ScalingTarget[Mathf.Clamp(Mathf.FloorToInt((float)(lLevel - 1) / 5f), 0, m_ScalingTarget.Length - 1)];
	}

	public int GetPoints()
	{
		switch (m_MissionType)
		{
		case EMissionType.Short:
			return 1;
		case EMissionType.Medium:
			return 2;
		case EMissionType.Long:
			return 3;
		case EMissionType.Rare:
			// Rare missions score like Short ones.
			return 1;
		default:
			return 1;
		}
	}

	public void ForceComplete()
	{
		// If the mission was already complete no second toast is queued.
		m_Counter = GetScaledTarget();
		if (!m_Complete)
		{
			CheckForCompletion();
		}
	}

	internal void IncrementMissionScore(int inc)
	{
		// A zero increment returns early, so no save is done; a negative one is not rejected and
		// lowers the counter.
		if (m_Complete || inc == 0)
		{
			return;
		}
		m_Counter += inc;
		// Caps only upward, so the counter never passes the target here.
		m_Counter = Mathf.Min(m_Counter, GetScaledTarget());
		SingletonMonoBehaviour<MissionManager>.Instance.SaveActiveMissionGroups(false);
		CheckForCompletion();
	}

	internal void UsedPickup(ePickups pickupType, int inc)
	{
		if (m_Complete || inc == 0)
		{
			return;
		}
		// A non-matching pickup adds nothing but still clamps, saves and checks completion.
		if (m_Param2 == (int)pickupType)
		{
			m_Counter += inc;
		}
		m_Counter = Mathf.Min(m_Counter, GetScaledTarget());
		SingletonMonoBehaviour<MissionManager>.Instance.SaveActiveMissionGroups(false);
		CheckForCompletion();
	}

	public void SetGrindComboMax(int combo)
	{
		// Keeps the best combo rather than a sum: counter 3, combo 5, target 4 gives counter 4 and
		// completes.
		if (!m_Complete && combo > m_Counter)
		{
			m_Counter = Mathf.Min(combo, GetScaledTarget());
			SingletonMonoBehaviour<MissionManager>.Instance.SaveActiveMissionGroups(false);
			CheckForCompletion();
		}
	}

	public void StartTimedMission()
	{
		if (m_ObjectiveType == EObjectiveType.k_runInSameLane)
		{
			m_TimerStarted = true;
		}
	}

	public void StopTimedMission()
	{
		if (m_ObjectiveType == EObjectiveType.k_runInSameLane)
		{
			m_TimerStarted = false;
		}
	}

	public void ResetTimedMission()
	{
		if (m_ObjectiveType == EObjectiveType.k_runInSameLane)
		{
			// Clears progress but not m_Complete, so a finished timed mission stays finished.
			m_Counter = 0f;
		}
	}

	internal void UpdateTimedMission()
	{
		if (!m_Complete && m_TimerStarted)
		{
			// Adds the frame's seconds without clamping, so the counter can slightly exceed the
			// target; the toast shows the truncated value.
			m_Counter += Time.deltaTime;
			SingletonMonoBehaviour<MissionManager>.Instance.SaveActiveMissionGroups(false);
			CheckForCompletion();
		}
	}

	private void CheckForCompletion()
	{
		if (IsComplete() && !m_Complete)
		{
			// The toast is queued before latching, and the latch stops any repeat.
			PushToast();
			m_Complete = true;
		}
	}

	public void PushToast()
	{
		SingletonMonoBehaviour<ToastManager>.Instance.QueueToast(ToastMessageData.CreateMessage(GetMissionText(), GetSpriteName(), null, null, null, GetScaledTarget(), (int)m_Counter));
	}

	internal bool IsComplete()
	{
		// True when the counter reaches the target or the mission was latched, e.g. by
		// SkipMission.
		return m_Counter >= (float)GetScaledTarget() || m_Complete;
	}

	public int GetRemain(bool inSession = false)
	{
		if (m_Complete)
		{
			return 0;
		}
		// Example with target 10 and counter 4: multi-session or in-session returns 6, a
		// one-session mission outside a session returns 10.
		if (m_MissionLength == EMissionLength.k_multipleSessions || inSession)
		{
			return GetScaledTarget() - (int)m_Counter;
		}
		return m_Complete ? 0 : GetScaledTarget();
	}

	public void SetFromUserStore(int value, bool complete)
	{
		if (m_MissionLength == EMissionLength.k_oneSession)
		{
			m_Counter = 0f;
		}
		// value is a remaining count: target 10 and value 3 give counter 7.
		m_Counter = GetScaledTarget() - value;
		m_Complete = complete;
	}

	internal void ResetProgress()
	{
		// Completed missions keep their counter so they still report full progress.
		if (!m_Complete)
		{
			m_Counter = 0f;
		}
	}

	public void ResetMission()
	{
		m_Counter = 0f;
		m_Complete = false;
	}

	internal void SkipMission()
	{
		// Completes without CheckForCompletion, so no toast is queued.
		m_Complete = true;
		m_Counter = GetScaledTarget();
	}

	internal void StartSkateboard()
	{
		// Unlike StartTimedMission this ignores objective type, so UpdateTimedMission then counts
		// seconds for any objective.
		m_TimerStarted = true;
	}

	internal void CancelSkateboard()
	{
		m_TimerStarted = false;
	}

	public string GetMissionText()
	{
		// "Null" stays only for a value outside the enum, since every member has a case below.
		string str = "Null";
		string stringToAdd = null;
		switch (m_ObjectiveType)
		{
		case EObjectiveType.k_completeDailyChallenge:
			str = "Missions_DailyChallenge";
			break;
		case EObjectiveType.k_jump:
			str = "Missions_Jump";
			break;
		case EObjectiveType.k_runInSameLane:
			str = "Missions_StaySameLane";
			break;
		case EObjectiveType.k_collectPoints:
			str = "Missions_ScorePoints";
			break;
		case EObjectiveType.k_collectCoins:
			str = "Missions_CollectCoins";
			break;
		case EObjectiveType.k_collectPickups:
			str = "Missions_PickupPowerups";
			break;
		case EObjectiveType.k_collectSpeficicPickup:
		{
			str = "Missions_PickupSpecificPowerup";
			ePickups ePickups = (ePickups)m_Param2;
			// The pickup name is localised separately and passed as format argument {1}.
			stringToAdd = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(ePickups.ToString());
			break;
		}
		case EObjectiveType.k_roll:
			str = "Missions_RollInLane";
			break;
		case EObjectiveType.k_coinMagnet:
			str = "Missions_CoinsWithMagnet";
			break;
		case EObjectiveType.k_spendCoins:
			str = "Missions_SpendCoins";
			break;
		case EObjectiveType.k_triggerRevivals:
			str = "Missions_TriggerRevival";
			break;
		case EObjectiveType.k_boostStart:
			str = "Missions_BoostStart";
			break;
		case EObjectiveType.k_flyThroughRings:
			str = "Missions_FlyThroughRings";
			break;
		case EObjectiveType.k_jumpSmallObstacles:
			str = "Missions_JumpObstacles";
			break;
		case EObjectiveType.k_duckSmallObstacles:
			str = "Missions_DuckObstacles";
			break;
		case EObjectiveType.k_findHiddenRoutes:
			str = "Missions_FindHiddenRoutes";
			break;
		case EObjectiveType.k_noCoinsDistance:
			str = "Missions_CollectNoCoins";
			break;
		case EObjectiveType.k_highJump:
			str = "Missions_HighJump";
			break;
		case EObjectiveType.k_slam:
			str = "Missions_Slam";
			break;
		case EObjectiveType.k_visit:
			str = "Missions_Vist";
			break;
		case EObjectiveType.k_dirt:
			str = "Missions_Dirt";
			break;
		case EObjectiveType.k_jumpBoulder:
			str = "Missions_JumpBolder";
			break;
		case EObjectiveType.k_jumpCroco:
			str = "Missions_JumpCroco";
			break;
		case EObjectiveType.k_laneChange:
			str = "Missions_LaneChange";
			break;
		case EObjectiveType.k_bossHugo:
			str = "Missions_BossHugo";
			break;
		case EObjectiveType.k_bossHugolina:
			str = "Missions_BossHugolina";
			break;
		case EObjectiveType.k_defeatScylla:
			str = "Missions_DefeatScylla";
			break;
		case EObjectiveType.k_collectStarBags:
			str = "Missions_CollectStarBag";
			break;
		default:
			Debug.Log("Mission without text description");
			break;
		}
		// One-session missions use a key with the OneRun suffix, except the no-coins objective,
		// which keeps its base key.
		if (m_MissionLength == EMissionLength.k_oneSession && m_ObjectiveType != EObjectiveType.k_noCoinsDistance)
		{
			str += "OneRun";
		}
		if (stringToAdd != null)
		{
			return string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(str), new object[2]
			{
				GetScaledTarget(),
				stringToAdd
			});
		}
		// The localised string receives the scaled target as {0}.
		return string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(str), GetScaledTarget());
	}

	public string GetSpriteName()
	{
		switch (m_ObjectiveType)
		{
		case EObjectiveType.k_completeDailyChallenge:
			return "Icon_DailyChallenge";
		case EObjectiveType.k_collectPoints:
			return "Icon_Graphic_Score";
		case EObjectiveType.k_noCoinsDistance:
			return "Icon_Graphic_NoStars";
		case EObjectiveType.k_collectCoins:
		case EObjectiveType.k_spendCoins:
			return "Icon_Graphic_Coin";
		case EObjectiveType.k_flyThroughRings:
			return "Icon_Graphic_Trollcopter";
		case EObjectiveType.k_collectSpeficicPickup:
		{
			// Pickups without an icon here fall through to the fallback sprite below.
			ePickups ePickups = (ePickups)m_Param2;
			switch (ePickups)
			{
			case ePickups.Magnet:
				return "Icon_Graphic_Magnet";
			case ePickups.Trollcopter:
				return "Icon_Graphic_Trollcopter";
			case ePickups.ScoreMultiplier:
				return "Icon_Graphic_ScoreMultiplier";
			case ePickups.DoubleJump:
				return "Icon_Graphic_DoubleJump";
			case ePickups.CoinJump:
				return "Icon_Graphic_CoinJump";
			}
			return "close symbol";
		}
		case EObjectiveType.k_collectPickups:
			return "Icon_Graphic_BoostMenu";
		case EObjectiveType.k_coinMagnet:
			return "Icon_Graphic_Magnet";
		case EObjectiveType.k_jump:
		case EObjectiveType.k_jumpSmallObstacles:
			return "Icon_Graphic_Jump";
		case EObjectiveType.k_roll:
		case EObjectiveType.k_duckSmallObstacles:
			return "Icon_Graphic_Duck";
		case EObjectiveType.k_findHiddenRoutes:
			return "Icon_Graphic_HiddenRoute";
		case EObjectiveType.k_boostStart:
			return "Icon_Graphic_BoostStart";
		case EObjectiveType.k_runInSameLane:
			return "Icon_Graphic_Time";
		case EObjectiveType.k_triggerRevivals:
			return "Icon_Retry_Off";
		case EObjectiveType.k_highJump:
			return "Icon_Graphic_DoubleJump";
		case EObjectiveType.k_slam:
			return "Icon_Graphic_Slam";
		case EObjectiveType.k_visit:
			return "Icon_Graphic_Visit";
		case EObjectiveType.k_dirt:
			return "Icon_Graphic_Dirt";
		case EObjectiveType.k_jumpBoulder:
			return "Icon_Graphic_JumpBoulder";
		case EObjectiveType.k_jumpCroco:
			return "Icon_Graphic_JumpCroco";
		case EObjectiveType.k_laneChange:
			return "Icon_Graphic_LaneChange";
		case EObjectiveType.k_bossHugo:
			return "Icon_Graphic_BossHugo";
		case EObjectiveType.k_bossHugolina:
			return "Icon_Graphic_BossHugolina";
		case EObjectiveType.k_collectStarBags:
			return "Icon_Graphic_Starbag";
		case EObjectiveType.k_defeatScylla:
			return "schylla power bar bg";
		default:
			return "close symbol";
		}
	}
}
