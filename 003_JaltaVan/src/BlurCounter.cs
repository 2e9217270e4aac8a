/*
 * Animates a score label counting up to a target. While counting, the primary label is dimmed and
 * copies are shown behind it, and a start sound plays before a loop takes over. CountUp stores the
 * range and launches two coroutines: _Counting steps the text, and _CountAudio switches the sounds
 * by toggling their objects. Both end through ShowCompleteScore, which stops all coroutines,
 * silences the audio, restores the label to the final value and then fires the completion
 * callback.
 */
using UnityEngine;
using System;
using System.Collections;

public class BlurCounter : MonoBehaviour 
{
	[Header("-= Score Labels =-")]
	[SerializeField] private UILabel m_PrimaryLabel; 		    // When counting, this one shows up front
	[SerializeField] private UILabel[] m_BlurLabels; 	// When counting, these are behind and behind some more

	[Header("-= Alpha Controls =-")]
	[Range(0, 1)]
	[SerializeField] private float m_AlphaNormal = 1.0f;
	[Range(0, 1)]
	[SerializeField] private float m_AlphaCounting = 0.2f;

	[Header("-= Audio =-")]
	[SerializeField] private AudioSource m_ScoreCountStart; 	// The beginning of the count (will start loop once done)
	[SerializeField] private AudioSource m_ScoreCountLoop; 	    // This is the count "building" audio clip.

	private Action m_OnComplete;    // Called when done.

	private int m_FromValue;
	private int m_ToValue;
	private float m_OverTime;
	private int m_Steps;

	private bool m_Counting; 		// Are we still counting.

	public void ShowValue(int lValue)
	{
		this.m_PrimaryLabel.alpha = this.m_AlphaNormal;
		this.m_PrimaryLabel.text = lValue.ToString();

		for (int i = 0; i < this.m_BlurLabels.Length; i++)
		{
			this.m_BlurLabels[i].gameObject.SetActive(false);
		}
	}

	public void CountUp(int lFromValue, int lToValue, float lOverTime, Action lOnComplete = null, int lSteps = 50)
	{
		if (this.m_PrimaryLabel == null)
		{
			Debug.LogError("Unable to count value without a primary value label."); 
			return; 
		}

		this.m_OnComplete = lOnComplete; 

		this.m_FromValue = lFromValue;
		this.m_ToValue = lToValue;
		this.m_OverTime = lOverTime;
		this.m_Steps = lSteps;

		this.m_Counting = true; 

		// A zero or negative duration skips the animation and shows the final value, with its
		// callback, at once.
		if (lOverTime > 0)
		{
			this.StartCoroutine("_Counting");

			this.StartCoroutine("_CountAudio"); 
		}
		else
		{
			this.ShowCompleteScore();
		}
	}

	IEnumerator _Counting()
	{
		// Blur the primary label. 
		this.m_PrimaryLabel.alpha = this.m_AlphaCounting;

		// Show the blur labels.
		for (int i = 0; i < this.m_BlurLabels.Length; i++)
		{
			this.m_BlurLabels[i].gameObject.SetActive(true);
		}

		// Uses at most the requested steps, fewer when the range is smaller, with the increment being the
		// range divided by the steps and rounded up; example: 0 to 1234 over 2 s with 50 steps gives an
		// increment of 25, 50 steps and 0.04 s per step.
		int lSteps = Mathf.Min(this.m_ToValue - this.m_FromValue, this.m_Steps);
		int lInc = Mathf.CeilToInt(Mathf.Max((float)(this.m_ToValue - this.m_FromValue) / lSteps, 1));

		int lScore = this.m_FromValue;
		float lTimeIncrement = this.m_OverTime / lSteps;

		// Counting.
		while (lScore < this.m_ToValue)
		{
			// Clamped so the last step lands exactly on the target.
			lScore = Mathf.Min(lScore + lInc, this.m_ToValue); 

			this.m_PrimaryLabel.text = lScore.ToString();

			for (int i = 0; i < this.m_BlurLabels.Length; i++)
			{
				this.m_BlurLabels[i].text = this.m_PrimaryLabel.text;
			}

			yield return new WaitForSeconds(lTimeIncrement); 
		}

		this.ShowCompleteScore();
	}

	IEnumerator _CountAudio()
	{
		// Play the scoring start. 
		if (this.m_ScoreCountStart != null)
		{
			// Sounds are started and stopped only by switching their GameObjects on and off.
			this.m_ScoreCountStart.gameObject.SetActive(true); 
		}
		float lTime = 0.0f;

		while (this.m_Counting)
		{
			lTime += Time.deltaTime;

			// Once the start clip's length has passed, or when there is no start source, the start
			// object is switched off and the loop object on; this is reapplied every frame until
			// counting ends.
			if (this.m_ScoreCountStart == null || lTime >= this.m_ScoreCountStart.clip.length)
			{
				// Stop the start clip if its still playing. 
				if (this.m_ScoreCountStart != null)
				{
					this.m_ScoreCountStart.gameObject.SetActive(false); 
				}

				// Start looping the count. 
				if (this.m_ScoreCountLoop != null)
				{
					this.m_ScoreCountLoop.gameObject.SetActive(true); 
				}
			}

			yield return null; 
		}
	}

	public void CompleteCountInstant(bool lUseCallback)
	{
		if (!lUseCallback)
		{
			// Dropping the callback first lets a caller end the count without triggering it.
			m_OnComplete = null; 
		}
		this.ShowCompleteScore();
	}

	private void ShowCompleteScore()
	{
		// Stops the audio coroutine as well as the counting one, whichever path led here.
		this.StopAllCoroutines();

		if (this.m_ScoreCountStart != null)
		{
			this.m_ScoreCountStart.gameObject.SetActive(false);
		}
		if (this.m_ScoreCountLoop != null)
		{
			this.m_ScoreCountLoop.gameObject.SetActive(false);
		}

		// Set to final value. (do nothing afterwards)
		this.m_PrimaryLabel.text = this.m_ToValue.ToString();
		this.m_PrimaryLabel.alpha = this.m_AlphaNormal;

		for (int i = 0; i < this.m_BlurLabels.Length; i++)
		{
			this.m_BlurLabels[i].gameObject.SetActive(false);
		}

		this.m_Counting = false;

		if (this.m_OnComplete != null)
		{
			// Runs last, after every label, sound and flag is already in its final state.
			this.m_OnComplete();
		}
	}
}
