/*
 * Data for a track object that moves along its lane spline at a speed relative to the player, with
 * optional curves bending its path sideways and vertically. speedFactor's sign sets its direction,
 * and startDistance, overrun and the activator offset set where it spawns, where it despawns and
 * its pooling window. Offsets come from the curves sampled at the travelled distance minus
 * startDistance. The same offset function drives the editor path gizmo. Asset counts reserve three
 * of each prefab instead of one.
 */
using System.Collections.Generic;
using UnityEngine;

public class LaneWalkerData : TrackObjectData
{
  public static Vector3 kDefaultActivatorSize = TriggerObjectData.kDefaultTriggerSize;

  /// <summary>
  /// Negative moves against the track direction. speedDirection looks only at the sign, so 0 counts
  /// as 1.
  /// </summary>
  public float speedFactor = -0.8f;
  public float overrun = 0.0f;
  public float startDistance = 50;
  public bool hideWhenFinished = true;
  public bool hideBeforeStart = true;
  [HideInInspector]
  public AnimationCurve splineOffsetCurveX = new AnimationCurve();
  [HideInInspector]
  public AnimationCurve splineOffsetCurveY = new AnimationCurve();
  public const int kLaneWalkerAssetMultiplier = 3;

  public float speedDirection
  {
    get
    {
      return speedFactor < 0 ? -1 : 1;
    }
  }

  public float startOffset
  {
    get
    {
      // speedFactor -0.8 with startDistance 50 gives 50, ahead of the placement, and speedFactor
      // 0.5 gives -50, behind it.
      return startDistance * speedDirection * -1.0F;
    }
  }

  // the point at which the projectile will despawn
  public float maxDistance
  {
    get
    {
      if (speedFactor < 0)
      {
        // E.g. speedFactor -0.8, startDistance 50, overrun 0: the activator offset is -112.5, so
        // this gives 112.5 + 50 = 162.5.
        return -CalculateActivatorOffsetFromStart() + startDistance + overrun;
      }

      return startDistance + overrun;
    }
  }

  /// <summary>
  /// What must the height of the object be, for it to be speedFactor * PlayerHeight
  /// </summary>
  /// <returns></returns>
  public float CalculateScaleZRelativeToHugo()
  {
    // only works when it's not negative.
    return 1.0F / (1.0F - speedFactor);
  }

  // more distance behind, the farther off it gets.
  // default is far ahead for pooling behaviour.
  public override float poolingRangeMin
  {
    get
    {
      // E.g. speedFactor -0.8, startDistance 50, overrun 0 gives a window of -112.5 to 50;
      // speedFactor 0.5 gives -50 to the overrun.
      if (speedFactor < 0)
      {
        return CalculateActivatorOffsetFromStart() - overrun;
      }

      if (speedFactor < 1)
      {
        return CalculateActivatorOffsetFromStart();
      }

      return startDistance * -1.0F;
    }

    // Assignments are discarded, so the window always comes from speed, start distance and
    // overrun.
    set
    {
      // do nothing
    }
  }

  // less distance ahead, the farther off it gets.
  public override float poolingRangeMax
  {
    get
    {
      if (speedFactor < 0)
      {
        return startDistance;
      }

      return overrun;
    }

    set
    {
      // do nothing
    }
  }
        /// <summary>
        /// Stays visible during boost and survives boost ending, unlike the base's
        /// destroyOnBoostEnd.
        /// </summary>
        public override bool visibleDuringBoost   { get { return true; } }
        public override bool destroyOnBoostEnd    { get { return false; } }

  public void GetLaneWalkerTotalSplineOffset(float distanceTravelled, out Vector3 posOffset, out Quaternion rotOffset)
  {
    if (usePipeBend)
    {
      // Curves are sampled at distanceTravelled - startDistance, so zero travel reads them at
      // -startDistance.
      GetPipeOffset(splineOffsetPos.x + splineOffsetCurveX.Evaluate(distanceTravelled - startDistance), out posOffset, out rotOffset);
      posOffset = posOffset + rotOffset * new Vector3(0, splineOffsetPos.y + splineOffsetCurveY.Evaluate(distanceTravelled - startDistance), 0);
      rotOffset = rotOffset * Quaternion.Euler(splineOffsetRot);
    }
    else
    {
      Vector2 pos;
      Quaternion rot;
      // TrackSplineWalker supplies the curve position and rotation from the shifted distance,
      // maxDistance and whether it moves forward; the base offset is added, and the base rotation
      // is applied before the curve's.
      TrackSplineWalker.GetCurvePosRot(splineOffsetCurveX, splineOffsetCurveY, distanceTravelled - startDistance, maxDistance, speedFactor > 0, out pos, out rot);
      posOffset = splineOffsetPos + pos;
      rotOffset = Quaternion.Euler(splineOffsetRot) * rot;
    }
  }

  public override void GetTotalSplineOffset(out Vector3 posOffset, out Quaternion rotOffset)
  {
    // Generic callers get the pose at zero travel.
    GetLaneWalkerTotalSplineOffset(0, out posOffset, out rotOffset);
  }

