/*
 * Each frame this lays out the children of this object along curves, according to where they sit
 * inside the parent panel's clip area. LateUpdate maps each child's world position to a 0 to 1
 * value across the panel and feeds it to three curves: scale, alpha, and an offset across the
 * scroll axis. Init caches the child and widget arrays and can start a slide-in. It reruns when
 * the child count changes, after NewList, or after OnDisable clears the caches. Scroll travel
 * since the last frame builds up in a counter that plays a click, and the CenterOnChild overloads
 * move the panel by name or directly.
 */
using UnityEngine;

public class FFGrid : MonoBehaviour 
{
	#region Public variables
	public AnimationCurve m_Curve;
	public AnimationCurve m_AlphaCurve;
	public AnimationCurve m_PositionCurve;
	#endregion

	#region SerializeField variables
	[SerializeField] private UITable m_UpdateTable;	
	#endregion

	#region Private variables
	private UIScrollView m_ScrollView;
	#endregion

	#region Private variables
	private UIPanel m_Panel;
	private Vector3[] m_Corners;	
	private Transform m_Transform;
	/// <summary>
	/// Holds the reciprocal of the panel's world extent along the scroll axis. For example, corners
	/// at x -2 and 2 give 0.25, so a child at x 0 maps to 0.25 * 2 = 0.5.
	/// </summary>
	private float m_PositionNormalized;	
	private UICenterOnChild m_UICenterOnChild;
	private Transform[] m_TransformList;
	private UIWidget[] m_WidgetList;
	/// <summary>
	/// Click accumulator that MovmentAudioCallback grows by scroll travel and drains as clips play.
	/// </summary>
	private float m_Clicker;
	#endregion

    public float m_PositionScale = 1;

	[SerializeField] private bool m_SlideInOnInit = true;

	private Vector3 m_LastPosition = Vector3.zero;

    private bool m_RefreshList = true;

	public UICenterOnChild UICenterOnChild
	{
		get
		{
			if(m_UICenterOnChild == null)
			{
				m_UICenterOnChild = this.transform.GetComponent<UICenterOnChild>();
			}
			
			return m_UICenterOnChild;
		}
	}
	
	public UIScrollView ScrollView
	{
		get
		{
			if(m_ScrollView == null)
			{
				m_ScrollView = NGUITools.FindInParents<UIScrollView>(this.gameObject);
			}
			
			return m_ScrollView;
		}
	}
	
	private void Awake()
	{
		m_Transform = GetComponent<Transform> ();
		m_ScrollView = NGUITools.FindInParents<UIScrollView>(this.gameObject);
		m_Panel = NGUITools.FindInParents<UIPanel>(this.gameObject);
	}

    void OnDisable()
    {
        m_TransformList = null;
        m_WidgetList = null;
    }

	void LateUpdate ()
	{
		if(m_UpdateTable != null)
		{
			m_UpdateTable.Reposition ();
		}

		Transform lTransform = null;
		Vector3   lScale = Vector3.one;
		Vector3   lPosition;
		float     lDepthScale = 0;

		

        // Init must run before the loop below, because the loop indexes m_WidgetList by child
        // index.
        if (m_WidgetList == null || m_Transform.childCount != m_WidgetList.Length || m_RefreshList)
			Init ();

		// Corners 0 and 2 are opposite corners of the panel, so their difference along an axis is
		// the panel's extent.
		m_Corners = m_Panel.worldCorners;

		if(m_ScrollView.movement == UIScrollView.Movement.Horizontal)
		{
			m_PositionNormalized = 1f / (m_Corners [2].x - m_Corners [0].x);				
		}
		else
		{
			m_PositionNormalized = 1f / (m_Corners [2].y - m_Corners [0].y);			
		}

		for (int lI = 0; lI < m_Transform.childCount; lI++) 
		{
			lTransform = m_Transform.GetChild (lI);
            lPosition = lTransform.localPosition;

			if(m_ScrollView.movement == UIScrollView.Movement.Horizontal)
			{
				lDepthScale = m_PositionNormalized * (lTransform.position.x - m_Corners [0].x);
                // Only the cross axis is overwritten. The scroll-axis position is left alone so
                // scrolling still moves the item.
                lPosition.y = m_PositionScale * m_PositionCurve.Evaluate(lDepthScale);
			}
			else
			{
				lDepthScale = m_PositionNormalized * (lTransform.position.y - m_Corners [0].y);
                lPosition.x = m_PositionScale * m_PositionCurve.Evaluate(lDepthScale);
			}

			lTransform.localPosition = lPosition;
			lTransform.localScale = lScale * m_Curve.Evaluate(lDepthScale);

			// Children without a UIWidget are still moved and scaled, but never faded.
			if(m_WidgetList[lI] != null)
			{
				m_WidgetList[lI].alpha = m_AlphaCurve.Evaluate (lDepthScale);
			}

		}

		MovmentAudioCallback ();
	}

