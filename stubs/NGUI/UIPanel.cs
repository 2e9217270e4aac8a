// Stand-in for NGUI's UIPanel: keeps its depth, alpha and clipping settings and reports its clip
// rectangle (the screen when it does not clip); moving the clip offset tells onClipMove. Draw
// calls are not built.
using UnityEngine;

public class UIPanel : UIRect
{
    public delegate void OnClippingMoved(UIPanel panel);

    /// <summary>Called when the clip offset moves, as a scroll view does when it scrolls.</summary>
    [System.NonSerialized] public OnClippingMoved onClipMove;

    [SerializeField] float mAlpha = 1f;
    [SerializeField] int mDepth = 0;
    [SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
    [SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    [SerializeField] Vector2 mClipSoftness = new Vector2(4f, 4f);
    [SerializeField] Vector2 mClipOffset = Vector2.zero;

    public override float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    public UIDrawCall.Clipping clipping
    {
        get { return mClipping; }
        set { mClipping = value; }
    }

    public Vector2 clipSoftness
    {
        get { return mClipSoftness; }
        set { mClipSoftness = value; }
    }

    /// <summary>The clip rectangle before the offset: centre x, y and size z, w in the panel's space.</summary>
    public Vector4 baseClipRegion
    {
        get { return mClipRange; }
        set { mClipRange = value; }
    }

    public Vector2 clipOffset
    {
        get { return mClipOffset; }
        set
        {
            if (Mathf.Abs(mClipOffset.x - value.x) > 0.001f || Mathf.Abs(mClipOffset.y - value.y) > 0.001f)
            {
                mClipOffset = value;
                if (onClipMove != null)
                {
                    onClipMove(this);
                }
            }
        }
    }

    /// <summary>The visible rectangle (centre x, y and size z, w) in the panel's space.</summary>
    public Vector4 finalClipRegion
    {
        get
        {
            if (mClipping == UIDrawCall.Clipping.None)
            {
                Vector2 lScreen = NGUITools.screenSize;
                return new Vector4(0f, 0f, lScreen.x, lScreen.y);
            }
            return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
        }
    }

    public override Vector3[] localCorners
    {
        get
        {
            Vector4 lRegion = finalClipRegion;
            float lX0 = lRegion.x - 0.5f * lRegion.z;
            float lY0 = lRegion.y - 0.5f * lRegion.w;
            float lX1 = lX0 + lRegion.z;
            float lY1 = lY0 + lRegion.w;
            return new Vector3[]
            {
                new Vector3(lX0, lY0, 0f),
                new Vector3(lX0, lY1, 0f),
                new Vector3(lX1, lY1, 0f),
                new Vector3(lX1, lY0, 0f),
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

    /// <summary>Nothing is drawn, so there are no draw calls to mark for rebuilding.</summary>
    public void SetDirty()
    {
    }

    /// <summary>Nothing is drawn, so there are no draw calls to rebuild.</summary>
    public void RebuildAllDrawCalls()
    {
    }

    /// <summary>Nothing is drawn, so there is no geometry to refresh.</summary>
    public void Refresh()
    {
    }

    internal override Transform AnchorSpace()
    {
        return transform;
    }

    /// <summary>An anchored panel clips to the rectangle between the anchored sides.</summary>
    internal override void OnAnchor(float left, float bottom, float right, float top)
    {
        mClipRange = new Vector4((left + right) * 0.5f - mClipOffset.x, (bottom + top) * 0.5f - mClipOffset.y, right - left, top - bottom);
    }
}
