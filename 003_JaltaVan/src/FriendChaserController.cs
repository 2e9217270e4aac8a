/*
 * Shows a friend's distance and a bar of the player's progress toward it, with the label counting
 * down the distance left. Init must run first, because SetProgress divides by the stored friend
 * distance.
 */
using UnityEngine;

public class FriendChaserController : MonoBehaviour
{
	[SerializeField]
	private UILabel m_Score = null;
	public UITexture texture { get { return m_Texture; } }
	[SerializeField]
	private UITexture m_Texture = null;
	[SerializeField]
	private UISprite m_ProgressBar = null;
	//=======================================================================================
	public void Init( int lDistance, int lMyDistance )
	{
		this.m_Distance = lDistance;
		this.m_Score.text = lDistance.ToString();
		SetProgress( lMyDistance );
	}
	public void SetProgress(int lDistance)
	{
		// With a friend at 1000 and the player at 250, fill is 0.274 + 0.726 × 0.25 ≈ 0.456 and
		// 750 is shown; Mathf.Lerp clamps, so passing the friend fills the bar and shows "0".
		float lPercentage = (float)lDistance / (float)this.m_Distance;
		this.m_ProgressBar.fillAmount = Mathf.Lerp( 0.274f, 1, lPercentage );
		int lToGo = this.m_Distance - lDistance;
		this.m_Score.text = 0 < lToGo ? lToGo.ToString() : "0";
	}

	int m_Distance;
}
