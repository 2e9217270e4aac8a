/*
 * Takes pooled view objects for one layer of track objects on a track node and returns them to
 * their pools as Hugo's distance along the track changes. SetLayer binds a layer and config and
 * sizes the slot range as data count × layer iterations; UpdateViewAssetsInRange is then called
 * repeatedly to spawn views for in-range data and remove views that have left the range, with
 * TrackOptimiser pacing both. DestroyViewsInRange flags slots as destroyed so they are removed and
 * not respawned until the states are reset. Initialise must supply the service provider before
 * views are spawned.
 */
using UnityEngine;
using ResourceMan;
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

[ExecuteInEditMode]
public class TrackNodeLayerMgr : MonoBehaviour
{
	public TrackNode parentNode;
	public TrackLayerMeta layerMeta;
	public TrackLayerCache layerTrackCache;
	public int layerConfigIdx;
	public ResourceMan.Context themeContext;
	/// <summary>
	/// Hides Component.transform and Component.gameObject with fields filled in Awake, which also
	/// runs in edit mode because of ExecuteInEditMode.
	/// </summary>
	[HideInInspector]
	public new Transform transform;
	[HideInInspector]
	public new GameObject gameObject;
	TrackServiceProvider serviceProvider;

	[Flags]
	public enum ViewState
	{
		/// <summary>
		/// Once set on a slot, UpdateViewAssetsInRange treats that slot as out of range until
		/// ResetViewStates writes 0 back.
		/// </summary>
		Destroyed = 1 << 1,
	}

	public enum DestroyType
	{
		UnderBoost,
		BoostLandingPoint,
		SkateboardCollision
	}

	public const int kMaxData = 128;
	/// <summary>
	/// Size of the per-slot arrays; the data count × iterations product from SetLayer must stay at
	/// or below it.
	/// </summary>
	public const int kMaxViews = 1024;

	/// <summary>
	/// Parallel arrays: slot i × dataLength + j holds the pool token, view and state for data j in
	/// iteration i; spawning fills the token and the view together, and RemoveView clears both.
	/// </summary>
	public AssetToken[] viewTokens = new AssetToken[kMaxViews];
	public ITrackObjectTrackView[] views = new ITrackObjectTrackView[kMaxViews];
	public ViewState[] viewStates = new ViewState[kMaxViews];
	/// <summary>
	/// 0 after a failed SetLayer or after ClearLayer, which leaves nothing for ResetViewStates or
	/// ReturnAllViewObjects to visit.
	/// </summary>
	public int maxLayerViews { get; private set; }
	public int activeViewCount { get; private set; } // used to keep the objectpooler efficient

	public string layerPath {
		get {
			if(layerMeta != null) {
				return layerMeta.layerPath;
			} else {
				return null;
			}
		}
	}

	void Awake()
	{
		transform = base.transform;
		gameObject = base.gameObject;
	}

	/// <summary>
	/// Spawning looks up its pools through this provider, so this must run first.
	/// </summary>
	public void Initialise(TrackServiceProvider pServiceProvider)
	{
		serviceProvider = pServiceProvider;
	}

