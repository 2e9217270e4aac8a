/*
 * Shows a no-hunt layout when WeeklyHuntMgr has no active hunt, otherwise a table of week tiles,
 * plus a finished layout when the hunt has no active week left.
 */
using UnityEngine;
using WeeklyHunt;

public class HuntMainMenuPage : UIScreen
{
	[SerializeField]
	[Header("General Layout")]
	private GameObject m_ActiveHuntRoot;

	[SerializeField]
	private GameObject m_NoHuntRoot;

	[Header("Active Hunt Layout")]
	[SerializeField]
	private UITable m_Table;

	[SerializeField]
	private HuntWeekTile m_HuntTilePrefab;

	[SerializeField]
	private GameObject m_FinishedHuntRoot;

	protected override string m_ScreenName => base.name;

	public override void ShowMenu()
	{
		base.ShowMenu();
	}

	public override void ShowMenu_InvokeNextFrame()
	{
		Hunt activeHunt = SingletonMonoBehaviour<WeeklyHuntMgr>.Instance.ActiveHunt;
		m_NoHuntRoot.gameObject.SetActive(activeHunt == null);
		m_ActiveHuntRoot.gameObject.SetActive(activeHunt != null);
		m_FinishedHuntRoot.gameObject.SetActive(activeHunt != null && activeHunt.GetActiveWeek() == null);
		if (m_ActiveHuntRoot.gameObject.activeSelf)
		{
			HuntWeekTile.SetupHuntTable(m_HuntTilePrefab, activeHunt, m_Table);
		}
	}

	public override void HideMenu()
	{
		// Tiles are destroyed on hide so that each show rebuilds them from the current hunt state.
		Generic.DestroyChildren(m_Table.gameObject);
		base.HideMenu();
	}
}
