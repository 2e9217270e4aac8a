/*
 * Serializable holder of a fixed-size mission array that works as a queue: new missions enter at
 * the end and push the oldest out of slot 0. It round-trips through JSON, rebuilding missions from
 * MissionManager's pool by name, and PopulateNulls fills any slot the pool could not supply.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class MissionGroup
{
	public const int MISSIONS_PER_GROUP = 1;

	public string m_debugName = string.Empty;
	public Mission[] m_missions = new Mission[MISSIONS_PER_GROUP];
	public const int kVersion = 1;

	public MissionGroup()
	{
		m_missions = new Mission[MISSIONS_PER_GROUP];
	}

	public Mission TopMission
	{
		get
		{
			return m_missions[0];
		}
	}

	public Mission[] Missions
	{
		get
		{
			return m_missions;
		}
	}

	public void PushMission(Mission lNewMission)
	{
		if(lNewMission == null)
		{
			return;
		}

		lNewMission.ResetMission();

		// Shifts each mission one slot toward 0, dropping the first. With MISSIONS_PER_GROUP of 1
		// the loop does not run and the new mission simply replaces slot 0.
		for(int i = 0; i < m_missions.Length - 1; i++)
		{
			m_missions[i] = m_missions[i + 1];
		}

		m_missions[m_missions.Length - 1] = lNewMission;
	}
	
	public Mission GetMission(string lMissionName)
	{
		for(int i = 0; i < m_missions.Length; ++i)
		{
			// Expects every slot to be filled, as after PopulateNulls; returns the first name
			// match or null.
			if(m_missions[i].m_Name.Equals(lMissionName))
			{
				return m_missions[i];
			}
		}

		return null;
	}

	public string[] GetGroupIDs()
	{
		string[] retList = new string[m_missions.Length];
		for(int i = 0; i < m_missions.Length; ++i)
			retList[i] = m_missions[i].m_Name;

		return retList;
	}

	public void ResetSessionProgress()
	{
		for(int i = 0; i < m_missions.Length; ++i)
		{
			if(m_missions[i].m_MissionLength == Mission.EMissionLength.k_oneSession)
			{
				m_missions[i].ResetProgress();
			}
		}
	}

	public void ToJSON(JSONBuilder builder)
	{
		builder.BeginObject();
		builder.AppendValue("kVersion", kVersion);
		builder.AppendValue("m_debugName", m_debugName);
		builder.BeginArray("m_missions");
		for (int i = 0; i < m_missions.Length; i++)
		{
			builder.BeginArrayElement();
			m_missions[i].ParametersToJSON(builder);
			builder.EndArrayElement();
		}
		builder.EndArray();
		builder.EndObject();
	}
	
	public bool FromJSON(string json)
	{
		if (string.IsNullOrEmpty(json))
		{
			return false;
		}
		
		Dictionary<string,object> jsonMissionGroup = (Dictionary<string,object>)MiniJSON.Json.Deserialize(json);
		// MiniJSON yields integers as boxed long, so the value must be unboxed as long before
		// narrowing to int.
		int lMissionVersion = (int)(long)jsonMissionGroup["kVersion"];
		this.m_debugName = (string)jsonMissionGroup["m_debugName"];
		List<object> tempMissionList = (List<object>)jsonMissionGroup["m_missions"];
		// The array takes the saved length, which may differ from MISSIONS_PER_GROUP.
		this.m_missions = new Mission[tempMissionList.Count];
		for (int i = 0; i < m_missions.Length; i++)
		{
			Dictionary<string, object> missionJson = (Dictionary<string, object>)tempMissionList[i];
			this.m_missions[i] = SingletonMonoBehaviour<MissionManager>.Instance.GetMissionFromPool(missionJson["m_Name"] as string);
            // Names missing from the pool leave a null slot for PopulateNulls to fill.
            if (this.m_missions[i] != null)
            {
                this.m_missions[i].RestoreFromJSON(missionJson);
            }
		}
		
		return true;
	}

	public void PopulateNulls()
	{
		for(int i = 0; i < m_missions.Length; ++i)
		{
			if(m_missions[i] == null)
			{
				m_missions[i] = SingletonMonoBehaviour<MissionManager>.Instance.PopRandomPooledMission(0);
				m_missions[i].ResetMission();
			}
		}
	}
}
