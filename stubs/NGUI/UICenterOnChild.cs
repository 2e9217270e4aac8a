// Stand-in for NGUI's UICenterOnChild: centres the scroll view above it on one of its children
// (the nearest to the view's centre when enabled, or the one asked for) by springing the panel,
// reporting the child to onCenter at once and calling onFinished when the spring ends.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
    public delegate void OnCenterCallback(GameObject centeredObject);

    public float springStrength = 8f;

    [System.NonSerialized] public SpringPanel.OnFinished onFinished;
    [System.NonSerialized] public OnCenterCallback onCenter;

    UIScrollView mScrollView;
    GameObject mCenteredObject;

    public GameObject centeredObject
    {
        get { return mCenteredObject; }
    }

    void Start()
    {
        Recenter();
    }

    void OnEnable()
    {
        if (mScrollView)
        {
            Recenter();
        }
    }

    /// <summary>Centres on the active child nearest to the view's centre.</summary>
    void Recenter()
    {
        if (mScrollView == null)
        {
            mScrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
            if (mScrollView == null)
            {
                Debug.LogWarning(GetType() + " requires " + typeof(UIScrollView) + " on a parent object in order to work", this);
                enabled = false;
                return;
            }
        }
        if (mScrollView.panel == null)
        {
            return;
        }
        Transform lTransform = transform;
        if (lTransform.childCount == 0)
        {
            return;
        }
        Vector3[] lCorners = mScrollView.panel.worldCorners;
        Vector3 lPanelCenter = (lCorners[2] + lCorners[0]) * 0.5f;
        float lMin = float.MaxValue;
        Transform lClosest = null;
        for (int i = 0; i < lTransform.childCount; i++)
        {
            Transform lChild = lTransform.GetChild(i);
            if (!lChild.gameObject.activeInHierarchy)
            {
                continue;
            }
            float lDistance = (lChild.position - lPanelCenter).sqrMagnitude;
            if (lDistance < lMin)
            {
                lMin = lDistance;
                lClosest = lChild;
            }
        }
        CenterOn(lClosest, lPanelCenter);
    }

    void CenterOn(Transform target, Vector3 panelCenter)
    {
        if (target != null && mScrollView != null && mScrollView.panel != null)
        {
            Transform lPanelTransform = mScrollView.panel.cachedTransform;
            mCenteredObject = target.gameObject;
            Vector3 lOffset = lPanelTransform.InverseTransformPoint(target.position) - lPanelTransform.InverseTransformPoint(panelCenter);
            if (!mScrollView.canMoveHorizontally)
            {
                lOffset.x = 0f;
            }
            if (!mScrollView.canMoveVertically)
            {
                lOffset.y = 0f;
            }
            lOffset.z = 0f;
            SpringPanel.Begin(mScrollView.panel.gameObject, lPanelTransform.localPosition - lOffset, springStrength).onFinished = onFinished;
        }
        else
        {
            mCenteredObject = null;
        }
        if (onCenter != null)
        {
            onCenter(mCenteredObject);
        }
    }

    /// <summary>Centres on the given child; with no scroll view above, it is reported centred and finished at once.</summary>
    public void CenterOn(Transform target)
    {
        if (mScrollView == null)
        {
            mScrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
        }
        if (mScrollView != null && mScrollView.panel != null)
        {
            Vector3[] lCorners = mScrollView.panel.worldCorners;
            CenterOn(target, (lCorners[2] + lCorners[0]) * 0.5f);
            return;
        }
        mCenteredObject = target != null ? target.gameObject : null;
        if (onCenter != null)
        {
            onCenter(mCenteredObject);
        }
        if (onFinished != null)
        {
            onFinished();
        }
    }
}
