/*
 * Places a track object that travels along the track splines relative to the point where its track
 * layer meets a named spline, and keeps its models at the right spot as the view moves.
 * OnAppliedToTrack resolves that meeting point and walks back by the start distance to find a
 * start spline and distance. It then takes the models through TakeModels and positions the
 * collision once and the models once. UpdateAssetsInRange derives the distance travelled from how
 * far the view is past the activator point and rewalks from the saved start on each call, so the
 * result depends only on the view distance. OnRemovalFromTrack returns the models and clears the
 * references set on application.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public partial class LaneWalkerTrackViewBase : MonoBehaviour, ITrackObjectTrackView, ITrackView
{
    /// <summary>
    /// Model is zero, so it sets no bit, and a bitwise AND test for Collision is true only when
    /// Collision is passed. In TrainTrackView, models always move and collision moves only when the
    /// Collision flag is set.
    /// </summary>
    [Flags]
    public enum UpdateType
    { 
        Model = 0,
        Collision = 1,
    }
    ////////////

    [SerializeField]
    protected LaneWalkerData data;
    public ITrackObjectData iData
    {
        get
        {
#pragma warning disable 0618 // Gets rid of Inheritance Deprecation warnings
            return data as ITrackObjectData;
#pragma warning restore 0618
        }
    }
    /// <summary>
    /// Spline, and distance along it, where the walker's reference point sits now; each in-range
    /// UpdateAssetsInRange rewrites both.
    /// </summary>
    [SerializeField]
    protected TrackRefSpline currentSpline;
    /// <summary>
    /// Point reached by walking back from the intersection by the start distance; every later walk
    /// begins here.
    /// </summary>
    [SerializeField]
    protected TrackRefSpline startSpline;
    /// <summary>
    /// Leftover distance returned by the first WalkSpline in OnAppliedToTrack; it is added onto
    /// currentSplineDistance.
    /// </summary>
    [SerializeField]
    private float startRemainder;
    [SerializeField]
    protected float currentSplineDistance;
    [SerializeField]
    protected float startSplineDistance;

    /// <summary>
    /// Track-layer distance at which travel starts counting; the view distance minus this, times
    /// speedFactor, gives the length walked.
    /// </summary>
    [SerializeField]
    protected float activatorDistance;

    /// <summary>
    /// Signed distance travelled, equal to speedDirection times the walked length; it is zero right
    /// after application.
    /// </summary>
    [SerializeField]
    protected float totalDistance;

    /// <summary>
    /// Spline named by data.splineName; the distance and TF fields below locate the meeting point
    /// on it.
    /// </summary>
    [SerializeField]
    protected TrackRefSpline intersectSpline;

    [SerializeField]
    protected float intersectSplineDist;
    [SerializeField]
    protected float intersectSplineTf;

     [HideInInspector]
    public Transform _transform;

    [HideInInspector]
    public GameObject _gameObject;

    protected IThemedAssetProvider themedAssetProvider;

    protected ICurvyBaked spline;
    /// <summary>
    /// Scale used to stretch layerSplineDist and passed to every TrackLayer range check.
    /// </summary>
    protected float trackLayerScale;
    protected TrackBase parentTrack;

    protected TrackServiceProvider serviceProvider;
    protected ResourceMan.Context themeContext;

    protected virtual void UpdateModels()
    { 
    }

    protected virtual void UpdateCollision()
    {    
    }

    protected virtual void OnDrawGizmos()
    {
        DrawLaneWalkerGizmos(false);
    }

    protected virtual void OnDrawGizmosSelected()
    {
        DrawLaneWalkerGizmos(true);
    }

    protected virtual void DrawLaneWalkerGizmos(bool selected)
    {
    }

    protected virtual void Awake()
    {
        // OnAppliedToTrack and subclasses use _transform, so Awake must run before them;
        // ExecuteInEditMode makes this run in the editor too.
        _gameObject = gameObject;
        _transform = transform;
    }

    public virtual void OnAppliedToTrack(TrackBase pTrack, TrackServiceProvider pServiceProvider, TrackLayerCache pLayerCache, ResourceMan.Context pThemeContext, ITrackObjectData pData, float pTrackLayerDistanceOffset, float pTrackLayerDistanceMax, float pTrackLayerScale)
    {
        serviceProvider = pServiceProvider;
        themeContext = pThemeContext;
        // The cast throws if pData is not a LaneWalkerData.
        data = (LaneWalkerData) pData;
        parentTrack = pTrack;

        trackLayerScale = pTrackLayerScale;

        totalDistance = 0;

        intersectSpline = (TrackRefSpline)pTrack.FindSpline(data.splineName);
        var bakedIntersectSpline = pTrack.GetCachedSpline(data.splineName);

        // work out the intersecting spline offset distance
        intersectSplineDist = pTrackLayerDistanceOffset + (pTrackLayerScale * data.layerSplineDist);
        // Example: an offset of 100, scale 2 and layerSplineDist 5 give a distance of 110 along
        // the baked spline. That distance is converted to a TF for the position and orientation
        // lookups.
        intersectSplineTf = bakedIntersectSpline.DistanceToTF(intersectSplineDist);

        // The object root sits at the intersection point itself; the models are then placed by
        // walking away from it.
        _transform.position = bakedIntersectSpline.InterpolateFast(intersectSplineTf);
        _transform.rotation = bakedIntersectSpline.GetOrientationFast(intersectSplineTf);

        // Walks against speedDirection by startDistance, so speedDirection 1 and startDistance 40
        // walk -40 from the intersection.
        startRemainder = TrackSplineWalker.WalkSpline(intersectSpline, intersectSplineDist, data.speedDirection * -1 * data.startDistance, out currentSpline, out currentSplineDistance);
        currentSplineDistance += startRemainder;
        
        // With speedDirection 1 and startDistance 40, activatorDistance is the data's activator
        // offset minus 40.
        activatorDistance = data.CalculateActivatorOffsetFromStart() + (data.startDistance * -data.speedDirection);
           
        startSpline = currentSpline;
        startSplineDistance = currentSplineDistance;

        // Registered with the same method group that OnRemovalFromTrack removes, so visibility is
        // re-evaluated on every pickup change while the object is applied.
        data.AddPickupDelegateForBehaviours(OnPickupStateChanged);
        // The object is shown only while the behaviours evaluate to Show; OnPickupStateChanged
        // runs the same test.
        gameObject.SetActive(data.EvaluateBehaviours(parentTrack) == eTrackObjectBehaviour.Show);
        // Models must exist before the two position calls below.
        TakeModels();
        
        // Collision is placed once, startDistance from the intersection, with a Z stretch taken
        // from the data. Later updates pass Model only, so the collision stays here while the
        // models move.
        UpdateModelPosition(UpdateType.Collision, data.startDistance, intersectSplineDist, intersectSpline, data.CalculateScaleZRelativeToHugo());    
        // Models start at the walked start point with totalDistance zero.
        UpdateModelPosition(UpdateType.Model, totalDistance, currentSplineDistance, currentSpline);
    }

    public virtual void OnRemovalFromTrack()
    {
        // Models are returned before data is cleared, because subclasses read data while returning
        // them.
        ReturnModels();
        data.RemovePickupDelegateForBehaviours(OnPickupStateChanged);

        data = null;
        serviceProvider = null;
        themeContext = null;

        currentSpline = null;
        parentTrack = null;
    }

    public virtual void UpdateAssetsInRange(float pDistViewToMiderel, float pAssetRangeAhead, float pAssetRangeBehind)
    {
        // If the lane walker is in the update range then its not visible and the asset position is estimated.
        bool isPartialInRange = TrackLayer.IsInRange(data, trackLayerScale, pDistViewToMiderel, pAssetRangeAhead, pAssetRangeBehind, TrackLayer.RangeType.Partial);
        // Out of range, the last walked position is kept and the model is only repositioned at it
        // below.
        if (isPartialInRange == true)
        {
            // view to Miderel is + when view is behind miderel and - when infront
            float activatorRelativeMiderel = -(activatorDistance - pDistViewToMiderel);
            // Example: activatorDistance 50 and a view distance of 80 give 30. A speedFactor of 2
            // makes that 60 walked, and speedDirection -1 gives a totalDistance of -60.
            float lengthTravelled = activatorRelativeMiderel * data.speedFactor;
            totalDistance = data.speedDirection * lengthTravelled;

            // Each walk starts from the saved start, not from the current position, so repeated
            // calls do not build on each other.
            TrackSplineWalker.WalkSpline(startSpline, startSplineDistance, lengthTravelled, out currentSpline, out currentSplineDistance);
        }

        UpdateModelPosition(UpdateType.Model, totalDistance, currentSplineDistance, currentSpline);
    }

    protected virtual void OnPickupStateChanged(ePickups pPickup, bool pNewState)
    {
        gameObject.SetActive(data.EvaluateBehaviours(parentTrack) == eTrackObjectBehaviour.Show);
    }

    public virtual bool HasAssetsInRange(float pDistToMiderel, float pRangeAhead, float pRangeBehind, TrackLayer.RangeType pRangeType)
    {
        // Both ends of the range are the same point: speedDirection times (totalDistance -
        // startDistance).
        float distTravelled = data.speedDirection * (-data.startDistance + totalDistance);

        return TrackLayer.IsInRange(distTravelled, distTravelled, trackLayerScale, pDistToMiderel, pRangeAhead, pRangeBehind, pRangeType);
    }

    Transform ITrackView.transform
    {
        // These explicit interface members return Component.transform and gameObject directly, so
        // they work even before Awake fills the cached fields.
        get { return base.transform; }
    }

    GameObject ITrackView.gameObject
    {
        get { return base.gameObject; }
    }
}
