// Stand-in for NGUI's NGUIMath: the helper maths the UI stand-ins and the game use.
using UnityEngine;

public static class NGUIMath
{
    /// <summary>Places trans over target. All UI shares one camera here, so that is target's world position.</summary>
    public static void OverlayPosition(Transform trans, Transform target)
    {
        Transform lParent = trans.parent;
        Vector3 lPosition = target.position;
        trans.localPosition = lParent != null ? lParent.InverseTransformPoint(lPosition) : lPosition;
    }

    /// <summary>The fraction of the way to the goal a spring of that strength covers in deltaTime (stepped per millisecond).</summary>
    internal static float SpringLerp(float strength, float deltaTime)
    {
        if (deltaTime > 1f)
        {
            deltaTime = 1f;
        }
        int lSteps = Mathf.RoundToInt(deltaTime * 1000f);
        float lStep = 0.001f * strength;
        float lCumulative = 0f;
        for (int i = 0; i < lSteps; i++)
        {
            lCumulative = Mathf.Lerp(lCumulative, 1f, lStep);
        }
        return lCumulative;
    }

    /// <summary>Bounds of the widgets under content (content included) in relativeTo's space; empty at the origin when there are none.</summary>
    internal static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive)
    {
        UIWidget[] lWidgets = content.GetComponentsInChildren<UIWidget>(considerInactive);
        bool lFound = false;
        Bounds lBounds = new Bounds(Vector3.zero, Vector3.zero);
        for (int i = 0; i < lWidgets.Length; i++)
        {
            UIWidget lWidget = lWidgets[i];
            if (!considerInactive && !lWidget.enabled)
            {
                continue;
            }
            Vector3[] lCorners = lWidget.worldCorners;
            for (int j = 0; j < 4; j++)
            {
                Vector3 lPoint = relativeTo.InverseTransformPoint(lCorners[j]);
                if (lFound)
                {
                    lBounds.Encapsulate(lPoint);
                }
                else
                {
                    lBounds = new Bounds(lPoint, Vector3.zero);
                    lFound = true;
                }
            }
        }
        return lBounds;
    }
}
