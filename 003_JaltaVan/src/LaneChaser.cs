/*
 * A pooled trolley enemy that, once enabled in Endless mode, follows Hugo's interpolated lane
 * position along z and keeps its own lane x. Its z offset comes from the manager's m_InCurve
 * evaluated at m_Timer. LateUpdate counts m_Timer down toward m_BehindOffset and then toward zero,
 * and starts a left or right look animation once the timer drops below that offset. Each frame a
 * sphere cast on layer 15 either finishes the chaser, when it meets a collider whose name starts
 * with "End", or forwards OnTriggerEnter to the collider it hit. A hit on its own collider costs
 * one hit point, and once finished it waits m_DieTime before End returns it to the manager's pool.
 */
using System;
using FuzzNet;
using UnityEngine;


public class LaneChaser : MonoBehaviour
{
	public int m_HitsToDestroy = 2;
	public int m_Points = 100;
	public float m_DieTime = 2.0f;
	public float m_BehindOffset = 0.65f;

	public GameObject m_HitParticle;
	public AnimationManager m_AnimationManager;

	private Vector3 m_SphereCastOffset = new Vector3(0, 0.75f, 0);
	private float m_Timer = 2.0f;
	private float m_DisableTimer;
	private int m_HitsTaken;
	private LaneChaserManager m_Manager;
	private bool m_LookAnimation;
	private bool m_Finished;
	private Collider m_Collider;

	public LaneChaserManager Manager { get {return m_Manager;} set{m_Manager = value;}}


	void Awake()
	{
		m_AnimationManager.PreLoadAnimation();
	}

	void OnEnable()
	{
		if(GameController.Instance.state == GameController.State.Endless)
		{
			m_Timer = 1.0f;		// * Time till it gets behind
			m_Finished = false;
			// Counts the hits left; resetting it here lets a reused pooled instance start with
			// full health.
			m_HitsTaken = m_HitsToDestroy;
			m_Collider = GetComponent<BoxCollider>();
			UpdatePosition();	// * Needed to stop a start up glitch

			// * Hide the hitParticle
			m_HitParticle.SetActive(false);

			// * Normal Cycle
			m_LookAnimation = false;
			m_AnimationManager.PlayAnimationInstant("Trolley_Cycle");
		}
	}

	void LateUpdate()
	{
		if(m_Finished)
		{
			m_DisableTimer -= Time.deltaTime;
			if(m_DisableTimer <= 0.0f)
			{
				End();
			}
		}
		else
		{
			// -----------------------------------------------
			// * Update Timer
			if(m_Timer > 0.0f)
			{
				if(m_Timer > m_BehindOffset)
				{
					// * Still getting ready
					m_Timer -= Time.deltaTime;
				}
				else
				{
					// While Hugo is in this chaser's lane the timer is pinned at m_BehindOffset,
					// holding it at the ready position; it only moves on toward zero while Hugo is
					// elsewhere.
					if(HugoController.Instance.CurrentLane != transform.position.x)
					{
						// * Hasn't got to its lane yet
						m_Timer -= Time.deltaTime;
					}
					else
					{
						// * Now stuck in the ready position
						m_Timer = m_BehindOffset;
					}
				}

				// * Check if it's time to Play the Look animation (or play it for looks)
				if(!m_LookAnimation && m_Timer < m_BehindOffset)
				{
					m_LookAnimation = true;
					if(transform.position.x > HugoController.Instance.CurrentLane)
					{
						m_AnimationManager.PlayAnimation("Trolley_RightCycle");
					}
					else
					{
						m_AnimationManager.PlayAnimation("Trolley_LeftCycle");
					}
				}

				// * Clap Clamp
				if(m_Timer <= 0.0f)
				{
					m_Timer = 0.0f;
				}
			}


			// -----------------------------------------------
			// * Move Trolley
			UpdatePosition();


			// -----------------------------------------------
			// * Check for Hugo (and abort)
			RaycastHit[] lCasts = Physics.SphereCastAll(transform.position + m_SphereCastOffset, 1.0f, Vector3.forward, 1.0f, 1<<15);
			if(lCasts.Length > 0)
			{
				for(int i = 0; i < lCasts.Length; ++i)
				{
					if(lCasts[i].collider.gameObject != gameObject)
					{
						if(lCasts[i].collider.name.StartsWith("End"))
						{
							Finished();
						}
						else
						{
							// The hit collider is passed as the argument, so a chaser receiving it
							// sees its own collider and its OnTriggerEnter counts the hit.
							lCasts[i].collider.SendMessage("OnTriggerEnter", lCasts[i].collider, SendMessageOptions.DontRequireReceiver);
						}
					}
				}
			}
		}
	}


	public void OnTriggerEnter(Collider lCollider)
	{
		if(lCollider.gameObject == gameObject)
		{
			// * Move Hit Particle
			Vector3 lPosition = m_HitParticle.transform.position;
			// Puts the particle midway between this lane and Hugo's, e.g. a trolley at x 2 and
			// Hugo at 0 gives x 1.
			lPosition.x = transform.position.x + (HugoController.Instance.CurrentLane - transform.position.x) / 2.0f;
			m_HitParticle.transform.position = lPosition;
			m_HitParticle.SetActive(false);
			// Turning it off first restarts the effect even if it was still active from an earlier
			// hit.
			m_HitParticle.SetActive(true);

			// * Turn off cycle animations and play hit
			if(transform.position.x > HugoController.Instance.CurrentLane)
			{
				m_AnimationManager.PlayAnimationInstant("Trolley_RightCycle_Hit");
				m_AnimationManager.PlayAnimationQueued("Trolley_RightCycle");
			}
			else
			{
				m_AnimationManager.PlayAnimationInstant("Trolley_LeftCycle_Hit");
				m_AnimationManager.PlayAnimationQueued("Trolley_LeftCycle");
			}

			m_HitsTaken--;
			if(m_HitsTaken <= 0)
			{
				// * Destroy after enough hits
				HUDEndlessPage.Instance.AddScore(m_Points);
				Finished();
			}
		}
	}

	private void Finished()
	{
		// Keeps later End hits or extra damage from restarting the m_DieTime countdown.
		if(!m_Finished)
		{
			m_DisableTimer = m_DieTime;
			m_Finished = true;
		}
	}

	public void End()
	{
		// Only active instances return; Push also ignores a chaser that is already pooled.
		if(gameObject.activeSelf)
		{
			m_Manager.Push(this, gameObject);
		}
	}

	private void UpdatePosition()
	{
		Vector3 lPosition = HugoController.Instance.InterpolatedLanePosition;
		// As m_Timer falls from 1 to 0, the z offset follows the curve, moving the trolley into
		// place behind Hugo.
		lPosition.z += m_Manager.m_InCurve.Evaluate(m_Timer);
		lPosition.x = transform.position.x;
		transform.position = lPosition;
	}
}
