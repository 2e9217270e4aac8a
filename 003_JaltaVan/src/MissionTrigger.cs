/*
 * Adds one to the score of the configured objective whenever any collider enters.
 */
using UnityEngine;

public class MissionTrigger : MonoBehaviour 
{
	[SerializeField]
	private Mission.EObjectiveType m_Quest;

	public void OnTriggerEnter(Collider other)
	{
		SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(m_Quest, 1);
	}
}
