/*
 * Measures real time since a coroutine last resumed, so that long work can decide when to give up
 * the frame. Callers check ShouldYield during the work, yield when it returns true, and then call
 * ResumedFromYield to restart the measurement.
 */
using UnityEngine;
/*
**  Used by coroutines for controlling yield pauses
**      Implement ShouldYield to determine if maximum alotted process time has elapsed.
*/
public class YieldTimer
{
    float yieldResumedTime = Time.realtimeSinceStartup;
    public float maxProcessTime;

    public YieldTimer(float pMaxProcessTime)
    {
        maxProcessTime = pMaxProcessTime;
    }

    /// <summary>
    /// float.MaxValue keeps ShouldYield false, while AlwaysYield's limit of 0 makes it true at
    /// once.
    /// </summary>
    public static float NeverYieldTime { get { return float.MaxValue; } }

    public static YieldTimer NeverYield { get { return new YieldTimer(NeverYieldTime); } }
    public static YieldTimer AlwaysYield { get { return new YieldTimer(0.0f); } }

    public float processTime { get { return Time.realtimeSinceStartup - yieldResumedTime; } }

    public bool ShouldYield()
    {
        return processTime >= maxProcessTime;
    }

    public void OffsetLastYieldTime(float pOffset)
    {
        yieldResumedTime -= pOffset;
    }

    public void ForceYield()
    {
        // A start time of 0 makes processTime the whole time since startup, so the next check
        // yields unless the limit is larger than that.
        yieldResumedTime = 0.0f;
    }

    public void ResumedFromYield()
    {
        yieldResumedTime = Time.realtimeSinceStartup;
    }

    public YieldTimer Copy()
    {
        return new YieldTimer(maxProcessTime)
        {
            yieldResumedTime = yieldResumedTime
        };
    }
}
