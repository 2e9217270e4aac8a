/*
 * Maps elapsed run time to speed, and speed to distance. A normalized AnimationCurve is sampled at
 * time divided by the ramp duration, and the 0..1 factor it gives is lerped between the player
 * controller's minimum and maximum velocity. CreateCurveOfArea integrates such a curve with the
 * trapezoid rule into a distance-to-speed curve. FindTimeDeltaForDistance steps the same
 * integration forward from a start time until a wanted distance is covered.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class wraps a simple speed to time curve. Nicely decoupled from the track
/// builders so we can make a nice tight function to integrate the area of the curve
/// to find a distance to time mapping. 
/// </summary>
[ExecuteInEditMode]
public class SpeedTimeCurve : MonoBehaviour
{
    /// <summary>
    /// X axis: Time elapsed. Y axis: speed.
    /// </summary>
    [Tooltip("X axis = Time, Y axis = Speed")]
    [SerializeField]
    AnimationCurve _timeSpeedCurve;
    
    /// <summary>
    /// Length of the ramp in seconds; times are divided by it, so the curve's x range 0..1 spans
    /// this many seconds.
    /// </summary>
    [SerializeField]
    float _speedRampDuration = 180.0f;

    /// <summary>
    /// Read through the service provider on every access rather than stored, so it follows whatever
    /// value the controller holds at call time.
    /// </summary>
    public float speedMin
    {
        get { return StaticTrackServiceProvider.Get().hugoController.MinVelocity; }
    }

    public float speedMax
    {
        get { return StaticTrackServiceProvider.Get().hugoController.MaxVelocity; }
    }

    public float speedRampDuration
    {
        get
        {
            return _speedRampDuration;
        }
        private set
        {
            _speedRampDuration = value;
        }
    }

    public AnimationCurve timeSpeedCurve
    {
        get
        {
            return _timeSpeedCurve;
        }
        private set
        {
            _timeSpeedCurve = value;
        }
    }

    // get the speed for a certain time
    public float EvaluateSpeed(float pTime)
    {
        // Example: with a duration of 180, a time of 90 gives curve x 0.5; if the curve returns
        // 0.5 and the speeds are 10 and 30, the result is 20.
        return Mathf.Lerp(speedMin, speedMax, timeSpeedCurve.Evaluate(pTime / speedRampDuration));
    }

    // this is only used for debugging purposes so we can visualise the speed value
    public AnimationCurve CreateSpeedDistanceCurve(int pSamples)
    {
        // Samples the normalized curve over 0..1, stretches x by the ramp duration and maps y onto
        // min..max speed, so key times come out as distance travelled and values as speed.
        return CreateCurveOfArea(timeSpeedCurve, 0.0f, 1.0f, pSamples, 0.0f, speedMin, speedRampDuration, speedMax - speedMin);
    }

    // this is meaty and used for debugging purposes and to have a fast speed <-> distance mapping
    public static AnimationCurve CreateCurveOfArea(AnimationCurve pCurve, float pXStart, float pXLength, int pSamples, float pXOffset = 0, float pYOffset = 0, float pXScale = 1, float pYScale = 1)
    {
        List<Vector2> l_Points = new List<Vector2>();

        float l_Area = 0.0f;
        // Each step integrates one slice of width pXLength/pSamples with the trapezoid rule,
        // scaled by pXScale. Example: two samples over 0..1 with a scale of 180 give 90-second
        // slices, and speeds of 10 and 20 at a slice's ends add (10+20)*90*0.5 = 1350 to the area.
        for (int l_iStep = 1; l_iStep <= pSamples; l_iStep++)
        {
            float l_XNormPre = pXStart + ((l_iStep - 1) * pXLength / pSamples);
            float l_XNormPost = pXStart + ((l_iStep + 0) * pXLength / pSamples);
            float l_YAtPre = pCurve.Evaluate(l_XNormPre);
            float l_YAtPost = pCurve.Evaluate(l_XNormPost);
            l_XNormPre = (l_XNormPre * pXScale) + pXOffset;
            l_XNormPost = (l_XNormPost * pXScale) + pXOffset;
            l_YAtPre = (l_YAtPre * pYScale) + pYOffset;
            l_YAtPost = (l_YAtPost * pYScale) + pYOffset;
            l_Area += ((l_YAtPost + l_YAtPre) * (pXScale * pXLength / pSamples)) * 0.5f;
            // The point's x is the running area and its y is the mean of the slice's two end
            // values, so the curve is keyed by accumulated distance.
            l_Points.Add(new Vector2(l_Area, Mathf.Lerp(l_YAtPost, l_YAtPre, 0.5f)));
        }

        Keyframe[] l_Keys = new Keyframe[pSamples];
        for (int l_iKey = 0; l_iKey < pSamples; l_iKey++)
        {
            float l_TangentIn;
            if (l_iKey == 0)
            {
                l_TangentIn = 0;
            }
            else
            {
                var l_RunPre = l_Keys[l_iKey].time - l_Keys[l_iKey - 1].time;
                var l_RisePre = l_Keys[l_iKey].value - l_Keys[l_iKey - 1].value;
                l_TangentIn = l_RisePre / l_RunPre;
            }

            float l_TangentOut;
            if (l_iKey == pSamples - 1)
            {
                l_TangentOut = 0;
            }
            else
            {
                var l_RunPost = l_Keys[l_iKey + 1].time - l_Keys[l_iKey].time;
                var l_RisePost = l_Keys[l_iKey + 1].value - l_Keys[l_iKey].value;

                l_TangentOut = l_RisePost / l_RunPost;
            }
            l_Keys[l_iKey] = new Keyframe(l_Points[l_iKey].x, l_Points[l_iKey].y, l_TangentIn, l_TangentOut);
        }
        AnimationCurve l_Curve = new AnimationCurve(l_Keys);

        // Smoothing sets each key's tangents from its neighbours.
        l_Curve.SmoothAllTangents();
        return l_Curve;
    }


    // yikes! imagine having to do this every frame for every pickup. 
    public float FindTimeDeltaForDistance(float pTimeStart, float pDistance, float pTimeStep = 0.5f)
    {
        float l_NormTime = pTimeStart / speedRampDuration;
        float l_PrimitiveStartSpeed = timeSpeedCurve.Evaluate(l_NormTime);
        float l_DistCounter = 0.0f;
        float l_DistDelta = 0.0f;

        float l_SpeedStart = Mathf.Lerp(speedMin, speedMax, l_PrimitiveStartSpeed);
        // A zero or negative distance returns a delta of zero without stepping.
        if (l_DistCounter >= pDistance)
        {
            return l_DistDelta;
        }

        // Integrates speed in pTimeStep slices by the trapezoid rule, and the loop may run one
        // step past the ramp end. Example: a step of 0.5 with speeds 10 then 12 adds
        // (10+12)*0.5*0.5 = 5.5.
        while (pTimeStart + l_DistDelta <= speedRampDuration)
        {
            l_DistDelta += pTimeStep;
            float l_CurrentTime = pTimeStart + l_DistDelta;
            float l_SpeedCurrent;
            {
                float l_UnrealTime = l_CurrentTime / speedRampDuration;
                float l_CurrentSpeedPrimitive = timeSpeedCurve.Evaluate(l_UnrealTime);
                l_SpeedCurrent = Mathf.Lerp(speedMin, speedMax, l_CurrentSpeedPrimitive);
            }
            l_DistCounter += ((l_SpeedStart + l_SpeedCurrent) * pTimeStep) * 0.5f;

            if (l_DistCounter >= pDistance)
                return l_DistDelta;

            // Carries this step's end speed over as the next slice's start speed.
            l_SpeedStart = l_SpeedCurrent;
        }
        // Past the ramp, the remaining distance is covered at top speed: 100 units left with a
        // speedMax of 20 adds 5 seconds.
        return l_DistDelta + (pDistance - l_DistCounter) / speedMax;
    }
}
