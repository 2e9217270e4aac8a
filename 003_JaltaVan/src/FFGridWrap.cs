/*
 * Drives an endlessly wrapping NGUI list whose items are shaped by where they sit inside the
 * clipping panel. Init pads the children by cloning them until at least m_OnScreenItems exist and
 * caches their widgets; it then runs the wrap setup. Every WrapContent call refreshes the child
 * and widget lists, lets the base class reposition items, and calls DoMagnify to set each item's
 * perpendicular offset, scale and alpha. It then calls MovmentAudioCallback, which measures how
 * far the scroll view moved since the last call. That distance decides when a click sound plays
 * and when snapping to the centred child is switched back on.
 */
using System.Collections.Generic;
using UnityEngine;

public class FFGridWrap : UIWrapContent
{
	public int m_OnScreenItems = 3;

	public AnimationCurve m_ScaleCurve;

	public AnimationCurve m_AlphaCurve;

	public AnimationCurve m_PositionCurve;

	public float m_PositionScale;

	private UIScrollView m_ScrollView;

	private Vector3[] m_Corners;

	private Vector3 m_LastPosition = Vector3.zero;

	private float m_PositionNormalized;

	private Transform m_Transform;

	private UIWidget[] m_WidgetList;

	private UICenterOnChild m_UICenterOnChild;

	private float m_Clicker;

	/// <summary>
	/// Number of children before Init adds any clones.
	/// </summary>
	private int m_ItemCount;

	private List<Transform> m_Clones = new List<Transform>();

	/// <summary>
	/// Set while the list is moving, so snapping is re-enabled only once, on the first still frame
	/// after motion.
	/// </summary>
	private bool m_HasDragged;

	public UICenterOnChild UICenterOnChild
	{
		get
		{
			if ((bool)m_UICenterOnChild)
			{
				return m_UICenterOnChild;
			}

			return m_UICenterOnChild = base.transform.GetComponent<UICenterOnChild>();
		}
	}

	public UIScrollView ScrollView
	{
		get
		{
			if (m_ScrollView == null)
			{
				return m_ScrollView = NGUITools.FindInParents<UIScrollView>(base.gameObject);
			}
			return m_ScrollView;
		}
	}

	public int ItemCount => m_ItemCount;

	private void Awake()
	{
		m_Corners = NGUITools.FindInParents<UIPanel>(base.gameObject).worldCorners;
	}

    /// <summary>
    /// Left empty so that the base wrap setup runs from Init, after the children are in place.
    /// </summary>
    protected override void Start()
    {
    }

    private void OnEnable()
	{
		if (base.transform.childCount > 0)
		{
			Init();
		}
		else
		{
			UICenterOnChild.enabled = false;
		}
	}

	/// <summary>
	/// Clearing the widget cache makes the next WrapContent call run Init again.
	/// </summary>
	private void OnDisable()
	{
		m_Corners = null;
		m_WidgetList = null;
	}

	public void Init()
	{
		m_Transform = base.transform;
		Transform transform = null;
		GameObject gameObject = null;
		m_HasDragged = false;
		if (m_Transform.childCount > 0)
		{
			// Clones made by earlier calls are left out, so ItemCount reports the real items.
			m_Clones.RemoveAll(c => c == null || c.parent != m_Transform);
			m_ItemCount = m_Transform.childCount - m_Clones.Count;
			mChildren.Clear();
			// Each pass clones every current child, so the count doubles: with one child and
			// m_OnScreenItems 3, it goes from 1 to 2 to 4.
			while (m_Transform.childCount < m_OnScreenItems)
			{
				int childCount = m_Transform.childCount;
				for (int i = 0; i < childCount; i++)
				{
					transform = m_Transform.GetChild(i);
					gameObject = NGUITools.AddChild(base.gameObject, transform.gameObject);
					gameObject.name = transform.name;
					mChildren.Add(gameObject.transform);
					m_Clones.Add(gameObject.transform);
				}
			}
			m_WidgetList = new UIWidget[m_Transform.childCount];
			for (int j = 0; j < m_Transform.childCount; j++)
			{
				m_WidgetList[j] = m_Transform.GetChild(j).GetComponent<UIWidget>();
			}
			base.Start();
			UICenterOnChild.enabled = false;
			m_LastPosition = m_ScrollView.transform.position;
		}
		else
		{
			m_WidgetList = null;
		}
	}

	public override void WrapContent()
	{
		// Runs Init again when children were added or removed since the widget list was built.
		if ((m_Transform.childCount > 0 && m_WidgetList == null) || (m_WidgetList != null && base.transform.childCount != m_WidgetList.Length))
		{
			Init();
		}
		mChildren.Clear();
		int i = 0;
		for (int childCount = m_Transform.childCount; i < childCount; i++)
		{
			mChildren.Add(m_Transform.GetChild(i));
		}
		m_WidgetList = new UIWidget[m_Transform.childCount];
		for (int j = 0; j < m_Transform.childCount; j++)
		{
			m_WidgetList[j] = m_Transform.GetChild(j).GetComponent<UIWidget>();
		}
		base.WrapContent();
		DoMagnify();
		MovmentAudioCallback();
	}

