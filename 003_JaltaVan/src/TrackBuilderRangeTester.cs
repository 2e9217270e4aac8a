/*
 * Runs in edit mode to preview a TrackBuilder's ranges from this object's position. Every Update
 * it overwrites the builder's asset and object ranges from the two radii and makes the lane node
 * closest to this transform the current node. It then updates from that node, using the
 * approximate travel at the closest point. The gizmo pass finds the same closest lane point and
 * draws the two radii as wire spheres around it.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TrackBuilderRangeTester : MonoBehaviour
{
  public TrackBuilder target;
  public float        objectRadius;
  public float        assetRadius;

  // Use this for initialization
  void Start()
  {
  }

  // Update is called once per frame
  void Update()
  {
    if (target)
    {
      TrackBuilder trackManager = target;

      // hard reset for now.
      trackManager.assetRangeBehind = Mathf.Clamp(assetRadius, 0, objectRadius);
      trackManager.assetRangeAhead = Mathf.Clamp(assetRadius, 0, objectRadius);
      trackManager.objectRangeAhead = objectRadius;
      trackManager.objectRangeBehind = objectRadius;
      ClosestSplineResult lClosestInfo;
      // FindClosestNodeOnLanes also fills lClosestInfo, which the block below reads; int.MaxValue
      // is passed as SetCurrentNode's second argument.
      trackManager.SetCurrentNode(trackManager.FindClosestNodeOnLanes(transform.position, out lClosestInfo), int.MaxValue);
      if (trackManager.current != null)
      {
        // The closest spline is cast to CurvySpline to fetch the track instance's cached baked
        // copy; its point at the closest tf gives the travel distance, which is passed on with all
        // layer flags.
        ICurvyBaked lTrackSpline = trackManager.current.trackInstance.GetCachedSpline((CurvySpline)lClosestInfo.spline);
        float lMaxTravelDisance = trackManager.current.GetApproximateTravelInTrack(lTrackSpline.Interpolate(lClosestInfo.tf));
        trackManager.UpdateFromCurrentNode(lMaxTravelDisance, TrackNode.LayerMgrFlags.All);
      }
    }
  }

  void OnDrawGizmos()
  {
    DoGizmos(false);
  }

  void OnDrawGizmosSelected()
  {
    DoGizmos(true);
  }

  void DoGizmos(bool selected)
  {
    // Setting the matrix on Gizmos basically means that all A
    // Gizmos drawn will be scaled, rotated and translated by the supplied matrix
    Gizmos.matrix = Matrix4x4.identity;

    // Set the color before drawing the Gizmos
    Gizmos.color = Color.yellow;

    // Draw the hugo position with a small ball to show it's hugo.
    Gizmos.DrawSphere(transform.position, 2f);

    // Stays at this transform's position when there is no target or no closest result, so the
    // spheres are then centred on the object itself.
    Vector3 lLanePoint = transform.position;
    if (target != null)
    {
      // Find the closest point on the track 
      ClosestSplineResult lClosestResult;
      target.FindClosestNodeOnLanes(transform.position, out lClosestResult);

      if (lClosestResult.HasResult())
      {
        lLanePoint = lClosestResult.spline.InterpolateFast(lClosestResult.tf);
        Gizmos.color = Color.yellow;
        Gizmos.DrawRay(transform.position, lLanePoint - transform.position);
      }
    }

    // outer "Danger" range is a Yellow wire sphere around the Hugo's closest approximation to the track.
    Gizmos.color = Color.yellow;
    Gizmos.DrawWireSphere(lLanePoint, objectRadius);

    // Sphere around hugo for range of pooling objects/reserve ahead of Hugo.
    Gizmos.color = Color.green;
    Gizmos.DrawWireSphere(lLanePoint, assetRadius);

    // Reset the color when we're done, for Unity's sake
    // Not really that important, but it could affect other gizmos if we didn't
    Gizmos.matrix = Matrix4x4.identity;
  }
}
