/*
 * The trolley the player rides in game (TrolleyManager's handler). On top of TrolleyBase's loading
 * and tinting it shows the trollcopter rig while the player flies: the small rig for a respawn
 * flight, the large one for a boost. WorldTint takes the track's current tint, and Reset puts the
 * trolley back on the ground at the end of a run.
 */
using UnityEngine;

public class TrolleyGame : TrolleyBase
{
	public GameObject m_TrollCopter;
	public GameObject m_TrollCopterLarge;

	public override void Awake()
	{
		base.Awake();
		SetCopters(false, false);
	}

	public void Reset()
	{
		TrollCopterState(false, false);
	}

	public void TrollCopterState(bool lActive, bool lLarge)
	{
		SetCopters(lActive && !lLarge, lActive && lLarge);
	}

	public void WorldTint()
	{
		if (TrackTintMgr.Instance != null)
		{
			TrolleyTint(TrackTintMgr.Instance.CurrentTint);
		}
	}

	void SetCopters(bool lSmall, bool lLarge)
	{
		if (m_TrollCopter != null)
		{
			m_TrollCopter.SetActive(lSmall);
		}

		if (m_TrollCopterLarge != null)
		{
			m_TrollCopterLarge.SetActive(lLarge);
		}
	}
}
