/*
 * A single coin. It registers itself as its PickupBase's coin part, and unless flagged
 * NoCoinRotation it spins about its own up axis after everything else has placed it for the frame.
 * The spin is applied on top of whatever rotation it was last given (a track view placing it, or a
 * RingPickup holding its coins at the ring's rotation), and localRotOffset shifts this coin's spin
 * phase so coins in a group do not turn in step.
 */
using UnityEngine;

public class CoinPickup : PickupBase
{
	const float kSpinDegreesPerSecond = 180f;

	public float localRotOffset;

	private Quaternion m_BaseRotation;
	private Quaternion m_SpunRotation;

	public override void Awake()
	{
		base.Awake();
		m_CoinPickup = this;
		m_BaseRotation = m_SpunRotation = m_Transform.rotation;
	}

	private void LateUpdate()
	{
		if ((m_BehaviourFlags & eBehaviour.NoCoinRotation) != 0)
		{
			return;
		}

		// Anything other than our own last spin is a new placement to spin from
		if (m_Transform.rotation != m_SpunRotation)
		{
			m_BaseRotation = m_Transform.rotation;
		}

		float angle = Mathf.Repeat(Time.time * kSpinDegreesPerSecond + localRotOffset, 360f);
		m_SpunRotation = m_BaseRotation * Quaternion.Euler(0f, angle, 0f);
		m_Transform.rotation = m_SpunRotation;
	}
}
