/*
 * Plays a set of particle systems when an object tagged Kart enters the trigger, at most once
 * until a Kart leaves it.
 */
using System;
using UnityEngine;

[Obsolete("Can we delete this")]
public class TrackFallParticles : MonoBehaviour
{
	public ParticleSystem[] trackParticles;

	/// <summary>
	/// Cleared on a Kart entry and set again on a Kart exit, so repeated entries before an exit do
	/// not replay the particles.
	/// </summary>
	private bool lTriggerSwitch = true;

	private void OnTriggerEnter(Collider other)
	{
		if (other.tag == "Kart" && lTriggerSwitch)
		{
			lTriggerSwitch = false;
			for (int i = 0; i < trackParticles.Length; i++)
			{
				if (trackParticles[i] != null)
				{
					// Finds the entry's own system and those on active children. Inactive children
					// are not found.
					ParticleSystem[] particleSystem = trackParticles[i].gameObject.GetComponentsInChildren<ParticleSystem>();
					for (int j = 0; j < particleSystem.Length; j++)
					{
						particleSystem[j].Play();
					}
				}
			}
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (other.tag == "Kart")
		{
			lTriggerSwitch = true;
		}
	}
}
