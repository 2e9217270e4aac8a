using System;
using UnityEngine;

namespace JaltaVan
{
	/// <summary>
	/// This event lets you play an animation on third person character.
	/// </summary>
	[USequencerEvent("BrivaRo/Play Animation")]
	[USequencerFriendlyName("Play Animation (Character)")]
	public class USCharacterPlayAnimEvent : USEventBase
	{
		/// <summary>
		/// The name of the animation that should be played on the Affected Object.
		/// </summary>
		public string animationName = string.Empty;

		/// <summary>
		/// Set this to true to play the animation using the opposite character my default.
		/// </summary>
		public bool m_OppositeCharacter = false;

		/// <summary>
		/// The playback speed of the animation playing. This is used as a linear multiplier.
		/// </summary>
		public float playbackSpeed = 1.0f;
        
		/// <summary>
		/// The wrap mode of the animation being played. This is the same as State.wrapMode from the Animation System.
		/// Please see the official Unity Documentation for a full breakdown of this variable.
		/// </summary>
		public WrapMode wrapMode = WrapMode.Default;
		
		private AnimationClip animationClip;
		private AnimationManager CharacterAnimationManager
		{
			get
			{
				if (SingletonMonoBehaviour<CharacterManager>.Instance !=null)
				{
					if (!m_OppositeCharacter)
					{
						if (SingletonMonoBehaviour<CharacterManager>.Instance.CurrentCharacterHandler != null)
						{
							return SingletonMonoBehaviour<CharacterManager>.Instance.CurrentCharacterHandler.m_AnimationManager;
						}
					}
					else
					{
						if (SingletonMonoBehaviour<CharacterManager>.Instance.OppositCharacterHandler != null)
						{
							return SingletonMonoBehaviour<CharacterManager>.Instance.OppositCharacterHandler.m_AnimationManager;
						}
					}
				}

				return null;
			}
		}
		
        public void Update()
        {
            if(wrapMode != WrapMode.Loop && animationClip != null)
            {
                Duration = animationClip.length / playbackSpeed;
            }
        }
        
		/// <summary>
		/// This is where the event fires. In this case if you're creating a subclass all you need to
		/// implement is enough to start what ever it is you're trying to do.
		/// </summary>
		public override void FireEvent ()
		{
		    if (CharacterAnimationManager != null)
		    {
		        var animation = CharacterAnimationManager.m_Animation;

		        if(!animation)
		        {
		            Debug.Log("Attempting to play an animation on a GameObject without an Animation Component from USCharacterPlayAnimEvent.FireEvent");
		            return;
		        }

		        animationClip = CharacterAnimationManager.FindAnimationClip(animationName);

		        if (!animationClip)
		        {
		            return;
		        }

		        animation.wrapMode = wrapMode;
		        animation.Play(animationClip.name);

		        var animationState = animation[animationClip.name];
		        if(!animationState)
		        {
		            return;
		        }

		        animationState.speed = playbackSpeed;
		    }
		}
		
		/// <summary>
		/// This is where you should implement functionality that will allow you to process this event when scrubbing.
		/// deltatime is the delta of the scrubbing.
		/// </summary>
		public override void ProcessEvent (float deltaTime)
		{
		    Animation animation = null;

		    if (CharacterAnimationManager != null)
		    {
		        animation = CharacterAnimationManager.m_Animation;
		    }

		    if (!animationClip)
		    {
		        return;
		    }

		    if (!animation)
		    {
		        return;
		    }

		    // Handles the logic if the user removed the clip from the list of animations to play.
		    // This makes it temporary but it works in the editor.
		    if (animation[animationClip.name] == null)
		    {
		        Debug.LogError("Trying to play an animation : " + animationClip.name + " but it isn't in the animation list. I will add it, this time, though you should add it manually.");
		        animation.AddClip(animationClip, animationClip.name);
		    }

		    var animationState = animation[animationClip.name];

		    if (!animation.IsPlaying(animationClip.name))
		    {
		        animation.wrapMode = wrapMode;
		        animation.Play(animationClip.name);
		    }

		    animationState.speed = playbackSpeed;
		    animationState.time = deltaTime*playbackSpeed;
		    animationState.enabled = true;

		    animation.Sample();

		    animationState.enabled = false;
		}
		
		/// <summary>
		/// This is where the event should stop all processing. Usually this is called as you pass the end points of the event
		/// or if someone stops the timeline.
		/// </summary>
		public override void StopEvent()
		{
		    if (!AffectedObject)
		    {
		       return;
		    }
		}
	}
}