	/// <summary>
	/// parentNode must already be set, because the track cache is looked up by its track prefab
	/// path; a pConfigIdx of -1 skips the range check.
	/// </summary>
	public void SetLayer(TrackLayerMeta pLayerMeta, ResourceMan.Context pThemeContext, int pConfigIdx = -1)
	{
		layerMeta = pLayerMeta;
		themeContext = pThemeContext;
		layerConfigIdx = pConfigIdx;
		// An out-of-range config index is only logged, and the method then carries on with that
		// index.
		if(layerConfigIdx != -1 && layerConfigIdx >= pLayerMeta.layerPrefab.configurationCount)
		{
			Debug.LogError(String.Format("Provided Layer Config:{0} is out of range of Layer's configuration count:{1} Layer:{2}", layerConfigIdx, pLayerMeta.layerPrefab.configurationCount, pLayerMeta.layerPath), this.gameObject);
		}

		TrackLayerMatrix.SkippedReason skippedReason;
		// On failure the reason is logged and the layer is left unbound with no slots.
		if(layerMeta.TryGetTrackLayerCache(parentNode.trackPrefabPath, out layerTrackCache, out skippedReason) == false)
		{
			string reason;
			if(skippedReason == TrackLayerMatrix.SkippedReason.Unknown)
			{
				reason = " Unknown. Layer & Track combination hasn't been specified in LayerMatrix, OR Track/Layer combination has been excluded, check log for warnings and errors on startup.";
			}
			else
			{
				reason = "Reason: " + skippedReason.ToString() + " Check there are valid Track & Layer combinations in the Track Layer matrix";
			}
			Debug.LogError($"Cannot set layer to track - {reason} \n TrackPrefab: {parentNode.trackPrefabPath} \n Layer: {layerMeta.layerPath} \n ThemeContext: {pThemeContext}");
			layerMeta = null;
			maxLayerViews = 0;
			return;
		}
		// One slot per data object per iteration, e.g. 12 objects over 3 iterations give slots 0
		// to 35.
		maxLayerViews = layerMeta.GetConfigCache(layerConfigIdx).orderedTrackObjectData.Length * layerTrackCache.iterations;
	}

	public void ClearLayer()
	{
		// Views are returned and states cleared before maxLayerViews is zeroed, because both loops
		// stop at maxLayerViews.
		ReturnAllViewObjects();
		ResetViewStates();
		activeViewCount = 0;
		maxLayerViews = 0;

		themeContext = null;
		layerMeta = null;
		themeContext = null;
	}

	/// <summary>
	/// Clears the Destroyed flag on the bound slots so destroyed objects can spawn again.
	/// </summary>
	public void ResetViewStates()
	{
		for(int i = 0; i < maxLayerViews; ++i)
		{
			viewStates[i] = 0;
		}
	}

	/// <summary>
	/// Calls to either overload, arguments included, are compiled out unless DEBUG_DESTROYITEMS is
	/// defined.
	/// </summary>
	[Conditional("DEBUG_DESTROYITEMS")]
	public void DebugLogDestroytems(string msg, UnityEngine.Object source)
	{
		Debug.Log(msg, source);
	}

	[Conditional("DEBUG_DESTROYITEMS")]
	public void DebugLogDestroytems(string msg, int viewId)
	{
		// Logs against the spawned view's object when there is one, otherwise against the slot's
		// data object.
		if(views[viewId] != null)
		{
			Debug.Log(msg, views[viewId].gameObject);
		}
		else
		{
			Debug.Log(msg, this.GetDataForViewId(viewId).gameObject);
		}
	}

	/// <summary>
	/// With 10 ordered objects, slot 23 is iteration 2 and data 23 % 10 = 3.
	/// </summary>
	public ITrackObjectData GetDataForViewId(int viewId)
	{
		TrackLayerMeta.ConfigCache cache = layerMeta.GetConfigCache(layerConfigIdx);
		ITrackObjectData[] orderedData = cache.orderedTrackObjectData;
		// ok since this algorithm just wraps around and repeats the set, we can modulo to get the correct object data
		return orderedData[viewId % orderedData.Length];
	}

