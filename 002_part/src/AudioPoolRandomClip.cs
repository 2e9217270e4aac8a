/*
 * Plays one of several pooled clips, chosen at random on each call, immediately or after a delay.
 */
using UnityEngine;
using System;

[Serializable]
public class AudioPoolRandomClip : BaseAudioPoolClip 
{
	public AudioPoolClip[] m_Clips;
	
	public float Length
	{
		get
		{
			if(m_Clips != null && m_Clips.Length > 0)
			{
				// Reports the first entry's clip length, whichever entry a play call picks.
				return m_Clips[0].m_Clip.length;
			}
			return 0;
		}
	}

	public AudioSource PlayClip(AudioSource lAudioSource=null)
	{
		if(m_Clips != null && m_Clips.Length > 0)
		{
			// The int overload of Random.Range excludes the upper bound, so with 3 clips the index
			// is 0, 1 or 2.
			m_AudioSource = SingletonMonoBehaviour<AudioPoolManager>.Instance.PlayClip(m_Clips[UnityEngine.Random.Range(0, m_Clips.Length)], lAudioSource);
			return m_AudioSource;
		}
		return null;
	}

	public void PlayClipTimed(float lTime)
	{
		if(m_Clips != null && m_Clips.Length > 0)
		{
			SingletonMonoBehaviour<AudioPoolManager>.Instance.PlayClipTimed(m_Clips[UnityEngine.Random.Range(0, m_Clips.Length)], lTime);
		}
	}
	
	public AudioPoolClip GetClip()
	{
		if(m_Clips != null && m_Clips.Length > 0)
		{
			return m_Clips[UnityEngine.Random.Range(0, m_Clips.Length)];
		}
		return null;
	}
}
