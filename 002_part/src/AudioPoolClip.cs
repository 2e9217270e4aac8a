/*
 * Holds one clip's playback settings and plays them through the shared pool manager, keeping the
 * returned source so the base class can stop or repitch it.
 */
using UnityEngine;
using System;

[Serializable]
public class AudioPoolClip : BaseAudioPoolClip
{
	public AudioClip m_Clip;
	public bool m_Loop;
	[Range(0,1)]
	public float m_Volume = 0.5f;
	[Tooltip("This generally should be 1. But will default to 0")]
	[Range(0,2)]
	public float m_Pitch = 1.0f;

	public AudioSource PlayClip(AudioSource lAudioSource=null)
	{
		if(m_Clip != null)
		{
			m_AudioSource = SingletonMonoBehaviour<AudioPoolManager>.Instance.PlayClip(this, lAudioSource);
			return m_AudioSource;
		}
		return null;
	}
}
