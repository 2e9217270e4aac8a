/*
 * Drives one mission card's display. Init fills the goal text, progress label and bar, point
 * balls, icon, rare colouring and skip button from a Mission, then leaves the card at alpha zero.
 * Callers then fade and move it with the tween helpers or set position and alpha directly, and
 * SetCardOnTop toggles the parts shown only on the front card. TransitionOut plays the particles,
 * fades the card out and slides it away, destroying the card's GameObject when the slide finishes.
 */
using UnityEngine;

public class MissionCard : MonoBehaviour 
{

    [Header("-= Core Card =-")]
    [SerializeField]                    TweenAlpha                  m_AlphaTween;
    [SerializeField]                    TweenPosition               m_PositionTween;
    [SerializeField]                    UIWidget                    m_CardBase;
    [SerializeField]                    UISprite                    m_CardColourSprite;
    [SerializeField]                    Color                       m_NormalColour;
    [SerializeField]                    Color                       m_RareColour;
    [SerializeField]                    ParticleSystem              m_Particles;

    [Header("-= Other =-")]
    [SerializeField]                    UILabel                     m_GoalLabel;
    [SerializeField]                    UILabel                     m_ProgressLabel;
    [SerializeField]                    UISprite                    m_Sprite;
    [SerializeField]                    UIGrid                      m_BallGrid;
    [SerializeField]                    ClippedProgressBar          m_ProgressBar;
    [SerializeField]                    GameObject                  m_DepthSafeComplete;
    [SerializeField]                    UIButton                    m_SkipButton;
    [SerializeField]                    UISprite                    m_Darken;

    [Header("-= Corner =-")]
    [SerializeField]                    GameObject                  m_RareCorner;

    /// <summary>
    /// Set by Init; GetGem dereferences it, so GetGem needs Init to have run first.
    /// </summary>
    private Mission m_Mission;

    // Properties ---

    public Mission MissionData 
    { 
        get { return m_Mission; }
    }

    // Public Methods ---

    public void Init(Mission lMissionData, EventDelegate lSkipDelegate, bool lShowAsComplete = false)
    {
        m_Mission = lMissionData;
        m_GoalLabel.text = lMissionData.GetMissionText();

        if (lShowAsComplete == true) 
        {
            // Shown as complete, both numbers are the scaled target, e.g. a target of 10 gives
            // "10/10", and the bar is full whatever the counter holds.
            m_ProgressLabel.text = string.Format("{0}/{1}", lMissionData.GetScaledTarget(), lMissionData.GetScaledTarget());
            m_ProgressBar.SetValue(1.0f);
        }
        else 
        {
            m_ProgressLabel.text = string.Format("{0}/{1}", Mathf.FloorToInt(lMissionData.CurrentCounter), lMissionData.GetScaledTarget());
            // The label floors the counter but the bar does not: a counter of 3.7 against a target
            // of 10 shows "3/10" while the bar gets 0.37.
            m_ProgressBar.SetValue(lMissionData.CurrentCounter / lMissionData.GetScaledTarget());
        }

        // Each pass takes the grid's first child, attaches it to the card's own transform and
        // hides it, until the grid holds no more children than the mission's points; with 3 points
        // and 5 balls, two balls are moved out.
        while (m_BallGrid.transform.childCount > lMissionData.GetPoints()) 
        {
            Transform lTemp = m_BallGrid.transform.GetChild(0);
            lTemp.ObjectAttach(transform);
            lTemp.gameObject.SetActive(false);
        }

        // Re-lays out the remaining balls so the removed ones leave no gaps.
        m_BallGrid.Reposition();

        // Without a UI instance the icon sprite is left as it was.
        if (UI.Instance != null) 
        {
            UI.Instance.SetSprite(m_Sprite, lMissionData.GetSpriteName());
        }

        m_CardColourSprite.color = m_NormalColour;

        if (lMissionData.m_MissionType == Mission.EMissionType.Rare) 
        {
            m_CardColourSprite.color = m_RareColour;
            m_RareCorner.SetActive(true);
        } 
        else 
        {
            m_CardColourSprite.color = m_NormalColour;
            m_RareCorner.SetActive(false);
        }

        if (lShowAsComplete == true) 
        {
            m_SkipButton.gameObject.SetActive(false);
        }
        else 
        {
            // The skip button is visible only when a delegate is supplied, and its click list is
            // replaced by that single delegate.
            m_SkipButton.gameObject.SetActive(lSkipDelegate != null);
            m_SkipButton.onClick = new System.Collections.Generic.List<EventDelegate>{ lSkipDelegate };
        }
        
        Darken(0.0f);

        // Cards start invisible; callers fade them in with TweenAlpha or SetAlpha.
        m_CardBase.alpha = 0.0f;
    }

