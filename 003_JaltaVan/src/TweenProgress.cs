/*
 * Tweens the value of the ClippedProgressBar on the same object from 'from' to 'to', the way the
 * stock tweens do for alpha or scale; like them it calls onFinished when done.
 */
using UnityEngine;

[RequireComponent(typeof(ClippedProgressBar))]
public class TweenProgress : UITweener
{
    [Range(0f, 1f)] public float from = 0f;
    [Range(0f, 1f)] public float to = 1f;

    ClippedProgressBar mBar;

    private ClippedProgressBar cachedBar
    {
        get
        {
            if (mBar == null)
            {
                mBar = GetComponent<ClippedProgressBar>();
            }
            return mBar;
        }
    }

    public float value
    {
        get { return cachedBar.value; }
        set { cachedBar.value = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Mathf.Lerp(from, to, factor);
    }
}
