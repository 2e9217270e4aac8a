/*
 * Holds one placeholder pickup whose model is chosen lazily. The first time Hugo comes within the
 * selection window, PlaceholderPickupMgr picks one of the data's valid models, a fallback, or
 * nothing. The result is kept in state and chosenPickupIdx until the view is applied again.
 * OnAppliedToTrack places the view on its spline once. After the choice, UpdateAssetsInRange takes
 * or returns a single model token as the view enters or leaves range, and a missing spline sets
 * the state straight to None, so no selection happens.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class PlaceholderPickupTrackView : MonoBehaviour, ITrackObjectTrackView, ITrackView
{
    /// <summary>
    /// Starts as Unselected; after selection the state is PickupChosen, FallbackChosen or None, and
    /// only OnAppliedToTrack sets it back to Unselected.
    /// </summary>
    private enum EState
    {
        Unselected,
        PickupChosen,
        FallbackChosen,
        None
    }

    public ITrackObjectData iData { get { return data; } }

    private PlaceholderPickupData data;

    private float trackSplineDist;
    private float trackSplineDistMax;
    private float trackSplineTf;

    private TrackLayerCache trackLayerCache;
    private HugoTrackServiceProvider serviceProvider;

    private AssetToken modelToken;

    private ICurvyBaked spline;

    private float trackLayerScale;

    /// <summary>
    /// The manager's return code: an index into data.validPickupModels, or -1 or -2 as noted at the
    /// selection call.
    /// </summary>
    private int chosenPickupIdx;
    private TrackBase parentTrack;

    private ResourceMan.Context themeContext;

    private PlaceholderPickupTrackView.EState state;

    /// <summary>
    /// Difficulty distance passed to the manager for the current choice; it is reset to zero on
    /// apply.
    /// </summary>
    private float sanityDifficultyDistance;

    public bool HasAssetsInRange(float pDistToHugo, float pRangeAhead, float pRangeBehind, TrackLayer.RangeType pRangeType)
    {
        return TrackLayer.IsInRange(data, trackLayerScale, pDistToHugo, pRangeAhead, pRangeBehind, pRangeType);
    }

    [HideInInspector]
    public Transform _transform;

    [HideInInspector]
    public GameObject _gameObject;

    protected virtual void Awake()
    {
        _transform = transform;
        _gameObject = gameObject;
    }

    public void OnAppliedToTrack(TrackBase pTrack, TrackServiceProvider pServiceProvider, TrackLayerCache pLayerCache, ResourceMan.Context pThemeContext, ITrackObjectData pData, float pTrackLayerDistanceOffset, float pTrackLayerDistanceMax, float pTrackLayerScale)
    {
        parentTrack = pTrack;
        serviceProvider = (HugoTrackServiceProvider)pServiceProvider;
        themeContext = pThemeContext;
        trackLayerCache = pLayerCache;

        data = (PlaceholderPickupData)pData;

        spline = pTrack.GetCachedSpline(data.splineName);
        // Without a spline the view cannot be placed; state None makes later updates skip
        // selection and never take a model.
        if (spline == null)
        {
            if (string.IsNullOrEmpty(data.splineName))
            {
                Debug.LogError(name + " does not have a spline specified", gameObject);
            }
            else
            {
                Debug.LogError(name + " could not find spline:\'" + data.splineName + "\' on track:" + pTrack.name, gameObject);
            }
            this.trackLayerScale = pTrackLayerScale;
            chosenPickupIdx = -1;
            state = PlaceholderPickupTrackView.EState.None;
            return;
        }

        this.trackLayerScale = pTrackLayerScale;
        // Distance along the track spline is the layer offset plus the scaled layer distance, so
        // offset 10, scale 2 and distance 5 give 20. It is converted to TF because the spline is
        // sampled by TF.
        trackSplineDist = pTrackLayerDistanceOffset + (pTrackLayerScale * data.layerSplineDist);
        trackSplineTf = spline.DistanceToTF(trackSplineDist);
        Vector3 offsetPosition;
        Quaternion offsetOrientation;
        data.GetTotalSplineOffset(out offsetPosition, out offsetOrientation);
        var localOrientation = spline.GetOrientationFast(trackSplineTf);
        // The data's offset is rotated into the spline's local frame, so it stays relative to the
        // track direction.
        _transform.position = spline.InterpolateFast(trackSplineTf) + (localOrientation * offsetPosition);
        _transform.rotation = localOrientation * offsetOrientation;

        chosenPickupIdx = -1;

        state = PlaceholderPickupTrackView.EState.Unselected;
        sanityDifficultyDistance = 0f;

        // Only a model token is ever taken, so a collision prefab in the data is reported and not
        // used.
        if (!string.IsNullOrEmpty(data.collisionPrefabPath))
        {
            Debug.LogError("Did not expect to have separate collision objects. It is not supported", gameObject);
        }

        // The delegate is registered here and removed in OnRemovalFromTrack while data is still
        // set.
        data.AddPickupDelegateForBehaviours(OnPickupStateChanged);
        gameObject.SetActive(data.EvaluateBehaviours(parentTrack) == eTrackObjectBehaviour.Show);
    }

    protected virtual void OnPickupStateChanged(ePickups pPickup, bool pNewState)
    {
        gameObject.SetActive(data.EvaluateBehaviours(parentTrack) == eTrackObjectBehaviour.Show);
    }

    public void OnRemovalFromTrack()
    {
        // The delegate is unregistered first, while data is still set, and any held model is
        // returned before the references are cleared.
        data.RemovePickupDelegateForBehaviours(OnPickupStateChanged);

        if (modelToken != null)
        {
            ReturnModel();
        }

        chosenPickupIdx = -1;
        data = null;
        serviceProvider = null;
        themeContext = null;
        spline = null;
        trackLayerCache = null;
        serviceProvider = null;
    }

    public void UpdateAssetsInRange(float pDistViewToHugo, float pAssetRangeAhead, float pAssetRangeBehind)
    {
        // Selection happens once, when the view is between PlaceholderPickupSelectionRange behind
        // and pAssetRangeAhead in front. For example, with range 50 and 200 ahead, distances in
        // (-50, 200) trigger it.
        if (state == PlaceholderPickupTrackView.EState.Unselected)
        {
            if (pDistViewToHugo > -SingletonMonoBehaviour<PickupManager>.Instance.PlaceholderPickupSelectionRange && pDistViewToHugo < pAssetRangeAhead)
            {
                if (SingletonMonoBehaviour<PlaceholderPickupMgr>.Instance != null)
                {
                    float chosenDifficultyDistance;
                    // The view's position along Hugo's path, Hugo's distance minus this view's
                    // distance to Hugo, becomes a difficulty distance, so the manager chooses by
                    // the difficulty at this point.
                    bool success = serviceProvider.endlessTrackController.ConvertRawDistanceToDifficultyDistance(
                        ((SingletonMonoBehaviour<HugoController>.Instance.DistanceUnscaled) - pDistViewToHugo), out chosenDifficultyDistance);
                    chosenPickupIdx = SingletonMonoBehaviour<PlaceholderPickupMgr>.Instance.SelectAndPlaceInTrack(chosenDifficultyDistance, data.validPickupModels, false); //-2 no pickup, -1 chose fallback pickup, otherwise chose placeholder pickup
                    sanityDifficultyDistance = chosenDifficultyDistance;
                }
                else
                {
                    // A missing manager is fatal; the throw happens before the state changes, so
                    // it stays Unselected.
                    throw new Exception("FATAL ERROR: Placeholder pickup mgr doesn\'t exist");
                }

                if (chosenPickupIdx == -2)
                {
                    state = PlaceholderPickupTrackView.EState.None;
                }
                else if (chosenPickupIdx == -1)
                {
                    state = PlaceholderPickupTrackView.EState.FallbackChosen;
                }
                else
                {
                    state = PlaceholderPickupTrackView.EState.PickupChosen;
                }
            }
        }

        // Once a choice exists, the model follows the same partial range test used by other track
        // objects.
        if (state != PlaceholderPickupTrackView.EState.Unselected)
        {
            // need to recall the assets
            bool assetShouldExist = TrackLayer.IsInRange(data, this.trackLayerScale, pDistViewToHugo, pAssetRangeAhead, pAssetRangeBehind, TrackLayer.RangeType.Partial);
            if (assetShouldExist != (modelToken != null))
            {
                if (assetShouldExist)
                {
                    if (state == PlaceholderPickupTrackView.EState.PickupChosen)
                    {
                        serviceProvider.themedAssetProvider.TakeAsset(data.validPickupModels[chosenPickupIdx], themeContext, out modelToken);
                    }
                    else if (!string.IsNullOrEmpty(data.fallbackPickupModel) && state != PlaceholderPickupTrackView.EState.None)
                    {
                        // FallbackChosen takes the fallback only if one is named. With no
                        // fallback, or with state None, the method returns without a token, so
                        // each update while in range reaches this branch again.
                        serviceProvider.themedAssetProvider.TakeAsset(data.fallbackPickupModel, themeContext, out modelToken);
                    }
                    else
                    {
                        return; // no specified fallback or nothing to do we are not dealing with this again
                    }

                    // The view itself is already placed on the spline, so the model is reset to
                    // its local origin.
                    modelToken.assetTransform.parent = _transform;
                    modelToken.assetTransform.localPosition = Vector3.zero;
                    modelToken.assetTransform.localRotation = Quaternion.identity;
                    modelToken.assetTransform.localScale = Vector3.one;
                    modelToken.assetGameObject.SetActive(true);
                }
                else
                {
                    ReturnModel();
                }
            }
        }
    }

    /// <summary>
    /// Expects modelToken to be set; callers check before calling.
    /// </summary>
    protected virtual void ReturnModel()
    {
        modelToken.Return();
        modelToken = null;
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