  /// <summary>
  /// When starting the projectile we need to offset it back by this much to intersect the spline at the right point
  /// This assumes you use it with the corresponding player probe which is of size PlayerProbeRadius with height
  /// PlayerHeight and feet at zero
  /// </summary>
  /// <returns></returns>
  public float CalculateActivatorOffsetFromStart()
  {
    return CalculateActivatorOffsetFromStart(speedFactor, startDistance);
  }

  public static float CalculateActivatorOffsetFromStart(float pSpeedFactor, float pStartDistance)
  {
    // Works out to lStartDistanceAdjusted * (f - 1) / f, e.g. f -0.8 and start 50 give -50 * -1.8
    // / -0.8 = -112.5, while f 0.5 and start 50 give -50.
    float lStartDistanceAdjusted = pSpeedFactor < 0 ? -pStartDistance : pStartDistance;

    // calculated by hand rather than algebriacally, so could be efficiency improvment - but it's no a performance worry
    // Visually this is where the player intersects the spline when the lane walker is at the activator collider
    return 1f / ((1f / ((pSpeedFactor - 1) * lStartDistanceAdjusted)) + (1f / lStartDistanceAdjusted));
  }

  public static float CalculateIntersectionOffsetFromStart(float pActivatorDistFromStart, float pSpeedFactor)
  {
    // E.g. activator -112.5 with f -0.8 gives 62.5 - 112.5 = -50, which is the adjusted start
    // distance that produced that activator offset.
    float playerDistFromStart = pActivatorDistFromStart / (pSpeedFactor - 1);
    return playerDistFromStart + pActivatorDistFromStart;
  }

  public void DrawGizmoSplineOffsetCurve(ICurvyBaked spline, Matrix4x4 transform)
  {
    // this is a visual aid so doesn't have to be perfectly accurate.
    int lTotalIterations = (int) (maxDistance / 0.3F);

    if (splineOffsetCurveX.keys.Length == 0 && splineOffsetCurveY.keys.Length == 0)
    {
      lTotalIterations = 1;
    }

    for (int i = 1; i <= lTotalIterations; i++)
    {
      // start distance travelled from actual spawn point
      float firstDist = (float) maxDistance * ((float) (i - 1) / (float) lTotalIterations);
      float secondDist = (float) maxDistance * ((float) i / (float) lTotalIterations);

      // direction that we're moving
      float directionF = speedFactor > 0 ? 1 : -1;

      // end distance traveled on the spline
      float firstSplineDist = layerSplineDist + directionF * firstDist + startOffset;
      float secondSplineDist = layerSplineDist + directionF * secondDist + startOffset;

      // tf distance along the spline.
      float firstTF = spline.DistanceToTF(firstSplineDist);
      float secondTF = spline.DistanceToTF(secondSplineDist);

      // get the actual offset
      Vector3 firstTrackOffsetPos;
      {
        Quaternion temp;
        GetLaneWalkerTotalSplineOffset(firstDist, out firstTrackOffsetPos, out temp);
      }
      Vector3 secondTrackOffsetPos;
      {
        Quaternion temp;
        GetLaneWalkerTotalSplineOffset(secondDist, out secondTrackOffsetPos, out temp);
      }

      // grab the orientations
      Quaternion firstOrientation = spline.GetOrientationFast(firstTF);
      Quaternion secondOrientation = spline.GetOrientationFast(secondTF);

      // find the actual world position.
      Vector3 firstSpawnPoint = spline.InterpolateFast(firstTF) + firstOrientation * firstTrackOffsetPos;
      Vector3 secondSpawnPoint = spline.InterpolateFast(secondTF) + secondOrientation * secondTrackOffsetPos;

      // Both ends go through the given matrix before drawing, so the caller chooses the space.
      Gizmos.DrawLine(transform.MultiplyPoint(firstSpawnPoint), transform.MultiplyPoint(secondSpawnPoint));
    }
  }

  public override void MirrorAboutSpline()
  {
    base.MirrorAboutSpline();
    // The X curve is mirrored too, so a path that bends to one side bends to the other.
    splineOffsetCurveX = AnimationCurveExtensions.MirrorY(splineOffsetCurveX);
  }

  // These only need to be added in the edit window as their properties won't change between instantations
  public override void AddAssetPoolRequirements(
    ref Dictionary<string, int> pAssetCounts,
    float pMaxViewableDistance
  )
  {
    // Three per prefab per lane walker regardless of pMaxViewableDistance, e.g. two walkers
    // sharing a model add 6.
    int lMaxInstances = kLaneWalkerAssetMultiplier;

    if (!string.IsNullOrEmpty(modelPrefabPath))
    {
      if (pAssetCounts.ContainsKey(modelPrefabPath))
      {
        pAssetCounts[modelPrefabPath] += lMaxInstances;
      }
      else
      {
        pAssetCounts.Add(modelPrefabPath, lMaxInstances);
      }
    }

    if (!string.IsNullOrEmpty(collisionPrefabPath))
    {
      if (pAssetCounts.ContainsKey(collisionPrefabPath))
      {
        pAssetCounts[collisionPrefabPath] += lMaxInstances;
      }
      else
      {
        pAssetCounts.Add(collisionPrefabPath, lMaxInstances);
      }
    }
  }
}
