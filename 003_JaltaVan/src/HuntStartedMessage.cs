/*
 * Pop-up announcing a new or final hunt week, shown through the message system when
 * ReadyToDisplayMessage allows it. Showing it builds the week table, and hiding it marks the
 * active week as notified so that week is not announced again.
 */
using System;
using MessageScreens;
using UnityEngine;
using WeeklyHunt;

public class HuntStartedMessage : UIScreen, IMessage
{
	[Header("Hunt")]
	[SerializeField]
	private UILabel m_HeadlineLabel;

	[SerializeField]
	private UITable m_WeekTable;

	[SerializeField]
	private HuntWeekTile m_HuntWeekTilePrefab;

	private Hunt m_TargetHunt;

	private HuntWeek m_TargetWeek;

	/// <summary>
	/// Set by OnTestMessage to force display while a current week exists; cleared on hide.
	/// </summary>
	private bool m_TestMessagePending;

	bool IMessage.IsScreenActive => IsScreenActive;

	protected override string m_ScreenName => base.name;

	public void MessageSetup(MessageManager.MessageData pMsg)
	{
	}

	public override void ShowMenu()
	{
		base.ShowMenu();
	}

	public override void ShowMenu_InvokeNextFrame()
	{
		// Assumes an active hunt with an active week, which ReadyToDisplayMessage checks before
		// display.
		m_TargetHunt = SingletonMonoBehaviour<WeeklyHuntMgr>.Instance.ActiveHunt;
		m_TargetWeek = m_TargetHunt.GetActiveWeek();
		int activeWeekIndex = m_TargetHunt.GetActiveWeekIndex();
		// With 4 weeks, index 3 is the last one and gets the final-week headline.
		if (activeWeekIndex == m_TargetHunt.NumWeeks - 1)
		{
			m_HeadlineLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Hunt_FinalWeek);
		}
		else
		{
			m_HeadlineLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Hunt_NewWeek);
		}
		HuntWeekTile.SetupHuntTable(m_HuntWeekTilePrefab, m_TargetHunt, m_WeekTable);
	}

	public override void HideMenu()
	{
		base.HideMenu();
		m_TargetWeek.NotifiedOfStart = true;
		m_TestMessagePending = false;
	}

	public bool ReadyToDisplayMessage()
	{
		Hunt activeHunt = SingletonMonoBehaviour<WeeklyHuntMgr>.Instance.ActiveHunt;
		if (activeHunt == null)
		{
			return false;
		}
		HuntWeek activeWeek = activeHunt.GetActiveWeek();
		if (activeWeek != null && activeWeek.Activity == HuntWeek.eActivity.Current)
		{
			if (m_TestMessagePending)
			{
				return true;
			}
			// A week that is already complete or has more than 1 token of progress is not
			// announced; otherwise it must be unnotified with more than an hour left.
			if (activeWeek.IsComplete || activeWeek.Progress > 1)
			{
				return false;
			}
			if (!activeWeek.NotifiedOfStart && (activeWeek.EndDateUTC - DateTime.UtcNow).TotalHours > 1.0)
			{
				return true;
			}
		}
		return false;
	}

	public void OnMessageManagerWillShow()
	{
	}

	public void OnTestMessage(out object pMessageData)
	{
		pMessageData = null;
		m_TestMessagePending = true;
	}
}
