/// <summary>
/// Exposes the current track node and builder, a lane item reset, and a lookup of active nodes by
/// track instance.
/// </summary>
public interface ITrackController
{
	TrackNode currentNode { get; }

	TrackBuilder builder { get; }

	void ResetLaneItems();

	TrackNode FindActiveNodeWithTrack(TrackBase pTrackInstance);
}
