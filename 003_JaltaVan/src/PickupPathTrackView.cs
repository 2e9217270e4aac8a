/*
 * Lays out a row of pickups along a track spline, one every data.spacing units from the view's
 * start. Each pickup's model and optional collision come from the themed asset provider only while
 * that pickup is in range of Hugo. OnAppliedToTrack works out how many pickups fit and places the
 * view. UpdateAssetsInRange is then called repeatedly and, for each index, takes or returns assets
 * when the wanted state differs from what is held. Four parallel arrays indexed by pickup number
 * hold the tokens and components, and sky pickups are further limited to the boost window reported
 * by BoostPickupController.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PickupPathTrackView : MonoBehaviour, ITrackObjectTrackView, ITrackView
{
    /// <summary>
    /// Tri-state cache of whether the pooled prefabs carry a component. It is Unknown until the
    /// first spawn checks, then Yes or No for later spawns, so lookups and RemovedFromTrack calls
    /// are skipped when the prefab has none.
    /// </summary>
    private enum eExists
    {
        Unknown,
        Yes,
        No
    }

    /// <summary>
    /// Size of every per-pickup array; computed counts at or above this are logged and clamped to
    /// it.
    /// </summary>
    public const int kMaxModels = 128;
    public ITrackObjectData iData { get { return data; } }


    /// <summary>
    /// Slot i holds the assets for the pickup at i * data.spacing, and a null model token means
    /// that pickup is not spawned at present.
    /// </summary>
    private AssetToken[] modelTokens = new AssetToken[kMaxModels];
    private AssetToken[] collisionTokens = new AssetToken[kMaxModels];
    private TrackObjectModel[] models = new TrackObjectModel[kMaxModels];
    private TrackObjectCollision[] collision = new TrackObjectCollision[kMaxModels];

    [HideInInspector]
    public Transform _transform;

    [HideInInspector]
    public GameObject _gameObject;

    private TrackServiceProvider serviceProvider;
    private ResourceMan.Context themeContext;

    /////////////////////////////////////////////////////
    // Set as SerialisedData and passed as TrackObjectData
    [SerializeField]
    public PickupPathData data;

    #region serialized fields
    [SerializeField]
    private float trackLayerScale;
    [SerializeField]
    private float trackLayerDistanceOffset;
    [SerializeField]
    private float trackLayerDistanceMax;
    #endregion

    private ICurvyBaked spline;
    private TrackBase parentTrack;
    private int modelCount;

    private PickupPathTrackView.eExists hasTrackModelComp;
    private PickupPathTrackView.eExists hasCollisionComp;
    /// <summary>
    /// Number of slots holding a model token, raised on spawn and lowered in ReturnModel;
    /// ReturnAllModels uses it to stop early.
    /// </summary>
    private int activeModels;

    /// <summary>
    /// Re-runs the data's behaviour rules whenever a watched pickup state changes, and shows or
    /// hides the whole row.
    /// </summary>
    private void OnPickupStateChanged(ePickups pPickup, bool pNewState)
    {
        gameObject.SetActive(data.EvaluateBehaviours(parentTrack) == eTrackObjectBehaviour.Show);
    }

    public bool HasAssetsInRange(float pDistToHugo, float pRangeAhead, float pRangeBehind, TrackLayer.RangeType pRangeType)
    {
        // Range query for the whole zone using the layer scale stored at apply time; it does not
        // take or return assets.
        return TrackLayer.IsInRange(data, trackLayerScale, pDistToHugo, pRangeAhead, pRangeBehind, pRangeType);
    }

    protected virtual void Awake()
    {
        _transform = transform;
        _gameObject = gameObject;
    }

    public void OnAppliedToTrack(TrackBase pTrack, TrackServiceProvider pServiceProvider, TrackLayerCache pLayerCache, ResourceMan.Context pThemeContext, ITrackObjectData pData, float pTrackLayerDistanceOffset, float pTrackLayerDistanceMax, float pTrackLayerScale)
    {
        serviceProvider = pServiceProvider;
        themeContext = pThemeContext;

        parentTrack = pTrack;

        data = (PickupPathData)pData;

        spline = pTrack.GetCachedSpline(data.splineName);

        // The spline length left past the layer offset is converted back to unscaled layer units
        // and capped at the zone length. For example, length 100, offset 20 and scale 2 give 40,
        // so a zone length of 50 is cut to 40.
        float usedLength = Mathf.Min(data.zoneLength, (spline.Length - pTrackLayerDistanceOffset) / pTrackLayerScale);

        modelCount = data.GetPickupCount(usedLength);

        // A count at the limit is logged and then clamped, so loops over modelCount never index
        // past the arrays.
        if (modelCount >= kMaxModels)
        {
            Debug.LogError("[TrackBuilder] Maximum model count exceeeded. This should be corrected in the template.", _gameObject);
            modelCount = kMaxModels;
        }

        this.trackLayerDistanceOffset = pTrackLayerDistanceOffset;
        this.trackLayerDistanceMax = pTrackLayerDistanceMax;
        this.trackLayerScale = pTrackLayerScale;

        // The root sits at the spline point for data.layerSplineDist times the scale; each pickup
        // later gets its own world position, so this only places the parent.
        _transform.position = spline.InterpolateFast(spline.DistanceToTF(data.layerSplineDist * pTrackLayerScale));

        // Registered here and removed in OnRemovalFromTrack, so pickup state changes can toggle
        // the row while it is applied.
        data.AddPickupDelegateForBehaviours(OnPickupStateChanged);

        bool show = data.EvaluateBehaviours(parentTrack) == eTrackObjectBehaviour.Show;

        _gameObject.SetActive(show);

        // The component caches are reset, so the first spawn after applying checks the prefabs
        // again.
        hasTrackModelComp = PickupPathTrackView.eExists.Unknown;
        hasCollisionComp = PickupPathTrackView.eExists.Unknown;
    }

    public void OnRemovalFromTrack()
    {
        // Returns every held slot, then unregisters the delegate while data is still set, and only
        // then clears the references.
        for (int i = 0; i < modelCount; i++)
        {
            if (modelTokens[i] != null)
            {
                ReturnModel(i);
            }
        }

        data.RemovePickupDelegateForBehaviours(OnPickupStateChanged);
        serviceProvider = null;
        themeContext = null;
        data = null;
        parentTrack = null;
        spline = null;
    }

    public void UpdateAssetsInRange(float pDistViewToHugo, float pAssetRangeAhead, float pAssetRangeBehind)
    {
        // Distance of this view's start along Hugo's path in unscaled units; adding a pickup's
        // partial distance gives that pickup's distance for the sky-boost check.
        var hugoDistanceUnscaled = SingletonMonoBehaviour<HugoController>.Instance.DistanceUnscaled - pDistViewToHugo;

        for (int i = 0; i < modelCount; i++)
        {
            // Each pickup is tested as a zero-length span at its own distance, so pickups enter
            // and leave range one at a time.
            float partialSplineDist = i * data.spacing;
            bool show = TrackLayer.IsInRange(partialSplineDist, partialSplineDist, trackLayerScale, pDistViewToHugo, pAssetRangeAhead, pAssetRangeBehind, TrackLayer.RangeType.Partial);

            if (show)
            {
                // A sky pickup needs the boost to be showing sky coins and must lie within the
                // extended boost span. For example, with start 1000 and length 200, a pickup at
                // 1150 shows and one at 1250 does not.
                if (data.skyPickup)
                {
                    var coinDistance = hugoDistanceUnscaled + partialSplineDist;
                    var coinsStarted = SingletonMonoBehaviour<BoostPickupController>.Instance.shouldShowSkyCoins;
                    var boostDistance = SingletonMonoBehaviour<BoostPickupController>.Instance.startDistanceUnscaled;
                    var boostLength = SingletonMonoBehaviour<BoostPickupController>.Instance.boostLengthExtended;  // Use the unnused length we don't render the skycoins
                    bool isBetween = boostDistance <= coinDistance && coinDistance <= boostDistance + boostLength;
                    show = coinsStarted && isBetween;
                }
            }

            // Assets are taken or returned only when the wanted state differs from whether a token
            // is held, so repeated calls with the same result do nothing.
            if (show != (modelTokens[i] != null))
            {
                if (show)
                {
                    // Spawn objects
                    AssetToken modelToken;
                    serviceProvider.themedAssetProvider.TakeAsset(data.modelPrefabPath, themeContext, out modelToken);

                    Vector3 offsetPosition;
                    Quaternion offsetOrientation;
                    data.GetPickupSplineOffset(partialSplineDist, out offsetPosition, out offsetOrientation);

                    // The spline distance is the layer offset plus the scaled sum of the view's
                    // start and the pickup's partial distance. For example, offset 10, scale 2,
                    // start 5 and partial 3 give 10 + 2 * 8 = 26.
                    float t = spline.DistanceToTF((trackLayerDistanceOffset + trackLayerScale * (data.layerSplineDist + partialSplineDist)));
                    Quaternion localOrientation = spline.GetOrientationFast(t);

                    modelToken.assetTransform.parent = _transform;
                    modelToken.assetTransform.position = spline.InterpolateFast(t) + (localOrientation * offsetPosition);
                    modelToken.assetTransform.rotation = localOrientation * offsetOrientation;

                    modelToken.assetGameObject.SetActive(true);

                    modelTokens[i] = modelToken;

                    AssetToken collisionToken = null;

                    // With no collision prefab, hasCollisionComp becomes No, which also keeps the
                    // later GetCachedComponent call off the null collisionToken.
                    if (data.collisionPrefabPath != null && data.collisionPrefabPath.Length > 0)
                    {
                        serviceProvider.themedAssetProvider.TakeAsset(data.collisionPrefabPath, themeContext, out collisionToken);

                        collisionToken.assetTransform.parent = _transform;
                        // The collision copies the model's world pose, so the two stay aligned
                        // without their own spline lookup.
                        collisionToken.assetTransform.position = modelToken.assetTransform.position;
                        collisionToken.assetTransform.rotation = modelToken.assetTransform.rotation;

                        collisionToken.assetGameObject.SetActive(true);

                        collisionTokens[i] = collisionToken;
                    }
                    else
                    {
                        hasCollisionComp = PickupPathTrackView.eExists.No;
                    }

                    activeModels++;

                    // The first spawn decides each cache; once a cache is No, later spawns skip
                    // the lookup and leave that slot's component entry as it is.
                    if (hasTrackModelComp != PickupPathTrackView.eExists.No)
                    {
                        models[i] = modelToken.GetCachedComponent<TrackObjectModel>();

                        if (hasTrackModelComp == PickupPathTrackView.eExists.Unknown)
                        {
                            hasTrackModelComp = models[i] != null ? PickupPathTrackView.eExists.Yes : PickupPathTrackView.eExists.No;
                        }
                    }

                    if (hasCollisionComp != PickupPathTrackView.eExists.No)
                    {
                        collision[i] = collisionToken.GetCachedComponent<TrackObjectCollision>();

                        if (hasCollisionComp == PickupPathTrackView.eExists.Unknown)
                        {
                            hasCollisionComp = collision[i] != null ? PickupPathTrackView.eExists.Yes : PickupPathTrackView.eExists.No;
                        }
                    }

                    //And connect up:
                    if (models[i])
                    {
                        // Model and collision are linked to each other when present; Unity's bool
                        // conversion treats a missing component as false.
                        models[i].AppliedToTrack(collision[i]);
                    }
                    if (collision[i])
                    {
                        collision[i].AppliedToTrack(models[i]);
                    }
                }
                else
                {
                    ReturnModel(i);
                }
            }
        }
    }

    /// <summary>
    /// Returns every held slot and stops as soon as activeModels reaches zero, so it does not scan
    /// the rest of the arrays.
    /// </summary>
    private void ReturnAllModels()
    {
        if (activeModels == 0)
        {
            return;
        }

        for (int i = 0; i < modelCount; i++)
        {
            if (modelTokens[i] != null)
            {
                ReturnModel(i);

                if (activeModels == 0)
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Expects slot idx to hold a model token. The collision is released before the model, and
    /// RemovedFromTrack is called only when the cache says the prefab has that component.
    /// </summary>
    private void ReturnModel(int idx)
    {
        if (collisionTokens[idx] != null)
        {
            if (hasCollisionComp == PickupPathTrackView.eExists.Yes)
            {
                collision[idx].RemovedFromTrack();
            }

            collisionTokens[idx].Return();
            collisionTokens[idx] = null;
        }

        if (hasTrackModelComp == PickupPathTrackView.eExists.Yes)
        {
            models[idx].RemovedFromTrack();
        }

        //And now relinquish main display
        modelTokens[idx].Return();
        modelTokens[idx] = null;

        // Kept in step with the spawns, so ReturnAllModels can stop early.
        activeModels--;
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
