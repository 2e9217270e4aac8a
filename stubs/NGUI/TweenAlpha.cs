// Stand-in for NGUI's TweenAlpha: tweens the alpha of the widget or panel on its object (or the
// first one below it) from 'from' to 'to'.
using UnityEngine;

public class TweenAlpha : UITweener
{
    [Range(0f, 1f)] public float from = 1f;
    [Range(0f, 1f)] public float to = 1f;

    bool mCached = false;
    UIRect mRect;

    void Cache()
    {
        mCached = true;
        mRect = GetComponent<UIRect>();
        if (mRect == null)
        {
            mRect = GetComponentInChildren<UIRect>();
        }
    }

    public float value
    {
        get
        {
            if (!mCached)
            {
                Cache();
            }
            return mRect != null ? mRect.alpha : 1f;
        }
        set
        {
            if (!mCached)
            {
                Cache();
            }
            if (mRect != null)
            {
                mRect.alpha = value;
            }
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Mathf.Lerp(from, to, factor);
    }
}
