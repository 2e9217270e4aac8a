/*
 * Loads each track layer listed in a matrix data asset, clones it under this object with its view
 * components removed, and keeps a TrackLayerMeta only for layers that end up with at least one
 * usable track from the supplied pools. SetData fills layerMetas and then builds the path
 * dictionary, so TryGetMeta and HasMeta only work once it has finished. BuildPoolRequirements then
 * walks the kept metas and gathers per-asset and per-type instance counts into assetReqs and
 * objReqs. The static Combine methods sum those results across several matrices. Both long-running
 * methods are coroutines that pause whenever the shared YieldTimer asks them to.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System;
using BrivaRo.FFBaseTools;
using BrivaRo.TalnoDex;
using ResourceMan;

[Serializable]
public class TrackLayerMatrix : MonoBehaviour
{
	/// <summary>
	/// Path lookup rebuilt from layerMetas at the end of SetData; it is null until then, so
	/// TryGetMeta and HasMeta throw a NullReferenceException if called earlier.
	/// </summary>
	private Dictionary<string, TrackLayerMeta> layerMetaDict;

	/// <summary>
	/// Holds the level last passed to BuildPoolRequirements.
	/// </summary>
	public DecorationLevel level;

	[HideInInspector]
	public List<TrackLayerMeta> layerMetas = new List<TrackLayerMeta>();

	/// <summary>
	/// Filled by BuildPoolRequirements and null until it completes, which AreAssetRequirementsBuilt
	/// checks together with objReqs.
	/// </summary>
	public List<AssetRequirement> assetReqs;

	public List<TypeRequirement> objReqs;

	/// <summary>
	/// SetData combines these bits while testing a layer and passes the current set with each
	/// rejected track; no member uses bit 0x1.
	/// </summary>
	[Flags]
	public enum SkippedReason
	{
		None = 0,
		NotEnabledForAnyMatrixTrackSets = 0x2,
		ValidTracksArentInTrackSet = 0x4,
		NoCompatibleTracks = 0x8,
		NoSimilarTrackLengths = 0x10,
		NoEnabledLayerConfigs = 0x20,
		NoRequiredThemesUsed = 0x40,
		AllThemeContextsExcluded = 0x80,
		Unknown = 0x40000000
	}

	/// <summary>
	/// Dictionary.Add throws on a duplicate key, so two kept metas with the same layer path make
	/// this throw.
	/// </summary>
	private void GenerateDictionaries()
	{
		this.layerMetaDict = new Dictionary<string, TrackLayerMeta>();
		for (int i = 0; i < this.layerMetas.Count; i++)
		{
			this.layerMetaDict.Add(this.layerMetas[i].layerPath, this.layerMetas[i]);
		}
	}

	public bool TryGetMeta(string pLayerPath, out TrackLayerMeta pMeta)
	{
		return this.layerMetaDict.TryGetValue(pLayerPath, out pMeta);
	}

	public bool AreAssetRequirementsBuilt()
	{
		return this.assetReqs != null && this.objReqs != null;
	}

	public bool HasMeta(string pLayerPath)
	{
		return this.layerMetaDict.ContainsKey(pLayerPath);
	}

	/// <summary>
	/// For each layer entry, this loads the prefab asynchronously, skips failed loads and ignored
	/// entries, clones the prefab, works out skip reasons from the theme and config checks, then
	/// tests every track in the enabled track sets against the layer.
	/// </summary>
	public IEnumerator SetData(ResourceMan.Context pMatrixThemeContext, IList<ResourceMan.Context> pAllPossibleThemeContexts, TrackLayerMatrixData pData, Dictionary<string, TrackNodePool> pTrackPool, DecorationLevel pDecorationLevel, YieldTimer pYieldTimer)
	{
		// Replaces any earlier list; the capacity is only an upper bound because skipped layers
		// are never added.
		this.layerMetas = new List<TrackLayerMeta>(pData.layers.Count);
		IResourceAdapterRequest request = null;
		for (int i = 0; i < pData.layers.Count; i++)
		{
			if (pYieldTimer.ShouldYield())
			{
				yield return null;
				pYieldTimer.ResumedFromYield();
			}
			TrackLayerMatrixData.LayerEntry layerEntry = pData.layers[i];
			if (!ResMan.Instance.TryLoadObjectWithContextAsync(pMatrixThemeContext, layerEntry.trackLayerPath, typeof(TrackLayer), out request))
			{
				Debug.LogError(string.Concat(new object[] { "ResMan Unable to load TrackLayer: ", layerEntry.trackLayerPath, " from any of these themes: ", pMatrixThemeContext, " in TrackLayerMatrixData:", pData.name }), pData.gameObject);
				continue;
			}
			// Waits a frame at a time until the asynchronous load completes.
			while (!request.IsDone())
			{
				pYieldTimer.ForceYield();
				yield return null;
				pYieldTimer.ResumedFromYield();
			}
			TrackLayer layerPrefab = request.Asset as TrackLayer;
			if (layerPrefab == null)
			{
				Debug.LogError(string.Concat(new object[] { "ResMan Unable to load TrackLayer: ", layerEntry.trackLayerPath, " from any of these themes: ", pMatrixThemeContext, " in TrackLayerMatrixData:", pData.name }), pData.gameObject);
				continue;
			}
			// Ignored layers are still loaded but are dropped before validation, so they never
			// reach layerMetas.
			if (layerEntry.ignoreLayer)
			{
				continue;
			}
			// A validation failure is only logged, and the layer is still used.
			try
			{
				layerPrefab.RunValidation();
			}
			catch (ValidationException ex)
			{
				Debug.LogException(ex, ex.sourceObject);
			}
			// Deactivating the prefab before cloning makes the clone start inactive; the prefab is
			// reactivated afterwards, but the clone stays inactive.
			layerPrefab.gameObject.SetActive(false);
			TrackLayer layerInstance = UnityEngine.Object.Instantiate<GameObject>(layerPrefab.gameObject).GetComponent<TrackLayer>();
			ITrackObjectLayerView[] views = GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ITrackObjectLayerView>(layerInstance.gameObject, true);
			for (int j = 0; j < views.Length; j++)
			{
				UnityEngine.Object.Destroy(views[j].viewMonoBehaviour);
				if (pYieldTimer.ShouldYield())
				{
					yield return null;
					pYieldTimer.ResumedFromYield();
				}
			}
			layerPrefab.gameObject.SetActive(true);
			// A per-frame budget below 0.05 s runs mirroring in batches of 4, otherwise -1 is
			// passed; for example, 0.02 gives 4 and 0.1 gives -1.
			int mirrorBatch = pYieldTimer.maxProcessTime < 0.05f ? 4 : -1;
			IEnumerator mirror = layerInstance.MirrorConfigs(pYieldTimer, mirrorBatch);
			// Drives the nested enumerator by hand, yielding one frame after each of its steps.
			while (mirror.MoveNext())
			{
				yield return null;
				pYieldTimer.ResumedFromYield();
			}
			layerInstance.transform.parent = base.transform;
			TrackLayerMeta meta = new TrackLayerMeta();
			// Each meta gets its own System.Random, seeded from Unity's global random.
			meta.Initialise(layerEntry.trackLayerPath, layerInstance, pDecorationLevel, new System.Random(UnityEngine.Random.Range(int.MinValue, int.MaxValue)));
			SkippedReason reason = 0;
			// The layer is flagged only when every possible theme context is excluded; with 3
			// contexts and 2 excluded, it is kept. An empty context list counts as all excluded,
			// because 0 equals 0.
			if (layerPrefab.HasAnyThemeExclusions())
			{
				int excludedCount = 0;
				for (int k = 0; k < pAllPossibleThemeContexts.Count; k++)
				{
					if (layerPrefab.HasExcludedTheme(pAllPossibleThemeContexts[k]))
					{
						excludedCount++;
					}
				}
				if (excludedCount == pAllPossibleThemeContexts.Count)
				{
					reason |= SkippedReason.AllThemeContextsExcluded;
				}
			}
			// The layer is flagged when none of the possible contexts is a required theme, which
			// also happens when the list is empty.
			if (layerPrefab.HasAnyThemeRequirements())
			{
				int requiredCount = 0;
				for (int k = 0; k < pAllPossibleThemeContexts.Count; k++)
				{
					if (layerPrefab.HasRequiredTheme(pAllPossibleThemeContexts[k]))
					{
						requiredCount++;
					}
				}
				if (requiredCount == 0)
				{
					reason |= SkippedReason.NoRequiredThemesUsed;
				}
			}
			// Only layers that pass both theme checks are tested further; any other layer gets no
			// tracks and is dropped at the trackLayerCaches check.
			if (reason == 0)
			{
				// The flag is set first and cleared on the first non-ignored configuration, so a
				// layer with zero configurations keeps it.
				reason |= SkippedReason.NoEnabledLayerConfigs;
				for (int c = 0; c < layerInstance.configurationCount; c++)
				{
					if (!layerInstance.GetConfiguration(c).ignore)
					{
						reason &= ~SkippedReason.NoEnabledLayerConfigs;
						break;
					}
				}
				if (reason == 0)
				{
					// Cleared as soon as any track set is enabled; layerEntry.enabled is indexed
					// in step with pData.trackSets.
					reason |= SkippedReason.NotEnabledForAnyMatrixTrackSets;
					for (int s = 0; s < pData.trackSets.Count; s++)
					{
						if (!layerEntry.enabled[s])
						{
							continue;
						}
						reason &= ~SkippedReason.NotEnabledForAnyMatrixTrackSets;
						TrackLayerMatrixData.TrackSetEntry trackSet = pData.trackSets[s];
						for (int t = 0; t < trackSet.tracks.Count; t++)
						{
							if (pYieldTimer.ShouldYield())
							{
								yield return null;
								pYieldTimer.ResumedFromYield();
							}
							TrackNodePool pool;
							// The reason value carries over from track to track, and each flag is
							// cleared only when a later track passes that check. Each rejection
							// record therefore holds whatever flags are set at that moment.
							if (!pTrackPool.TryGetValue(trackSet.tracks[t], out pool))
							{
								reason |= SkippedReason.ValidTracksArentInTrackSet;
								meta.AddRejectedTrack(trackSet.tracks[t], reason);
							}
							else
							{
								reason &= ~SkippedReason.ValidTracksArentInTrackSet;
								// Compatibility is tested on the pool's top instance without
								// removing it; Peek needs a non-empty pool.
								TrackNode node = pool.Peek();
								if (!meta.layerPrefab.IsTrackCompatible(node.trackInstance))
								{
									meta.AddRejectedTrack(trackSet.tracks[t], reason);
									reason |= SkippedReason.NoCompatibleTracks;
								}
								else
								{
									reason &= ~SkippedReason.NoCompatibleTracks;
									DynamicTrack dynamicTrack = node.trackInstance as DynamicTrack;
									// For OnceNoScale dynamic tracks, the path length must be
									// within 10% of the layer's dynamicLength; with a length of
									// 20, paths from 18 to 22 pass and a path of 23 is rejected.
									if (dynamicTrack != null && meta.layerPrefab.dynamicFillMode == DeformToSpline.Mode.OnceNoScale && Mathf.Abs(dynamicTrack.dynamicPath.Length - meta.layerPrefab.dynamicLength) > meta.layerPrefab.dynamicLength * 0.1f)
									{
										meta.AddRejectedTrack(trackSet.tracks[t], reason);
										reason |= SkippedReason.NoSimilarTrackLengths;
									}
									else
									{
										reason &= ~SkippedReason.NoSimilarTrackLengths;
										// A track listed in more than one enabled set is added
										// only once.
										if (!meta.HasCacheForTrack(trackSet.tracks[t]))
										{
											meta.AddTrack(trackSet.tracks[t], pool.trackPrefab, node.trackInstance);
										}
									}
								}
							}
						}
					}
				}
			}
			// The meta is kept only when trackLayerCaches is non-empty; the final skip reason
			// itself is not stored on the meta.
			if (meta.trackLayerCaches.Count != 0)
			{
				this.layerMetas.Add(meta);
			}
		}
		this.GenerateDictionaries();
	}

	/// <summary>
	/// Collects every layer's failure message so that one exception lists all failing layers,
	/// instead of stopping at the first failure.
	/// </summary>
	public void ValidateForTheme(ResourceMan.Context pTheme)
	{
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < this.layerMetas.Count; i++)
		{
			try
			{
				this.layerMetas[i].layerPrefab.ValidateForThemes(new ResourceMan.Context[]
				{
					pTheme
				});
			}
			catch (ValidationException ex)
			{
				stringBuilder.AppendLine(ex.Message);
			}
		}
		if (stringBuilder.Length > 0)
		{
			throw new ValidationException("TrackLayerMatrix: " + base.name + " Failed validation for track layers:\n" + stringBuilder.ToString(), base.gameObject, null);
		}
	}

	/// <summary>
	/// Linear search that, unlike TryGetMeta, works before the dictionary exists; it returns the
	/// first match or null.
	/// </summary>
	public TrackLayerMeta FindLayerEntry(string pLayerPath)
	{
		for (int i = 0; i < this.layerMetas.Count; i++)
		{
			if (this.layerMetas[i].layerPath == pLayerPath)
			{
				return this.layerMetas[i];
			}
		}
		return null;
	}

	public void ResetPoolRequirements()
	{
		for (int i = 0; i < this.layerMetas.Count; i++)
		{
			this.layerMetas[i].ResetCounts();
		}
	}

	/// <summary>
	/// Counts are merged across layers by asset path and by type. layerInstanceMap keeps each
	/// layer's own count, and maxInstances keeps the largest single-layer count rather than the
	/// sum: if layer A needs 3 of an asset and B needs 5, the result is 5.
	/// </summary>
	public IEnumerator BuildPoolRequirements(DecorationLevel pLevel, float pMaxViewableDistance, float pMaxObjectDistance, YieldTimer pYieldTimer, Action<float> pOnProgressReport = null)
	{
		this.level = pLevel;
		Dictionary<string, AssetRequirement> assetDict = new Dictionary<string, AssetRequirement>();
		Dictionary<Type, TypeRequirement> objDict = new Dictionary<Type, TypeRequirement>();
		for (int i = 0; i < this.layerMetas.Count; i++)
		{
			TrackLayerMeta entry = this.layerMetas[i];
			entry.ConstructAssetCounts(pLevel, pMaxViewableDistance);
			entry.ConstructObjectCounts(pLevel, pMaxObjectDistance);
			Dictionary<string, int>.Enumerator enumerator = entry.assetCounts.GetEnumerator();
			while (enumerator.MoveNext())
			{
				string assPath = enumerator.Current.Key;
				// Null or empty asset paths are skipped.
				if (!string.IsNullOrEmpty(assPath))
				{
					int layerInstances = enumerator.Current.Value;
					AssetRequirement req;
					if (!assetDict.TryGetValue(assPath, out req))
					{
						req = new AssetRequirement();
						req.assetPath = assPath;
						assetDict.Add(assPath, req);
					}
					req.layerInstanceMap.Add(entry.layerPath, layerInstances);
					req.maxInstances = Mathf.Max(req.maxInstances, layerInstances);
					if (pYieldTimer.ShouldYield())
					{
						yield return new WaitForSeconds(0f);
						pYieldTimer.ResumedFromYield();
					}
				}
			}
			Dictionary<Type, int>.Enumerator enumerator2 = entry.objectCounts.GetEnumerator();
			while (enumerator2.MoveNext())
			{
				Type type = enumerator2.Current.Key;
				int layerInstances = enumerator2.Current.Value;
				TypeRequirement req;
				if (!objDict.TryGetValue(type, out req))
				{
					req = new TypeRequirement();
					req.type = type;
					objDict.Add(type, req);
				}
				req.layerInstanceMap.Add(entry.layerPath, layerInstances);
				req.maxInstances = Mathf.Max(req.maxInstances, layerInstances);
			}
			if (pOnProgressReport != null)
			{
				// Progress is reported before the layer counts as done, so 4 layers report 0,
				// 0.25, 0.5 and 0.75, and 1.0 is never reported.
				pOnProgressReport((float)i / (float)this.layerMetas.Count);
			}
			if (pYieldTimer.ShouldYield())
			{
				yield return new WaitForSeconds(0f);
				pYieldTimer.ResumedFromYield();
			}
		}
		// Assigned only at the end, so a coroutine stopped early leaves the previous lists in
		// place.
		this.assetReqs = new List<AssetRequirement>(assetDict.Values);
		this.objReqs = new List<TypeRequirement>(objDict.Values);
		yield break;
	}

	/// <summary>
	/// Sums maxInstances per asset path across matrices, so 5 in one matrix and 2 in another gives
	/// 7. Each matrix must have built its requirements first, and layerInstanceMap is not carried
	/// over.
	/// </summary>
	public static Dictionary<string, AssetRequirement> CombineAssetRequirements(IList<TrackLayerMatrix> matrices)
	{
		Dictionary<string, AssetRequirement> dictionary = new Dictionary<string, AssetRequirement>();
		for (int i = 0; i < matrices.Count; i++)
		{
			for (int j = 0; j < matrices[i].assetReqs.Count; j++)
			{
				AssetRequirement assetRequirement = matrices[i].assetReqs[j];
				AssetRequirement assetRequirement2;
				if (!dictionary.TryGetValue(assetRequirement.assetPath, out assetRequirement2))
				{
					assetRequirement2 = new AssetRequirement();
					assetRequirement2.assetPath = assetRequirement.assetPath;
					dictionary.Add(assetRequirement.assetPath, assetRequirement2);
				}
				assetRequirement2.maxInstances += assetRequirement.maxInstances;
			}
		}
		return dictionary;
	}

	/// <summary>
	/// Same summing as CombineAssetRequirements, keyed by type and reading objReqs.
	/// </summary>
	public static Dictionary<Type, TypeRequirement> CombineTypeRequirements(IList<TrackLayerMatrix> matrices)
	{
		Dictionary<Type, TypeRequirement> dictionary = new Dictionary<Type, TypeRequirement>();
		for (int i = 0; i < matrices.Count; i++)
		{
			for (int j = 0; j < matrices[i].objReqs.Count; j++)
			{
				TypeRequirement typeRequirement = matrices[i].objReqs[j];
				TypeRequirement typeRequirement2;
				if (!dictionary.TryGetValue(typeRequirement.type, out typeRequirement2))
				{
					typeRequirement2 = new TypeRequirement();
					typeRequirement2.type = typeRequirement.type;
					dictionary.Add(typeRequirement.type, typeRequirement2);
				}
				typeRequirement2.maxInstances += typeRequirement.maxInstances;
			}
		}
		return dictionary;
	}
}
