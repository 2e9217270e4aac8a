/// <summary>
/// Extension helpers that give a track node's or queue item's approximate length, either raw or
/// multiplied by the difficulty distance scale from the theme descriptor held in its endless user
/// data.
/// </summary>
public static class EndlessNodeExtensions {
	/// <summary>
	/// Yields null when userData is not an EndlessTrackNodeData, and the scaled length helpers
	/// dereference that result.
	/// </summary>
	public static EndlessTrackNodeData GetEndlessUserData(this TrackNode node) => node.userData as EndlessTrackNodeData;
	public static float GetApproxLengthDifficultyScaled(this TrackNode node) => node.GetApproxLength() * node.GetEndlessUserData().themeDescriptor.GetDifficultyDistanceScale();
	public static float GetApproxLength(this TrackNode pNode, eDistanceType pDistanceType) {
		// Only DifficultyDistance applies the scale; every other distance type returns the raw
		// length.
		return pDistanceType != eDistanceType.DifficultyDistance ? pNode.GetApproxLength() : (pNode.GetApproxLength() * pNode.GetEndlessUserData().themeDescriptor.GetDifficultyDistanceScale());
	}

	public static float GetApproxLength(this TrackQueueItem pItem, eDistanceType pDistanceType) {
		return pDistanceType != eDistanceType.DifficultyDistance ? pItem.approxLength : (pItem.approxLength * pItem.GetEndlessUserData().themeDescriptor.GetDifficultyDistanceScale());
	}
}
