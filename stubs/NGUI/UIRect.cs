// Stand-in for NGUI's UIRect: the base of widgets and panels, with cached transform, an alpha and
// four side anchors that place the rectangle against a target's sides when updated.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    [System.Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative = 0f;
        public int absolute = 0;

        public AnchorPoint()
        {
        }

        public AnchorPoint(float relative)
        {
            this.relative = relative;
        }

        internal void Set(Transform target, float relative, float absolute)
        {
            this.target = target;
            this.relative = relative;
            this.absolute = Mathf.FloorToInt(absolute + 0.5f);
        }

        /// <summary>The anchored coordinate between two sides of the target.</summary>
        internal float Resolve(float lLow, float lHigh)
        {
            return Mathf.Lerp(lLow, lHigh, relative) + absolute;
        }
    }

    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint(1f);

    public Transform cachedTransform
    {
        get { return transform; }
    }

    public abstract float alpha { get; set; }

    /// <summary>Corners in this object's local space: bottom-left, top-left, top-right, bottom-right.</summary>
    public abstract Vector3[] localCorners { get; }

    public abstract Vector3[] worldCorners { get; }

    bool isAnchored
    {
        get
        {
            return (leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null);
        }
    }

    public void SetAnchor(GameObject go)
    {
        Transform lTarget = go != null ? go.transform : null;
        leftAnchor.Set(lTarget, 0f, 0f);
        rightAnchor.Set(lTarget, 1f, 0f);
        bottomAnchor.Set(lTarget, 0f, 0f);
        topAnchor.Set(lTarget, 1f, 0f);
        UpdateAnchors();
    }

    public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
    {
        Transform lTarget = go != null ? go.transform : null;
        leftAnchor.Set(lTarget, 0f, left);
        rightAnchor.Set(lTarget, 1f, right);
        bottomAnchor.Set(lTarget, 0f, bottom);
        topAnchor.Set(lTarget, 1f, top);
        UpdateAnchors();
    }

    /// <summary>Anchored rectangles follow their targets every frame, as with NGUI's default update mode.</summary>
    public void Update()
    {
        if (isAnchored)
        {
            UpdateAnchors();
        }
    }

    public void UpdateAnchors()
    {
        if (!isAnchored)
        {
            return;
        }
        Transform lSpace = AnchorSpace();
        Vector3[] lLeft = TargetSides(leftAnchor.target, lSpace);
        Vector3[] lRight = TargetSides(rightAnchor.target, lSpace);
        Vector3[] lBottom = TargetSides(bottomAnchor.target, lSpace);
        Vector3[] lTop = TargetSides(topAnchor.target, lSpace);
        Vector3[] lOwn = OwnSides(lSpace);
        float lLeftX = lLeft != null ? leftAnchor.Resolve(lLeft[0].x, lLeft[2].x) : lOwn[0].x;
        float lRightX = lRight != null ? rightAnchor.Resolve(lRight[0].x, lRight[2].x) : lOwn[2].x;
        float lBottomY = lBottom != null ? bottomAnchor.Resolve(lBottom[3].y, lBottom[1].y) : lOwn[3].y;
        float lTopY = lTop != null ? topAnchor.Resolve(lTop[3].y, lTop[1].y) : lOwn[1].y;
        OnAnchor(lLeftX, lBottomY, lRightX, lTopY);
    }

    /// <summary>The space the anchored sides are given in.</summary>
    internal virtual Transform AnchorSpace()
    {
        return transform.parent;
    }

    /// <summary>Applies the anchored sides, given in AnchorSpace.</summary>
    internal abstract void OnAnchor(float left, float bottom, float right, float top);

    /// <summary>Left, top, right and bottom side centres of this rectangle in the given space.</summary>
    Vector3[] OwnSides(Transform lSpace)
    {
        return Sides(worldCorners, lSpace);
    }

    /// <summary>The target's sides in the given space: a rectangle's sides, or its position for a plain object.</summary>
    static Vector3[] TargetSides(Transform lTarget, Transform lSpace)
    {
        if (lTarget == null)
        {
            return null;
        }
        UIRect lRect = lTarget.GetComponent<UIRect>();
        if (lRect != null)
        {
            return Sides(lRect.worldCorners, lSpace);
        }
        Vector3 lPoint = lSpace != null ? lSpace.InverseTransformPoint(lTarget.position) : lTarget.position;
        return new Vector3[] { lPoint, lPoint, lPoint, lPoint };
    }

    static Vector3[] Sides(Vector3[] lCorners, Transform lSpace)
    {
        Vector3[] lSides = new Vector3[4];
        for (int i = 0; i < 4; i++)
        {
            Vector3 lA = lCorners[i];
            Vector3 lB = lCorners[(i + 1) % 4];
            Vector3 lMid = (lA + lB) * 0.5f;
            lSides[i] = lSpace != null ? lSpace.InverseTransformPoint(lMid) : lMid;
        }
        return lSides;
    }
}
