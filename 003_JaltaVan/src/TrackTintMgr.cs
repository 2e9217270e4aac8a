using UnityEngine;

/// <summary>
/// TrackTintMgr -- Tint the track colour based on position to allow tinted variations with a hard transition at set points.
/// </summary>
public class TrackTintMgr : SingletonMonoBehaviour<TrackTintMgr>
{
	[Header("-Debug-")]
	[SerializeField] private bool m_EditMode;									///< Edit mode -- Used to apply tinting to tunnel at design time.
	[SerializeField] private Color m_EditTint;									///< Color of tint when in EditMode
	public delegate void TintChanged(Color lColor);
	public event TintChanged OnTintChanged;

	private enum eState
	{
		Inactive = 0,
		Animating = 1
	}

	private Color m_CurrentTint = Color.white;									///< Property for Current Tint
	public Color CurrentTint { get { return m_CurrentTint; } }

	private Color m_TargetTint = Color.white;									///< The color we're aiming for as we edge aroung the tunnel.
	private Color m_StartTint = Color.white;									///< The color at the beginning of the tunnel.
	private float m_StartTrackDistance;											///< Store the distanc ealong the tunnel when we changed.
	private float m_TransitionLength;											///< How long the transition between the colours should be

	public override void Awake()
	{
		base.Awake();
		m_EditMode = false;
	}

	/// <summary>
	/// Set the target tint - blended in from the current tint over the given track distance
	/// </summary>
	public void SetColor(Color lNewColor, float lTrackDistance = 0)
	{
		m_StartTint = m_CurrentTint;
		m_TargetTint = lNewColor;
		m_StartTrackDistance = SingletonMonoBehaviour<HugoController>.Instance.GetHugoCollisionFront().z;
		m_TransitionLength = lTrackDistance;
		UpdateColour(true);
	}

	// Update is called once per frame
	void Update ()
	{
		UpdateColour(false);
	}
	
	private void UpdateColour(bool lForce)
	{
		if(m_EditMode == false)
		{
			float currenPosition = SingletonMonoBehaviour<HugoController>.Instance.GetHugoCollisionFront().z;

			float transitionAmount;
			if(m_TransitionLength > 0)
			{
				transitionAmount = Mathf.Clamp01((currenPosition - m_StartTrackDistance) / m_TransitionLength);
			}
			else
			{
				transitionAmount = 1;
			}
			
			Color newTint = Color.Lerp(m_StartTint, m_TargetTint, transitionAmount);

			if(newTint != m_CurrentTint || lForce == true)
			{
				m_CurrentTint = newTint;
				if(OnTintChanged != null)
				{
					OnTintChanged(m_CurrentTint);
				}
			}			
		}
		else
		{
			m_CurrentTint = m_EditTint;
			if(OnTintChanged != null)
			{
				OnTintChanged(m_EditTint);
			}			
		}
	}
}
