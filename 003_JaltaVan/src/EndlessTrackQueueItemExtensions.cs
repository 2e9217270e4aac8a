/// <summary>
/// Casts a queue item's userData to EndlessTrackNodeData, giving null for any other type.
/// </summary>
public static class EndlessTrackQueueItemExtensions {
	public static EndlessTrackNodeData GetEndlessUserData(this TrackQueueItem item) {
		return item.userData as EndlessTrackNodeData;
	}
}
