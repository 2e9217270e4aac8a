/*
 * Curve helpers: a copy of a curve flipped upside down (every value and slope negated), as a lane
 * offset curve is for a track mirrored left to right; and smoothing every key of a curve.
 */
using UnityEngine;

public static class AnimationCurveExtensions
{
    public static AnimationCurve MirrorY(this AnimationCurve lCurve)
    {
        Keyframe[] lKeys = lCurve.keys;
        for (int i = 0; i < lKeys.Length; i++)
        {
            lKeys[i].value = -lKeys[i].value;
            lKeys[i].inTangent = -lKeys[i].inTangent;
            lKeys[i].outTangent = -lKeys[i].outTangent;
        }
        AnimationCurve lMirrored = new AnimationCurve(lKeys);
        lMirrored.preWrapMode = lCurve.preWrapMode;
        lMirrored.postWrapMode = lCurve.postWrapMode;
        return lMirrored;
    }

    /// <summary>
    /// Gives every key the same slope on both sides: the mean of the slopes to the keys before
    /// and after it, or the slope to its only neighbour at either end.
    /// </summary>
    public static void SmoothAllTangents(this AnimationCurve lCurve)
    {
        Keyframe[] lKeys = lCurve.keys;
        for (int i = 0; i < lKeys.Length; i++)
        {
            float lSlopeSum = 0f;
            int lSlopes = 0;
            if (i > 0 && lKeys[i].time > lKeys[i - 1].time)
            {
                lSlopeSum += (lKeys[i].value - lKeys[i - 1].value) / (lKeys[i].time - lKeys[i - 1].time);
                lSlopes++;
            }
            if (i < lKeys.Length - 1 && lKeys[i + 1].time > lKeys[i].time)
            {
                lSlopeSum += (lKeys[i + 1].value - lKeys[i].value) / (lKeys[i + 1].time - lKeys[i].time);
                lSlopes++;
            }
            float lSlope = lSlopes > 0 ? lSlopeSum / lSlopes : 0f;
            lKeys[i].inTangent = lSlope;
            lKeys[i].outTangent = lSlope;
        }
        lCurve.keys = lKeys;
    }
}
