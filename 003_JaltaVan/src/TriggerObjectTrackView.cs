/*
 * Places a box trigger on the track spline from TriggerObjectData and shows or hides the object
 * according to the data's behaviours. OnAppliedToTrack positions and configures the trigger and
 * registers a pickup-state delegate that re-evaluates visibility whenever a pickup state changes.
 * OnRemovalFromTrack unregisters that delegate. No assets are streamed, so range updates do
 * nothing, and range checks rely on the data alone.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TriggerObjectTrackView : MonoBehaviour, ITrackObjectTrackView, ITrackView
{
    [HideInInspector] public Transform           _transform;
    [HideInInspector] public GameObject          _gameObject;
    public TriggerObjectData data;
    private BoxCollider trigger;

    protected TrackBase track;
    protected float     trackSplineTf;
    protected float     trackLayerScale;

    public ITrackObjectData iData { get { return this.data; } }

    protected virtual void Awake()
    {
        this._transform   = this.transform;
        this._gameObject  = this.gameObject;
        // Reuses an existing BoxCollider or adds one, so the trigger exists before
        // OnAppliedToTrack configures it.
        if (!this.trigger) {
            this.trigger = this._gameObject.GetComponent<BoxCollider>();
            if (!this.trigger) {
                this.trigger = this._gameObject.AddComponent<BoxCollider>();
            }
        }
    }

    public virtual void OnAppliedToTrack(TrackBase pTrack, TrackServiceProvider pServiceProvider, TrackLayerCache pLayerCache, ResourceMan.Context pThemeContext, ITrackObjectData pData, float pTrackLayerDistanceOffset, float pTrackLayerDistanceMax, float pTrackLayerScale) {
        this.track           =  pTrack;
        this.data            = (TriggerObjectData)pData;
        this.trackLayerScale = pTrackLayerScale;

        Curvy.ICurvyBaked spline = pTrack.GetCachedSpline(this.data.splineName);
        // The layer distance is scaled and offset into track distance. Example: an offset of 100,
        // a scale of 2 and a layerSplineDist of 15 give 130.
        float distance = pTrackLayerDistanceOffset + pTrackLayerScale * this.data.layerSplineDist;
        this.trackSplineTf = spline.DistanceToTF(distance);
        
        Vector3 offset;
        Quaternion rotation;
        this.data.GetTotalSplineOffset(out offset, out rotation);
        Quaternion localOrientation = spline.GetOrientationFast(this.trackSplineTf);
        // The data's offset is rotated into the spline's frame at that point.
        this._transform.position = spline.InterpolateFast(this.trackSplineTf) + localOrientation * offset;
        this._transform.rotation = localOrientation * rotation;
        this.trigger.size      = this.data.size;
        this.trigger.center    = Vector3.zero;
        this.trigger.enabled   = true;
        this.trigger.name      = this.data.triggerName;
        this._gameObject.layer = this.data.layer;
        this._gameObject.tag   = this.data.tag;

        // Visibility is evaluated now and again on every pickup change through this delegate.
        this.data.AddPickupDelegateForBehaviours(this.OnPickupStateChanged);
        this.gameObject.SetActive(this.data.EvaluateBehaviours(this.track) == eTrackObjectBehaviour.Show);
    }

    protected virtual void OnPickupStateChanged(ePickups pPickup, bool pNewState)
    {
        this.gameObject.SetActive(this.data.EvaluateBehaviours(this.track) == eTrackObjectBehaviour.Show);
    }

    public void OnRemovalFromTrack() {
        // Unregistering first stops later pickup changes from calling into this view after
        // removal.
        this.data.RemovePickupDelegateForBehaviours(this.OnPickupStateChanged);
        this.data  = null;
        this.track = null;
        this.data  = null;
    }

    public void UpdateAssetsInRange(float pDistViewToHugo, float pAssetRangeAhead, float pAssetRangeBehind) {
    }

    public bool HasAssetsInRange(float pDistToHugo, float pRangeAhead, float pRangeBehind, TrackLayer.RangeType pRangeType) {
        // The range check uses only the data and the layer scale, so it works without any streamed
        // assets.
        return TrackLayer.IsInRange(this.data, this.trackLayerScale, pDistToHugo, pRangeAhead, pRangeBehind, pRangeType);
    }

	Transform ITrackView.transform { get { return base.transform; } }
    GameObject ITrackView.gameObject { get { return base.gameObject; } }
}