	/// <summary>
	/// Spawning and removal each wait for TrackOptimiser's consent, so a slot can take several
	/// calls to change.
	/// </summary>
	public void UpdateViewAssetsInRange(float pHugoDistAlongTrack, float pObjectRangeAhead, float pObjectRangeBehind,
		float pAssetRangeAhead, float pAssetRangeBehind, TrackLayer.RangeType pRangeType)
	{
		// Asset ranges never exceed the object ranges, e.g. object ahead 50 with asset ahead 80
		// gives 50.
		pAssetRangeAhead = Mathf.Min(pObjectRangeAhead, pAssetRangeAhead);
		pAssetRangeBehind = Mathf.Min(pObjectRangeBehind, pAssetRangeBehind);

		float dynamicLength = GetDynamicLength();

		TrackLayerMeta.ConfigCache cache = layerMeta.GetConfigCache(layerConfigIdx);
		ITrackObjectData[] orderedData = cache.orderedTrackObjectData;
		int dataLength = orderedData.Length;
		for(int i = 0; i < layerTrackCache.iterations; ++i)
		{
			for(int j = 0; j < dataLength; ++j)
			{
				int viewIdx = i * dataLength + j;
				ITrackObjectData data = orderedData[j];
				float distFromHugo;
				// With scale 1, spline distance 5, dynamicLength 20 and i = 2 the object sits at
				// 45, so Hugo at 50 gives distFromHugo 5.
				if(parentNode.isDynamicTrack)
				{
					distFromHugo = pHugoDistAlongTrack - layerTrackCache.scale * (data.layerSplineDist + dynamicLength * i);
				}
				else
				{
					// Static tracks use local z with no scale and no per-iteration offset, so
					// every iteration of one data object gets the same distance.
					distFromHugo = pHugoDistAlongTrack - data.transform.localPosition.z;
				}

				bool inRange;
				// Because destroyed slots count as out of range, the removal branch below also
				// returns any view still held for them.
				if((viewStates[viewIdx] & ViewState.Destroyed) == ViewState.Destroyed)
				{
					inRange = false;
				}
				else
				{
					inRange = TrackLayer.IsInRange(data, layerTrackCache.scale, distFromHugo,
						pObjectRangeAhead, pObjectRangeBehind, pRangeType);
				}

				if(inRange)
				{
					// Sky objects stay in range only while BoostPickupController shows sky coins.
					if(data.skyMode != eTrackObjectSkyMode.None)
					{
						if(BoostPickupController.Instance.shouldShowSkyCoins)
						{
							// Subtracting distFromHugo from Hugo's unscaled distance gives the
							// object's unscaled position; a and b are its scaled pooling range
							// from there.
							float hugoDist = HugoController.Instance.DistanceUnscaled - distFromHugo;
							float a = hugoDist + (layerTrackCache.scale * data.poolingRangeMin);
							float b = hugoDist + (layerTrackCache.scale * data.poolingRangeMax);

							// SkyPartial needs the boost span to overlap [a, b]: a boost starting
							// at 100 with extended length 50 spans 100 to 150, which overlaps 120
							// to 160.
							if(data.skyMode == eTrackObjectSkyMode.SkyPartial)
							{
								if(BoostPickupController.Instance.startDistanceUnscaled > b ||
									(BoostPickupController.Instance.startDistanceUnscaled + BoostPickupController.Instance.boostLengthExtended) < a)
								{
									inRange = false;
								}
							}
							else
							{
								// Other sky modes need the boost span to cover all of [a, b], so
								// the 100 to 150 span fails for 120 to 160.
								if(BoostPickupController.Instance.startDistanceUnscaled > a ||
									(BoostPickupController.Instance.startDistanceUnscaled + BoostPickupController.Instance.boostLengthExtended) < b)
								{
									inRange = false;
								}
							}
						}
						else
						{
							inRange = false;
						}
					}
				}

				if(inRange)
				{
					// Spawns only into an empty slot; when TrackOptimiser refuses, the slot is
					// tried again on a later call.
					if(viewTokens[viewIdx] == null && TrackOptimiser.Instance.CanEnableThisFrame(data))
					{
						Type viewType = TrackObjectTrackViewFactory.Instance.ViewTypeForData(data);
						AssetPool pool;
						// Without a pool for the view type the slot stays empty and the rest of
						// this pass, including the asset update, is skipped.
						if(serviceProvider.objectPools.TryGetAssetPool(viewType, out pool) == false)
						{
							Debug.LogError(String.Format("Object Pool does not exist for type:{0} from object:{1} from Layer:{2}", viewType.ToString(), orderedData[j].name, layerMeta.layerPath), this.gameObject);
							continue;
						}

						// The view is parented under this layer and activated before
						// OnAppliedToTrack receives the iteration offset scale × i ×
						// dynamicLength; activeViewCount counts it so RemoveView can decrement it.
						viewTokens[viewIdx] = pool.Take();
						viewTokens[viewIdx].assetTransform.parent = transform;
						views[viewIdx] = viewTokens[viewIdx].GetAsset<ITrackObjectTrackView>();
						viewTokens[viewIdx].assetGameObject.SetActive(true);
						TrackOptimiser.Instance.OnTrackObjectEnabled(data);
						ITrackObjectTrackView view = views[viewIdx];
						view.OnAppliedToTrack(parentNode.trackInstance, serviceProvider, layerTrackCache, themeContext,
							data, layerTrackCache.scale * i * dynamicLength, float.MaxValue, layerTrackCache.scale);
						++activeViewCount;
					}
				}
				else if(viewTokens[viewIdx] != null && TrackOptimiser.Instance.CanDisableThisFrame(data))
				{
					// A view is removed only when TrackOptimiser allows it this frame; until then
					// it stays and keeps getting asset updates.
					TrackOptimiser.Instance.OnTrackObjectDisabled(data);
					RemoveView(viewIdx);
				}

				// Runs for every slot that holds a token, including those still waiting to be
				// disabled.
				if(viewTokens[viewIdx] != null)
				{
					if(viewTokens[viewIdx].assetGameObject == null)
					{
						// This will be the case when a whole set is destroyed. If someone is referencing a destroyed asset
						// or wants to determine whether a view should be destroyed, that should be handled when the asset
						// is destroyed not as this set is destroyed
						continue;
					}
					if(viewTokens[viewIdx].assetGameObject.activeSelf) { // i.e. not destroyed
						viewTokens[viewIdx].GetAsset<ITrackObjectTrackView>().UpdateAssetsInRange(distFromHugo, pAssetRangeAhead, pAssetRangeBehind);
					}
				}
			}
		}
	}

