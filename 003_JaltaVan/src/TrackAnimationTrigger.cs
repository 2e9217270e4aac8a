/*
 * Plays a track animation when something collides with or enters this object's trigger. On each
 * enable it stops and rewinds that animation, and it may randomly mirror a modifier object's
 * scale.
 */
using UnityEngine;

public class TrackAnimationTrigger : MonoBehaviour
{
	private Transform m_Transform;
	public GameObject m_TrackAnimationObject;
	public GameObject m_AnimationModfierObject;
	private Animation m_TrackAnimation;

	void Start()
	{
		m_Transform = transform;
	}

	private void OnCollisionEnter(Collision collision)
	{
		m_TrackAnimation.Play();
	}

	private void OnEnable()
	{
		// Each of x and z independently becomes -1 or 1, since Random.Range(0, 2) returns 0 or 1.
		// Y scale is kept.
		int[] lSign = new int[2] { -1, 1 };
		m_TrackAnimation.Stop();
		m_TrackAnimation.Rewind();

		if (m_AnimationModfierObject != null)
			m_AnimationModfierObject.transform.localScale = new Vector3(lSign[UnityEngine.Random.Range(0, lSign.Length)],
				m_AnimationModfierObject.transform.localScale.y,
				lSign[UnityEngine.Random.Range(0, lSign.Length)]);
	}

	/// <summary>
	/// Awake runs before OnEnable, so m_TrackAnimation is set before OnEnable first stops and
	/// rewinds it.
	/// </summary>
	public void Awake()
	{
		m_TrackAnimation = m_TrackAnimationObject.GetComponent<Animation>();
	}

	private void OnTriggerEnter(Collider other)
	{
		m_TrackAnimation.Play();
	}
	
	public void OnDrawGizmos()
	{
		TrackParticleMgr.DrawGizmoParticlePlaceholder("PFX:" + name, transform, false);
	}
	
	public void OnDrawGizmosSelected()
	{
		TrackParticleMgr.DrawGizmoParticlePlaceholder("PFX:" + name, transform, true);
	}
}
