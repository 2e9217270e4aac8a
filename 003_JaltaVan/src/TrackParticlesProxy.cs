/*
 * Plays a named track particle effect through TrackParticleMgr. The effect plays either at this
 * transform's world position or attached to the transform, depending on m_PlayInWorldSpace.
 * Enable, trigger entry and collision start it only when their flag is set in m_PlayEvents.
 * RunValidation requires the name to exist in the particle manager's list.
 */
using System;
using System.Linq;
using UnityEngine;

public class TrackParticlesProxy : MonoBehaviour, ValidationUtility.IValidatable
{
	[FlagsAttribute]
	private enum eEvent
	{
		OnEnable          = 1 << 0, //1
		OnTriggerEnter    = 1 << 1, //2, Trigger == Collider(isTrigger = true)
		OnCollisionEnter  = 1 << 2, //4
		/// <summary>
		/// No event handler tests Manual, so with only this flag set the effect plays only through
		/// an explicit Play call.
		/// </summary>
		Manual            = 1 << 3  //8
	}
	
	private Transform m_Transform;
	
	[TrackParticleName]
	[SerializeField]
	string m_TrackParticleName = null;
	
	[SerializeField]
	bool m_PlayInWorldSpace = false;
	
	[SerializeField]
	[EnumFlagsAttribute(typeof(eEvent))]
	private eEvent m_PlayEvents = 0;
	
	void Start()
	{
		m_Transform = transform;
	}

	public virtual void Play()
	{
		if (m_PlayInWorldSpace)
		{
			SingletonMonoBehaviour<TrackParticleMgr>.Instance.PlayAtPoint(m_TrackParticleName,
				m_Transform.position, m_Transform.rotation);
		}
		else
		{
			SingletonMonoBehaviour<TrackParticleMgr>.Instance.PlayOnTransform(m_TrackParticleName,
				m_Transform, m_Transform.position, m_Transform.rotation);
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		if ((m_PlayEvents & eEvent.OnCollisionEnter)!=0)
			Play();	
	}

	private void OnEnable()
	{
		// OnEnable runs before Start, so the transform is cached here too. Without it, an
		// OnEnable-flagged Play would use a null m_Transform.
		m_Transform = transform;
		if ((m_PlayEvents & eEvent.OnEnable)!=0)
			Play();
	}

	private void OnTriggerEnter (Collider other)
	{
		if ((m_PlayEvents & eEvent.OnTriggerEnter)!=0)
			Play();
	}
	
	public void OnDrawGizmos()
	{
		TrackParticleMgr.DrawGizmoParticlePlaceholder("PFX:" + name, transform, false);
	}
	
	public void OnDrawGizmosSelected()
	{
		TrackParticleMgr.DrawGizmoParticlePlaceholder("PFX:" + name, transform, true);
	}
	
	public void RunValidation()
	{
		// The name must appear exactly in the manager's particle name list. A null name fails
		// unless the list itself holds null.
		if (!StaticTrackServiceProvider.Get().trackParticleMgr.GetParticleNames().Contains(m_TrackParticleName))
		{
			throw new ValidationException(
				"Unknown particles:" + m_TrackParticleName + " in TrackParticleMgr prefab ", 
				gameObject
				);
		}
	}
}
