/*
 * Data for a run of pickups laid along the arc the player follows through a jump. The arc comes
 * from HugoController's jump model for the jump type at a given forward speed, so the pickups sit
 * where the player will actually pass. Points are spread evenly along the arc, each turned to
 * follow it; x and y are offsets in the spline's frame and z is the distance along the spline
 * from layerSplineDist. Boost jumps end on a placeholder pickup chosen at run time. The pooling
 * range and the asset counts cover the longest arc, the one at top speed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class JumpPathData : TrackObjectData
{
    public enum eJumpType
    {
        Standard,
        NormalJump,
        BoostJump,
        SkyJump
    }

    public eJumpType jumpType = eJumpType.Standard;

    [ResourceMan.ResManAsset("Prefabs/Models/Pickups/", ".prefab", null)]
    public string fallbackPlaceholderPickup;

    [ResourceMan.ResManAsset("Prefabs/Models/Pickups/", ".prefab", null)]
    public List<string> placeholderPickups = new List<string>();

    const float kArcTimeStep = 1f / 60f;
    const float kPickupSpacing = 4f;
    const int kMaxPickups = 32;

    [NonSerialized] float cachedMaxJumpLength = -1f;
    [NonSerialized] eJumpType cachedMaxJumpType;

    #region Jump positions

    /// <summary>
    /// Pickup positions and rotations along the jump arc at pSpeed, relative to the jump start.
    /// </summary>
    public void CalcLocalJumpPositions(ref List<Vector3> pPositions, ref List<Quaternion> pRotations, float pSpeed)
    {
        pPositions.Clear();
        pRotations.Clear();

        // the plain jump types share the player's normal jump
        eJumpType arcType = jumpType == eJumpType.Standard ? eJumpType.NormalJump : jumpType;

        float maxY;
        List<Vector3> arc = StaticTrackServiceProvider.Get().hugoController.CalculateApproxLocalJumpPositions(kArcTimeStep, pSpeed, arcType, true, out maxY);
        if (arc.Count == 0)
            return;

        float[] arcDist = new float[arc.Count];
        for (int i = 1; i < arc.Count; i++)
            arcDist[i] = arcDist[i - 1] + Vector3.Distance(arc[i - 1], arc[i]);
        float arcLength = arcDist[arc.Count - 1];

        int count = Mathf.Clamp(1 + (int)(arcLength / kPickupSpacing), arc.Count > 1 ? 2 : 1, kMaxPickups);
        int segment = 1;
        for (int p = 0; p < count; p++)
        {
            if (count == 1)
            {
                pPositions.Add(arc[0]);
                pRotations.Add(Quaternion.identity);
                break;
            }

            float dist = arcLength * p / (count - 1);
            while (segment < arc.Count - 1 && arcDist[segment] < dist)
                segment++;

            Vector3 a = arc[segment - 1];
            Vector3 b = arc[segment];
            float segmentLength = arcDist[segment] - arcDist[segment - 1];
            float t = segmentLength > 0f ? Mathf.Clamp01((dist - arcDist[segment - 1]) / segmentLength) : 0f;

            pPositions.Add(Vector3.Lerp(a, b, t));
            pRotations.Add(b != a ? Quaternion.LookRotation(b - a) : Quaternion.identity);
        }
    }

    /// <summary>
    /// Pickup positions and rotations at pVelocity in the space of pSpline, for the pickups whose
    /// distance along the spline, pScale times (layerSplineDist + local z), lies in pStartDist..pEndDist.
    /// </summary>
    public void CalcSplineJumpPositions(ref List<Vector3> pPositions, ref List<Quaternion> pRotations, float pVelocity, ICurvyBaked pSpline, float pStartDist, float pEndDist, float pScale)
    {
        List<Vector3> localPos = new List<Vector3>(kMaxPickups);
        List<Quaternion> localRot = new List<Quaternion>(kMaxPickups);
        CalcLocalJumpPositions(ref localPos, ref localRot, pVelocity);

        pPositions.Clear();
        pRotations.Clear();

        Quaternion offsetRot = Quaternion.Euler(splineOffsetRot);
        for (int i = 0; i < localPos.Count; i++)
        {
            float dist = pScale * (layerSplineDist + localPos[i].z);
            if (dist < pStartDist || dist > pEndDist)
                continue;

            float tf = pSpline.DistanceToTF(dist);
            Quaternion splineRot = pSpline.GetOrientationFast(tf);
            pPositions.Add(pSpline.InterpolateFast(tf) + splineRot * new Vector3(splineOffsetPos.x + localPos[i].x, splineOffsetPos.y + localPos[i].y, 0f));
            pRotations.Add(splineRot * offsetRot * localRot[i]);
        }
    }

    // The fastest speed this jump is taken at gives its longest arc
    float maxJumpSpeed
    {
        get
        {
            HugoController hugo = StaticTrackServiceProvider.Get().hugoController;
            return jumpType == eJumpType.SkyJump ? hugo.m_RocketBoostSpeed : hugo.MaxVelocity;
        }
    }

    float maxJumpLength
    {
        get
        {
            if (cachedMaxJumpLength < 0f || cachedMaxJumpType != jumpType)
            {
                List<Vector3> pos = new List<Vector3>(kMaxPickups);
                List<Quaternion> rot = new List<Quaternion>(kMaxPickups);
                CalcLocalJumpPositions(ref pos, ref rot, maxJumpSpeed);
                cachedMaxJumpLength = pos.Count > 0 ? pos[pos.Count - 1].z : 0f;
                cachedMaxJumpType = jumpType;
            }
            return cachedMaxJumpLength;
        }
    }

    #endregion

    #region TrackObjectData

    public override float poolingRangeMax
    {
        get { return base.poolingRangeMax + maxJumpLength; }
        set { base.poolingRangeMax = value; }
    }

    public override eTrackObjectSkyMode skyMode { get { return jumpType == eJumpType.SkyJump ? eTrackObjectSkyMode.SkyPickup : eTrackObjectSkyMode.None; } }

    public override bool visibleDuringBoost { get { return jumpType == eJumpType.SkyJump; } }

    public override bool destroyOnBoostEnd { get { return false; } }

    public override void AddAssetPoolRequirements(ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance)
    {
        List<Vector3> pos = new List<Vector3>(kMaxPickups);
        List<Quaternion> rot = new List<Quaternion>(kMaxPickups);
        CalcLocalJumpPositions(ref pos, ref rot, maxJumpSpeed);

        int pickupCount = 0;
        while (pickupCount < pos.Count && pos[pickupCount].z <= pMaxViewableDistance)
            pickupCount++;

        if (jumpType != eJumpType.BoostJump)
        {
            AddAssetRequirement(ref pAssetCounts, modelPrefabPath, pickupCount);
            AddAssetRequirement(ref pAssetCounts, collisionPrefabPath, pickupCount);
            return;
        }

        // boost jumps lay coin jump pickups, leaving the last two points for the placeholder pickup
        int coinCount = Mathf.Max(0, Mathf.Min(pickupCount, pos.Count - 2));
        List<string> coinPaths = new List<string>();
        foreach (PickupManager.CoinJumpUpgrade upgrade in StaticTrackServiceProvider.Get().pickupManager.m_CoinJumpUpgrades)
        {
            foreach (var level in upgrade.m_Pickups)
            {
                if (!coinPaths.Contains(level.m_PickupPath))
                    coinPaths.Add(level.m_PickupPath);
            }
        }
        for (int i = 0; i < coinPaths.Count; i++)
            AddAssetRequirement(ref pAssetCounts, coinPaths[i], coinCount);

        for (int i = 0; i < placeholderPickups.Count; i++)
            AddAssetRequirement(ref pAssetCounts, placeholderPickups[i], 1);
        AddAssetRequirement(ref pAssetCounts, fallbackPlaceholderPickup, 1);
    }

    public override void MirrorAboutSpline()
    {
        base.MirrorAboutSpline();
        for (int i = 0; i < placeholderPickups.Count; ++i)
        {
            string mirroredPath;
            TrackSystemHelper.TryMirrorAssetPath(placeholderPickups[i], out mirroredPath);
            placeholderPickups[i] = mirroredPath;
        }
        TrackSystemHelper.TryMirrorAssetPath(fallbackPlaceholderPickup, out fallbackPlaceholderPickup);
    }

    #endregion
}
