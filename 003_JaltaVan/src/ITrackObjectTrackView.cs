/// <summary>
/// Extends a track view with track object data and a lifecycle: OnAppliedToTrack takes the track,
/// services, layer cache, theme context, data and layer offset, maximum and scale,
/// OnRemovalFromTrack ends it, and the range methods handle assets by distance.
/// </summary>
public interface ITrackObjectTrackView : ITrackView
{
	ITrackObjectData iData { get; }

	void OnAppliedToTrack(TrackBase pTrack, TrackServiceProvider pServiceProvider, TrackLayerCache pLayerCache, ResourceMan.Context pThemeContext, ITrackObjectData pData, float pTrackLayerDistanceOffset, float pTrackLayerDistanceMax, float pTrackLayerScale);

	void OnRemovalFromTrack();

	void UpdateAssetsInRange(float pDistViewToHugo, float pAssetRangeAhead, float pAssetRangeBehind);

	bool HasAssetsInRange(float pDistToHugo, float pRangeAhead, float pRangeBehind, TrackLayer.RangeType pRangeType);
}