    /// <summary>
    /// Only the front card keeps its skip button clickable and shows its progress bar and goal
    /// text.
    /// </summary>
    public void SetCardOnTop(bool lOnTop) 
    {
        m_SkipButton.enabled = lOnTop;
        m_ProgressBar.gameObject.SetActive(lOnTop);
        m_GoalLabel.gameObject.SetActive(lOnTop);
    }

    public Vector3 GetCardPos() 
    {
        return m_CardBase.transform.localPosition;
    }

    public void Darken(float lValue) 
    {
        m_Darken.alpha = lValue;
    }

    public void TweenPosition(Vector3 lFrom, Vector3 lTo, float lDelay = 0.0f, EventDelegate lOnComplete = null) 
    {
        m_PositionTween.from            = lFrom;
        m_PositionTween.to              = lTo;
        m_PositionTween.delay           = lDelay;
        // Replacing the list drops any callback left over from an earlier tween.
        m_PositionTween.onFinished      = lOnComplete == null ? null : new System.Collections.Generic.List<EventDelegate>{ lOnComplete };
        // Rewinding before playing restarts the tween from lFrom even if it already ran.
        m_PositionTween.ResetToBeginning();
        m_PositionTween.PlayForward();
    }

    public void TweenAlpha(float lFrom, float lTo, float lDelay = 0.0f, EventDelegate lOnComplete = null) 
    {
        // A negative lFrom means fade from the card's current alpha, e.g. TweenAlpha(-1, 0) fades
        // out from wherever the card is now.
        if (lFrom < 0.0f) 
        {
            lFrom = m_CardBase.alpha;
        }

        m_AlphaTween.from              = lFrom;
        m_AlphaTween.to                = lTo;
        m_AlphaTween.delay             = lDelay;
        m_AlphaTween.onFinished        = new System.Collections.Generic.List<EventDelegate>{ lOnComplete };
        m_AlphaTween.ResetToBeginning();
        m_AlphaTween.PlayForward();
    }

    public void SetPosition(Vector3 lPosition) 
    {
        m_CardBase.transform.localPosition = lPosition;
    }

    public void SetAlpha(float lAlpha) 
    {
        m_CardBase.alpha = lAlpha;
    }

    /// <summary>
    /// Scans the grid children in order and returns the first child's "Anchor" object that is
    /// itself active; balls without an anchor or with an inactive one are skipped, and null is
    /// returned if none qualifies.
    /// </summary>
    public GameObject GetPointBall() 
    {
        for (int i = 0; i < m_BallGrid.transform.childCount; i++) 
        {
            Transform lChild = m_BallGrid.transform.GetChild(i);
            Transform lAnchor = lChild.transform.FindChild("Anchor");
            if (lAnchor != null && lAnchor.gameObject.activeSelf == true) 
            {
                return lAnchor.gameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Only rare missions have a gem, the rare corner object; every other type gives null.
    /// </summary>
    public GameObject GetGem() 
    {
        if (m_Mission.m_MissionType == Mission.EMissionType.Rare) 
        {
            return m_RareCorner;
        }

        return null;
    }

    public void SetDepth(int lDepth) 
    {
        // The progress bar sits one depth above the card's panel so it is drawn over it.
        GetComponent<UIPanel>().depth = lDepth;
        m_ProgressBar.SetDepth(lDepth + 1);
    }

    public void TransitionOut(float lAlphaDuration, float lPositionDuration, Vector3 lEndPosition) 
    {
        if (m_Particles != null) 
        {
            m_Particles.Play();
        }

        // Fades from fully opaque rather than the current alpha; the alpha duration is assigned to
        // the tween after it has started.
        TweenAlpha(1.0f, 0.0f);
        m_AlphaTween.duration                               = lAlphaDuration;

        // Only the slide carries the completion callback, so the card is destroyed when the slide
        // ends, whatever the fade duration.
        TweenPosition(Vector3.zero, lEndPosition, 0.0f, new EventDelegate(TransitionOutCompleteCallback));

        m_PositionTween.duration                            = lPositionDuration;
    }

    public void TransitionOutCompleteCallback() 
    {
        Destroy(this.gameObject);
    }
}
