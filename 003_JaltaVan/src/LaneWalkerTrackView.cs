/*
 * Places a pooled model, and optionally a collision object, at a point that moves along a track
 * spline plus a lateral offset taken from the data. TakeModels takes both assets from the themed
 * asset provider, parents them to this transform, links model and collision to each other and
 * subscribes to the collision's break event. ReturnModels undoes those steps and clears the
 * fields, so HasModels turns false. UpdateModelPosition is called with the current curve distance
 * and moves the model, and moves the collision only when the Collision flag is set.
 * OnAppliedToTrack expects the models to be taken already, since SetModelsActive dereferences
 * modelToken without a check.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LaneWalkerTrackView : LaneWalkerTrackViewBase
{

    private AssetToken modelToken;
    private AssetToken collisionToken;

    private LaneWalkerModel model;
    private TrackObjectCollision collision;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
    }

    protected override void OnDrawGizmosSelected()
    {
        base.OnDrawGizmosSelected();
    }

    public override void OnAppliedToTrack(TrackBase pTrack, TrackServiceProvider pServiceProvider, TrackLayerCache pLayerCache, ResourceMan.Context pThemeContext, ITrackObjectData pData, float pTrackLayerDistanceOffset, float pTrackLayerDistanceMax, float pTrackLayerScale)
    {
        base.OnAppliedToTrack(pTrack, pServiceProvider, pLayerCache, pThemeContext, pData, pTrackLayerDistanceOffset, pTrackLayerDistanceMax, pTrackLayerScale);

        SetModelsActive(true);
    }

    protected override void UpdateModelPosition(LaneWalkerTrackViewBase.UpdateType pUpdate, float pTotalDistanceTravelled, float pCurrentCurveDistance, TrackRefSpline pCurrentCurve, float pScaleZ = 1f)
    {
        Vector3 lateralOffset;
        Quaternion lateralOrientation;
        // The lateral offset depends on total distance travelled, so the walker can move sideways
        // along its path; it is applied in the curve's local frame below.
        data.GetLaneWalkerTotalSplineOffset(pTotalDistanceTravelled, out lateralOffset, out lateralOrientation);
        var curve = pCurrentCurve.GetCachedFromTrack();
        // The spline is sampled by TF rather than by distance, so the curve distance is converted
        // first, and position and orientation use the same TF so they agree.
        var localCurveTime = curve.DistanceToTF(pCurrentCurveDistance);
        var localPosition = curve.InterpolateFast(localCurveTime);
        var localOrientation = curve.GetOrientationFast(localCurveTime);

        modelToken.assetTransform.position = localPosition + (localOrientation * lateralOffset);
        modelToken.assetTransform.rotation = localOrientation * lateralOrientation;
        // Only Z is scaled, so the walker stretches along the track without changing width.
        modelToken.assetTransform.localScale = new Vector3(1f, 1f, pScaleZ);

        // The flags are tested bitwise, so an update may move the model alone; the null check
        // covers data with no collision prefab or a failed TryTakeAsset.
        if ((pUpdate & LaneWalkerTrackViewBase.UpdateType.Collision) == LaneWalkerTrackViewBase.UpdateType.Collision && collisionToken != null)
        {
            collisionToken.assetTransform.position = localPosition + (localOrientation * lateralOffset);
            collisionToken.assetTransform.rotation = localOrientation * lateralOrientation;
            collisionToken.assetTransform.localScale = new Vector3(1f, 1f, pScaleZ);
        }
    }


    /// <summary>
    /// Precondition: TakeModels has run, because modelToken is used without a null check while the
    /// collision token is optional.
    /// </summary>
    protected void SetModelsActive(bool active)
    {
        modelToken.assetGameObject.SetActive(active);
        if (collisionToken != null)
        {
            collisionToken.assetGameObject.SetActive(active);
        }
    }

    public override bool HasModels
    {
        get { return modelToken != null; }
    }

    public override void TakeModels()
    {
        // TakeAsset is used rather than the Try variant, so modelToken is expected to be set
        // afterwards; the model starts at the view's local origin and UpdateModelPosition moves it
        // later.
        serviceProvider.themedAssetProvider.TakeAsset(data.modelPrefabPath, themeContext, out modelToken);

        modelToken.assetTransform.parent = _transform;
        modelToken.assetTransform.localPosition = Vector3.zero;
        modelToken.assetTransform.localRotation = Quaternion.identity;
        modelToken.assetTransform.localScale = Vector3.one;

        modelToken.assetGameObject.SetActive(true);

        model = modelToken.GetCachedComponent<LaneWalkerModel>();

        // The collision object is optional: an empty path or a failed TryTakeAsset leaves
        // collisionToken and collision null, and the later checks skip it.
        if (!string.IsNullOrEmpty(data.collisionPrefabPath)
            && serviceProvider.themedAssetProvider.TryTakeAsset(data.collisionPrefabPath, themeContext, out collisionToken))
        {
            collisionToken.assetTransform.parent = _transform;

            collision = collisionToken.GetCachedComponent<TrackObjectCollision>();

            // The data's grind group is applied unless the prefab asks to keep its own collider
            // names.
            if (!collision.preserveColliderNames)
            {
                collision.SetGrindGroup(data.contiguousGroup);
            }

            collisionToken.assetTransform.localPosition = Vector3.zero;
            collisionToken.assetTransform.localRotation = Quaternion.identity;
            collisionToken.assetTransform.localScale = new Vector3(1f, 1f, 1f);

            // This handler is removed in ReturnModels before the token is returned, so it is
            // attached only while this view holds the collision.
            collision.OnTriggerBreakEvent += OnHugoCollision;
        }

        // Unity's bool conversion treats a missing or destroyed component as false; each side is
        // linked to the other, which may be null.
        if (model)
        {
            model.AppliedToTrack(collision);
        }

        if (collision)
        {
            collision.AppliedToTrack(model);
        }
    }

    /// <summary>
    /// Hides both objects when the collision reports a break, and they stay taken until
    /// ReturnModels. The handler is only subscribed when a collision token exists, so
    /// collisionToken is set here.
    /// </summary>
    void OnHugoCollision(TrackObjectCollision sender, Collider obj)
    {
        collisionToken.assetGameObject.SetActive(false);
        modelToken.assetGameObject.SetActive(false);
    }

    public override void ReturnModels()
    {
        // Model and collision are told they left the track before their tokens go back to the
        // pool, and the unsubscribe comes before the collision token is returned.
        if (model)
        {
            model.RemovedFromTrack();
        }

        if (collisionToken != null)
        {
            collision.OnTriggerBreakEvent -= OnHugoCollision;

            collision.RemovedFromTrack();

            collisionToken.Return();
            collisionToken = null;
        }

        modelToken.Return();
        modelToken = null;

        model = null;
        collision = null;
    }
}
