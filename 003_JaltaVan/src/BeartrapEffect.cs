/*
 * Plays a bear trap's animation when something enters its trigger and rewinds it when the
 * component is disabled. Awake collects every Animation under the parent object, and the trigger
 * and the rewind both use only the first one found. The track-view callbacks are empty, and the
 * explicit interface properties return this component's own transform and GameObject.
 */
using UnityEngine;

public class BeartrapEffect : MonoBehaviour, ITrackView
{
	[SerializeField]
	private Animation[] animEffect;

	private void Awake()
	{
		// The search starts from the parent and includes inactive objects, so Animations on
		// sibling objects count and can come first.
		animEffect = transform.parent.gameObject.GetComponentsInChildren<Animation>(true);
	}

	private void OnTriggerEnter(Collider other)
	{
		animEffect[0].Play("Base Stack");
	}

	public void OnDisable()
	{
		// Samples the first Animation's default clip at time zero, not necessarily Base Stack, so
		// the trap is in that clip's start pose when next enabled.
		animEffect[0].clip.SampleAnimation(animEffect[0].gameObject, 0f);
	}

	public void UpdateAssetsInRangeV2(float pDistViewToHugo, float pAssetRangeAhead, float pAssetRangeBehind)
	{
	}

	public void OnAppliedToTrackV2(TrackBase pTrack, TrackServiceProvider pServiceProvider, TrackLayerCache pLayerCache, ITrackObjectData pData, float pTrackLayerDistanceOffset, float pTrackLayerDistanceMax, float pTrackLayerScale)
	{
	}

	public void OnRemovalFromTrackV2()
	{
	}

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
