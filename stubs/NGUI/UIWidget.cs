// Stand-in for NGUI's UIWidget: a centred rectangle with colour, alpha, depth and size that it
// keeps; its corners and bounds follow its transform. Nothing is drawn.
using System;
using UnityEngine;

public class UIWidget : UIRect
{
    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth = 0;

    public Color color
    {
        get { return mColor; }
        set { mColor = value; }
    }

    public override float alpha
    {
        get { return mColor.a; }
        set { mColor.a = value; }
    }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    const int kMinSize = 2;

    public int width
    {
        get { return mWidth; }
        set { mWidth = Mathf.Max(value, kMinSize); }
    }

    public int height
    {
        get { return mHeight; }
        set { mHeight = Mathf.Max(value, kMinSize); }
    }

    public virtual Texture mainTexture
    {
        get { return null; }
        set { throw new NotImplementedException(GetType() + " has no mainTexture setter"); }
    }

    public override Vector3[] localCorners
    {
        get
        {
            float lX = mWidth * 0.5f;
            float lY = mHeight * 0.5f;
            return new Vector3[]
            {
                new Vector3(-lX, -lY, 0f),
                new Vector3(-lX, lY, 0f),
                new Vector3(lX, lY, 0f),
                new Vector3(lX, -lY, 0f),
            };
        }
    }

    public override Vector3[] worldCorners
    {
        get
        {
            Vector3[] lCorners = localCorners;
            for (int i = 0; i < 4; i++)
            {
                lCorners[i] = transform.TransformPoint(lCorners[i]);
            }
            return lCorners;
        }
    }

    /// <summary>The widget's rectangle as bounds in the space of the given transform (its own space if null).</summary>
    public Bounds CalculateBounds(Transform relativeParent)
    {
        Vector3[] lCorners = relativeParent == null ? localCorners : worldCorners;
        Vector3 lFirst = relativeParent == null ? lCorners[0] : relativeParent.InverseTransformPoint(lCorners[0]);
        Bounds lBounds = new Bounds(lFirst, Vector3.zero);
        for (int i = 1; i < 4; i++)
        {
            lBounds.Encapsulate(relativeParent == null ? lCorners[i] : relativeParent.InverseTransformPoint(lCorners[i]));
        }
        return lBounds;
    }

    /// <summary>Centres the widget between the anchored sides and sizes it to them.</summary>
    internal override void OnAnchor(float left, float bottom, float right, float top)
    {
        // The sides are in the parent's space; the widget's own scale maps its pixels to that space.
        Vector3 lPosition = transform.localPosition;
        transform.localPosition = new Vector3((left + right) * 0.5f, (bottom + top) * 0.5f, lPosition.z);
        Vector3 lScale = transform.localScale;
        width = Mathf.FloorToInt((right - left) / (lScale.x == 0f ? 1f : lScale.x) + 0.5f);
        height = Mathf.FloorToInt((top - bottom) / (lScale.y == 0f ? 1f : lScale.y) + 0.5f);
    }
}
