/*
 * Fills the mission card groups from MissionManager's active missions and shows level and score
 * progress. While enabled, it listens for completed missions and swaps the matching group's top
 * card for the newly queued one. RefreshLevel compares the current score and level with the last
 * values it saw. From that it plays point or level-up feedback, and at the maximum multiplier it
 * hands a mystery box prize to whichever screen is active. The previous-value fields start at -1,
 * meaning nothing seen yet. OnEnable passes true so the first refresh only records a baseline.
 */
using System;
using System.Linq;
using UnityEngine;

internal class MissionsPage : MonoBehaviour
{
	[SerializeField]
	[Header("-= Mission Cards =-")]
	private MissionGroupDisplay[] m_CardGroups;

	[SerializeField]
	private bool m_AllowSkip;

	[Header("-= Progress Related =-")]
	[SerializeField]
	private UILabel m_LevelLabel;

	[SerializeField]
	private UILabel m_LevelLowLabel;

	[SerializeField]
	private VariableSegmentedProgress m_SegmentProgress;

	[SerializeField]
	private GameObject m_DiceSprite;

	[SerializeField]
	private GameObject m_StarSprite;

	[SerializeField]
	private ParticleSystem m_LevelUpParticles;

	[Header("-= Audio =-")]
	[SerializeField]
	private AudioClip m_LevelUpAudio;

	[SerializeField]
	private AudioClip m_PointIncreaseAudio;

	[SerializeField]
	private AudioSource m_Audio;

	private TweenScale m_LevelTween;

	private TweenColor m_LevelColourTween;

	private int m_PrevKnownLevel = -1;

	private int m_PrevKnownPoints = -1;

	protected virtual void OnEnable()
	{
		MissionGroup[] activeMissions = SingletonMonoBehaviour<MissionManager>.Instance.GetActiveMissions();
		// Groups are indexed by active mission, so m_CardGroups needs at least as many entries as
		// MissionManager returns.
		for (int i = 0; i < activeMissions.Length; i++)
		{
			this.m_CardGroups[i].Init(activeMissions[i].Missions, this.m_AllowSkip, true);
		}
		this.m_LevelTween = this.m_LevelLabel.GetComponent<TweenScale>();
		this.m_LevelColourTween = this.m_LevelLabel.GetComponent<TweenColor>();
		// Removing before adding keeps repeated enables from subscribing the handler twice.
		SingletonMonoBehaviour<MissionManager>.Instance.OnMissionComplete -= this.OnMissionComplete;
		SingletonMonoBehaviour<MissionManager>.Instance.OnMissionComplete += this.OnMissionComplete;
		this.RefreshLevel(true);
		if (this.m_LevelUpParticles != null)
		{
			this.m_LevelUpParticles.Stop();
		}
	}

	private void OnDisable()
	{
		SingletonMonoBehaviour<MissionManager>.Instance.OnMissionComplete -= this.OnMissionComplete;
		if (this.m_LevelUpParticles != null)
		{
			this.m_LevelUpParticles.Stop();
		}
	}

	private void OnMissionComplete(Mission lCompletedMission, Mission lNewQueuedMission)
	{
		for (int i = 0; i < this.m_CardGroups.Length; i++)
		{
			// Only a group whose top card is the completed mission changes, and the break limits
			// the swap to the first such group.
			if (lCompletedMission == this.m_CardGroups[i].GetTopMission())
			{
				this.m_CardGroups[i].PopTop();
				this.m_CardGroups[i].PushNew(lNewQueuedMission);
				break;
			}
		}
	}

