/*
 * Decides whether this device's detected performance level falls below a configured minimum.
 */
using System;
using LORVIVIO;
using UnityEngine;

[Serializable]
public class PerformanceThresholdData
{
    public PerformanceDetector.PerformanceLevel minimumLevel;

    [SerializeField]
    public bool iPhone = true;

    [SerializeField]
    public bool android = true;


    public bool IsBelowThreshold()
    {
        // Only logs when detection is unfinished; the check still goes on using the current
        // performanceLevel.
        if(!PerformanceDetector.Instance.isComplete)
        {
            Debug.LogError("Performance Threshold expected to be evaluated only when PerformanceDetector has completed");
        }

        // With android cleared, this reports below threshold whatever the detected level is.
        if ( !android )
        {
            return true;
        }

        if(minimumLevel > PerformanceDetector.Instance.performanceLevel)
        {
            return true;
        }

        return false;
    }
}
