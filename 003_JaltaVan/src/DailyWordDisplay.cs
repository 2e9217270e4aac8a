/*
 * Lays out a word as a row of letter tiles cloned from a template, each holding an uncollected
 * label and a collected label, and marks the first N letters as collected. SetWord rebuilds the
 * table, shrinks the font until the row fits the region widget, and sets a flag that Update turns
 * into the _DelayedTable coroutine. That coroutine repositions the table and, when animation was
 * requested, starts _DelayedTweens. _DelayedTweens reveals the collected letters one at a time
 * with alpha and scale tweens and a sound, then calls the callback. ForceAnimationEnd stops the
 * coroutines, snaps the tweens to their end values and calls the callback at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DailyWordDisplay : MonoBehaviour {
    [SerializeField]
    private UITable m_Table;
    [SerializeField]
    private GameObject m_LetterTemplate;
    [SerializeField]
    private UIWidget m_RegionWidget;

	/// <summary>
	/// Collected labels queued for the reveal sequence; it is filled only in animated mode.
	/// </summary>
	private List < Transform > m_CollectedList;
	/// <summary>
	/// Holds both labels of every letter in pairs, with the uncollected label at even indices and
	/// the collected label at odd ones; the font-shrink loop relies on this order.
	/// </summary>
	private List<UILabel > m_AllLabels;
	private Action m_AnimationCallback;
	private bool m_Animated;
    private float m_AnimDelay;
    private bool m_NeedsUpdate;
	//----------
	public void SetWord(string lWord, int lCollectedCount, bool lAnimate = false, float lAnimDelay = 0f) {
		SetWord(lWord, lCollectedCount, lAnimate, lAnimDelay, null);
	}
	//----------
	public void SetWord(string lWord, int lCollectedCount, float lAnimDelay, Action lAnimCallback = null) {
		SetWord(lWord, lCollectedCount, true, lAnimDelay, lAnimCallback);
	}
	//----------
	void SetWord(string lWord, int lCollectedCount, bool lAnimate, float lAnimDelay, Action lAnimCallback) {
		// A null or empty word leaves the previous display untouched.
		if(string.IsNullOrEmpty(lWord)) {
			return;
		}

        if (m_RegionWidget == null) {
            m_RegionWidget = GetComponent<UIWidget>();
        }

		m_AnimationCallback = lAnimCallback;
		lWord = lWord.ToUpper();
        Generic.DestroyChildren(m_Table.transform);
		m_Table.columns = lWord.Length;
		// The template is active only while cloning, so every clone starts active; it is switched
		// off again after the loop.
		m_LetterTemplate.SetActive(true);
		m_CollectedList = new List<Transform>();
        m_AllLabels = new List<UILabel>();
        float totalWidth = 0f;
		for(int i = 0; i < lWord.Length; ++i) {
			GameObject lGameObject = Instantiate(m_LetterTemplate) as GameObject;
            Generic.ObjectAttach(lGameObject.transform, m_Table.transform);
			string letter = lWord[i].ToString();
			lGameObject.name = letter;
			Transform lTransform = lGameObject.transform.FindChild("Uncollected");
			UILabel lLetter = lTransform.GetComponent<UILabel>();
			lLetter.text = letter;
            m_AllLabels.Add(lLetter);
			lTransform.gameObject.SetActive(true);

			lTransform = lGameObject.transform.FindChild("Collected");
			lLetter = lTransform.GetComponent<UILabel>();
			lLetter.text = letter;
            m_AllLabels.Add(lLetter);
            // The width estimate adds each letter's collected-label width plus the table padding
            // between letters. For example, three letters 40 wide with padding 5 give 40+5+40+5+40
            // = 130.
            totalWidth += lLetter.width;
            if (i < lWord.Length - 1) {
                totalWidth += m_Table.padding.x;
            }
			// When animating, each collected label starts hidden and the first lCollectedCount of
			// them are queued for the reveal; otherwise they are shown at once at full scale.
			if(lAnimate) {
				lTransform.gameObject.SetActive(false);
				if(i < lCollectedCount) {
					m_CollectedList.Add(lTransform);
				}
			} else {
				lTransform.gameObject.SetActive(i < lCollectedCount);
				lTransform.localScale = Vector3.one;
			}
		}
		m_LetterTemplate.SetActive(false);

        if (m_RegionWidget != null) {
            int lastFontSize = -1;
            // Each pass lowers every label's font size by one and re-estimates the width from the
            // even-index labels plus doubled padding. The loop ends when the row fits or when a
            // pass leaves the font size unchanged.
            while (totalWidth > m_RegionWidget.width) {
                totalWidth = 0f;
                int currentFontSize = 0;
                for (int i = 0; i < m_AllLabels.Count; ++i) {
                    m_AllLabels[i].fontSize--;
                    currentFontSize = m_AllLabels[i].fontSize;
                    if (i % 2 == 0) {
                        totalWidth += m_AllLabels[i].width;
                        if (i < m_AllLabels.Count - 2) {
                            totalWidth += m_Table.padding.x * 2.0f;
                        }
                    }
                }
                if (currentFontSize == lastFontSize) {
                    break;
                }
                lastFontSize = currentFontSize;
            }
        }

		m_Animated = lAnimate;
		m_AnimDelay = lAnimDelay;
        // Layout is not done here; the flag makes the next Update start it.
        m_NeedsUpdate = true;
	}

    void Update() {
        if (m_NeedsUpdate) {
            m_NeedsUpdate = false;
            // The flag is cleared first, so each SetWord call starts only one layout pass.
            StartCoroutine(_DelayedTable());
        }
    }

	//----------
	public void ForceAnimationEnd()
	{
		// Stopping all coroutines cancels both a pending layout and a running reveal before the
		// tweens are snapped to their end.
		StopAllCoroutines();
		if(m_CollectedList != null)
		{
			for(int i = 0; i < m_CollectedList.Count; ++i)
			{
				_ForceTweenEnd(m_CollectedList[i].gameObject);
			}
		}

		if(m_AnimationCallback != null)
		{
			// The callback runs here so a skipped animation still reports completion, and the
			// stopped reveal sequence cannot call it a second time.
			m_AnimationCallback();
		}
		// With m_Animated cleared, the restarted layout pass does not start the reveal again.
		m_Animated = false;
		StartCoroutine(_DelayedTable());
	}
	//----------
	void _ForceTweenEnd(GameObject lObject)
	{
		lObject.SetActive(true);
		TweenAlpha lTweenAlpha = lObject.GetComponent<TweenAlpha>();
		TweenScale lTweenScale = lObject.GetComponent<TweenScale>();
		lTweenAlpha.enabled = false;
		lTweenScale.enabled = false;
		// The tweens are disabled, so the final alpha and scale are written directly.
		lTweenAlpha.transform.GetComponent<UILabel>().alpha = lTweenAlpha.to;
		lTweenScale.transform.localScale = lTweenScale.to;
	}
	//----------
	IEnumerator _DelayedTable()
    {
		// Waits one frame before repositioning, so the newly created tiles and resized labels are
		// in place first; the table is offset left by its padding and then re-laid out.
		yield return null;

        m_Table.transform.localPosition = new Vector3(-m_Table.padding.x, 0, 0);
		m_Table.Reposition();
        m_Table.repositionNow = true;

        // A second frame passes after the reposition before any reveal starts.
        yield return null;
        if (m_Animated) {
            StartCoroutine(_DelayedTweens(m_AnimDelay));
        }
	}

	//----------
	IEnumerator _DelayedTweens(float lAnimDelay) {
		// The delay is measured in real time, so it still runs out while Time.timeScale is zero.
		if(lAnimDelay > 0f) {
			float lTimeStart = Time.realtimeSinceStartup;
			while(Time.realtimeSinceStartup < lTimeStart + lAnimDelay) {
				yield return null;
			}
        }
        
        float lTotalAnimTime = 0f;
        for(int i = 0; i < m_CollectedList.Count; ++i) {
            m_CollectedList[i].gameObject.SetActive(true);
            UITweener lTween = m_CollectedList[i].GetComponent<TweenAlpha>();
            lTween.delay = 0f;
			lTween.ResetToBeginning();
			lTween.PlayForward();
			
			lTween = m_CollectedList[i].GetComponent<TweenScale>();
            lTween.delay = 0f;
			lTween.ResetToBeginning();
            lTween.PlayForward();
            
            if (i == m_CollectedList.Count - 1) {
                lTotalAnimTime = lTween.delay + lTween.duration;
            }

            // The AudioSource is looked for on the letter tile, which is the parent of the label;
            // a tile without one stays silent.
            AudioSource lLetterAudio = m_CollectedList[i].parent.GetComponent<AudioSource>();

            if(lLetterAudio != null)
            {
            	lLetterAudio.Play();
            }

			// The next letter starts only after this letter's scale tween duration has passed in
			// real time, so the letters appear one after another.
			float timeStart = Time.realtimeSinceStartup;
			while(Time.realtimeSinceStartup < timeStart + lTween.duration)
			{
				yield return null;
			}
        }
        
        if ( m_AnimationCallback != null) m_AnimationCallback();
        
    }//-----
    //----------

    public void RepositionTable() {
        m_Table.Reposition();
    }
	
}