	public void Init()
	{
		Transform lTransform = null;
		int lChildCount = m_Transform.childCount;
		m_TransformList = new Transform[lChildCount];
		m_WidgetList = new UIWidget[lChildCount];

		for (int lI = 0; lI < lChildCount; lI++) 
		{
			lTransform = m_TransformList[lI] = m_Transform.GetChild (lI);
			m_WidgetList[lI] = lTransform.GetComponent<UIWidget>();
		}

		if(m_SlideInOnInit == true)
		{
			// The spring targets the current position, and then the view is shifted down by its
			// bounds height. The spring then pulls it back, which produces the slide-in.
			SpringPanel.Begin(m_ScrollView.panel.gameObject,m_ScrollView.transform.localPosition, 10).strength = 10f;
			m_ScrollView.transform.localPosition = new Vector3(m_ScrollView.transform.localPosition.x , m_ScrollView.transform.localPosition.y - m_ScrollView.bounds.size.y, 0);

		}

		
		// Syncing here makes the click counter start from the shifted position.
		m_LastPosition = m_ScrollView.transform.position;

        m_RefreshList = false;
	}

	/// <summary>
	/// Resets the position.
	/// </summary>
	public void ResetPosition()
	{
		if(m_ScrollView != null)
		{
			m_ScrollView.ResetPosition();
		}
	}

    public void NewList()
    {
        m_RefreshList = true;
    }

	void MovmentAudioCallback()
	{			
		if(m_ScrollView != null)
		{
			float lDelta = 0;
			
			if(m_ScrollView.movement == UIScrollView.Movement.Horizontal)
			{
				// Travel is scaled by 10, so about one click plays per 0.1 world units.
				lDelta = Mathf.Abs (m_LastPosition.x - m_ScrollView.transform.position.x) * 10;
			}
			else
			{
				lDelta = Mathf.Abs (m_LastPosition.y - m_ScrollView.transform.position.y) * 10;
			}
			
			m_Clicker += lDelta;
			
			// Example: a counter of 0.7 plus a delta of 0.5 gives 1.2, which leaves 0.2 and plays
			// one click. A delta of 3.5 resets the counter to 0, so at most one click plays per
			// frame.
			if (m_Clicker > 1f) 
			{
				if (m_Clicker > 2f) 
				{
					m_Clicker =  0f;
				} 
				else 
				{
					--m_Clicker; 
				}
				
            UI.Instance.m_RadialMenuAudio_MoveLight.PlayClip(null);
			}
			
			m_LastPosition = m_ScrollView.transform.position;
		}
	}
	
	/// <summary>
	/// Call back to allow other evenets to trigger on new closest option
	/// </summary>
	/// <param name="lOnFinishedCallback">L on finished callback.</param>
	/// <param name="lOnCenterCallback">L on center callback.</param>
	public void CenterOnChildCallback(SpringPanel.OnFinished lOnFinishedCallback, UICenterOnChild.OnCenterCallback lOnCenterCallback) 
	{
		if (UICenterOnChild != null) 
		{
			//Allow outside hooking to the closest option update
			if(lOnCenterCallback != null)
			{
				// onCenter is replaced, while onFinished is appended, so repeated calls stack
				// finished handlers.
				UICenterOnChild.onCenter = lOnCenterCallback;
			}

			if(lOnFinishedCallback != null)
			{				
				UICenterOnChild.onFinished += lOnFinishedCallback;
			}

		}
	}

	public void CenterOnChild(string lName) 
	{
		if (UICenterOnChild != null) 
		{
			// FindChild looks only at direct children by name. If no child has that name, nothing
			// happens.
			Transform lTransform = this.transform.FindChild(lName);

			if(lTransform != null)
			{
                UICenterOnChild.CenterOn(lTransform);	
			}
			
		}
	}

	/// <summary>
	/// Centers on child without invoking callbacks
	/// </summary>
    public void CenterOnChild(Transform lTransform) 
	{
		if (UICenterOnChild != null) 
		{
			// The component is disabled while the panel is moved directly and re-enabled
			// afterwards.
			UICenterOnChild.enabled = false;
            //set the center of the grid, let's assume it's the dead center, so get the width of clippregion. regular centerontransform calls this but we dont need the mouse constrinats
            Vector3 targetCenter = new Vector3(ScrollView.panel.finalClipRegion.z * 0.5f, 0f, 0f);

            var panelTrans = ScrollView.panel.cachedTransform;
            // Moving the panel by this offset brings the child to the target. For example, a clip
            // width of 800 gives a target x of 400, and a child at x 1000 moves the panel by -600.
            Vector3 panelCenter = targetCenter - lTransform.localPosition;
	
            if (!ScrollView.canMoveHorizontally) panelCenter.x = 0f;
            if (!ScrollView.canMoveVertically) panelCenter.y = 0f;
            panelCenter.z = 0f;
            ScrollView.panel.cachedTransform.localPosition += panelCenter;			
            // The clip offset cancels the panel's movement, so the clip area stays put while the
            // content shifts.
            ScrollView.panel.clipOffset = -ScrollView.panel.cachedTransform.localPosition;

			// Resyncing here stops the jump from counting as scroll travel for clicks.
			m_LastPosition = m_ScrollView.transform.position;
			
            UICenterOnChild.enabled = true;

		}
	}
		
	
}
