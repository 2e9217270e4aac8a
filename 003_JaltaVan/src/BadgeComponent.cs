/*
 * Places a counter badge on a menu button widget and keeps it in step with a shared reference
 * count. AttachBadge clones BadgeManager's badge prefab under the parent, binds the clone's
 * PropertyBinding to this component's BadgeCount and anchors it at a chosen corner. Update
 * re-anchors the badge every frame and destroys it once the count drops to zero. An optional scale
 * tween runs only while a badge exists, and a click passes the component once to the OnClear
 * callback.
 */
using System;
using UnityEngine;

public class BadgeComponent : MonoBehaviour
{
	public enum EBadgeLocation
	{
		None = -1,
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight
	}

	public string BadgeIdentifier;
	
	private BadgeManager.ScreenButtonReferenceWithCallback.ScreenButtonReference _badgeRef;
	
	public BadgeComponent.EBadgeLocation m_badgeLocation = BadgeComponent.EBadgeLocation.TopRight;
	public int xOffset;
	public int yOffset;
	
	private GameObject m_badgeInstance;
	
	public TweenScale m_scaleComponent;
	
	private bool _isActive;

	public bool IsActive
	{
		get
		{
			// Requires this component's own flag and, when a reference is set, the reference's
			// flag as well; with no reference, only the own flag counts.
			return ((this._badgeRef != null && this._badgeRef.IsActive) || this._badgeRef == null) && this._isActive;
		}
	}
	
	public int BadgeCount
	{
		get
		{
			if (this._badgeRef != null)
			{
				// The badge's PropertyBinding reads this property, so the number it shows follows
				// the reference count.
				return this._badgeRef.RefCount;
			}
			return 0;
		}
	}
	
	public Action<BadgeComponent> OnClear;
	
	public void Awake()
	{
		if (string.IsNullOrEmpty(this.BadgeIdentifier))
		{
			// Falls back to the object's name so every badge has an identifier.
			this.BadgeIdentifier = base.gameObject.name;
		}
	}
	
	public void OnEnable()
	{
		this.UpdateBadgeAttachmentPosition();
		this.UpdateTweenState();
	}
	
	public bool HasBadge()
	{
		return this.m_badgeInstance != null;
	}
	
	private void UpdateTweenState()
	{
		if (this.m_scaleComponent != null)
		{
			if (base.gameObject.activeInHierarchy)
			{
				// While the object is in the active hierarchy the tween check is deferred one
				// frame through InvokeFrameFF; otherwise it runs at once.
				this.InvokeFrameFF("UpdateTweenState_NextFrame", 1, new object[0]);
			}
			else
			{
				this.UpdateTweenState_NextFrame();
			}
		}
	}
	
	private void UpdateTweenState_NextFrame()
	{
		this.m_scaleComponent.enabled = this.HasBadge();
	}
	
	public void AttachBadge(UIWidget parent, BadgeManager.EBadgeType type, BadgeManager.ScreenButtonReferenceWithCallback.ScreenButtonReference badgeRef, bool isActive)
	{
		// Allows only one badge per component, and a location of None means no badge is ever
		// attached.
		if (this.m_badgeInstance != null || this.m_badgeLocation == BadgeComponent.EBadgeLocation.None)
		{
			return;
		}
		this._badgeRef = badgeRef;
		this._isActive = isActive;
		this.m_badgeInstance = UnityEngine.Object.Instantiate<GameObject>(BadgeManager.Instance.basicBadge);
		this.m_badgeInstance.SetLayerRecursive(parent.gameObject.layer);
		this.m_badgeInstance.transform.ObjectAttach(parent.transform);
		this.UpdateBadgeAttachmentPosition();
		PropertyReference source = new PropertyReference(this, "BadgeCount");
		// Takes the first PropertyBinding in the clone, inactive ones included; the prefab must
		// contain at least one or the indexing throws.
		PropertyBinding propertyBinding = this.m_badgeInstance.GetComponentsInChildren<PropertyBinding>(true)[0];
		propertyBinding.source = source;
		this.m_badgeInstance.SetActive(isActive);
		this.UpdateTweenState();
	}
	
	public void RemoveBadge()
	{
		if (this.m_badgeInstance != null)
		{
			UI.Instance.DestroyItemNGUI(this.m_badgeInstance);
			this.UpdateTweenState();
		}
	}
	
	public void OnClick()
	{
		if (this.OnClear != null && this.IsActive)
		{
			this.OnClear(this);
			// Cleared after the call so the callback fires at most once for each assignment.
			this.OnClear = null;
		}
	}
	
	public void MakeActive(bool isActive)
	{
		if (this.m_badgeInstance != null)
		{
			this.m_badgeInstance.SetActive(isActive);
		}
		this._isActive = isActive;
		this.UpdateTweenState();
	}
	
	public void Update()
	{
		this.UpdateBadgeAttachmentPosition();
		if (this.BadgeCount == 0 && this.m_badgeInstance != null)
		{
			// A count of zero removes the badge for good, so another AttachBadge call is needed to
			// show one again.
			UnityEngine.Object.Destroy(this.m_badgeInstance);
			this.m_badgeInstance = null;
			this.UpdateTweenState();
		}
	}
	
	private void UpdateBadgeAttachmentPosition()
	{
		if (this.m_badgeInstance == null)
		{
			return;
		}
		UIWidget component = this.m_badgeInstance.GetComponent<UIWidget>();
		int width = component.width;
		UIUtil.SetDepthFromParent(component, 20);
		Transform parent = component.transform.parent;
		component.leftAnchor.target = parent;
		component.rightAnchor.target = parent;
		component.topAnchor.target = parent;
		component.bottomAnchor.target = parent;
		// Example: a width of 40 with zero offsets gives left -20, right 20, top 20 and bottom
		// -20, a 40x40 box centred on the anchor point; xOffset moves it right and yOffset moves
		// it down.
		component.leftAnchor.absolute = -(width >> 1) + this.xOffset;
		component.rightAnchor.absolute = (width >> 1) + this.xOffset;
		component.topAnchor.absolute = (width >> 1) - this.yOffset;
		component.bottomAnchor.absolute = -(width >> 1) - this.yOffset;
		// A relative value of 1 ties the horizontal anchors to the parent's right edge for the
		// right-hand corners and 0 ties them to its left edge otherwise; the vertical pair below
		// does the same with the top and bottom edges.
		component.leftAnchor.relative = ((this.m_badgeLocation != BadgeComponent.EBadgeLocation.TopRight && this.m_badgeLocation != BadgeComponent.EBadgeLocation.BottomRight) ? 0f : 1f);
		component.rightAnchor.relative = ((this.m_badgeLocation != BadgeComponent.EBadgeLocation.TopRight && this.m_badgeLocation != BadgeComponent.EBadgeLocation.BottomRight) ? 0f : 1f);
		component.topAnchor.relative = ((this.m_badgeLocation != BadgeComponent.EBadgeLocation.TopRight && this.m_badgeLocation != BadgeComponent.EBadgeLocation.TopLeft) ? 0f : 1f);
		component.bottomAnchor.relative = ((this.m_badgeLocation != BadgeComponent.EBadgeLocation.TopRight && this.m_badgeLocation != BadgeComponent.EBadgeLocation.TopLeft) ? 0f : 1f);
		component.UpdateAnchors();
	}
}
