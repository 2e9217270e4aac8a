/*
 * Animates one mission point ball. TweenPoint restarts the primary and other tweens, and when the
 * primary tween finishes it hides the ball through Finish and then invokes the caller's callback.
 * Reset, run on Awake and on each OnEnable, clears the primary's finish callbacks and rewinds and
 * disables every tween, so a re-enabled ball starts still.
 */
using UnityEngine;

public class MissionPointBall : MonoBehaviour 
{
    [SerializeField] UITweener[] m_OtherTweens;
    [SerializeField] UITweener m_PrimaryTween;

    private EventDelegate m_Callback;

    // Life ---

    private void Awake() 
    {
        Reset();
    }

    private void OnEnable() 
    {
        Reset();
    }

    // Public Methods ---

    public void TweenPoint(EventDelegate lCallback) 
    {
        m_Callback                      = lCallback;
        m_PrimaryTween.ResetToBeginning();
        m_PrimaryTween.PlayForward();
        m_PrimaryTween.enabled = true;

        for (int i = 0; i < m_OtherTweens.Length; i++) 
        {
            m_OtherTweens[i].ResetToBeginning();
            m_OtherTweens[i].PlayForward();
        }

        // Finish comes first in the list, so the ball is hidden before the caller's callback runs.
        m_PrimaryTween.onFinished       = new System.Collections.Generic.List<EventDelegate>{ new EventDelegate(this, "Finish"), lCallback };
    }

    public void Reset() 
    {
        if (m_PrimaryTween != null) 
        {
            m_PrimaryTween.onFinished       = null;
            m_PrimaryTween.ResetToBeginning();
            m_PrimaryTween.enabled          = false;
        }

        for (int i = 0; i < m_OtherTweens.Length; i++) 
        {
            if (m_OtherTweens[i] != null) 
            {
                m_OtherTweens[i].ResetToBeginning();
                m_OtherTweens[i].enabled = false;
            }
        }
    }

    public void Finish() 
    {
        gameObject.SetActive(false);
    }
}
