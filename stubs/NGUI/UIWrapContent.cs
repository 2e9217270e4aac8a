// Stand-in for NGUI's UIWrapContent: lines its children up itemSize apart along the scroll view's
// axis and, whenever the view's clip moves, moves children that fell more than half the row's
// length behind the view's centre to the far end, so the row never runs out.
using System.Collections.Generic;
using UnityEngine;

public class UIWrapContent : MonoBehaviour
{
    public int itemSize = 100;

    protected Transform mTrans;
    protected UIPanel mPanel;
    protected UIScrollView mScroll;
    protected bool mHorizontal = false;
    protected List<Transform> mChildren = new List<Transform>();

    protected virtual void Start()
    {
        SortBasedOnScrollMovement();
        WrapContent();
        if (mScroll != null)
        {
            mScroll.GetComponent<UIPanel>().onClipMove = OnMove;
        }
    }

    protected virtual void OnMove(UIPanel panel)
    {
        WrapContent();
    }

    /// <summary>Takes the children in the order they lie along the axis and lines them up from the origin.</summary>
    void SortBasedOnScrollMovement()
    {
        if (!CacheScrollView())
        {
            return;
        }
        mChildren.Clear();
        for (int i = 0; i < mTrans.childCount; i++)
        {
            mChildren.Add(mTrans.GetChild(i));
        }
        if (mHorizontal)
        {
            mChildren.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
        }
        else
        {
            mChildren.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
        }
        for (int i = 0; i < mChildren.Count; i++)
        {
            mChildren[i].localPosition = mHorizontal ? new Vector3(i * itemSize, 0f, 0f) : new Vector3(0f, -i * itemSize, 0f);
        }
    }

    bool CacheScrollView()
    {
        mTrans = transform;
        mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
        mScroll = mPanel != null ? mPanel.GetComponent<UIScrollView>() : null;
        if (mScroll == null)
        {
            return false;
        }
        if (mScroll.movement == UIScrollView.Movement.Horizontal)
        {
            mHorizontal = true;
        }
        else if (mScroll.movement == UIScrollView.Movement.Vertical)
        {
            mHorizontal = false;
        }
        else
        {
            return false;
        }
        return true;
    }

    public virtual void WrapContent()
    {
        if (mPanel == null || mTrans == null)
        {
            return;
        }
        float lExtents = itemSize * mChildren.Count * 0.5f;
        Vector3[] lCorners = mPanel.worldCorners;
        for (int i = 0; i < 4; i++)
        {
            lCorners[i] = mTrans.InverseTransformPoint(lCorners[i]);
        }
        Vector3 lCenter = Vector3.Lerp(lCorners[0], lCorners[2], 0.5f);
        for (int i = 0; i < mChildren.Count; i++)
        {
            Transform lChild = mChildren[i];
            Vector3 lPosition = lChild.localPosition;
            float lDistance = mHorizontal ? lPosition.x - lCenter.x : lPosition.y - lCenter.y;
            float lShift = 0f;
            if (lDistance < -lExtents)
            {
                lShift = lExtents * 2f;
            }
            else if (lDistance > lExtents)
            {
                lShift = -lExtents * 2f;
            }
            // Unlike NGUI's UIWrapContent, which also hands each moved child to onInitializeItem
            // and can cull children outside the view, this stub only repositions the child.
            if (lShift != 0f)
            {
                if (mHorizontal)
                {
                    lPosition.x += lShift;
                }
                else
                {
                    lPosition.y += lShift;
                }
                lChild.localPosition = lPosition;
            }
        }
    }
}
