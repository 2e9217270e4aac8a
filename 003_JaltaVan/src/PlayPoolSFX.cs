/*
 * Plays a randomly chosen pooled clip when the object is enabled and stops it when disabled,
 * scaling the source volume each frame by Time.timeScale. Once the object is behind Hugo on the z
 * axis, its audible range shrinks to 12. Validation rejects null clips and a missing child
 * AudioSource.
 */
using UnityEngine;

public class PlayPoolSFX : MonoBehaviour, ValidationUtility.IValidatable
{
	public AudioPoolRandomClip m_Audio;

	public AudioSource m_AudioSource;

	private float m_Volume;

	public float m_MaxDistance = 50f;

	private void OnEnable()
	{
		if (this.m_Audio != null)
		{
			this.m_Audio.Stop();
			if (this.m_AudioSource != null)
			{
				this.m_AudioSource.maxDistance = this.m_MaxDistance;
				this.m_Audio.PlayClip(this.m_AudioSource);
				// Read after PlayClip, so the base volume is whatever the source holds then.
				this.m_Volume = this.m_AudioSource.volume;
			}
			else
			{
				this.m_Audio.PlayClip(null);
			}
		}
	}

	private void OnDisable()
	{
		if (this.m_Audio != null)
		{
			this.m_Audio.Stop();
		}
	}

	private void Update()
	{
		if (this.m_AudioSource == null)
		{
			return;
		}
		// Scaled from that base, so 0.8 at timeScale 0.5 gives 0.4, and a pause gives silence.
		this.m_AudioSource.volume = this.m_Volume * Time.timeScale;
		// The maxDistance check lets this shrink happen once; OnEnable restores the range.
		if (base.transform.position.z - SingletonMonoBehaviour<HugoController>.Instance.m_HugoTransform.position.z < 0f && this.m_AudioSource.maxDistance >= this.m_MaxDistance)
		{
			this.m_AudioSource.maxDistance = 12f;
		}
	}

	public void RunValidation()
	{
		// Clips are checked only when the pool reports a positive length.
		if (this.m_Audio != null && (float)this.m_Audio.Length > 0f)
		{
			for (int i = 0; i < this.m_Audio.m_Clips.Length; i++)
			{
				if (this.m_Audio.m_Clips[i] == null)
				{
					throw new ValidationException("Expected non-null SFX in ObstaclesSFX for:" + base.name, base.gameObject);
				}
			}
			if (base.gameObject.GetComponentsInChildren<AudioSource>(true).Length == 0)
			{
				throw new ValidationException(base.name + " has sounds but no audio source on CarraigeMesh!", base.gameObject);
			}
		}
	}
}
