/*
 * Shows the current speed level from MissionManager as a localised name, a rotated speedometer
 * needle and a matching icon. The display refreshes each time the object is enabled, and each part
 * is skipped when its reference is not assigned.
 */
using UnityEngine;

public class QuestSpeedLevel : MonoBehaviour
{
	public UILabel m_LevelName;

	public UISprite m_LevelIcon;

	public Transform m_Speedomiter;

	public float m_StartRotation = 180f;

	public float m_SegmentRotation = 10f;

	private void OnEnable()
	{
		this.ResetUI();
	}

	public void ResetUI()
	{
		if (this.m_LevelName != null)
		{
			this.m_LevelName.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(SingletonMonoBehaviour<MissionManager>.Instance.SpeedLevelName);
		}
		if (this.m_Speedomiter != null)
		{
			// The needle turns about the z axis by one segment step per level. For example, index
			// 3 gives 180 + 10 × 3 = 210 degrees.
			this.m_Speedomiter.localRotation = Quaternion.Euler(0f, 0f, this.m_StartRotation + this.m_SegmentRotation * (float)SingletonMonoBehaviour<MissionManager>.Instance.SpeedLevelIndex);
		}
		if (this.m_LevelIcon != null)
		{
			// The sprite name is built from the index, so index 3 looks up "speedLevel3".
			SingletonMonoBehaviour<UI>.Instance.SetSprite(this.m_LevelIcon, string.Format("speedLevel{0}", SingletonMonoBehaviour<MissionManager>.Instance.SpeedLevelIndex));
		}
	}
}
