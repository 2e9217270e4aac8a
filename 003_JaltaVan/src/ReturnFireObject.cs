/*
 * Drives an object that walks on a BossWalkerController until StartReturnFire sends it flying.
 * Reset, run on each enable, restores the walking state. StartReturnFire halts walking and
 * collision and records the flight. Update then moves the root toward the target over the
 * duration, explodes on arrival and calls End two seconds later. The tap collider root is placed
 * at the curved-world bend point every frame.
 */
using UnityEngine;
using System;
using VacuumShaders.CurvedWorld;

class ReturnFireObject : MonoBehaviour 
{
	public ParticleSystem m_DustParticleSystem;
	public ParticleSystem m_GroundHitParticleSystem;
	public ParticleSystem m_ExplosionParticleSystem;

	public Animation m_Animation;
	
	public MeshRenderer m_Mesh;
	
	public Transform m_Root;

	public bool started = false;

	public GameObject m_CollisionModel;
	public Collider m_CollisionTap;
	[Tooltip( "This will be moved to account for the curvy world shader bending so that the tap collision is correct in screen space.")]
	public Transform m_CollisionTapRoot;

	public AudioSource m_Audio;

	// Derived values
	public BossWalkerController SplineWalkerController { get; private set; }
	
	// Private values

	private Vector3 m_RootResetLocalPos;
	private Vector3 m_RootReturnStartPos;
	
	private float m_Timer = 0f;
	private float m_Duration = 1.0f;
	private Vector3 m_Rotation = Vector3.zero;
	
	private AnimationCurve	m_AnimationSpeed;
	private Transform			m_TargetObj;
	private Action<ReturnFireObject>	m_OnExplodeBegin;
	private Action<ReturnFireObject>	m_OnExplodeFinished;

	public float				m_MaxVolume = 0.5f;
	private float				m_Volume = 1.0f;

	Vector3 m_TargetDir;

	void Awake()
	{
		m_RootResetLocalPos = m_Root.localPosition;

		SplineWalkerController = GetComponent<BossWalkerController>();
	}
	
	public void OnEnable() 
	{
		Reset();
	}
	
	/// <summary>
	/// Undoes everything StartReturnFire and the explosion changed, so a re-enabled object walks
	/// and collides again.
	/// </summary>
	public void Reset()
	{
		started = false;

		m_DustParticleSystem.Play();
		m_GroundHitParticleSystem.Play();
		m_Animation.Play();
		SplineWalkerController.enabled = true;
		m_CollisionModel.SetActive( true );
		m_CollisionTap.enabled = true;
		m_Mesh.gameObject.SetActive( true );
		m_Root.localPosition = m_RootResetLocalPos;
		m_Mesh.transform.localRotation = Quaternion.identity;
		m_Volume = m_MaxVolume;
	}
	
	public void StartReturnFire(AnimationCurve lCurve, float lDuration, Transform lTarget, Action<ReturnFireObject> lOnExplodeBegan, Action<ReturnFireObject> lOnExplodeFinished)
	{
		m_GroundHitParticleSystem.Stop();
		m_DustParticleSystem.Stop();
		m_Animation.Stop();
		m_Volume = 0.0f;
		SplineWalkerController.enabled = false;
		m_CollisionModel.SetActive( false );
		m_CollisionTap.enabled = false;
		
		m_AnimationSpeed = lCurve;
		m_Timer = 0f;
		m_Duration = lDuration;
		m_TargetObj = lTarget;
		started = true;
		m_OnExplodeBegin = lOnExplodeBegan;
		m_OnExplodeFinished = lOnExplodeFinished;
		
		m_Rotation.x = UnityEngine.Random.Range(30f, 50f);
		m_Rotation.y = UnityEngine.Random.Range(30f, 50f);
		m_Rotation.z = UnityEngine.Random.Range(30f, 50f);

		// The start is fixed here, but the end point is read from the target each frame, so the
		// flight follows a moving target.
		m_RootReturnStartPos = m_Root.position;
		
		m_TargetDir = (lTarget.position - m_RootReturnStartPos).normalized;
	}

	public void Update()
	{
		// The timer check makes the arrival block below run once per StartReturnFire.
		if( started && m_Timer < m_Duration )
		{
			m_Timer += Time.deltaTime;
			
			// The curve maps normalised time onto the lerp factor; at half of a 2 second duration,
			// it is evaluated at 0.5.
			m_Root.position = Vector3.Lerp(m_RootReturnStartPos, m_TargetObj.position, m_AnimationSpeed.Evaluate(( 1f/m_Duration ) * m_Timer));
			
			if (m_Timer >= m_Duration)
			{
				if( m_OnExplodeBegin != null )
					m_OnExplodeBegin(this);
						
				m_Mesh.gameObject.SetActive( false ); 			
				m_ExplosionParticleSystem.Play();
				// End is called by name two seconds later, and it then fires m_OnExplodeFinished.
				Invoke("End", 2.0f );
			}
			
			// Three full turns about the launch direction across the flight; at half the duration,
			// the mesh has turned 540 degrees.
			m_Mesh.transform.localRotation = Quaternion.AngleAxis( 1080f * ( m_Timer / m_Duration ), m_TargetDir );
		}
                // Runs whether or not a flight is active.
                if(CurvedWorld_GlobalController.get != null && Camera.main != null )
                {
                    m_CollisionTapRoot.position = CurvedWorld_GlobalController.get.GetBendPoint( m_CollisionTapRoot.parent.position );
                }

		m_Audio.volume = m_Volume * Time.timeScale;
	}
	
	public void End()
	{
		started = false;
		
		if( m_OnExplodeFinished != null )
			m_OnExplodeFinished(this);
	}
}
