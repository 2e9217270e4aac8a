/*
 * Extends the particle proxy so each Play also plays the assigned audio pool clip through the
 * optional AudioSource.
 */
using UnityEngine;

public class TrackParticlesSFXProxy : TrackParticlesProxy
{
	[SerializeField]
	private AudioPoolRandomClip m_AudioClips = null;
	
	[Tooltip("If null, this will be a non-3d sound")]
	[SerializeField]
	private AudioSource m_AudioSource = null;
	
	public override void Play()
	{
		base.Play();
		
		// Without an audio pool assigned, only the particles play.
		if(m_AudioClips != null)
		{
			m_AudioClips.PlayClip(m_AudioSource);
		}
	}			
}