	/// <summary>
	/// Null or empty names do nothing.
	/// </summary>
	void DestroyGroup(string pContiguousGroup)
	{
		if(string.IsNullOrEmpty(pContiguousGroup))
		{
			return;
		}

		TrackLayerMeta.ConfigCache cache = layerMeta.GetConfigCache(layerConfigIdx);
		int[] datasInGroup = cache.GetDataIndexesForGroup(pContiguousGroup);
		for(int i = 0; i < datasInGroup.Length; ++i)
		{
			for(int j = 0; j < layerTrackCache.iterations; ++j)
			{
				// Group indexes {2, 5} with 10 data objects and 2 iterations touch slots 2, 5, 12
				// and 15.
				int viewIdx = j * cache.orderedTrackObjectData.Length + datasInGroup[i];
				// Already-destroyed slots are skipped, so the slot that triggered the group is not
				// removed twice.
				if((viewStates[viewIdx] & ViewState.Destroyed) != ViewState.Destroyed)
				{
					viewStates[viewIdx] |= ViewState.Destroyed;
					if(views[viewIdx] != null)
					{
						RemoveView(viewIdx);
					}
				}
			}
		}
	}

	/// <summary>
	/// Expects the slot's view and token to be set; the view is told it is leaving before its token
	/// goes back to the pool.
	/// </summary>
	void RemoveView(int viewId)
	{
		views[viewId].OnRemovalFromTrack();
		viewTokens[viewId].Return();
		viewTokens[viewId] = null;
		views[viewId] = null;
		--activeViewCount;
	}