	private void DoMagnify()
	{
		Transform transform = null;
		Vector3 one = Vector3.one;
		Vector3 localPosition = Vector3.zero;
		float fraction = 0f;
		if (ScrollView.panel == null)
		{
			m_Corners = ScrollView.GetComponent<UIPanel>().worldCorners;
		}
		else
		{
			m_Corners = ScrollView.panel.worldCorners;
		}
		if (ScrollView.movement == UIScrollView.Movement.Horizontal)
		{
			// Turns world distance across the panel into a 0 to 1 fraction; corners 0 and 2 are
			// opposite corners of the clip area.
			m_PositionNormalized = 1f / (m_Corners[2].x - m_Corners[0].x);
		}
		else
		{
			m_PositionNormalized = 1f / (m_Corners[2].y - m_Corners[0].y);
		}
		for (int i = 0; i < m_WidgetList.Length; i++)
		{
			transform = m_Transform.GetChild(i);
			localPosition = transform.localPosition;
			if (ScrollView.movement == UIScrollView.Movement.Horizontal)
			{
				// Example: for a panel 2 units wide, an item 0.5 units right of the left edge
				// gives 0.25, and all three curves are sampled at that value.
				fraction = m_PositionNormalized * (transform.position.x - m_Corners[0].x);
				localPosition.y = m_PositionScale * m_PositionCurve.Evaluate(fraction);
			}
			else
			{
				fraction = m_PositionNormalized * (transform.position.y - m_Corners[0].y);
				localPosition.x = m_PositionScale * m_PositionCurve.Evaluate(fraction);
			}
			transform.localPosition = localPosition;
			transform.localScale = one * m_ScaleCurve.Evaluate(fraction);
			if (m_WidgetList[i] != null)
			{
				m_WidgetList[i].alpha = m_AlphaCurve.Evaluate(fraction);
			}
		}
	}

	public void CenterOnChildCallback(SpringPanel.OnFinished lOnFinishedCallback, UICenterOnChild.OnCenterCallback lOnCenterCallback)
	{
		if ((bool)UICenterOnChild)
		{
			if (lOnCenterCallback != null)
			{
				UICenterOnChild.onCenter = lOnCenterCallback;
			}
			if (lOnFinishedCallback != null)
			{
				// The finished handler is added to any existing ones, so repeated calls stack
				// handlers, while onCenter is replaced.
				UICenterOnChild.onFinished = (SpringPanel.OnFinished)System.Delegate.Combine(UICenterOnChild.onFinished, lOnFinishedCallback);
			}
		}
	}

	public void DragCallback(UIScrollView.OnDragNotification lDragStarted, UIScrollView.OnDragNotification lDragFinished)
	{
		if ((bool)ScrollView)
		{
			if (lDragStarted != null)
			{
				ScrollView.onDragStarted = lDragStarted;
			}
			if (lDragFinished != null)
			{
				ScrollView.onDragFinished = lDragFinished;
			}
		}
	}

	public void CenterOnChild(string lName)
	{
		if ((bool)UICenterOnChild)
		{
			Transform transform = base.transform.FindChild(lName);
			if ((bool)transform)
			{
				UICenterOnChild.CenterOn(transform);
			}
		}
	}

	public void CenterOnChild(Transform lTransform)
	{
		if ((bool)UICenterOnChild)
		{
			UICenterOnChild.enabled = false;
			// The target is half the clip width along x, so the child is moved to the horizontal
			// middle of the panel.
			Vector3 a = new Vector3(ScrollView.panel.finalClipRegion.z * 0.5f, 0f, 0f);
			Transform cachedTransform = ScrollView.panel.cachedTransform;
			Vector3 vector = a - lTransform.localPosition;
			if (!ScrollView.canMoveHorizontally)
			{
				vector.x = 0f;
			}
			if (!ScrollView.canMoveVertically)
			{
				vector.y = 0f;
			}
			vector.z = 0f;
			ScrollView.panel.cachedTransform.localPosition += vector;
			// The clip offset moves opposite to the panel, so the content shifts in view while the
			// clip region stays put.
			ScrollView.panel.clipOffset = -ScrollView.panel.cachedTransform.localPosition;
			// Resetting the last position keeps this jump from counting as movement for clicks.
			m_LastPosition = m_ScrollView.transform.position;
			UICenterOnChild.enabled = true;
		}
	}

	public void ResetPosition()
	{
		ScrollView.panel.cachedTransform.localPosition = Vector3.zero;
		ScrollView.panel.clipOffset = Vector3.zero;
	}

	private void MovmentAudioCallback()
	{
		float moved = 0f;
		if (m_ScrollView.movement == UIScrollView.Movement.Horizontal)
		{
			// The distance moved since the last call is scaled by 10, so 0.1 world units adds one
			// unit to m_Clicker.
			moved = Mathf.Abs(m_LastPosition.x - m_ScrollView.transform.position.x) * 10f;
		}
		else
		{
			moved = Mathf.Abs(m_LastPosition.y - m_ScrollView.transform.position.y) * 10f;
		}
		m_Clicker += moved;
		// Snapping is turned off while dragging or moving faster than 0.02 world units per call,
		// so it does not fight the motion.
		if (moved > 0.2f || ScrollView.isDragging)
		{
			UICenterOnChild.enabled = false;
			m_HasDragged = true;
		}
		else if (m_HasDragged)
		{
			UICenterOnChild.enabled = true;
			m_HasDragged = false;
		}
		if (m_Clicker > 1f)
		{
			// At most one click plays per call; a large jump clears the remainder instead of
			// queuing more clicks. Example: 1.5 plays once and leaves 0.5.
			if (m_Clicker > 2f)
			{
				m_Clicker = 0f;
			}
			else
			{
				m_Clicker -= 1f;
			}
			UI.Instance.m_RadialMenuAudio_MoveHeavy.PlayClip(null);
		}
		m_LastPosition = ScrollView.transform.position;
	}
}
