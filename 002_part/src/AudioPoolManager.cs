/*
 * Keeps a fixed pool of audio sources and plays each request on the first idle one. Delayed
 * requests wait in a list that Update counts down before playing them the same way; Start builds
 * both lists, so it must run first.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioPoolManager : SingletonMonoBehaviour<AudioPoolManager> 
{
	[SerializeField]
	private int m_PreLoatCount = 16;

	public Transform m_PositionTracking;

	List<AudioSource> m_AudiosSourceStack;
	List<AudioPoolClipTimed> m_TimedAudio;

	AudioListener m_Listener;
	AudioListener m_DummyListener;

	void Start ()
	{
		AudioSource lAudioSource = null;
		GameObject lObject = null;
		m_Transform = transform;
		m_Listener = transform.GetComponentInChildren<AudioListener>();
		m_AudiosSourceStack = new List<AudioSource>();
		// The pool never grows: with the default 16, a seventeenth simultaneous sound finds no
		// idle source and PlayClip returns null.
		for(int i=0; i<this.m_PreLoatCount; i++)
		{
			lObject = new GameObject();
			lObject.name = "PickupAudio";
			lAudioSource = lObject.AddComponent<AudioSource>();
			Generic.ObjectAttach(lObject.transform, m_Transform);
			m_AudiosSourceStack.Add(lAudioSource);
		}
		m_DummyListener = new GameObject("Dummy Audio Listener").AddComponent<AudioListener>();
		m_DummyListener.gameObject.SetActive(false);
		m_DummyListener.transform.position = new Vector3(1000, -100000, 1000);
		m_TimedAudio = new List<AudioPoolClipTimed>();
	}

	void Update ()
	{
		if(m_TimedAudio.Count > 0)
		{
			// Walks backwards so RemoveAt cannot skip an entry; a zero delay plays on the next
			// frame.
			for(int i=m_TimedAudio.Count-1; i>=0; i--)
			{
				m_TimedAudio[i].m_Time -= Time.deltaTime;
				if(m_TimedAudio[i].m_Time <= 0)
				{
					// No source is passed, so a full pool drops the sound, yet the entry is still
					// removed.
					m_TimedAudio[i].m_AudioPoolClip.PlayClip();
					m_TimedAudio.RemoveAt(i);
				}
			}
		}

		if(m_PositionTracking != null)
		{
			m_Transform.position = m_PositionTracking.position;
		}
	}

	public void PlayClipTimed(AudioPoolClip lPoolClip, float lTime)
	{
		m_TimedAudio.Add(new AudioPoolClipTimed(lPoolClip, lTime));
	}

	public AudioSource PlayClip(AudioPoolClip lPoolClip, AudioSource lAudioSource)
	{
		return PlayClip(lPoolClip.m_Clip, lPoolClip.m_Volume, lPoolClip.m_Pitch, lPoolClip.m_Loop, lAudioSource);
	}

	public AudioSource PlayClip(AudioClip lClip, float lVolume, float lPitch = 1.0f, bool lLoop = false, AudioSource lAudioSource = null)
	{
		// A source passed in by the caller bypasses the search and is restarted with the new clip
		// even if it is playing.
		if(lAudioSource == null)
		{
			for(int i=0; i<m_AudiosSourceStack.Count; i++)
			{
				// A looping source stays busy until it is stopped, so it holds its slot
				// indefinitely.
				if(!m_AudiosSourceStack[i].isPlaying)
				{
					lAudioSource = m_AudiosSourceStack[i];
					break;
				}
			}
		}
		
		if(lAudioSource != null)
		{
			lAudioSource.clip = lClip;
			lAudioSource.pitch = lPitch;
			lAudioSource.loop = lLoop;
			lAudioSource.volume = lVolume;
			lAudioSource.Play();
		}
		return lAudioSource;
	}

	public class AudioPoolClipTimed
	{
		public AudioPoolClipTimed(AudioPoolClip lAudioPoolClip, float lTime)
		{
			m_AudioPoolClip = lAudioPoolClip;
			m_Time = lTime;
		}
		public AudioPoolClip m_AudioPoolClip;
		public float m_Time;
	}
}
