/*
 * A BossWalkerController that also plays a running-then-rolling animation, swaps the run and roll
 * audio, and moves its box collider when the roll starts. Initialise sets the running state and,
 * through the Mode setter, the distance at which rolling begins. Update checks that threshold
 * after the base movement.
 */
using UnityEngine;
using System;

public class ElCrocoSplineWalker : BossWalkerController
{
	public AudioSource m_AudioSource;
	public AudioPoolClip m_Audio_Run;
	public AudioPoolClip m_Audio_Roll;

	public BoxCollider m_BoxCollider;
	eWalker m_Mode;
	
	public float m_MinRollDistance = 5.5f;
	
	enum EAnimStates
	{
		Running,
		Rolling,
	}
	
	/// <summary>
	/// Write-only; picks the roll threshold. Random draws from 0 to twice m_MinRollDistance, and
	/// only draws above m_MinRollDistance minus 0.5 ever roll. With 5.5, a draw of 3 never rolls
	/// and a draw of 7 rolls after 7 units. Walk sets 0, which never rolls.
	/// </summary>
	public eWalker Mode
	{
		set
		{
			m_Mode = value;
			
			switch( m_Mode )
			{
			case eWalker.Random:
				distanceChange = UnityEngine.Random.Range( 0.0f, ( m_MinRollDistance * 2 ) );
				break;
			case eWalker.Roll:
				distanceChange = m_MinRollDistance;
				break;
			case eWalker.Walk:
				distanceChange = 0;
				break;				
			}
		}
	}

	EAnimStates animState;
	
	float distanceChange = 0.0f;
	
	private Animation crocoAnimation;

	public override void Initialise( float pMaxDistance, Action<BossWalkerController> pOnMaxDistanceReached )
	{
		base.Initialise (pMaxDistance, pOnMaxDistanceReached);

		animState = EAnimStates.Running;

		crocoAnimation = model.GetComponentInChildren<Animation>();
		if (crocoAnimation != null) 
		{
			crocoAnimation.Play("OnFoot_Cycle");
		}
		
		Vector3 boxSize = m_BoxCollider.size;
		boxSize.y = 4.0f;

		m_BoxCollider.size = boxSize;
		
		Vector3 boxCenter = m_BoxCollider.center;
		boxCenter.y = 2.0f;

		m_BoxCollider.center = boxCenter;
		
		m_Audio_Run.PlayClip( m_AudioSource );
		m_Volume = m_Audio_Run.m_Volume;
		
		Mode = eWalker.Random;
	}
	
	float m_Volume = 1.0f;
	
	public override void Update ()
	{	
		base.Update();
		
		switch( animState )
		{
		case EAnimStates.Running:
		{
			// Rolling has no case, so the switch to rolling happens at most once per Initialise.
			// When it does, the box centre drops from 2 to -0.5.
			if( distanceChange > (m_MinRollDistance-0.5f) && totalDistanceTravelled > distanceChange && crocoAnimation != null) 
			{
				animState = EAnimStates.Rolling;
				crocoAnimation.Play("OnFoot_Roll_In");
				crocoAnimation.PlayQueued("OnFoot_Roll");
				m_Audio_Run.Stop();
				m_Audio_Roll.PlayClip( m_AudioSource );
				m_Volume = m_Audio_Roll.m_Volume;
					
				Vector3 boxCenter = m_BoxCollider.center;
				boxCenter.y = -0.5f;

				m_BoxCollider.center = boxCenter;
			}
		}
			break;
		}
		
		// Scaling by Time.timeScale silences the clip while time is stopped.
		m_AudioSource.volume = m_Volume * Time.timeScale;
	}
	
	public override void Finish()
	{
		m_Audio_Run.Stop();
		m_Audio_Roll.Stop();
		
		base.Finish();
	}
}
