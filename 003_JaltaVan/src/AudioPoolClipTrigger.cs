/*
 * Lets an event or another script play a clip picked by the assigned AudioPoolRandomClip through
 * the optional AudioSource.
 */
using UnityEngine;

public class AudioPoolClipTrigger : MonoBehaviour 
{
	[SerializeField]
	private AudioPoolRandomClip m_AudioPool;

	[SerializeField, Tooltip("If null, it will be a 2d sound")]
	private AudioSource m_AudioSource;

	public void Play()
	{
		m_AudioPool.PlayClip(m_AudioSource);

	}
}
