/*
 * Describes a run of evenly spaced pickups along a track zone: the pickup count comes from zone
 * length and spacing, pool requests are sized from that count, and each pickup's placement
 * relative to the spline is a base offset plus two animation curves sampled at the pickup's
 * distance into the zone. Sky pickups or the global pickup height then lift that offset, and
 * pipe-bent tracks wrap the sideways offset around the pipe. Mirroring flips only the sideways
 * curve.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PickupPathData : TrackObjectData {
    public bool useGlobalPickupHeight = true;
    public float zoneLength = 10.0f;
    public const float MinSpacing = 0.1f;
    public float spacing = 4.0f;
    public bool skyPickup;
    [HideInInspector]
    public AnimationCurve splineOffsetCurveX = new AnimationCurve();
    [HideInInspector]
    public AnimationCurve splineOffsetCurveY = new AnimationCurve();

    // Number of pickups that fit in the given zone length at the current spacing.
    public int GetPickupCount(float pZoneLength) {
        // One pickup sits at distance zero, plus one for each whole spacing step; e.g. length 10
        // at spacing 4 gives 1 + 2 = 3, and a length of 0 still gives 1.
        return 1 + (int)(pZoneLength / spacing);
    }

    #region TrackObjectData

    /// <summary>
    /// The setters discard assigned values, so the pooled range always runs from the zone start to
    /// zoneLength.
    /// </summary>
    public override float poolingRangeMin { get { return 0.0f; } set {} }
    public override float poolingRangeMax { get { return zoneLength; } set {} }

    /// <summary>
    /// Pickups stay visible during boost only when they are sky pickups.
    /// </summary>
    public override bool visibleDuringBoost { get { return skyPickup; } }

    public override bool destroyOnBoostEnd { get { return false; } }

    public override eTrackObjectSkyMode skyMode { get { return skyPickup? eTrackObjectSkyMode.SkyPickup : eTrackObjectSkyMode.None; } }

    public override void AddAssetPoolRequirements(
            ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance) {
        // Only the visible part of the zone needs pooled instances; e.g. zoneLength 50, view
        // distance 20 and spacing 4 give 1 + 5 = 6.
        int pickupCount = GetPickupCount(Mathf.Min(pMaxViewableDistance, zoneLength));
        // Counts are added to, not replaced, so several objects sharing a prefab accumulate their
        // demand.
        if (pAssetCounts.ContainsKey(modelPrefabPath)) {
            pAssetCounts[modelPrefabPath] += pickupCount;
        }
        else {
            pAssetCounts.Add(modelPrefabPath, pickupCount);
        }

        // The collision prefab is optional, whereas the model path is always counted.
        if (!String.IsNullOrEmpty(collisionPrefabPath)) {
            if (pAssetCounts.ContainsKey(collisionPrefabPath)) {
                pAssetCounts[collisionPrefabPath] += pickupCount;
            }
            else {
                pAssetCounts.Add(collisionPrefabPath, pickupCount);
            }
        }
    }

    #endregion

    #region Piped Path

    public virtual void GetPickupSplineOffset(float zoneDistance, out Vector3 posOffset,
                                            out Quaternion rotOffset) {
        Vector2 splinePos = splineOffsetPos;

        if (splineOffsetCurveX != null) {
            splinePos.x += splineOffsetCurveX.Evaluate(zoneDistance);
        }

        if (splineOffsetCurveY != null) {
            splinePos.y += splineOffsetCurveY.Evaluate(zoneDistance);
        }

        // Sky height takes the place of the global pickup offset rather than adding to it; both
        // are read from the service provider on every call.
        if (skyPickup) {
            splinePos.y += StaticTrackServiceProvider.Get().hugoController.m_SkyCoins_Height;
        }
        else if (useGlobalPickupHeight) {
            splinePos.y += StaticTrackServiceProvider.Get().pickupManager.m_PickupYOffset;
        }

        if (usePipeBend) {
            // On a pipe bend, x selects the point around the pipe and y is pushed along that
            // point's rotated up axis, so height follows the curvature; the object's own rotation
            // is applied after the pipe's.
            GetPipeOffset(splinePos.x, out posOffset, out rotOffset);
            posOffset = posOffset + rotOffset * new Vector3(0, splinePos.y, 0.0f);
            rotOffset = rotOffset * Quaternion.Euler(splineOffsetRot);
        }
        else {
            // On a flat track the 2D offset becomes a 3D offset with z 0.
            posOffset = splinePos;
            rotOffset = Quaternion.Euler(splineOffsetRot);
        }
    }

    /// <summary>
    /// The whole object gets no offset here because GetPickupSplineOffset already applies
    /// splineOffsetPos to each pickup.
    /// </summary>
    public override void GetTotalSplineOffset(out Vector3 posOffset, out Quaternion rotOffset) {
        posOffset = Vector3.zero;
        rotOffset = Quaternion.identity;
    }

    public override void MirrorAboutSpline() {
        base.MirrorAboutSpline();
        // Only the sideways curve is mirrored; the Y curve holds height, which a reflection across
        // the spline leaves unchanged.
        splineOffsetCurveX = splineOffsetCurveX.MirrorY();
    }

    #endregion
}
