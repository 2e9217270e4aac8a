/*
 * Reports where the screen's shape lies between 4:3 and 16:9, for settings tuned at both ends.
 */
using UnityEngine;

public class AspectControl : SingletonMonoBehaviour<AspectControl>
{
    private const float kAspect4_3 = 4f / 3f;
    private const float kAspect16_9 = 16f / 9f;

    /// <summary>
    /// 0 on a 4:3 screen, 1 on a 16:9 one, clamped beyond; the long side over the short side, so
    /// portrait and landscape give the same value.
    /// </summary>
    public float AspectDelta
    {
        get
        {
            float lAspect = (float)Mathf.Max(Screen.width, Screen.height) / Mathf.Max(1, Mathf.Min(Screen.width, Screen.height));
            return Mathf.Clamp01((lAspect - kAspect4_3) / (kAspect16_9 - kAspect4_3));
        }
    }
}
