/*
 * Plays a looping sparkle effect. After a random wait, one randomly chosen sparkle sprite fades in
 * with rotation and scale tweens, then fades out, and the cycle waits again. Update counts down
 * the time left in the current state and, when it runs out, moves Wait to FadeIn to FadeOut and
 * back to Wait. OnEnable hides every sparkle and starts with a separately configured first wait.
 * SetActive switches the object's own scale tween and turns off the parent button while the effect
 * is active.
 */
using UnityEngine;
using System.Collections.Generic;

public class RazzleDazzle : MonoBehaviour
{
	enum EState
	{
		kWait,
		kFadeIn,
		kFadeOut,
		/// <summary>
		/// Count is not a real state; it marks where the cycle wraps back to kWait.
		/// </summary>
		Count,
	}

	private EState _state;
	private float _stateTimeRemain = 0f;
	#region Variables ----------------->>>

	public List < UISprite > m_sparkles;
	private UISprite _currentSparkle;

	public float minTime = 2f;
	public float maxTime = 5f;

	public float m_StartMinTime = 2f;
	public float m_StartMaxTime = 5f;
										
	#endregion <<<----------------- End Variables

	#region Unity Messages ------------------->>>

	public void OnStart()
	{
		ResetRazzleDazzle();
	}

	public void ResetRazzleDazzle()
	{
		for(int i = 0; i < m_sparkles.Count; ++i)
		{
			m_sparkles[i].alpha = 0;
		}
	}

	public void OnEnable()
	{
		// The first wait uses the start range; later waits use minTime to maxTime.
		_stateTimeRemain = Random.Range(m_StartMinTime, m_StartMaxTime);
		
		_state = EState.kWait;
		for(int i = 0; i < m_sparkles.Count; ++i)
		{
			UIUtil.DisableAllTweens(m_sparkles[i].gameObject);
			m_sparkles[i].alpha = 0;
		}
	}

	void Update()
	{
		_stateTimeRemain -= Time.deltaTime;
		if( _stateTimeRemain <= 0f)
		{
			//! time out, so change states
			EState eState = (EState)(((int)_state)+1);
			if(eState == EState.Count)
				eState = EState.kWait;
			
			SetState(eState);
		}


	}


	#endregion <<<---------------- End Unity Messages

	public void SetActiveTrueCallback()
	{
		SetActive ( true );
	}

	public void SetActive( bool pActive )
	{
		TweenScale tweenScale = GetComponent< TweenScale >();
		tweenScale.ResetToBeginning();
		tweenScale.enabled = pActive;

		UIButton lBaseButton = GetComponentInParent < UIButton>();
		if( lBaseButton != null )
		{
			// The parent button is disabled while the scale tween is enabled, and enabled again
			// when the tween stops.
			lBaseButton.enabled = !pActive;
		}
	}

	#region Razzle-Dazzle methods ------------------->>>
	

	void SetState(EState eState)
	{
		if(eState == EState.kWait)
			_stateTimeRemain = Random.Range(minTime, maxTime);
		else if(eState == EState.kFadeIn)
		{
			// The int overload of Random.Range excludes its upper bound, so any index from 0 to
			// Count-1 can be picked; the list needs at least one sparkle.
			_currentSparkle = m_sparkles[Random.Range(0,m_sparkles.Count)];
			TweenAlpha alphaTween = _currentSparkle.GetComponent<TweenAlpha>();
			if( alphaTween == null )
			{
				Debug.LogError(string.Format("Missing alpha tween on object {0} in {1}",_currentSparkle.name, name));
			}
			else
			{
				alphaTween.ResetToBeginning();
				alphaTween.PlayForward();
			}
			TweenRotation rotationTween = _currentSparkle.GetComponent<TweenRotation>();
			rotationTween.ResetToBeginning();
			rotationTween.PlayForward();
			
			TweenScale scaleTween = _currentSparkle.GetComponent<TweenScale>();
			scaleTween.ResetToBeginning();
			scaleTween.PlayForward();
				
			// FadeIn lasts the rotation duration minus the alpha duration, so FadeIn plus the
			// FadeOut that follows add up to the rotation duration. For example, rotation 2s and
			// alpha 0.5s give 1.5s here and then 0.5s of FadeOut.
			_stateTimeRemain = rotationTween.duration - (alphaTween != null ? alphaTween.duration : 0f);
			
		}
		else if(eState == EState.kFadeOut)
		{
			TweenAlpha tweenAlpha = _currentSparkle.GetComponent<TweenAlpha>();
			if( tweenAlpha != null )
				tweenAlpha.PlayReverse();
			// Without an alpha tween, FadeOut takes no time and the next Update returns to kWait.
			_stateTimeRemain = tweenAlpha != null ? tweenAlpha.duration : 0f;
		}
		
		_state = eState;

	}

	#endregion <<<------------------ End Razzle-Dazzle methods

}
