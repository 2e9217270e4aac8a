/*
 * Tracks the source of the latest play so Stop and the write-only Pitch act on it, doing nothing
 * before any play.
 */
using UnityEngine;
using System;

[Serializable]
public class BaseAudioPoolClip 
{
	protected AudioSource m_AudioSource;

	public float Pitch
	{
		set
		{
			if(m_AudioSource != null)
			{
				m_AudioSource.pitch = value;
			}
		}
	}
	public void Stop()
	{
		if(m_AudioSource != null && m_AudioSource.isPlaying)
		{
			m_AudioSource.Stop();
		}
	}
}
