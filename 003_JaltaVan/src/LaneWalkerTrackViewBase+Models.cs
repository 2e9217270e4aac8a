/*
 * The model half of LaneWalkerTrackViewBase: each lane walker view (LaneWalkerTrackView,
 * TrainTrackView) takes and returns its own pooled models and places them along the lane. The
 * base class drives these from OnAppliedToTrack, OnRemovalFromTrack and UpdateAssetsInRange.
 */
public abstract partial class LaneWalkerTrackViewBase
{
	public abstract bool HasModels { get; }

	public abstract void TakeModels();

	public abstract void ReturnModels();

	/// <summary>
	/// Place the models (or the collision too, by pUpdate) pCurrentCurveDistance along pCurrentCurve,
	/// offset for pTotalDistanceTravelled and stretched along z by pScaleZ.
	/// </summary>
	protected abstract void UpdateModelPosition(UpdateType pUpdate, float pTotalDistanceTravelled, float pCurrentCurveDistance, TrackRefSpline pCurrentCurve, float pScaleZ = 1f);
}
