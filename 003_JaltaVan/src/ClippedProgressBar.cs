/*
 * Shows progress by shrinking a soft-clipping panel anchored to this widget, pulling its right or
 * top edge in by (1 - value) of the widget's size. SetValue records a clamped target and an
 * optional duration. Update then lerps the drawn value toward that target using unscaled time and
 * re-anchors the panel until the two match. The component also runs in edit mode, so changes to
 * the serialized value are drawn there too.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(UIWidget))]
public class ClippedProgressBar : MonoBehaviour
{
	public enum eDirection
	{
		Horizontal, 
		Vertical, 
	}

	public const float DEFAULT_ANIM_TIME = 1.5f;

	[SerializeField]
	private eDirection m_Direction = eDirection.Horizontal;

	[SerializeField]
	private UIPanel m_ClippingPanel = null;

	[SerializeField]
	private UIPanel m_NonClippingPanel = null;

	[Range(0,1)]
	[SerializeField]
	private float m_Value = 0.0f;

	/// <summary>
	/// Zero means a change is applied in one step rather than animated.
	/// </summary>
	private float m_AnimationDuration = 0.0f;

	private float m_AnimationTime = 0.0f;

	private float m_PreAnimationValue = 0.0f;

	/// <summary>
	/// The value currently drawn, which trails m_Value while an animation runs.
	/// </summary>
	private float m_RealValue = 0.0f;

	private UIWidget m_Widget = null;
	private UIWidget Widget
	{
		get
		{
			if (this.m_Widget == null)
				this.m_Widget = GetComponent<UIWidget>();
			return this.m_Widget;
		}
	}

	private bool m_NeedUpdate = false;

	public float value
	{
		get
		{
			return this.m_RealValue;
		}
		set
		{
			this.SetValue(value);
		}
	}

	public bool IsAnimating
	{
		get
		{
			if (this.m_AnimationDuration == 0)
				return false;
			return this.m_AnimationTime < this.m_AnimationDuration;
		}
	}

	private void Awake()
	{
		this.Init();
	}

	private void Update()
	{
		// m_NeedUpdate forces one more pass after SetValue even when the two values already match.
		if (this.m_Value != this.m_RealValue || this.m_NeedUpdate)
		{
			if (this.m_AnimationDuration > 0)
			{
				// Unscaled time keeps the bar moving even when timeScale is zero.
				this.m_AnimationTime += Time.unscaledDeltaTime;
				if (this.m_AnimationTime > this.m_AnimationDuration)
					this.m_AnimationTime = this.m_AnimationDuration;

				// Example: moving from 0.2 to 0.8 over 1.5 s shows 0.5 after 0.75 s.
				this.m_RealValue = Mathf.Lerp(this.m_PreAnimationValue, this.m_Value, this.m_AnimationTime / this.m_AnimationDuration);
			}
			else
			{
				this.m_RealValue = this.m_Value;
			}

			this._UpdateFill();
		}
	}

	public void SetDepth(int lDepth)
	{
		this.m_ClippingPanel.depth = lDepth;
		if (this.m_NonClippingPanel != null)
			this.m_NonClippingPanel.depth = lDepth + 1;
	}

	private void Init()
	{
		if (this.m_ClippingPanel != null)
		{
			this.m_ClippingPanel.clipping = UIDrawCall.Clipping.SoftClip;
			this.m_ClippingPanel.clipSoftness = Vector2.zero;
			this.m_ClippingPanel.SetAnchor(this.Widget.gameObject);
		}
	}

	private void _UpdateFill()
	{
		if (this.Widget != null && this.m_ClippingPanel != null)
		{
			if (this.m_Direction == eDirection.Horizontal)
			{
				// Example: a width of 200 and a value of 0.25 pull the right edge 150 pixels in,
				// leaving 50 visible.
				this.m_ClippingPanel.SetAnchor(this.Widget.gameObject, 0, 0, (int)(-this.Widget.width * (1.0f - this.m_RealValue)), 0);
			}
			else
			{
				this.m_ClippingPanel.SetAnchor(this.Widget.gameObject, 0, 0, 0, (int)(-this.Widget.height * (1.0f - this.m_RealValue)));
			}

			this.m_ClippingPanel.Refresh();
			this.m_ClippingPanel.SetDirty();
			this.m_ClippingPanel.RebuildAllDrawCalls();
			this.m_ClippingPanel.Update();
		}

		this.m_NeedUpdate = false;
	}

	public void ForceAnimationEnd()
	{
		this.m_AnimationDuration = 0.0f;
		this.m_AnimationTime = 0.0f;
		this.m_RealValue = this.m_Value;

		this._UpdateFill();
	}

	public void SetValue(float lValue, float lOverTime = 0)
	{
		// Starts from the value currently drawn, so a call made mid-animation continues from where
		// the bar is.
		this.m_PreAnimationValue = this.m_RealValue;

		this.m_AnimationDuration = lOverTime;
		this.m_AnimationTime = 0.0f;

		// Out-of-range input is clamped to 0..1.
		this.m_Value = Mathf.Clamp01(lValue);

		this._UpdateFill();

		this.m_NeedUpdate = true;
	}
}
