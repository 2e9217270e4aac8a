/*
 * End-of-run page shown only while the active hunt's current week is complete and its reward is
 * unclaimed. ShowMenu caches that hunt and fills the table with week tiles. Update then uses the
 * cached hunt every frame to decide whether to show the continue button.
 */
using UnityEngine;

public class HuntEndFlowPage : EndFlowPage<HuntEndFlowPage>
{
	[Header("Hunt Layout")]
	[SerializeField] private UITable m_Table;
	[SerializeField] private WeeklyHunt.HuntWeekTile m_HuntTilePrefab;
	[SerializeField] private GameObject m_ContinueButtonRoot;
	
	private WeeklyHunt.Hunt m_ActiveHunt;
	
	protected override string m_ScreenName { get { return name; } }
		
	/// <summary>
	/// Called by scanner to check if we should show this screen
	/// </summary>
	/// <returns></returns>
	public override bool NeedToShow()
	{
		// Returns false when there is no active hunt or no active week.
		if (SingletonMonoBehaviour<WeeklyHunt.WeeklyHuntMgr>.Instance.ActiveHunt != null)
		{
			WeeklyHunt.HuntWeek activeWeek = SingletonMonoBehaviour<WeeklyHunt.WeeklyHuntMgr>.Instance.ActiveHunt.GetActiveWeek();
			if (activeWeek != null)
				return activeWeek.IsComplete && !activeWeek.RewardCollected;
		}
		return false;
	}
		
	/// <summary>
	/// Called by scanner when this screen should be opened
	/// </summary>
	public override void ShowMenu()
	{
		base.ShowMenu();
		// Update reads this cached hunt, so it must be set here before the screen runs.
		m_ActiveHunt = SingletonMonoBehaviour<WeeklyHunt.WeeklyHuntMgr>.Instance.ActiveHunt;
		WeeklyHunt.HuntWeekTile.SetupHuntTable(m_HuntTilePrefab, m_ActiveHunt, m_Table);
	}
	
	private void Update()
	{
		if (IsScreenActive)
			m_ContinueButtonRoot.SetActive(m_ActiveHunt.CollectedAllCompletedWeeks());
	}
}
