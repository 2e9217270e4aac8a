// Stand-in for NGUI's SpringPanel: springs a panel's local position to a target over the
// following frames (real time), shifting its clip offset the opposite way so the view scrolls,
// then disables itself and calls onFinished.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();

    /// <summary>The spring whose onFinished is running.</summary>
    public static SpringPanel current;

    public Vector3 target = Vector3.zero;
    public float strength = 10f;

    [System.NonSerialized] public OnFinished onFinished;

    void Update()
    {
        AdvanceTowardsPosition();
    }

    void AdvanceTowardsPosition()
    {
        Transform lTransform = transform;
        bool lTrigger = false;
        Vector3 lBefore = lTransform.localPosition;
        Vector3 lAfter = Vector3.Lerp(lBefore, target, NGUIMath.SpringLerp(strength, RealTime.deltaTime));
        if ((lAfter - target).sqrMagnitude < 0.01f)
        {
            lAfter = target;
            enabled = false;
            lTrigger = true;
        }
        lTransform.localPosition = lAfter;
        UIPanel lPanel = GetComponent<UIPanel>();
        if (lPanel != null)
        {
            Vector3 lOffset = lAfter - lBefore;
            Vector2 lClip = lPanel.clipOffset;
            lClip.x -= lOffset.x;
            lClip.y -= lOffset.y;
            lPanel.clipOffset = lClip;
        }
        if (lTrigger && onFinished != null)
        {
            current = this;
            onFinished();
            current = null;
        }
    }

    /// <summary>Starts (or restarts) the spring on the object towards pos; onFinished is cleared.</summary>
    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel lSpring = go.GetComponent<SpringPanel>();
        if (lSpring == null)
        {
            lSpring = go.AddComponent<SpringPanel>();
        }
        lSpring.target = pos;
        lSpring.strength = strength;
        lSpring.onFinished = null;
        lSpring.enabled = true;
        return lSpring;
    }
}
