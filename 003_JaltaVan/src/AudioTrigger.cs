/*
 * Plays one clip picked at random from the list as a one-shot on the audio source when a collision
 * or trigger entry occurs and that event's flag is set in m_PlayEvents; Play can also be called
 * directly.
 */
using System;
using UnityEngine;

public class AudioTrigger : MonoBehaviour, ValidationUtility.IValidatable
{
	[FlagsAttribute]
	private enum eEvent
	{
		OnEnable          = 0,
		OnTriggerEnter    = 1, //Trigger = collider
		OnCollisionEnter  = 2
	}
	
	[SerializeField]
	private AudioSource m_AudioSource = null;
	
	[SerializeField]
	private AudioClip[] m_RandomSFX = null;
	
	[SerializeField]
	private eEvent m_PlayEvents = 0;

	public void Play()
	{
		// Random.Range with int bounds excludes the upper bound, so a list of 3 clips gives an
		// index of 0, 1 or 2.
		m_AudioSource.PlayOneShot(m_RandomSFX[UnityEngine.Random.Range(0, m_RandomSFX.Length)]);
	}

	private void OnCollisionEnter(Collision collision)
	{
		if ((m_PlayEvents & eEvent.OnCollisionEnter) != 0)
			Play();	
	}

	private void OnEnable()
	{
	}

	private void OnTriggerEnter (Collider other)
	{
		if ((m_PlayEvents & eEvent.OnTriggerEnter) != 0)
			Play();
	}

	
	public void RunValidation()
	{
		// A null clip list skips every check, and the audio source is required only when a list is
		// assigned.
		if (m_RandomSFX != null)
		{
			for (int i = 0; i < m_RandomSFX.Length; i++)
			{
				if (m_RandomSFX[i] == null)
				{
					throw new ValidationException(
						"Expected non-null SFX in AudioTrigger for:" + name, 
						gameObject
						);
				}
			}
			
			if (m_AudioSource == null)
			{
				throw new ValidationException(
					name + " has sounds but no audio source on AudioTrigger!", 
					gameObject
					);
			}
		}
	}
	
}
