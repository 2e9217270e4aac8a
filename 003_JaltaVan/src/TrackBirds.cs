/*
 * Keeps birds on a looping idle animation until the front of the player's collision comes within
 * m_TriggerDistance. Then it plays the fly-off animation once, with an optional sound. The fly
 * speed comes from the player's target velocity, ranging from m_FlyAnimationSpeedMin at minimum
 * speed to m_FlyAnimationSpeedMax at maximum. Each enable re-arms the birds and looks up the
 * HugoController again. Validation checks that both named clips exist on the assigned Animation.
 */
using UnityEngine;

public class TrackBirds : MonoBehaviour, ValidationUtility.IValidatable
{
	[SerializeField]
	private Animation m_TargetAnimation;

	[SerializeField]
	private string m_LoopingAnimation;

	[SerializeField]
	private string m_FlyAnimation;

	[SerializeField]
	private AudioPoolRandomClip m_Audio;

	[SerializeField]
	private AudioSource m_AudioSource;

	[SerializeField]
    private float m_TriggerDistance;

	[Tooltip("Animation speed at hugo's minimum speed")]
	[SerializeField]
	private float m_FlyAnimationSpeedMin = 1f;

	[Tooltip("Animation speed at hugo's maximum speed")]
	[SerializeField]
	private float m_FlyAnimationSpeedMax = 1.5f;

	private bool m_Waiting;
	private Transform m_Transform;
	private HugoController m_Hugo;

	public void Awake()
	{
		m_Transform = transform;
	}

	private void OnEnable()
	{
		m_Waiting = true;

		m_Hugo = SingletonMonoBehaviour<HugoController>.Instance;
	}

	private void Update()
	{
		if (m_Waiting)
		{
			// Restarts the idle loop whenever the Animation has stopped.
			if (!m_TargetAnimation.isPlaying)
			{
				m_TargetAnimation.Play(m_LoopingAnimation);
			}

			// Comparing the squared distance with the squared threshold avoids a square root. The
			// distance is full 3D, not just along the track.
			float sqrDist = Vector3.SqrMagnitude(m_Hugo.GetHugoCollisionFront() - transform.position);
			if (sqrDist < m_TriggerDistance * m_TriggerDistance)
			{
				m_Waiting = false;

				m_TargetAnimation.Play(m_FlyAnimation);

				if (m_Audio != null)
				{
					m_Audio.PlayClip(m_AudioSource);
				}

				float sMin = m_Hugo.MinVelocity;
				float sMax = m_Hugo.MaxVelocity;
				// Example: min 10, max 30 and target 20 give f = 0.5, and with the default speeds
				// 1 and 1.5 the fly speed is 1.25. Mathf.Lerp clamps f to 0..1, so velocities
				// outside the range use the end speeds.
				float f = (m_Hugo.TargetVelocity - sMin) / (sMax - sMin);
				m_TargetAnimation[m_FlyAnimation].speed = Mathf.Lerp(m_FlyAnimationSpeedMin, m_FlyAnimationSpeedMax, f);
			}
		}
	}

	public void RunValidation()
	{
		// With no Animation assigned, the clip checks are skipped.
		if( m_TargetAnimation != null )
		{
			if
			(
				m_TargetAnimation.GetClip(m_LoopingAnimation) == null
			)
			{
				throw new ValidationException("TrackBirds component expected LoopingAnimation: " + m_LoopingAnimation
					+ " on animation:" + m_TargetAnimation.name, gameObject);
			}

			if
			(
				m_TargetAnimation.GetClip(m_FlyAnimation) == null
			)
			{
				throw new ValidationException("TrackBirds component expected FlyAnimation: " + m_FlyAnimation
					+ " on animation:" + m_TargetAnimation.name, gameObject);
			}
		}
	}
}