	/// <summary>
	/// Breaking out once the count hits 0 only works if activeViewCount matches the filled slots.
	/// </summary>
	public void ReturnAllViewObjects()
	{
		if(activeViewCount == 0)
		{
			return;
		}
		for(int i = 0; i < maxLayerViews; ++i)
		{
			if(views[i] != null)
			{
				RemoveView(i);
				if(activeViewCount == 0)
				{
					// This check is in place so we don't spend a bunch of time iterating over all views if there are no more views to remove. if
					// there's an issue with the activeViewCount of a layer this is the first thing I'd remove
					break;
				}
			}
		}
	}

	/// <summary>
	/// For layers that are not dynamic this returns 1, so the iteration offset is just scale × i.
	/// </summary>
	private float GetDynamicLength()
	{
		if(layerMeta.layerPrefab.isRefTrackDynamic)
		{
			return layerMeta.layerPrefab.dynamicLength;
		}
		return 1.0f;
	}

	/// <summary>
	/// Flags in-range, destructible, non-sky slots as destroyed whether or not a view is spawned,
	/// and removes spawned views along with their contiguous groups.
	/// </summary>
	public void DestroyViewsInRange(float pHugoDistAlongTrack, float pDestroyRangeAhead, float pDestroyRangeBehind,
		TrackLayer.RangeType pRangeType, DestroyType pDestroyType)
	{
		float dynamicLength = GetDynamicLength();
		ITrackObjectData[] orderedData = layerMeta.GetConfigCache(layerConfigIdx).orderedTrackObjectData;
		int dataLength = orderedData.Length;
		for(int i = 0; i < layerTrackCache.iterations; ++i)
		{
			for(int j = 0; j < dataLength; ++j)
			{
				int viewIdx = i * dataLength + j;
				ITrackObjectData data = orderedData[j];

				if(data.indestructable)
				{
					continue;
				}

				if((viewStates[viewIdx] & ViewState.Destroyed) == ViewState.Destroyed)
				{
					continue;
				}

				if(data.skyMode != eTrackObjectSkyMode.None)
				{
					continue;
				}

				// UnderBoost spares objects visible during boost, BoostLandingPoint destroys only
				// destroyOnBoostEnd objects, and SkateboardCollision adds no filter beyond the
				// indestructable check above.
				switch(pDestroyType)
				{
					case DestroyType.UnderBoost:
						if(data.visibleDuringBoost)
						{
							continue;
						}
						break;

					case DestroyType.BoostLandingPoint:
						if(data.indestructable || !data.destroyOnBoostEnd)
						{
							continue;
						}
						break;

					case DestroyType.SkateboardCollision:
						if(data.indestructable)
						{
							continue;
						}
						break;
				}

				float distFromHugo;
				if(parentNode.isDynamicTrack)
				{
					distFromHugo = pHugoDistAlongTrack - layerTrackCache.scale * (data.layerSplineDist + dynamicLength * i);
				}
				else
				{
					distFromHugo = pHugoDistAlongTrack - data.transform.localPosition.z;
				}

				bool destroy;
				// An unspawned slot is tested from its data with float.MaxValue in place of
				// pDestroyRangeBehind, so the behind limit does not apply to it.
				if(views[viewIdx] != null)
				{
					destroy = views[viewIdx].HasAssetsInRange(distFromHugo, pDestroyRangeAhead, pDestroyRangeBehind, pRangeType);
				}
				else
				{
					destroy = TrackLayer.IsInRange(data, layerTrackCache.scale, distFromHugo, pDestroyRangeAhead, float.MaxValue, pRangeType);
				}

				if(destroy)
				{
					// Setting the flag without a spawned view stops UpdateViewAssetsInRange from
					// spawning the slot later.
					viewStates[viewIdx] |= ViewState.Destroyed;
					if(views[viewIdx] != null)
					{
						RemoveView(viewIdx);
					}

					// Destroying one member takes its whole contiguous group, across every
					// iteration.
					if(data.contiguousGroup != null)
					{
						this.DestroyGroup(data.contiguousGroup);
					}
				}
			}
		}
	}
}
