/*
 * Plays a clip drawn at random from one pool on the affected object's AudioSource, adding the
 * source if it is missing. FireEvent picks the clip and primes the source. ProcessEvent starts it
 * at the event-relative time when idle. Pause stores whether it was playing for resume, and stop,
 * end and undo stop it.
 */
using System;
using UnityEngine;
using JaltaVan;

namespace JaltaVan 
{
[USequencerEvent("BrivaRo/Play Audio Random")]
[USequencerFriendlyName("FF Play Audio Random")]
[USequencerEventHideDuration]

public class USPlayFFAudioRandomEvent : USEventBase
{
	private AudioPoolClip	m_AudioClip;
	public AudioPoolRandomClip	audioClip;
	
	bool	wasPlaying;

	//	Editor.
	public void Update()
	{
		// Editor display: the duration follows the picked clip's length and is -1 before any pick.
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
		
		// A new clip is drawn on every fire, so replaying the sequence may give a different sound.
		m_AudioClip	= this.audioClip.GetClip();
		if(m_AudioClip != null)
		{

			if ( source.clip != m_AudioClip.m_Clip )
			{
				source.clip			=	m_AudioClip.m_Clip;
			}
			
			source.time				=	0;
			source.loop				=	m_AudioClip.m_Loop;
			source.volume			=	m_AudioClip.m_Volume;
			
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

			// An already playing source is not restarted on each frame.
			if ( source.isPlaying )
				return;
			
			// Only times within the clip start playback, e.g. 1.2 on a 2-second clip plays from
			// 1.2.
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
		
		// For example, fired at 4 and resumed at 6, playback continues 2 seconds in.
		source.time				=	Sequence.RunningTime - FireTime;
		
		if ( wasPlaying )
		{
			source.Play();
		}
	}
	
	public override void PauseEvent()
	{
		AudioSource	source	=	AffectedObject.GetComponent<AudioSource>();
		
		// Cleared first so that a source that was missing or idle is not restarted on resume.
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
		// Returns when the affected object is gone, so there is no source to stop.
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
