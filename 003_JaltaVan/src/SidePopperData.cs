/*
 * Moves an object across the track from the side as hugo approaches, and keeps it moving after
 * hugo passes. From the signed distance between popper and hugo, the first
 * GetSidePopperSplineOffset overload picks an approach or an overrun phase. It maps that phase
 * through optional easing and shake curves to a 0–1 animation time and turns the time into a point
 * along direction. The second overload then applies pipe bending and the base offset.
 * startDistance and overrunDistance set the travel length, and speedFactor scales the timing
 * helpers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SidePopperData : TrackObjectData
{
    public Vector3 direction = new Vector3(-1, 0, 0);
    public float startDistance = 20;
    public float overrunDistance = 10;
    public float intersectionOffset = 0;
    [Range(0, 2)]
    public float speedFactor = 1;

    [ModelCollisionPathsAttrib(true, "Prefabs/Models/Obstacles/SidePoppers/", ".model.prefab", ".collision.prefab", null, null)]
    public ModelCollisionPaths[] carriages;

    // Which curve the animation uses, for how it should be interpolated as hugo gets closer.
    [Tooltip("Movement as hugo approaches (should finish at 1)")]
    public AnimationCurve animEasingIn;

    [Tooltip("Movement as hugo runs past (should finish at 1)")]
    public AnimationCurve animEasingOut;

    [Tooltip("Shake as hugo approaches")]
    public AnimationCurve shakeIn;

    [Tooltip("Shake as hugo runs past sidepopper")]
    public AnimationCurve shakeOut;
    public float shakePositionAmplituteMax = 0.2f;
    public Vector3 shakeRotationAmplituteMax = new Vector3(5, 0, 5);

    #region helpers

    /// <summary>
    /// A speedFactor of exactly 0 counts as -1.
    /// </summary>
    public float speedDirection { get { return speedFactor > 0 ? 1 : -1; } }
    /// <summary>
    /// With the default direction (-1,0,0) and startDistance 20, startOffset is (20,0,0) and
    /// endOffset is (-10,0,0); both z values are 0, which gives the pooling range below.
    /// </summary>
    public Vector3 startOffset { get { return startDistance * -direction; } }
    public Vector3 endOffset { get { return direction * overrunDistance; } }

    #endregion

    #region TrackObjectData

    public override bool visibleDuringBoost { get { return false; } }

    public override bool destroyOnBoostEnd { get { return true; } }

    public override float poolingRangeMin { get { return startOffset.z; } set {} }
    public override float poolingRangeMax { get { return endOffset.z; } set {} }

    /// <summary>
    /// e.g. startDistance 20, overrunDistance 10, speedFactor 2 and intersectionOffset 0 give a
    /// range of -10 to 5.
    /// </summary>
    public float visualisationMin { get { return GetStartOffset() - intersectionOffset; } }
    public float visualisationMax { get { return GetEndOffset() - intersectionOffset; } }

    #region Piped Path

    public virtual void GetSidePopperSplineOffset(float distancePopperToHugo,
                                                  out Vector3 posOffset, out Quaternion rotOffset)
    {
        // Shifting by intersectionOffset moves the distance at which the approach phase switches
        // to the overrun phase.
        distancePopperToHugo += intersectionOffset;
        // This linear value is used when a phase has no easing curve; with 20/10 and speedFactor
        // 1, a distance of -20 gives 0, 0 gives 0.667 and 10 gives 1.
        var animParam = GetAnimParam(distancePopperToHugo);

        float animTime;
        float shakeAmp;
        if (distancePopperToHugo < 0)
        {
            // ratio runs from 0 at -startDistance to 1 at the crossing; e.g. -5 with startDistance
            // 20 gives 0.75.
            var ratio = 1.0f - ((-distancePopperToHugo) / startDistance);
            // Scaling by the in-ratio makes a curve that ends at 1 stop at the share of the path,
            // e.g. 20/30, where the overrun phase begins.
            animTime = animEasingIn != null && animEasingIn.length > 0
                           ? GetAnimInRatio() * animEasingIn.Evaluate(ratio)
                           : animParam;
            shakeAmp = shakeIn != null && shakeIn.length > 0 ? shakeIn.Evaluate(ratio) : 0;
        }
        else
        {
            var ratio = distancePopperToHugo / overrunDistance;
            // The overrun phase starts at the in-ratio and adds the out share, so a curve ending
            // at 1 reaches a time of 1.
            animTime = animEasingOut != null && animEasingOut.length > 0
                           ? GetAnimInRatio() + GetAnimOutRatio() * animEasingOut.Evaluate(ratio)
                           : animParam;
            shakeAmp = shakeOut != null && shakeOut.length > 0 ? shakeOut.Evaluate(ratio) : 0;
        }

        // Time 0 puts the popper startDistance behind along direction and time 1 puts it
        // overrunDistance ahead; e.g. direction (-1,0,0), 20/10 and time 2/3 give (20,0,0) +
        // (-20,0,0) = zero.
        var offset = direction * -startDistance;
        GetSidePopperSplineOffset(offset + animTime * direction * (startDistance + overrunDistance), out posOffset, out rotOffset);

        // In play mode a timeScale of 0 removes the shake; in the editor the shake is not scaled.
        if (Application.isPlaying) shakeAmp *= Mathf.Clamp01(Time.timeScale);
        if (shakeAmp > 0)
        {
            // A new random sample on each call makes the shake jitter; the rotation jitter is
            // multiplied in before the computed rotation.
            posOffset += UnityEngine.Random.insideUnitSphere * shakeAmp * shakePositionAmplituteMax;
            rotOffset = Quaternion.Euler(Vector3.Scale(UnityEngine.Random.insideUnitSphere, shakeRotationAmplituteMax * shakeAmp)) * rotOffset;
        }
    }

    public virtual void GetSidePopperSplineOffset(Vector3 offset, out Vector3 posOffset, out Quaternion rotOffset)
    {
        // A zero direction falls back to identity instead of calling LookRotation on a zero
        // vector.
        var dirRot = direction.sqrMagnitude == 0 ? Quaternion.identity : Quaternion.LookRotation(direction);
        if (usePipeBend)
        {
            Vector3 pipePos;
            Quaternion pipeRot;
            // The sideways coordinate selects the pipe point, and height is then pushed along the
            // rotation that already faces along direction.
            GetPipeOffset(splineOffsetPos.x + offset.x, out pipePos, out pipeRot);

            rotOffset = pipeRot * dirRot;
            posOffset = pipePos + rotOffset * new Vector3(0, splineOffsetPos.y + offset.y, 0.0f);
            rotOffset = rotOffset * Quaternion.Euler(splineOffsetRot);
        }
        else
        {
            // On a flat track the motion offset is added directly to the base offset.
            posOffset = (Vector3)splineOffsetPos + offset;
            rotOffset = dirRot * Quaternion.Euler(splineOffsetRot);
        }
    }

    public float GetAnimParam(float pDistViewToHugo)
    {
        // Zero total travel returns 0 instead of dividing by zero.
        return startDistance + overrunDistance == 0
                   ? 0 : 1.0f - ((-pDistViewToHugo * speedFactor) + overrunDistance) / (startDistance + overrunDistance);
    }

    public float GetAnimInRatio()
    {
        // The in and out ratios sum to 1; e.g. 20 and 10 give 2/3 and 1/3. With both distances at
        // 0 each ratio is 0/0, which is NaN.
        return startDistance / (startDistance + overrunDistance);
    }

    public float GetAnimOutRatio()
    {
        return overrunDistance / (startDistance + overrunDistance);
    }

    public float GetStartOffset()
    {
        // A speedFactor of 0 returns 0; a negative speedFactor swaps the signs of the start and
        // end offsets.
        return speedFactor == 0 ? 0 : -(startDistance / speedFactor);
    }

    public float GetEndOffset()
    {
        return speedFactor == 0 ? 0 : overrunDistance / speedFactor;
    }

    public override void MirrorAboutSpline()
    {
        base.MirrorAboutSpline();
        // Negating only x makes the popper come in from the opposite side.
        direction.x *= -1;
    }

    public override void AddAssetPoolRequirements(ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance)
    {
        // Asks for one pooled instance of each carriage's non-empty model and collision path,
        // whatever the view distance.
        for (int i = 0; i < carriages.Length; i++)
        {
            if (!String.IsNullOrEmpty(carriages[i].model)) AddAssetRequirement(ref pAssetCounts, carriages[i].model, 1);
            if (!String.IsNullOrEmpty(carriages[i].collision)) AddAssetRequirement(ref pAssetCounts, carriages[i].collision, 1);
        }
    }

    #endregion

    public override void RunValidation()
    {
        base.RunValidation();
        // A direction shorter than 0.01 counts as unset.
        if (direction.magnitude < 0.01f)
            throw new ValidationException("SidePopperData.Direction is not set! It must be non zero", gameObject, null);
    }
    #endregion
}
