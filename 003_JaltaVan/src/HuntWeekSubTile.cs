/*
 * Holds inspector references for one hunt week's tile, grouped by week state: a shared title,
 * reward and progress widgets, a collect button, a time-left display and a pending target.
 */
using UnityEngine;

public class HuntWeekSubTile : MonoBehaviour
{
	[Header("Common")]
	public UILabel m_Title;

	[Header("Previous & Active Weeks")]
	public UILabel m_RewardName;
	public UISprite m_RewardSprite;
	public ClippedProgressBar m_ProgressBar;
	public UILabel[] m_ProgressLabels;
	public UIButton m_CollectButton;
	public UISprite m_CompleteSprite;

	[Header("Previous Week")]
	public UISprite m_IncompleteSprite;
	
	[Header("Active Week")]
	public TimeLeftFixedWidthUI m_TimeLeft;
	
	[Header("Pending Week")]
	public UILabel m_PendingTarget;
}
