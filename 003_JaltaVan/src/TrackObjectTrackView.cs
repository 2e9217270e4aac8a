/*
 * Places a single track object on a named spline and takes its model and collision prefabs from
 * the themed asset provider only while it is in range. OnAppliedToTrack sets position and rotation
 * once from the spline and registers for pickup state changes. UpdateAssetsInRange calls TakeModel
 * or ReturnModel when the range test disagrees with hasModels. OnRemovalFromTrack returns anything
 * held and clears references. The lifecycle and asset methods are virtual, and the fields they use
 * are protected.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TrackObjectTrackView : MonoBehaviour, ITrackObjectTrackView, ITrackView
{
    public TrackObjectData data;
    public ITrackObjectData iData { get { return data; } }

    [HideInInspector]
    public Transform _transform;

    [HideInInspector]
    public GameObject _gameObject;

    protected TrackLayerCache trackLayerCache;
    protected TrackServiceProvider serviceProvider;

    protected AssetToken modelToken;
    protected AssetToken collisionToken;

    protected TrackObjectModel model;
    protected TrackObjectCollision collision;

    protected ICurvyBaked spline;

    protected ResourceMan.Context themeContext;
    public TrackBase parentTrack;

    protected float trackLayerScale;
    public float trackSplineDist;
    public float trackSplineTf;

    protected virtual void OnDrawGizmos()
    {
        DrawGizmos(false);
    }

    protected virtual void OnDrawGizmosSelected()
    {
        DrawGizmos(true);
    }

    /// <summary>
    /// Drawing is skipped when track gizmos are globally hidden; otherwise the shared marker is
    /// drawn.
    /// </summary>
    protected virtual void DrawGizmos(bool pSelected)
    {
        if (TrackSystemHelper.hideTrackGizmos)
        {
            return;
        }
        DrawGizmoBase(pSelected, this);
    }

    /// <summary>
    /// Static and works on any ITrackView: the gizmo matrix is reset so earlier transforms don't
    /// skew it, then a blue wire sphere of radius 1 is drawn at the view's world position.
    /// </summary>
    public static void DrawGizmoBase(bool pSelected, ITrackView pView)
    {
        Gizmos.matrix = Matrix4x4.identity;
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(pView.transform.position, 1.0f);
    }

    /// <summary>
    /// True if either token is held, so an object with only a collision prefab still counts as
    /// loaded; if both paths are empty nothing is taken and this stays false.
    /// </summary>
    public virtual bool hasModels
    {
        get { return modelToken != null || collisionToken != null; }
    }

    protected virtual void Awake()
    {
        _transform = transform;
        _gameObject = gameObject;
    }

    protected virtual void OnPickupStateChanged(ePickups pPickup, bool pNewState)
    {
        _gameObject.SetActive(data.EvaluateBehaviours(parentTrack) == eTrackObjectBehaviour.Show);
    }

    public virtual void OnAppliedToTrack(TrackBase pTrack, TrackServiceProvider pServiceProvider, TrackLayerCache pLayerCache, ResourceMan.Context pThemeContext, ITrackObjectData pData, float pTrackLayerDistanceOffset, float pTrackLayerDistanceMax, float pTrackLayerScale)
    {
        parentTrack = pTrack;
        serviceProvider = pServiceProvider;
        trackLayerCache = pLayerCache;

        data = (TrackObjectData)pData;

        themeContext = pThemeContext;

        spline = pTrack.GetCachedSpline(data.splineName);

        // When the spline is missing, the view is logged and deactivated, and it returns before
        // the scale, position or pickup delegate are set.
        if (spline == null)
        {
            Debug.LogError(name + " could not find spline:\'" + data.splineName + "\' on track:" + pTrack.name, _gameObject);
            _gameObject.SetActive(false);
            return;
        }

        this.trackLayerScale = pTrackLayerScale;
        // Layer offset plus scaled layer distance, so offset 10, scale 2 and distance 5 give 20.
        // It is converted to TF because the spline is sampled by TF.
        trackSplineDist = pTrackLayerDistanceOffset + (pTrackLayerScale * data.layerSplineDist);
        trackSplineTf = spline.DistanceToTF(trackSplineDist);
        Vector3 offsetPosition;
        Quaternion offsetOrientation;
        data.GetTotalSplineOffset(out offsetPosition, out offsetOrientation);
        var localOrientation = spline.GetOrientationFast(trackSplineTf);
        _transform.position = spline.InterpolateFast(trackSplineTf) + (localOrientation * offsetPosition);
        _transform.rotation = localOrientation * offsetOrientation;

        data.AddPickupDelegateForBehaviours(OnPickupStateChanged);

        // Initial visibility comes from the same behaviour rules that OnPickupStateChanged re-runs
        // later.
        _gameObject.SetActive(data.EvaluateBehaviours(parentTrack) == eTrackObjectBehaviour.Show);
    }

    public virtual void OnRemovalFromTrack()
    {
        // Assets go back before data is cleared, and the delegate is removed while data is still
        // set.
        if (hasModels)
            ReturnModel();

        data.RemovePickupDelegateForBehaviours(OnPickupStateChanged);
        data = null;
        themeContext = null;
        serviceProvider = null;
        parentTrack = null;
        spline = null;
        trackLayerCache = null;
        serviceProvider = null;
    }

    public virtual void UpdateAssetsInRange(float pDistViewToHugo, float pAssetRangeAhead, float pAssetRangeBehind)
    {
        // A partial range test on the object's span. It acts only when the result differs from
        // hasModels, so repeated calls with the same result do nothing.
        bool assetShouldExist = TrackLayer.IsInRange(data, this.trackLayerScale, pDistViewToHugo, pAssetRangeAhead, pAssetRangeBehind, TrackLayer.RangeType.Partial);

        if (assetShouldExist != hasModels)
        {
            if (assetShouldExist)
                TakeModel();
            else
                ReturnModel();
        }
    }

    protected virtual void TakeModel()
    {
        if (!string.IsNullOrEmpty(data.modelPrefabPath))
        {
            // Each prefab is optional and taken independently. The model is reset to the view's
            // origin because the view is already placed, and it is stretched along Z by the layer
            // scale.
            serviceProvider.themedAssetProvider.TakeAsset(data.modelPrefabPath, themeContext, out modelToken);

            model = modelToken.GetCachedComponent<TrackObjectModel>();

            modelToken.assetTransform.parent = _transform;
            modelToken.assetTransform.localPosition = Vector3.zero;
            modelToken.assetTransform.localRotation = Quaternion.identity;
            // Model scale is ignored, only forward scale is supported
            modelToken.assetTransform.localScale = new Vector3(1f, 1f, trackLayerScale);

            modelToken.assetGameObject.SetActive(true);
        }

        if (!string.IsNullOrEmpty(data.collisionPrefabPath))
        {
            serviceProvider.themedAssetProvider.TakeAsset(data.collisionPrefabPath, themeContext, out collisionToken);

            collision = collisionToken.GetCachedComponent<TrackObjectCollision>();

            // The data's grind group is applied unless the prefab asks to keep its own collider
            // names.
            if (!collision.preserveColliderNames)
            {
                collision.SetGrindGroup(data.contiguousGroup);
            }

            collisionToken.assetTransform.parent = _transform;
            collisionToken.assetTransform.localPosition = Vector3.zero;
            collisionToken.assetTransform.localRotation = Quaternion.identity;
            collisionToken.assetTransform.localScale = new Vector3(1f, 1f, trackLayerScale);

            collisionToken.assetGameObject.SetActive(true);
        }

        // Model and collision are linked to each other, and either argument may be null when only
        // one prefab is configured.
        if (model != null)
        {
            model.AppliedToTrack(collision);
        }

        if (collision != null)
        {
            collision.AppliedToTrack(model);
        }

    }

    protected virtual void ReturnModel()
    {
        // The collision is released before the model, and both component references are cleared so
        // a later TakeModel starts fresh.
        if (collisionToken != null)
        {
            collision.RemovedFromTrack();
            collision = null;

            collisionToken.Return();
            collisionToken = null;
        }

        if (modelToken != null)
        {
            if (model != null)
            {
                model.RemovedFromTrack();
                model = null;
            }

            modelToken.Return();
            modelToken = null;
        }
    }

    public bool HasAssetsInRange(float pDistToHugo, float pRangeAhead, float pRangeBehind, TrackLayer.RangeType pRangeType)
    {
        // Range query on the stored scale; unlike UpdateAssetsInRange it does not take or return
        // assets.
        return TrackLayer.IsInRange(data, this.trackLayerScale, pDistToHugo, pRangeAhead, pRangeBehind, pRangeType);
    }

    // Explicit interface members.
    Transform ITrackView.transform
    {
        get
        {
            return transform;
        }
    }

    GameObject ITrackView.gameObject
    {
        get
        {
            return gameObject;
        }
    }
}
