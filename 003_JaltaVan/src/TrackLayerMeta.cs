/*
 * Keeps per-layer data for track building: per-configuration caches of active track object data,
 * the tracks the layer fits or was rejected from, and expected asset and object counts. Initialise
 * must run first, since it creates the dictionaries, caches and config order the other methods
 * use. Configurations not flagged ignore sit in a shuffled ring that DequeueConfigIdx walks to
 * find one whose speed range holds a given speed. AddTrack raises maxLayerRepetition and
 * maxTrackLength, which the count methods then use to scale the layer's counts to a distance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ResourceMan;
using UnityEngine;

[Serializable]
public class TrackLayerMeta {
	/// <summary>
	/// Object data active in one configuration, plus, for each named contiguous group, the
	/// positions of its members within that filtered array.
	/// </summary>
	public class ConfigCache {
		public int configIdx { get; private set; }
		public int configFlag {
			// For example index 3 gives 8, the same bit Initialise uses as the mask when filtering
			// the data for this cache.
			get { return 1 << configIdx; }
		}

		public ITrackObjectData[] orderedTrackObjectData { get; private set; }

		public Dictionary<string, int[]> contiguousGroupIdxs { get; private set; }

		public void Set(TrackLayer pPrefab, int pConfigIdx, DecorationLevel pDecorationLevel, ITrackObjectData[] pOrderedTrackObjectData) {
			this.configIdx = pConfigIdx;
			this.orderedTrackObjectData = pOrderedTrackObjectData;
			// Rebuilt on every Set, so no index from an earlier configuration survives.
			this.contiguousGroupIdxs = new Dictionary<string, int[]>();

			// build the contiguous group index per configuration cache
			List<int> contiguousGroupTemps = new List<int>();
			for (int i = 0; i < this.orderedTrackObjectData.Length; i++) {
				ITrackObjectData trackObjectData = this.orderedTrackObjectData[i];
				if (string.IsNullOrEmpty(trackObjectData.contiguousGroup))
					continue;

				// Each group is collected once, at its first member; later members skip the
				// rescan.
				if (this.contiguousGroupIdxs.ContainsKey(trackObjectData.contiguousGroup))
					continue;

				contiguousGroupTemps.Clear();
				// Scans the whole array for members, e.g. groups A, none, A, B give A to [0,2] and
				// B to [3]; null or empty groups never become keys.
				for (int j = 0; j < this.orderedTrackObjectData.Length; j++) {
					if (this.orderedTrackObjectData[j].contiguousGroup != trackObjectData.contiguousGroup)
						continue;
					contiguousGroupTemps.Add(j);
				}
				this.contiguousGroupIdxs.Add(trackObjectData.contiguousGroup, contiguousGroupTemps.ToArray());
			}
		}

		/// <summary>
		/// Gets all the data indexes for the given contiguous group.
		/// 
		/// Indexes are valid for this layer configuration only.
		/// </summary>
		/// <param name="pGroup"></param>
		/// <returns></returns>
		public int[] GetDataIndexesForGroup(string pGroup) {
			int[] idxs = null;
			if (this.contiguousGroupIdxs.TryGetValue(pGroup, out idxs))
				return idxs;
			// Null rather than an empty array when the group has no member in this configuration.
			return null;
		}
	}

	[ResManAsset(null, ".prefab")]
	public string layerPath;
	public TrackLayer layerPrefab;
	public int maxLayerRepetition;
	public float maxTrackLength;
	public DecorationLevel decorationLevel;

	/// <summary>
	/// Keyed by track path; AddTrack uses Add, so a second add of the same path throws.
	/// </summary>
	public Dictionary<string, TrackLayerCache> trackLayerCaches;
	public Dictionary<string, TrackLayerMatrix.SkippedReason> rejectedTrackReasons;

	/// <summary>
	/// Indexed by configuration index, one per configuration of the layer prefab, ignored ones
	/// included.
	/// </summary>
	ConfigCache[] configCaches;
	public Dictionary<string, int> assetCounts;
	public Dictionary<Type, int> objectCounts;

	/// <summary>
	/// Indexes of non-ignored configurations; configOrderPos is the ring cursor into it.
	/// </summary>
	int[] configOrder;
	int configOrderPos;
	System.Random random;

	public void Initialise(string pLayerPath, TrackLayer pLayerPrefab, DecorationLevel pDecorationLevel, System.Random pRand) {
		this.decorationLevel = pDecorationLevel;
		this.trackLayerCaches = new Dictionary<string, TrackLayerCache>();
		this.rejectedTrackReasons = new Dictionary<string, TrackLayerMatrix.SkippedReason>();
		this.layerPath = pLayerPath;
		this.layerPrefab = pLayerPrefab;

		this.configCaches = new ConfigCache[pLayerPrefab.configurationCount];

		// create simplified track object data for fast access/filtering
		ITrackObjectData[] trackObjectDatas = pLayerPrefab.GetAllTrackData(true);
		for (int i = 0; i < pLayerPrefab.configurationCount; i++) {
			this.configCaches[i] = new ConfigCache();
			// Each cache keeps only the data active for bit 1 << i at the chosen decoration level.
			this.configCaches[i].Set(this.layerPrefab, i, pDecorationLevel,
				trackObjectDatas.Where(d => TrackLayer.IsTrackDataActive(d, 1 << i, pDecorationLevel)).ToArray());
		}

		// Must be set before ShuffleConfigOrder below, which draws from it.
		this.random = pRand;

		// build non-ignored config order
		List<int> temps = new List<int>();
		for (int i = 0; i < pLayerPrefab.configurationCount; i++) {
			if (pLayerPrefab.GetConfiguration(i).ignore)
				continue;
			temps.Add(i);
		}
		this.configOrder = temps.ToArray();
		this.configOrderPos = 0;
		// The cursor is reset first, so the entry at position 0 is the one compared for a repeat.
		this.ShuffleConfigOrder();
	}

	public ConfigCache GetConfigCache(int pLayerConfigIdx) {
		return this.configCaches[pLayerConfigIdx];
	}

	public void ShuffleConfigOrder() {
		// With zero or one entry there is nothing to reorder, and the index read below never
		// touches an empty array.
		if (this.configOrder.Length <= 1)
			return;

		// store the current index to check for repetion
		int cfg = this.configOrder[this.configOrderPos];

		Random_Shuffle.Shuffle(this.random, this.configOrder);

		// prevent repeats in the config order
		if (this.configOrder[this.configOrderPos] == cfg)
			DequeueConfigIdx();
	}

	/// <summary>
	/// Returns the entry at the cursor and then advances, whereas the public overload advances
	/// before reading.
	/// </summary>
	private int DequeueConfigIdx() {
		if (this.configOrder.Length == 0)
			return -1;

		int result = this.configOrderPos;
		this.configOrderPos = (this.configOrderPos + 1) % this.configOrder.Length;

		return this.configOrder[result];
	}

	/// <summary>
	/// Advances before testing, so the entry at the cursor is tried last; after a full loop with no
	/// match the cursor is back where it started and -1 is returned.
	/// </summary>
	public int DequeueConfigIdx(float pSpeed) {
		if (this.configOrder.Length == 0) {
			Debug.LogError(string.Format("[TrackBuilder] Expected layers to contain at least one configuration. Layer: {0}", this.layerPath), this.layerPrefab.gameObject);
			return -1;
		}

		// simply test all non-ignored configurations to find a fit
		for (int i = 0; i < this.configOrder.Length; i++) {
			this.configOrderPos = (this.configOrderPos + 1) % this.configOrder.Length;
			int cfg = this.configOrder[this.configOrderPos];
			// E.g. order [4,1,6] with the cursor at 0 tries 1, then 6, then 4.
			if (this.layerPrefab.GetConfiguration(cfg).IsSpeedInRange(pSpeed))
				return cfg;
		}

		Debug.LogError(string.Format("[TrackBuilder] Expected layers to contain a configuration for all speeds. Speed:{0} Layer: {1}", pSpeed, this.layerPath), this.layerPrefab.gameObject);
		return -1;
	}

	/// <summary>
	/// Before the Construct methods have run these are null and nothing happens; afterwards they
	/// stay allocated but empty.
	/// </summary>
	public void ResetCounts() {
		if (this.assetCounts != null)
			this.assetCounts.Clear();

		if (this.objectCounts != null)
			this.objectCounts.Clear();
	}

	public void AddTrack(string pTrackPath, TrackBase pTrackPrefab, TrackBase pTrackInstance) {
		TrackLayerCache cache = new TrackLayerCache(this.layerPath, this.layerPrefab, pTrackPath, pTrackPrefab, pTrackInstance);
		this.trackLayerCaches.Add(pTrackPath, cache);
		// These running maxima only grow, and they feed the count scaling below.
		this.maxLayerRepetition = Mathf.Max(this.maxLayerRepetition, cache.iterations);
		this.maxTrackLength = Mathf.Max(this.maxTrackLength, cache.trackLength);
	}

	public void AddRejectedTrack(string pTrackPath, TrackLayerMatrix.SkippedReason pReasons) {
		if (this.rejectedTrackReasons.ContainsKey(pTrackPath)) {
			// Flags from repeated rejections of one path build up with bitwise OR.
			this.rejectedTrackReasons[pTrackPath] |= pReasons;
		} else {
			this.rejectedTrackReasons.Add(pTrackPath, pReasons);
		}
	}

	public bool TryGetTrackLayerCache(string pTrackPath, out TrackLayerCache pLayerCache, out TrackLayerMatrix.SkippedReason pPossibleFailureReason) {
		if (this.trackLayerCaches.TryGetValue(pTrackPath, out pLayerCache)) {
			pPossibleFailureReason = TrackLayerMatrix.SkippedReason.None;
			return true;
		}
		// A path neither added nor rejected reports Unknown; a rejected path reports its stored
		// flags.
		if (!this.rejectedTrackReasons.TryGetValue(pTrackPath, out pPossibleFailureReason)) {
			pPossibleFailureReason = TrackLayerMatrix.SkippedReason.Unknown;
		}
		return false;
	}

	public void ConstructAssetCounts(DecorationLevel pLevel, float pMaxViewableDistance) {
		// the expected counts obtained directly from the layer may vary between different layers, an average is needed
		Dictionary<string, int> counts = this.layerPrefab.ConstructAssetCounts(pLevel, pMaxViewableDistance);

		// get the count scalers based on track length
		this.assetCounts = new Dictionary<string, int>();
		foreach (KeyValuePair<string, int> entry in counts) {
			// Count per unit of track length times the repetition, e.g. 3 objects, 2 repetitions
			// and length 50 give 0.12, so a distance of 100 expects 12.
			float trackLengthScaler = entry.Value * this.maxLayerRepetition / this.maxTrackLength;

			// multiply by the distance needed -  yields the expected number of objects the player will pass
			float expectedCount = trackLengthScaler * pMaxViewableDistance;

			// add 1 to force n if this is a decimal
			this.assetCounts.Add(entry.Key, Mathf.CeilToInt(expectedCount));
		}
	}

	public void ConstructObjectCounts(DecorationLevel level, float pMaxObjectDistance) {
		// the expected counts obtained directly from the layer may vary between different layers, an average is needed
		Dictionary<Type, int> counts = this.layerPrefab.ConstructObjectCounts(level);
		// get the count scalers based on track length
		this.objectCounts = new Dictionary<Type, int>();
		foreach (KeyValuePair<Type, int> entry in counts) {
			// Same scaling as the asset counts, but the layer's object counts take no distance and
			// are keyed by type.
			float trackLengthScaler = entry.Value * this.maxLayerRepetition / this.maxTrackLength;
			// multiply by the distance needed -  yields the expected number of objects the player will pass
			float expectedCount = trackLengthScaler * pMaxObjectDistance;

			// add 1 to force n if this is a decimal
			this.objectCounts.Add(entry.Key, Mathf.CeilToInt(expectedCount));
		}
	}

	/// <summary>
	/// Recomputes from all cached tracks instead of reading the running maxima kept by AddTrack;
	/// both are zero when no track is cached.
	/// </summary>
	public void GetMaxIterationsAndLength(out int pMaxIterations, out float pMaxLength) {
		pMaxIterations = 0;
		pMaxLength = 0f;
		foreach (var track in this.trackLayerCaches) {
			pMaxIterations = Mathf.Max(pMaxIterations, track.Value.iterations);
			pMaxLength = Mathf.Max(pMaxLength, track.Value.trackLength);
		}
	}

	public bool HasCacheForTrack(string pTrackPath) {
		return this.trackLayerCaches.ContainsKey(pTrackPath);
	}

	/// <summary>
	/// True when any cached track's prefab shares a category with pTrackCatsRequire and none with
	/// pTrackCatsExclude; a None mask turns its test off.
	/// </summary>
	public bool HasTracks(TrackCategory pTrackCatsRequire, TrackCategory pTrackCatsExclude) {
		bool result = false;
		foreach (var pair in this.trackLayerCaches) {
			TrackCategory cats = pair.Value.trackPrefab.categories;
			if ((pTrackCatsRequire != TrackCategory.None) &&
				(cats & pTrackCatsRequire) == TrackCategory.None)
				continue;

			if ((pTrackCatsExclude != TrackCategory.None) &&
				(cats & pTrackCatsExclude) != TrackCategory.None)
				continue;

			result = true;
		}

		return result;
	}
}
