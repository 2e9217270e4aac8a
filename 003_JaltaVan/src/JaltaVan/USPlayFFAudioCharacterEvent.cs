/*
 * Plays a sound chosen by character. Index 0 draws from one random clip pool and 1 from the other,
 * using the current character or, when m_Opposite is set, the opposing one. FireEvent picks the
 * clip into m_AudioClip and primes the affected object's AudioSource. ProcessEvent starts playback
 * at the event-relative time when the source is idle. Pause remembers whether the source was
 * playing so resume can restart it, and stop, end and undo all halt the source.
 */
using UnityEngine;
using JaltaVan;

namespace JaltaVan 
{
[USequencerEvent("BrivaRo/Play Audio Character")]
[USequencerFriendlyName("FF Play Audio Character")]
[USequencerEventHideDuration]

public class USPlayFFAudioCharacterEvent : USEventBase
{
	private AudioPoolClip	m_AudioClip;
	public AudioPoolRandomClip	m_HugoAudioClip;
	public AudioPoolRandomClip	m_HugolinaAudioClip;
	public bool	m_Opposite;
	
	bool	wasPlaying;

	//	Editor.
	public void Update()
	{
		// Sets the displayed duration to the chosen clip's length, or -1 when nothing has been
		// picked.
		if(m_AudioClip  != null && m_AudioClip.m_Clip != null)
		{
			Duration = m_AudioClip.m_Clip.length;
		}
		else
		{
			Duration = -1; // stop showing old length
		}
	}
	
	//	Event Methods
	
	public override void FireEvent()
	{
		AudioSource	source	=	AffectedObject.GetComponent<AudioSource>();

		if ( !source )
		{
			source					=	AffectedObject.AddComponent<AudioSource>();
			source.playOnAwake		=	false;
		}
		
		int	characterId = ( m_Opposite ) ? SingletonMonoBehaviour<CharacterManager>.Instance.OpposingCharacterIndex : SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex;
		// Any index other than 0 or 1 leaves m_AudioClip at whatever an earlier fire chose, which
		// may be null.
		switch (characterId)
		{
		case 0:
			{
				m_AudioClip	= this.m_HugoAudioClip.GetClip();
			}break;
			
		case 1:
			{
				m_AudioClip	= this.m_HugolinaAudioClip.GetClip();
			}break;
		}
		if(m_AudioClip != null)
		{

			if ( source.clip != m_AudioClip.m_Clip )
			{
				source.clip			=	m_AudioClip.m_Clip;
			}
			
			// Rewinds so that firing again always starts from the beginning.
			source.time				=	0;
			source.loop				=	m_AudioClip.m_Loop;
			source.volume			=	m_AudioClip.m_Volume;
			
			// The source is still primed when the sequence isn't playing, so ProcessEvent or
			// resume can start it later.
			if(!Sequence.IsPlaying)
				return;

			source.Play();
		}
	}
	
	public override void ProcessEvent(float deltaTime)
	{
		AudioSource	source	=	AffectedObject.GetComponent<AudioSource>();

		if ( !source )
		{
			source					=	AffectedObject.AddComponent<AudioSource>();
			source.playOnAwake		=	false;
		}
		
		if(m_AudioClip != null)
		{
			if ( source.clip != m_AudioClip.m_Clip )
			{
				source.clip			=	m_AudioClip.m_Clip;
			}

			// Leaving a playing source alone keeps it from being restarted every frame.
			if ( source.isPlaying )
				return;
			
			// Past the clip's end nothing starts: scrubbing to 5 on a 3-second clip stays silent.
			if(deltaTime <= m_AudioClip.m_Clip.length )
			{
				source.time				=	deltaTime;
			
				if ( Sequence.IsPlaying && !source.isPlaying )
				{
					source.Play();
				}
			}
		}
		
	}

	public override void ManuallySetTime(float deltaTime)
	{
		
		AudioSource	source	=	AffectedObject.GetComponent<AudioSource>();
		
		if ( !source )
		{
			return;
		}
	
		source.time				=	deltaTime;
	}

	public override void ResumeEvent()
	{
		AudioSource	source	=	AffectedObject.GetComponent<AudioSource>();
		
		if ( !source )
		{
			return;
		}
		
		// Seeks to the sequence time minus the fire time: fired at 2 and resumed at 3.5, playback
		// continues 1.5 seconds in.
		source.time				=	Sequence.RunningTime - FireTime;
		
		if ( wasPlaying )
		{
			source.Play();
		}
	}
	
	public override void PauseEvent()
	{
		AudioSource	source	=	AffectedObject.GetComponent<AudioSource>();
		
		wasPlaying = false;
		
		if ( source && source.isPlaying )
		{
			wasPlaying = true;
		}
		
		if ( source )
		{
			source.Pause();
		}
	}

	public override void StopEvent()
	{
		UndoEvent();
	}
	
	public override void EndEvent()
	{
		UndoEvent();
	}
	
	public override void UndoEvent()
	{
		// Returns before reading the source when the affected object is gone.
		if ( !AffectedObject )
		{
			return;
		}	
	
		AudioSource	source	=	AffectedObject.GetComponent<AudioSource>();
		
		if ( source )
		{
			source.Stop();
		}
    }
}
}
