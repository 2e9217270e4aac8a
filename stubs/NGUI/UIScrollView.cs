// Stand-in for NGUI's UIScrollView: a clipped panel whose content moves along its movement axis.
// Nothing is dragged by input here; it reports the content bounds and can reset the content to
// its top-left.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
    public enum Movement
    {
        Horizontal,
        Vertical,
        Unrestricted,
        Custom,
    }

    public delegate void OnDragNotification();

    public Movement movement = Movement.Horizontal;
    public Vector2 customMovement = new Vector2(1f, 0f);

    [System.NonSerialized] public OnDragNotification onDragStarted;
    [System.NonSerialized] public OnDragNotification onDragFinished;

    UIPanel mPanel;

    public UIPanel panel
    {
        get
        {
            if (mPanel == null)
            {
                mPanel = GetComponent<UIPanel>();
            }
            return mPanel;
        }
    }

    public bool canMoveHorizontally
    {
        get { return movement == Movement.Horizontal || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.x != 0f); }
    }

    public bool canMoveVertically
    {
        get { return movement == Movement.Vertical || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.y != 0f); }
    }

    /// <summary>No input drags the view here.</summary>
    public bool isDragging
    {
        get { return false; }
    }

    /// <summary>The bounds of all the widgets in the view, in its own space.</summary>
    public Bounds bounds
    {
        get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform, false); }
    }

    void Awake()
    {
        mPanel = GetComponent<UIPanel>();
    }

    /// <summary>Moves the content so its top-left corner meets the clip region's top-left corner.</summary>
    public void ResetPosition()
    {
        if (!isActiveAndEnabled || panel == null)
        {
            return;
        }
        SpringPanel lSpring = GetComponent<SpringPanel>();
        if (lSpring != null)
        {
            lSpring.enabled = false;
        }
        Bounds lBounds = bounds;
        if (lBounds.min.x == lBounds.max.x || lBounds.min.y == lBounds.max.y)
        {
            return;
        }
        Vector4 lClip = panel.finalClipRegion;
        float lHalfX = lClip.z * 0.5f;
        float lHalfY = lClip.w * 0.5f;
        float lLeft = lBounds.min.x + lHalfX;
        float lTop = lBounds.max.y - lHalfY;
        if (panel.clipping == UIDrawCall.Clipping.SoftClip)
        {
            lLeft -= panel.clipSoftness.x;
            lTop += panel.clipSoftness.y;
        }
        Vector3 lPosition = transform.localPosition;
        if (canMoveHorizontally)
        {
            lPosition.x += lClip.x - lLeft;
            lClip.x = lLeft;
        }
        if (canMoveVertically)
        {
            lPosition.y += lClip.y - lTop;
            lClip.y = lTop;
        }
        transform.localPosition = lPosition;
        Vector4 lBase = panel.baseClipRegion;
        panel.clipOffset = new Vector2(lClip.x - lBase.x, lClip.y - lBase.y);
    }
}
