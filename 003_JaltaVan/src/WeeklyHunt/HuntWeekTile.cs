/*
 * Renders one hunt week as a tile, showing only one of three child layouts (previous, current,
 * pending), chosen by the week's activity. SetWeek must run first: it stores the week and the
 * chosen layout, which UpdateCollectButton, the collect callback and Update's per-frame countdown
 * all read. SetupHuntTable builds one tile per week, and collecting goes through WeeklyHuntMgr
 * before the tile re-reads the week's flags.
 */
using System;
using UnityEngine;

namespace WeeklyHunt
{
	public class HuntWeekTile : MonoBehaviour
	{
		[Header("Week Tile Roots")]
		[SerializeField]
		private HuntWeekSubTile m_RootPrevious;

		[SerializeField]
		private HuntWeekSubTile m_RootActive;

		[SerializeField]
		private HuntWeekSubTile m_RootPending;

		private HuntWeek m_TargetWeek;

		private HuntWeekSubTile m_ActiveTile;

		public void SetWeek(HuntWeek lTargetWeek, int lWeekNum)
		{
			m_TargetWeek = lTargetWeek;
			switch (lTargetWeek.Activity)
			{
			case HuntWeek.eActivity.Previous:
				m_ActiveTile = m_RootPrevious;
				break;
			case HuntWeek.eActivity.Current:
				m_ActiveTile = m_RootActive;
				break;
			case HuntWeek.eActivity.Pending:
				m_ActiveTile = m_RootPending;
				break;
			}
			m_RootPrevious.gameObject.SetActive(m_RootPrevious == m_ActiveTile);
			m_RootActive.gameObject.SetActive(m_RootActive == m_ActiveTile);
			m_RootPending.gameObject.SetActive(m_RootPending == m_ActiveTile);
			// The week index is zero-based, so index 0 is passed to the localised format as 1.
			m_ActiveTile.m_Title.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Week_X), lWeekNum + 1);
			if (lTargetWeek.Activity == HuntWeek.eActivity.Previous || lTargetWeek.Activity == HuntWeek.eActivity.Current)
			{
				RewardUIData rewardUIData = SingletonMonoBehaviour<WeeklyHuntMgr>.Instance.GetRewardUIData(m_TargetWeek.Reward);
				// Exactly 1 uses the singular sprite and name; any other amount uses the plural
				// ones, with the amount as the first format argument.
				if (m_TargetWeek.Reward.Amount == 1)
				{
					SingletonMonoBehaviour<UI>.Instance.SetSprite(m_ActiveTile.m_RewardSprite, rewardUIData.SpriteNameSingle);
					m_ActiveTile.m_RewardName.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Hunt_RewardName_Singular), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(rewardUIData.LocalisedNameSingular));
				}
				else
				{
					SingletonMonoBehaviour<UI>.Instance.SetSprite(m_ActiveTile.m_RewardSprite, rewardUIData.SpriteNameMultiple);
					m_ActiveTile.m_RewardName.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Hunt_RewardName_Plural), m_TargetWeek.Reward.Amount, SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(rewardUIData.LocalisedNamePlural));
				}
				// For example, Progress 7 of 10 target tokens gives "7/10" and a bar value of 0.7;
				// Progress 12 gives "12/10", but the bar is clamped to 1.
				string lProgressText = $"{lTargetWeek.Progress}/{lTargetWeek.Reward.TargetTokens}";
				for (int i = 0; i < m_ActiveTile.m_ProgressLabels.Length; i++)
				{
					m_ActiveTile.m_ProgressLabels[i].text = lProgressText;
				}
				m_ActiveTile.m_ProgressBar.SetValue(Mathf.Clamp01((float)lTargetWeek.Progress / (float)lTargetWeek.Reward.TargetTokens), 0f);
				if (lTargetWeek.Activity == HuntWeek.eActivity.Current)
				{
					m_ActiveTile.m_TimeLeft.gameObject.SetActive(value: true);
				}
				else
				{
					// In this branch the week is Previous, so the incomplete marker shows exactly
					// when the past week was not completed.
					m_ActiveTile.m_IncompleteSprite.gameObject.SetActive(lTargetWeek.Activity == HuntWeek.eActivity.Previous && !lTargetWeek.IsComplete);
				}
				UpdateCollectButton();
				// NGUI resolves this delegate by method name, so renaming OnCollectCallback breaks
				// the button; clearing first keeps repeated SetWeek calls from stacking handlers.
				EventDelegate item = new EventDelegate(this, "OnCollectCallback");
				m_ActiveTile.m_CollectButton.onClick.Clear();
				m_ActiveTile.m_CollectButton.onClick.Add(item);
			}
			else
			{
				// Pending weeks show only the token target; reward, progress and the collect
				// button are left unset.
				m_ActiveTile.m_PendingTarget.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Hunt_CollectXToken), lTargetWeek.Reward.TargetTokens);
			}
		}

		private void UpdateCollectButton()
		{
			// The button appears only for a complete, uncollected week and replaces the progress
			// bar; once collected, the complete sprite shows instead.
			bool lCanCollect = m_TargetWeek.IsComplete && !m_TargetWeek.RewardCollected;
			m_ActiveTile.m_ProgressBar.gameObject.SetActive(!lCanCollect);
			m_ActiveTile.m_CollectButton.gameObject.SetActive(lCanCollect);
			m_ActiveTile.m_CompleteSprite.gameObject.SetActive(m_TargetWeek.IsComplete && m_TargetWeek.RewardCollected);
		}

		public void OnCollectCallback()
		{
			SingletonMonoBehaviour<WeeklyHuntMgr>.Instance.CollectReward(m_TargetWeek);
			UpdateCollectButton();
		}

		private void Update()
		{
			// Layouts without a time-left widget skip the countdown, and a passed end time hides
			// the widget.
			if (m_ActiveTile.m_TimeLeft != null)
			{
				TimeSpan timeSpan = m_TargetWeek.EndDateUTC - DateTime.UtcNow;
				if (timeSpan.TotalMilliseconds > 0.0)
				{
					m_ActiveTile.m_TimeLeft.gameObject.SetActive(value: true);
					m_ActiveTile.m_TimeLeft.UpdateTimeLeft(timeSpan);
				}
				else
				{
					m_ActiveTile.m_TimeLeft.gameObject.SetActive(value: false);
				}
			}
		}

		public static void SetupHuntTable(HuntWeekTile lTilePrefab, Hunt lHunt, UITable lTable)
		{
			// Old children are destroyed first so rebuilding does not duplicate tiles; Reposition
			// runs once, after every tile is attached.
			Generic.DestroyChildren(lTable.transform);
			for (int i = 0; i < lHunt.NumWeeks; i++)
			{
				HuntWeekTile component = UnityEngine.Object.Instantiate(lTilePrefab.gameObject).GetComponent<HuntWeekTile>();
				component.name = lTilePrefab.name + " " + (i + 1);
				component.SetWeek(lHunt.GetWeek(i), i);
				Generic.ObjectAttach(component.transform, lTable.transform);
			}
			lTable.Reposition();
		}
	}
}
