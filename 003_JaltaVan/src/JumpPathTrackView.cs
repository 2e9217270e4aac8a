using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class JumpPathTrackView : MonoBehaviour, ITrackObjectTrackView, ITrackView
{
	/// <summary>
	/// Replaced on every OnAppliedToTrack.
	/// </summary>
	[UnityEngine.SerializeField] JumpPathData data;
	public ITrackObjectData iData { get { return data; } }
	
	protected ResourceMan.Context themeContext;
	protected HugoTrackServiceProvider serviceProvider;

	/// <summary>
	/// Layer placement values copied in OnAppliedToTrack; every spline distance here is offset plus
	/// scale times a local distance.
	/// </summary>
	[UnityEngine.SerializeField] float trackLayerDistanceOffset;
	[UnityEngine.SerializeField] float trackLayerDistanceMax;
	[UnityEngine.SerializeField] float trackLayerScale;
	[UnityEngine.SerializeField] float trackSplineTf;

	[UnityEngine.HideInInspector] public Transform _transform;
	[UnityEngine.HideInInspector] public GameObject _gameObject;

	UnityEngine.Transform ITrackView.transform { get { return transform; } }
	UnityEngine.GameObject ITrackView.gameObject { get { return gameObject; } }

	private TrackBase parentTrack;
	private ICurvyBaked spline;
	private IThemedAssetProvider themedAssetProvider;

	private static float maxDelta = float.MinValue;

	/// <summary>
	/// Zero until the jump positions are computed, and zero again after removal clears them.
	/// </summary>
	public int pickupCount { get { return localJumpPos.Count; } }

	/// <summary>
	/// Fixed pool of slots, one per jump point and parallel to localJumpPos, so the jump data must
	/// produce no more than 32 points.
	/// </summary>
	private PickupObj[] pickups = new PickupObj[32];
	private List<Vector3> localJumpPos = new List<Vector3>(32);
	private List<Quaternion> localJumpRot = new List<Quaternion>(32);
	private class PickupObj
	{
		public AssetToken modelToken, collisionToken;
		public TrackObjectModel model;
		public TrackObjectCollision collision;
		public bool HasModels() { return modelToken != null; }
		public void Clear()
		{
			modelToken = collisionToken = null;
			model = null;
			collision = null;
		}
	};

	private const int kMaxModels = 32;
	/// <summary>
	/// Delay in seconds before a pickup that should disappear is actually hidden.
	/// </summary>
	public const float kDeactivateTime = 1f;
	public enum JumpPathState
	{
		Pending,
		Created
	};

	public enum PlaceholderPickupState
	{
		PendingSelection,
		PickupChosen,
		NoPickup
	};

	protected virtual void Awake()
	{
		_transform = transform;
		_gameObject = gameObject;
		for (int i = 0; i < pickups.Length; ++i)
			pickups[i] = new PickupObj();
	}

	public void OnAppliedToTrack(TrackBase pTrack, TrackServiceProvider pServiceProvider, TrackLayerCache pLayerCache, ResourceMan.Context pThemeContext,
	                             ITrackObjectData pData, float pTrackLayerDistanceOffset, float pTrackLayerDistanceMax, float pTrackLayerScale)
	{
		parentTrack = pTrack;
		data = (JumpPathData)pData;
		spline = pTrack.GetCachedSpline(data.splineName);
		serviceProvider = (HugoTrackServiceProvider)pServiceProvider;
		themeContext = pThemeContext;
		sanityProjectedDistance = 0f;
		sanityChecked = false;

		trackLayerDistanceOffset = pTrackLayerDistanceOffset;
		trackLayerDistanceMax = pTrackLayerDistanceMax;
		trackLayerScale = pTrackLayerScale;

		// For example, offset 100, scale 2 and layerSplineDist 10 give 120 along the spline, which
		// is converted to a TF for the position and orientation lookups.
		float totalDist = trackLayerDistanceOffset + trackLayerScale * data.layerSplineDist;
		trackSplineTf = spline.DistanceToTF(totalDist);
		Vector3 splineOffsetPos;
		Quaternion splineOffsetRot;
		data.GetTotalSplineOffset(out splineOffsetPos, out splineOffsetRot);
		Quaternion splineOrientation = spline.GetOrientationFast(trackSplineTf);
		// The data's offset is applied in the spline's frame, so it follows the track's bends.
		_transform.position = spline.InterpolateFast(trackSplineTf) + splineOrientation * splineOffsetPos;
		_transform.rotation = splineOrientation * splineOffsetRot;

		// This subscription is paired with RemovePickupDelegateForBehaviours in
		// OnRemovalFromTrack.
		data.AddPickupDelegateForBehaviours(OnPickupStateChanged);
		placeholderPickup = null;
		// With no candidates the pickup is settled now: the fallback if one is named, otherwise
		// none. With candidates, selection waits until the player is near.
		if(data.placeholderPickups.Count == 0 )
		{
			if (string.IsNullOrEmpty(data.fallbackPlaceholderPickup))
				pickupState = PlaceholderPickupState.NoPickup;
			else
			{
				pickupState = PlaceholderPickupState.PickupChosen;
				placeholderPickup = data.fallbackPlaceholderPickup;
			}
		}
		else
			pickupState = PlaceholderPickupState.PendingSelection;
		UpdatePickupBehvaiours();
		// Jump positions depend on the player's speed, so they are computed on the next
		// UpdateAssetsInRange.
		jumpPathState = JumpPathState.Pending;
	}
	
	public void OnRemovalFromTrack()
	{
		// Drops any hide still scheduled by OnPickupStateChanged, so it cannot fire after the view
		// is reused.
		CancelInvoke("UpdatePickupBehvaiours");

		// return all unreturned pickups
		if (jumpPathState == JumpPathState.Created)
		{
			// Assets exist only once the positions were created, and only filled slots are
			// returned, because ReturnModel needs a model token.
			for (int i = 0; i < localJumpPos.Count; ++i )
			{
				if (pickups[i].modelToken != null)
					ReturnModel(i);
			}
			localJumpPos.Clear();
		}

		data.RemovePickupDelegateForBehaviours(OnPickupStateChanged);

		serviceProvider = null;
		themeContext = null;
		parentTrack = null;
		spline = null;
	}

	public float sanityProjectedDistance;
	public bool sanityChecked;

	public virtual void OnPickupStateChanged(ePickups pPickup, bool pNewState)
	{
		// Showing happens at once, but hiding is delayed by kDeactivateTime and re-evaluated when
		// it fires. A state that flips back within that delay therefore leaves the pickup visible.
		bool showPickup = data.EvaluateBehaviours(parentTrack) == eTrackObjectBehaviour.Show;

		// Only update a shown pickup
		if(showPickup != gameObject.activeSelf)
		{
			if (gameObject.activeSelf )
				Invoke("UpdatePickupBehvaiours", kDeactivateTime);
			else
				gameObject.SetActive(true);
		}
	}

	private void UpdatePickupBehvaiours()
	{
		// This method is called by name through Invoke and CancelInvoke, so renaming it requires
		// changing those strings too.
		gameObject.SetActive(data.EvaluateBehaviours(parentTrack) == eTrackObjectBehaviour.Show);
	}

	public void UpdateAssetsInRange(float pDistViewToMiderel, float pAssetRangeAhead, float pAssetRangeBehind)
	{
		if (jumpPathState == JumpPathState.Pending)
		{
			// calc the speed
			HugoController miderel = StaticTrackServiceProvider.Get().hugoController;
			float speed;
			// Sky jumps use the rocket boost speed. Other jumps take the track speed at
			// DistanceUnscaled minus pDistViewToMiderel, after that distance is converted to
			// difficulty distance.
			if (data.jumpType == JumpPathData.eJumpType.SkyJump)
				speed = miderel.m_RocketBoostSpeed;
			else
			{
				float distTrackSpaceViewToMiderel;
				bool miderelInDistanceBeforeSlope = serviceProvider.endlessTrackController.ConvertRawDistanceToDifficultyDistance(SingletonMonoBehaviour<HugoController>.Instance.DistanceUnscaled - pDistViewToMiderel, out distTrackSpaceViewToMiderel);
				speed = serviceProvider.endlessTrackController.EvaluateSpeedAtDistance(distTrackSpaceViewToMiderel);
				sanityProjectedDistance = distTrackSpaceViewToMiderel;
			}

			// calc jump positions
			data.CalcLocalJumpPositions(ref localJumpPos, ref localJumpRot, Mathf.Max(miderel.MinVelocity, speed));
			jumpPathState = JumpPathState.Created;
		}
		if (jumpPathState == JumpPathState.Pending)
			return;

		if (pickupState == PlaceholderPickupState.PendingSelection)
		{
			// NOTE: since the pathway is position driven and not distance driven, we must use the last known position as a reference point for distance
			float distViewToMiderel = pDistViewToMiderel - localJumpPos[localJumpPos.Count - 1].z;

			// we include -SelectWithinDistance threshhold to allow the jump to be considered chosen when the jump should just be starting. 
			// after this the gaps in the pickup boosts player over the gaps in the pickup.
			if (distViewToMiderel > -SingletonMonoBehaviour<PickupManager>.Instance.PlaceholderPickupSelectionRange && distViewToMiderel < pAssetRangeAhead)
			{
				float distTrackSpaceViewToMiderel;
				bool miderelInDistanceBeforeSlope = serviceProvider.endlessTrackController.ConvertRawDistanceToDifficultyDistance(SingletonMonoBehaviour<HugoController>.Instance.DistanceUnscaled - distViewToMiderel, out distTrackSpaceViewToMiderel);
				int chosenPickup = SingletonMonoBehaviour<PlaceholderPickupMgr>.Instance.SelectAndPlaceInTrack(distTrackSpaceViewToMiderel, data.placeholderPickups, true);
				// A result of -2 means no pickup. A result of -1 means the fallback, or no pickup
				// when no fallback is named. A result of 0 or more indexes placeholderPickups.
				if (chosenPickup == -2 ||
					(chosenPickup == -1 && string.IsNullOrEmpty(data.fallbackPlaceholderPickup)))
					pickupState = PlaceholderPickupState.NoPickup;
				else
				{
					if(chosenPickup >= 0)
						placeholderPickup = data.placeholderPickups[chosenPickup];
					else
						placeholderPickup = data.fallbackPlaceholderPickup;
					pickupState = PlaceholderPickupState.PickupChosen;
				}
			}
		}

		// Boost coin is a single model, that is updated as distance changes
		if (data.jumpType == JumpPathData.eJumpType.BoostJump && pickupState == PlaceholderPickupState.PickupChosen)
		{
			// The chosen pickup's single model sits on the last jump point and is taken or
			// returned as that point enters or leaves the range.
			int lastIndex = localJumpPos.Count - 1;
			bool shouldHaveModels = TrackLayer.IsInRange(localJumpPos[lastIndex].z, localJumpPos[lastIndex].z, trackLayerScale, 
			                                             pDistViewToMiderel, pAssetRangeAhead, pAssetRangeBehind, TrackLayer.RangeType.Partial);
			if (shouldHaveModels != pickups[lastIndex].HasModels())
			{
				if (shouldHaveModels)
					TakeModel(placeholderPickup, null, lastIndex, false);
				else
					ReturnModel(lastIndex);
			}
		}

		// select coin performs a pickup change, thus we cache out the pickup type to test against within our loop
		int cachedCoinJumpType = -1;
		// Boost jumps leave the last two points free of coins: with 10 points, coins fill 0 to 7,
		// point 8 stays empty and point 9 holds the boost model.
		int coinCount = ( data.jumpType == JumpPathData.eJumpType.BoostJump ) ? ( localJumpPos.Count - 2) : localJumpPos.Count;
		for (int i = 0; i < coinCount; ++i )
		{
			bool shouldHaveModels = TrackLayer.IsInRange(localJumpPos[i].z, localJumpPos[i].z, trackLayerScale, 
			                                             pDistViewToMiderel, pAssetRangeAhead, pAssetRangeBehind, TrackLayer.RangeType.Partial);
			if (shouldHaveModels != pickups[i].HasModels())
			{
				if (shouldHaveModels)
				{
					if (data.jumpType == JumpPathData.eJumpType.BoostJump)
					{
						// This is the fraction along the coin run, 0 at the first coin and 1 at
						// the last; with coinCount 8, i = 4 gives 4/7.
						float t = (float)i / (float)(coinCount - 1);
						// get pickup type lazily
						if (cachedCoinJumpType == -1)
							cachedCoinJumpType = StaticTrackServiceProvider.Get().pickupManager.GetPickupUpgrade(ePickups.CoinJump);
						string pickup = StaticTrackServiceProvider.Get().pickupManager.GetCoinJumpPickup(cachedCoinJumpType, t);
						TakeModel(pickup, null, i, true);
					}
					else
						TakeModel(data.modelPrefabPath, data.collisionPrefabPath, i, true);
				}
				else
					ReturnModel(i);
			}
		}
	}

	private void TakeModel(string modelPath, string collisionPath, int i, bool useSplineRot)
	{
		// Uses the same offset-plus-scale mapping as the root, but for this point's z along the
		// arc.
		float totalDist = trackLayerDistanceOffset + trackLayerScale * (data.layerSplineDist + localJumpPos[i].z);

		// check against the layer distances
		if (totalDist < 0f || totalDist > trackLayerDistanceMax)
			return;

		// take the assets
		PickupObj pickup = pickups[i];
		// On failure the error is logged and nothing further is placed.
		if (!serviceProvider.themedAssetProvider.TryTakeAsset(modelPath, themeContext, out pickup.modelToken))
		{
			Debug.LogError("ModelPath load failed:" + modelPath, gameObject);
			return;
		}

		// get the tf we need for a full equalibrium, then interpolate against jump positions
		float splineTf = spline.DistanceToTF(totalDist);
		Quaternion splineOrient = spline.GetOrientationFast(splineTf);
		Vector3 splinePos = spline.InterpolateFast(splineTf);

		// set the position here, otherwise UpdateAssetsInRange screws up jumps that are at the start or end of the track layer
		pickup.modelToken.assetTransform.parent = _transform;
		// The point's x and y are offsets in the spline frame, while its z is already part of the
		// spline distance, hence 0 here.
		pickup.modelToken.assetTransform.position = splinePos +
			splineOrient * new Vector3(data.splineOffsetPos.x + localJumpPos[i].x, data.splineOffsetPos.y + localJumpPos[i].y, 0f);
		// for belows; do not multiply by the splineOrient again, just use it as the base
		if(useSplineRot)
			pickup.modelToken.assetTransform.rotation = splineOrient * Quaternion.Euler(data.splineOffsetRot) * localJumpRot[i];
		else
			pickup.modelToken.assetTransform.rotation = splineOrient * Quaternion.Euler(data.splineOffsetRot);
		pickup.modelToken.assetGameObject.SetActive(true);

		// collision?
		if (collisionPath != null && collisionPath.Length > 0)
		{
			serviceProvider.themedAssetProvider.TakeAsset(collisionPath, themeContext, out pickup.collisionToken);
			pickup.collisionToken.assetTransform.parent = _transform;
			pickup.collisionToken.assetTransform.position = pickup.modelToken.assetTransform.position;
			pickup.collisionToken.assetTransform.rotation = pickup.modelToken.assetTransform.rotation;
			pickup.collisionToken.assetGameObject.SetActive(true);
		}

		// cache out the model/collision stuff
		pickup.model = pickup.modelToken.GetCachedComponent<TrackObjectModel>();
		if (pickup.collisionToken != null)
			pickup.collision = pickup.collisionToken.GetCachedComponent<TrackObjectCollision>();
		// Model and collision are each told about the other once both are cached, and either one
		// may be missing.
		if (pickup.model) pickup.model.AppliedToTrack(pickup.collision);
		if (pickup.collision) pickup.collision.AppliedToTrack(pickup.model);
	}

	private void ReturnModel(int i)
	{
		// This undoes TakeModel: it notifies the components, returns both tokens, then clears the
		// slot so HasModels is false. The slot must hold a model token.
		PickupObj pickup = pickups[i];
		if (pickup.model) pickup.model.RemovedFromTrack();
		if (pickup.collision) pickup.collision.RemovedFromTrack();
		if (pickup.collisionToken != null) pickup.collisionToken.Return();
		pickup.modelToken.Return();
		pickup.Clear();
	}

	public bool HasAssetsInRange(float pDistToMiderel, float pRangeAhead, float pRangeBehind, TrackLayer.RangeType pRangeType)
	{
		return TrackLayer.IsInRange(data, trackLayerScale, pDistToMiderel, pRangeAhead, pRangeBehind, pRangeType);
	}

	private JumpPathState jumpPathState;
	/// <summary>
	/// The state stays PendingSelection until a placeholder is chosen or ruled out, and
	/// placeholderPickup holds the chosen model path when the state is PickupChosen.
	/// </summary>
	private PlaceholderPickupState pickupState;
	private string placeholderPickup;
}
