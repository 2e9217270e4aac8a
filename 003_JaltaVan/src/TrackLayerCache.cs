/*
 * Records one track fitted to a layer: its length, and how many times and at what scale the layer
 * repeats along it.
 */
using UnityEngine;
using ResourceMan;

public class TrackLayerCache {
	public string sourceLayerPath;
	public TrackLayer sourceLayer;
	public string trackPrefabPath;
	public TrackBase trackPrefab;
	public TrackBase trackInstance;

	public float trackLength;
	public int iterations;
	public float scale;

	public TrackLayerCache(string pLayerPath, TrackLayer pLayerPrefab, string pTrackPath, TrackBase pTrackPrefab, TrackBase pTrackInstance) {
		// Dynamic tracks measure their path length and let the layer's fill mode and dynamic
		// length decide scale and iterations; other tracks use their bounds depth with one
		// unscaled pass.
		if (pTrackInstance is DynamicTrack) {
			this.trackLength = ((DynamicTrack)pTrackInstance).dynamicPath.Length;
			DeformToSpline.CalculateScaleAndIterations(pLayerPrefab.dynamicFillMode, this.trackLength, pLayerPrefab.dynamicLength, out this.scale, out this.iterations);
		} else {
			this.trackLength = pTrackInstance.localBounds.size.z;
			this.iterations = 1;
			this.scale = 1;
		}

		this.trackInstance = pTrackInstance;

		this.sourceLayerPath = pLayerPath;
		this.sourceLayer = pLayerPrefab;
		this.trackPrefabPath = pTrackPath;
		this.trackPrefab = pTrackPrefab;
	}
}
