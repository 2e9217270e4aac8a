/*
 * Holds twitch animation names, an idle animation and a min–max range for random timing.
 */
using UnityEngine;

[System.Serializable]
public class TwitchInfo
{
	public float m_MinTime;
	public float m_MaxTime;
	public string m_IdleAnimation = string.Empty;
	public string[] m_TwitchList;
	
	public float RandomTIme()
	{
		return Random.Range(m_MinTime,m_MaxTime);
	}
}
