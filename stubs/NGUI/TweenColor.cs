// Stand-in for NGUI's TweenColor: tweens the colour of the widget on its object (or the first one
// below it) from 'from' to 'to'.
using UnityEngine;

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    bool mCached = false;
    UIWidget mWidget;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        if (!mCached)
        {
            mCached = true;
            mWidget = GetComponent<UIWidget>();
            if (mWidget == null)
            {
                mWidget = GetComponentInChildren<UIWidget>();
            }
        }
        if (mWidget != null)
        {
            mWidget.color = Color.Lerp(from, to, factor);
        }
    }
}