	public void RefreshLevel(bool lNoPrizeInitialization = false)
	{
		this.m_LevelLowLabel.text = "x" + SingletonMonoBehaviour<MissionManager>.Instance.CurrentLevel;
		// The low label shows the current level and the main label shows the next one. For
		// example, level 3 below a maximum of 5 gives "x3" and "x4". Once the maximum is reached,
		// the dice sprite replaces the star and the main label is emptied.
		if (SingletonMonoBehaviour<MissionManager>.Instance.CurrentLevel < SingletonMonoBehaviour<HugoController>.Instance.m_maxScoreMultiplier)
		{
			this.m_DiceSprite.SetActive(false);
			if (this.m_StarSprite != null)
			{
				this.m_StarSprite.SetActive(true);
			}
			this.m_LevelLabel.gameObject.SetActive(true);
			this.m_LevelLabel.text = "x" + (SingletonMonoBehaviour<MissionManager>.Instance.CurrentLevel + 1);
		}
		else
		{
			if (this.m_StarSprite != null)
			{
				this.m_StarSprite.SetActive(false);
			}
			this.m_DiceSprite.SetActive(true);
			this.m_LevelLabel.text = string.Empty;
		}
		if (!lNoPrizeInitialization)
		{
			// The -1 check skips the point sound on the first refresh, when there is no earlier
			// score to compare against.
			if (this.m_PrevKnownPoints != -1 && SingletonMonoBehaviour<MissionManager>.Instance.CurrentScore > this.m_PrevKnownPoints && this.m_Audio != null)
			{
				this.m_Audio.clip = this.m_PointIncreaseAudio;
				this.m_Audio.Play();
			}
			// A score that drops also counts as a level-up. For example, previous points 9 and
			// current score 1 means the score wrapped into a new level, even if the level number
			// alone would not show it.
			if ((SingletonMonoBehaviour<MissionManager>.Instance.CurrentLevel > this.m_PrevKnownLevel && this.m_PrevKnownLevel != -1) || this.m_PrevKnownPoints > SingletonMonoBehaviour<MissionManager>.Instance.CurrentScore)
			{
				if (this.m_Audio != null)
				{
					this.m_Audio.clip = this.m_LevelUpAudio;
					this.m_Audio.Play();
				}
				if (this.m_LevelColourTween != null)
				{
					this.m_LevelColourTween.ResetToBeginning();
					this.m_LevelColourTween.PlayForward();
				}
				if (this.m_LevelTween != null)
				{
					this.m_LevelTween.ResetToBeginning();
					this.m_LevelTween.PlayForward();
				}
				if (this.m_LevelUpParticles != null)
				{
					this.m_LevelUpParticles.Stop();
					this.m_LevelUpParticles.Play();
				}
				// At or above the maximum multiplier a level-up grants a mystery box prize. It
				// goes to the open goals menu's rewards page, shown at once, or is queued on the
				// goals end screen, or else is recorded on HugoController.
				if (SingletonMonoBehaviour<MissionManager>.Instance.CurrentLevel >= SingletonMonoBehaviour<HugoController>.Instance.m_maxScoreMultiplier)
				{
					MysteryBox.PrizeInstance reward = UISingletonScreen<MysteryBoxRewardsPage>.Instance.m_MysteryBoxRequest_Quest.AddRandomPrize();
					if (UISingletonScreen<GoalsMenu>.Instance.IsScreenActive)
					{
						UISingletonScreen<MysteryBoxRewardsPage>.Instance.AddPendingMysteryBoxPrize(reward, null, false, null);
						UISingletonScreen<MysteryBoxRewardsPage>.Instance.ShowMenu();
					}
					else if (UISingletonScreen<GoalsEndScreen>.Instance.IsScreenActive)
					{
						UISingletonScreen<GoalsEndScreen>.Instance.AddMissionPrize(reward);
					}
					else
					{
						SingletonMonoBehaviour<HugoController>.Instance.AddMysteryBoxCollected(reward);
					}
				}
			}
		}
		// These values are stored after the feedback checks, so the next refresh compares against
		// this call's score and level.
		this.m_PrevKnownPoints = SingletonMonoBehaviour<MissionManager>.Instance.CurrentScore;
		this.m_PrevKnownLevel = SingletonMonoBehaviour<MissionManager>.Instance.CurrentLevel;
		// The bar has one segment per point needed for the current level and fills to the current
		// score.
		this.m_SegmentProgress.SegmentCount = SingletonMonoBehaviour<MissionManager>.Instance.PointsForCurrentLevel;
		this.m_SegmentProgress.Value = SingletonMonoBehaviour<MissionManager>.Instance.CurrentScore;
	}

	public void PopMissionFromGroup(Mission lMission)
	{
		for (int i = 0; i < this.m_CardGroups.Length; i++)
		{
			// Only the top card of a group can be popped, and a mission that is top of no group is
			// logged as an error.
			if (this.m_CardGroups[i].GetTopMission() == lMission)
			{
				this.m_CardGroups[i].PopTop();
				return;
			}
		}
		Debug.LogError("Unable to pop mission from group, mission did not appear as top mission on any group.");
	}
}
