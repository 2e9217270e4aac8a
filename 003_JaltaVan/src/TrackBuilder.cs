/*
 * Builds pooled track pieces and themed decoration pools, then lays track nodes end to end and
 * culls them as the runner moves along. BuildAll (or BuildTrackPools followed by
 * LoadLayerMatricesForThemes) must run first, since the layer matrices are given the track pool
 * dictionary and size their pool requirements from the range fields. UpdatePoolsForThemes then
 * sizes the asset and object pools for a set of themes, and InitialisePoolObjects can present
 * every pooled instance to a temporary camera once. AddTrack needs the theme's matrices and asset
 * pools to be loaded and connects each new node to a tip of the current node; SetCurrentNode
 * advances play and culls old nodes back into their pools. Long work runs as coroutines that step
 * nested enumerators and pause whenever the shared YieldTimer asks them to.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Diagnostics;
using UnityEngine;

public class TrackBuilder : MonoBehaviour {

    /// <summary>
    /// The first track builder made (the endless track's), where the runner starts each game;
    /// null once it is destroyed.
    /// </summary>
    public static TrackBuilder Instance { get; private set; }

    void Awake()
    {
        // Only the first builder to wake claims Instance; later builders leave it unchanged.
        if (Instance == null)
        {
            Instance = this;
        }
    }

    void OnDestroy()
    {
        // Cleared only when the destroyed builder is the one registered, so destroying a second
        // builder keeps the first one reachable.
        if (Instance == this)
        {
            Instance = null;
        }
    }


    /// <summary>
    /// Supplies the track set, the validation step and the four layer matrix paths used by the
    /// build coroutines.
    /// </summary>
    public TrackBuilderData data;

	/// <summary>
	/// Maps each track prefab path to its pool. It is filled only by ConstructTrackPoolMaps at the
	/// end of BuildTrackPools and set to null by DestroyTrackPool, so AddTrack and TryGetPool need
	/// a completed build.
	/// </summary>
	private Dictionary<string, TrackNodePool> trackPoolsDict;

	[HideInInspector, SerializeField] private Transform _trackPoolGroup;
	public Transform trackPoolsGroup {
		get {
			// Found or created on first use and made inactive, so pool objects parented under it
			// stay hidden. The hidden serialized field keeps the reference between sessions.
			if (_trackPoolGroup == null) {
				_trackPoolGroup = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(transform, "Track Pools");
				_trackPoolGroup.gameObject.SetActive(false);
			}
			return this._trackPoolGroup;
		}
	}

	[HideInInspector, SerializeField] private Transform _activePooledTrackGroup;
	public Transform activePooledTrackGroup {
		get {
			// Created on demand and left active. CullActiveTracks destroys it, and the next access
			// creates a fresh one.
			if (_activePooledTrackGroup == null) {
				_activePooledTrackGroup = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(transform, "Active Pooled Tracks");
			}
			return this._activePooledTrackGroup;
		}
	}

	public DecorationLevel decorationLevel { get; private set; }

	/// <summary>
	/// Must be set through Initialise before BuildTrackPools or UpdatePoolTargetInstanceCounts run,
	/// because both pass it on or store pools in it.
	/// </summary>
	[NonSerialized]
	private TrackServiceProvider serviceProvider;

	/// <summary>
	/// Call before any build: the decoration level set here is handed to the layer matrices when
	/// they are first created.
	/// </summary>
	public void Initialise (TrackServiceProvider pServiceProvider, DecorationLevel pDecorationLevel) {
		serviceProvider = pServiceProvider;
		decorationLevel = pDecorationLevel;
	}

	#region BuildAll, Destroy, DestroyVisuals

	//Available LayerMatrix Themes
    [SerializeField]
	ResourceMan.Context[] loadedAssetThemes = null;
    /// <summary>
    /// Created on demand by LoadLayerMatricesForThemes and read by AddTrack to find layer metadata
    /// per theme context.
    /// </summary>
    public ThemedLayerMatrices themedLayerMatrices;

    /// <summary>
    /// Progress is split in halves: the pool build maps its 0..1 to 0..0.5 and the matrix load maps
    /// to 0.5..1, so a pool build at 0.4 reports 0.2. The order is required because the matrix load
    /// receives trackPoolsDict, which the pool build creates.
    /// </summary>
    public IEnumerator BuildAll(ResourceMan.Context pCoreThemeContext, IList<ResourceMan.Context> pLayerMatrixThemes, DecorationLevel pDecorationLevel, YieldTimer pYieldTimer, Action<float> pOnProgress = null) {
        List<IEnumerator> jobs = new List<IEnumerator>();
        List<string> jobNames = new List<string>();
        jobs.Add(BuildTrackPools(pCoreThemeContext, pYieldTimer, (progress) => {
            if (pOnProgress != null) { pOnProgress((0f + progress) / 2f); }
        }));
		jobNames.Add("Build Track Pool");
		jobs.Add(LoadLayerMatricesForThemes(pLayerMatrixThemes, pYieldTimer, (progress) => {
            if (pOnProgress != null) { pOnProgress((1f + progress) / 2f); }
        }));
		jobNames.Add("Load layer matrices");
        for (int i = 0; i < jobs.Count; i++) {
			Stopwatch sw = new Stopwatch();
			sw.Start();
            // Unlike the other loops in this class, every step of each job is handed up to the
            // caller after forcing the timer to yield, not only when ShouldYield says so.
            while (jobs[i].MoveNext()) {
				sw.Stop();
				pYieldTimer.ForceYield();
                yield return jobs[i].Current;
				pYieldTimer.ResumedFromYield();
				sw.Start();
			}
        }
        if (pOnProgress != null) { pOnProgress(1); }
    }

	/// <summary>
	/// The first yield postpones the work by one frame. After unloading and a garbage collection,
	/// the loop spends 0.2 seconds of real time reporting progress, for example 0.5 at 0.1 seconds,
	/// before it finishes.
	/// </summary>
	IEnumerator UnloadUnusedAssets(Action<float> pOnProgress = null) {
		yield return null;
		int job = 0;

		Resources.UnloadUnusedAssets();
		yield return new WaitForSeconds(0f);

		GC.Collect();
		float timeStart = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup - timeStart < 0.2f) {
			if (pOnProgress != null) { pOnProgress((job + Mathf.Min(Time.realtimeSinceStartup - timeStart, 0.2f) / 0.2f)/1f); }
			yield return new WaitForSeconds(0f);
		}
		job++;
	}

	public int loadedAssetThemesCount {
		// Reports zero before any themes have loaded and after DestroyAllPools clears the array.
		get { return loadedAssetThemes == null ? 0 : loadedAssetThemes.Length; }
	}
	public ResourceMan.Context GetLoadedAssetTheme(int pIndex) {
		return loadedAssetThemes[pIndex];
	}
	/// <summary>
	/// Linear scan using Equals on the contexts. It returns false when nothing has loaded yet.
	/// </summary>
	public bool IsAssetThemeLoaded(ResourceMan.Context pContext) {
		if (loadedAssetThemes != null) {
			for (int i = 0; i < loadedAssetThemes.Length; i++) {
				if (loadedAssetThemes[i].Equals(pContext)) {
					return true;
				}
			}
		}

		return false;
	}
	
	#endregion BuildAll, Destroy, DestroyVisuals

	#region LoadLayerMatricesForThemes

	/// <summary>
	/// The loaded list is first cut down to the themes that are kept, so while the update runs a
	/// newly requested theme does not count as loaded and AddTrack refuses it. The full requested
	/// list is stored only after every job has finished.
	/// </summary>
	public IEnumerator UpdatePoolsForThemes(
		IList<ResourceMan.Context> pThemes,
		bool pUnloadUnusedAssets,
		bool pAllowObjectPoolReduction,
		float pAssetPoolMultiplier, float pObjectPoolMultiplier,
		YieldTimer pYieldTimer,
		Action<float> pOnProgress = null
	) {
		//Remove Unwanted loaded assets
		List<ResourceMan.Context> updatedLoadedThemes = new List<ResourceMan.Context>();
		if (loadedAssetThemes != null) {
			for (int i = 0; i < loadedAssetThemes.Length; i++) {
				bool isInNewThemes = false;
				for (int j = 0; j < pThemes.Count; j++) {
					if (loadedAssetThemes[i].Equals(pThemes[j])) {
						isInNewThemes = true;
						break;
					}
				}
				if (isInNewThemes) {
					updatedLoadedThemes.Add(loadedAssetThemes[i]);
				}
			}
		}
		loadedAssetThemes = updatedLoadedThemes.ToArray();

		List<IEnumerator> jobs = new List<IEnumerator>();
		List<string> jobNames = new List<string>();
		// Each job owns a quarter of the progress range. Pools shrink before unused assets are
		// unloaded and new instances are added last, so freed assets can be released before new
		// ones load. When unloading is skipped, progress jumps from 0.5 to 0.75.
		jobs.Add(UpdatePoolTargetInstanceCounts(pThemes, pAllowObjectPoolReduction, pAssetPoolMultiplier, pObjectPoolMultiplier, pYieldTimer, progress => { if (pOnProgress != null) { pOnProgress((0f + progress) / 4f); } })); jobNames.Add("Create pools and load target objects");
		jobs.Add(UpdatePoolActualInstanceCounts(TrackAssetPoolGroup.UpdateType.Destroy, pYieldTimer, progress => { if (pOnProgress != null) { pOnProgress((1f + progress) / 4f); } })); jobNames.Add("Decrease pool sizes to target instance counts");
		if (pUnloadUnusedAssets) {
			jobs.Add(UnloadUnusedAssets(progress => { if (pOnProgress != null) { pOnProgress((2f + progress) / 4f); } })); jobNames.Add("Unload unused elements BEFORE loading in new items");
		}
		jobs.Add(UpdatePoolActualInstanceCounts(TrackAssetPoolGroup.UpdateType.Add, pYieldTimer, progress => { if (pOnProgress != null) { pOnProgress((3f + progress) / 4f); } })); jobNames.Add("Increase pool sizes to target sizes");

		for (int i = 0; i < jobs.Count; i++) {
			Stopwatch sw = new Stopwatch();
			sw.Start();

			while (jobs[i].MoveNext()) {
				sw.Stop();
				pYieldTimer.ForceYield();
				yield return jobs[i].Current;
				pYieldTimer.ResumedFromYield();
				sw.Start();
			}
		}

		loadedAssetThemes = pThemes.ToArray();

		if (pOnProgress != null) { pOnProgress(1f); }
	}

	/// <summary>
	/// Active nodes are culled back into their pools before the pool group that owns them is
	/// destroyed, and the matrices go before the asset and object pools.
	/// </summary>
	public void DestroyAll() {
		CullActiveTracks();
		DestroyTrackPool();
		DestroyTrackLayerMatrices();
		DestroyAllPools();
	}

	//
	//Track Layer Matrix
	//
	public IEnumerator LoadLayerMatricesForThemes(IList<ResourceMan.Context> pLayerMatrixThemes, YieldTimer pTimer, Action<float> pOnProgress = null) {
        // The container is created once, parented to this builder and kept inactive. It receives
        // the decoration level from Initialise and the four matrix paths from data.
        if (themedLayerMatrices == null) {
			themedLayerMatrices = new GameObject("ThemedLayerMatrices").AddComponent<ThemedLayerMatrices>();
			themedLayerMatrices.transform.parent = transform;
			themedLayerMatrices.gameObject.SetActive(false);
            themedLayerMatrices.Initialise(decorationLevel, data.laneitemMatrixPath, data.boostLayerMatrixPath, data.baseMeshMatrixPath, data.decorationMatrixPath);
		}
		
		int jobId = 0;
		float jobStartTime = Time.realtimeSinceStartup;
		
		// The lambda captures jobId itself, not a copy, so incrementing it after the first job
		// moves the second job's reports into 0.5..1. For example, progress 0.5 in the second job
		// reports (0.5 + 1) / 2 = 0.75.
		IEnumerator job = themedLayerMatrices.LoadLayerMatricesForThemes(pLayerMatrixThemes, trackPoolsDict, pTimer, (progress) => {
			if (pOnProgress != null) { pOnProgress((progress + jobId)/2f); }
		});
		while(job.MoveNext()) {
			yield return job.Current;
			pTimer.ResumedFromYield();
		}
		jobId++;
		jobStartTime = Time.realtimeSinceStartup;
		
		// Requirements are sized from the total window length of each range pair. With the default
		// values that is 100 + 50 = 150 for assets and 200 + 100 = 300 for objects.
		job = themedLayerMatrices.BuildPoolRequirements(assetRangeAhead + assetRangeBehind, objectRangeAhead + objectRangeBehind, pTimer, (progress) => {
			if (pOnProgress != null) { pOnProgress((progress + jobId)/2f); }
		});
		
		while(job.MoveNext()) {
			yield return job.Current;
			pTimer.ResumedFromYield();
		}
	}

	/// <summary>
	/// Requires the matrices to exist. The inner enumerator's yielded values are not passed on;
	/// this loop pauses with a zero wait only when the timer asks for it.
	/// </summary>
	public IEnumerator UnloadLayerMatricesForThemes(IList<ResourceMan.Context> pLayerMatrixThemes, YieldTimer pTimer, Action<float> pOnProgress = null) {
		IEnumerator e = themedLayerMatrices.UnloadLayerMatricesForThemes(pLayerMatrixThemes, pTimer, pOnProgress);
		while(e.MoveNext()) {
			if(pTimer.ShouldYield()) {
				yield return new WaitForSeconds(0f);
				pTimer.ResumedFromYield();
			}
		}
	}
	
	public void DestroyTrackLayerMatrices() {
		DestroyThemedTrackLayerMatrices();
	}
	
    public void DestroyThemedTrackLayerMatrices() {
        if (themedLayerMatrices != null) {
            // DestroyImmediate removes the object at once. Unity's overloaded null test then
            // treats the field as null, so the next LoadLayerMatricesForThemes call creates a new
            // container.
            DestroyImmediate(themedLayerMatrices.gameObject);
        }
    }

	#endregion LoadLayerMatricesForThemes

	#region Stream Management 

	//
	//Themed Asset Pools - Used for decoration gameobjects with instances and assets predetermined by the ThemedLayerMatrix classes
	//
	[Header("Asset & Object pools")]
	public PooledAssetProvider layerAssetPools;

	/// <summary>
	/// The first phase sets asset pool targets and reports 0..0.5; the second sets type-based
	/// object pool targets and reports 0.5..1. Asset pool targets are always reset, so they are
	/// rebuilt from the active themes, while object pool targets are reset only when reduction is
	/// allowed and otherwise can only grow.
	/// </summary>
	public IEnumerator UpdatePoolTargetInstanceCounts(IList<ResourceMan.Context> pActiveThemes, bool pAllowObjectPoolReduction, float pAssetPoolMultiplier, float pObjectPoolMultiplier, YieldTimer pYieldTimer, Action<float> pOnProgressReport) {
		yield return null;
		int job =0;
		Stopwatch sw = new Stopwatch();
		sw.Start();

		if (layerAssetPools == null) {
			layerAssetPools = new GameObject("Layer Asset Pools").AddComponent<PooledAssetProvider>();
			layerAssetPools.transform.parent = transform;
			layerAssetPools.gameObject.SetActive(false);
			serviceProvider.themedAssetProvider = layerAssetPools;
		} else {
			layerAssetPools.ResetAllTargetInstances();
		}
		
		//
		//Create themed pools from matrices - these are associated via Context
		//
		for (float tProgress = 0, t = 0; t < pActiveThemes.Count; t++) {
			tProgress = (float)t / pActiveThemes.Count;

			ResourceMan.Context themeContext = pActiveThemes[(int)t];
			List<TrackLayerMatrix> matrices = themedLayerMatrices.GetAllMatricesWithContext(themeContext);
			// Themes with no loaded matrices add no pools and no targets.
			if(matrices.Count == 0) { continue; }
			
			Dictionary<string, AssetRequirement> assetReqs = TrackLayerMatrix.CombineAssetRequirements(matrices);
			
			//Create themed pool as required

			for (int i = 0; i < themeContext.count; i++) {
				TrackAssetPoolGroup group;
				if (!layerAssetPools.TryGetAssetPoolGroup(themeContext[i], out group)) {	
					layerAssetPools.CreatePoolGroup(themeContext[i]);
				}
			}

			int aPos = 0;
			float aProgress = 0;
			foreach (KeyValuePair<string, AssetRequirement> reqKvp in assetReqs) {
				int aPos2 = aPos++;
				aProgress = (float)aPos2 / assetReqs.Count;
				AssetRequirement assReq = reqKvp.Value;

				if (!string.IsNullOrEmpty(assReq.assetPath)) {
					AssetPool pool = null;
					// The pool arrives through the callback once the enumerator has finished. It
					// stays null if no pool was produced, and the target update below is then
					// skipped.
					IEnumerator e = layerAssetPools.AddAssetPool(themeContext, assReq.assetPath,	pYieldTimer, (AssetPool generatedPool) => { pool = generatedPool; });

					while (e.MoveNext()) {
						if (pYieldTimer.ShouldYield()) {
							sw.Stop();
							yield return e.Current;
							pYieldTimer.ResumedFromYield();
							sw.Start();
						}
					}
					if (pool != null) {
						// Targets take the maximum over every theme that uses the pool. For
						// example, with maxInstances 7 and a multiplier of 1.5 the need is
						// ceil(10.5) = 11, but a value of 12 already set by another theme stays
						// 12.
						pool.targetInstanceCount = Mathf.Max(pool.targetInstanceCount, Mathf.CeilToInt(assReq.maxInstances * pAssetPoolMultiplier));
					}
					// Example: with two themes, processing the second (tProgress 0.5) with aPos2 =
					// 2 of 4 requirements (aProgress 0.5) reports (0 + 0.5 + 0.25) / 2 = 0.375.
					if (pOnProgressReport != null) { pOnProgressReport((job + tProgress + aProgress / pActiveThemes.Count) / 2f); }
				}

				// This check runs for every requirement, including those without an asset path, so
				// long lists still give the frame back.
				if (pYieldTimer.ShouldYield()) {
					sw.Stop();
					yield return new WaitForSeconds(0);
					pYieldTimer.ResumedFromYield();
					sw.Start();
				}
			}

		}
		
		//
		//Instantiate Type instances used by the themed matrices
		//
		job++;
		
		sw.Reset();
		sw.Start();
		if (layerObjectPools == null) {
			layerObjectPools = new GameObject("Layer Object Pools").AddComponent<ObjectPoolGroup>();
			layerObjectPools.transform.parent = transform;
			layerObjectPools.gameObject.SetActive(false);
			serviceProvider.objectPools = layerObjectPools;
		} else if (pAllowObjectPoolReduction) {
			layerObjectPools.ResetAllTargetInstances();
		}

		// The same theme loop again, this time over requirements keyed by component type instead
		// of by asset path.
		for (float eProgress = 0, t = 0; t < pActiveThemes.Count; t++) {
			eProgress = (float)t / pActiveThemes.Count;

			ResourceMan.Context themeContext = pActiveThemes[(int)t];
			List<TrackLayerMatrix> matrices = themedLayerMatrices.GetAllMatricesWithContext(themeContext);
			if (matrices.Count == 0) { continue; }

			Dictionary<Type, TypeRequirement> assetReqs = TrackLayerMatrix.CombineTypeRequirements(matrices);

			int tPos = 0;
			float tProgress = 0;
			foreach (KeyValuePair<Type, TypeRequirement> reqKvp in assetReqs) {
				tPos++;
				tProgress = (float)tPos / (float) assetReqs.Count;
				TypeRequirement req = reqKvp.Value;

				AssetPool pool;
				if (!layerObjectPools.TryGetAssetPool(req.type, out pool)) {
					// A missing pool gets a new GameObject carrying the required component as its
					// reference object. It is parented under the pool and the pool's parent is
					// made inactive, so the reference stays hidden.
					Component referenceObj = new GameObject(req.type.ToString()).AddComponent(req.type);
					pool = layerObjectPools.AddAssetPool(reqKvp.Key, referenceObj, 0);
					referenceObj.transform.parent = pool.parentTransform;
					pool.parentTransform.gameObject.SetActive(false);
				}

				// Uses the same maximum rule as the asset pools, with the object multiplier
				// applied to the requirement's maxInstances.
				pool.targetInstanceCount = Mathf.Max(pool.targetInstanceCount, Mathf.CeilToInt(req.maxInstances * pObjectPoolMultiplier));
				if (pOnProgressReport != null) { pOnProgressReport((job + eProgress + tProgress/ pActiveThemes.Count) / 2f); }

				if (pYieldTimer.ShouldYield()) {
					sw.Stop();
					yield return new WaitForSeconds(0);
					pYieldTimer.ResumedFromYield();
					sw.Start();
				}
			}
		}

	}
	
	/// <summary>
	/// Needs the asset pools from UpdatePoolTargetInstanceCounts. Groups are handled in order of
	/// their unique pool count, largest first, and every free instance is shown in front of a
	/// temporary camera and then returned. Progress is (groups done + pools done / pools in group)
	/// / themedPoolCount.
	/// </summary>
	public IEnumerator InitialisePoolObjects(Vector3 pPresentPosition, bool pPresentAllToCamera, YieldTimer pTimer, Action<float> pOnProgressReport = null) {
		int eCount = 0;
		int eMax = layerAssetPools.themedPoolCount;
		Dictionary<string, TrackAssetPoolGroup>.Enumerator themeE = layerAssetPools.GetThemedPoolEnumerator();
		
		List<AssetToken> preloadedInstances = new List<AssetToken>();
		
		TrackAssetPoolGroup[] themePoolGroups = layerAssetPools.GetThemedPoolGroups().OrderByDescending(d => d.GetUniquePoolsCount()).ToArray();
			
		//Create presentation camera
		Camera presentationCam = new GameObject("TrackBuilder Presentation Camera").AddComponent<Camera>();
		presentationCam.transform.position = pPresentPosition;
		// The very low depth makes this camera render before the cameras in the scene.
		presentationCam.depth = -1000;
		presentationCam.nearClipPlane = 0.0001f;
		presentationCam.farClipPlane = 10000f;

		for (int g = 0; g < themePoolGroups.Length; g++) {
			Stopwatch sw = new Stopwatch();
			Stopwatch swOverall = new Stopwatch();
			swOverall.Start();
			sw.Start();

			TrackAssetPoolGroup assPoolGroup = themePoolGroups[g];

			int assPoolCounter = 0;
			int assPoolSize = assPoolGroup.GetUniquePoolsCount();
			Dictionary<string, AssetPool>.Enumerator poolE = assPoolGroup.GetUniquePoolsEnumerator();
			while (poolE.MoveNext()) {
				List<ILoadPresentMessages> messageReceivers = new List<ILoadPresentMessages>();
				preloadedInstances.Clear();

				KeyValuePair<string, AssetPool> asval = poolE.Current;
				AssetPool pool = asval.Value;
				List<GameObject> objects = new List<GameObject>();
				// Every free instance is taken at once so each is shown together with the others.
				// Each is unparented because the pool hierarchy is inactive and would keep it
				// hidden.
				while (pool.freeInstances > 0) {
					AssetToken token = pool.Take();
					preloadedInstances.Add(token);
					token.assetTransform.parent = null;
					token.assetGameObject.SetActive(true);
					objects.Add(token.assetGameObject);
				}

				for (int i = 0; i < objects.Count; i++) {
					GameObject go = objects[i];
					// Each object is placed 50 units in front of the presentation camera along its
					// forward axis.
					go.transform.position = presentationCam.transform.TransformPoint(new Vector3(0f, 0f, 50f));
					
					List<ILoadPresentMessages> goReceivers = go.GetInterfaces<ILoadPresentMessages>();
					for (int r = 0; r < goReceivers.Count; r++) {
						goReceivers[r].OnWillPresentForLoad();
					}
					messageReceivers.AddRange(goReceivers);

					if (pTimer.ShouldYield()) {
						sw.Stop();
						yield return new WaitForSeconds(0);
						pTimer.ResumedFromYield();
						sw.Start();

					}
				}

				if (pOnProgressReport != null) { pOnProgressReport(((float)eCount + (++assPoolCounter / (float)assPoolSize)) / (float)eMax); }

				// With pPresentAllToCamera set, this always waits at least one frame so the
				// objects are actually rendered before the did-present messages go out.
				if (pPresentAllToCamera || pTimer.ShouldYield()) {
					pTimer.ForceYield();
					sw.Stop();
					yield return 0;
					pTimer.ResumedFromYield();
					sw.Start();

				}
				//send load complete messages
				for (int i = 0; i < messageReceivers.Count; i++) {
					messageReceivers[i].OnDidPresentForLoad();
				}

				for (int i = 0; i < preloadedInstances.Count; i++) {
					AssetToken token = preloadedInstances[i];
					// Each instance is deactivated before it goes back to its pool, matching the
					// hidden state pooled objects are kept in.
					token.assetGameObject.SetActive(false);
					token.Return();

					if (pTimer.ShouldYield()) {
						sw.Stop();
						yield return new WaitForSeconds(0);
						pTimer.ResumedFromYield();
						sw.Start();
					}
				}
			}
			// Resets the group's high-watermark usage, so that taking every instance here does not
			// remain recorded as that usage.
			assPoolGroup.ResetHighWatermarkUsage();
			if (pOnProgressReport != null) { pOnProgressReport((float)(++eCount) / eMax); }
		}

		Destroy(presentationCam.gameObject);
	}

	/// <summary>
	/// Created on demand by UpdatePoolTargetInstanceCounts and registered with the service provider
	/// there.
	/// </summary>
	public ObjectPoolGroup layerObjectPools;
	
	public void DestroyAllPools() {
		if(layerAssetPools) {
			DestroyImmediate(layerAssetPools.gameObject);
			layerAssetPools = null;
		}

		// Once the pools are gone no theme counts as loaded, so AddTrack rejects every item until
		// the pools are rebuilt.
		loadedAssetThemes = null;
		
		if(layerObjectPools) {
			DestroyImmediate(layerObjectPools.gameObject);
			layerObjectPools = null;
		}
	}
	
	/// <summary>
	/// Object pools report 0..0.2 and asset pools 0.2..1. The update type applies only to the asset
	/// pools; the object pools are brought to their targets in the same call either way. Both pool
	/// containers must exist.
	/// </summary>
	public IEnumerator UpdatePoolActualInstanceCounts(TrackAssetPoolGroup.UpdateType pUpdateTypeX, YieldTimer pTimer, Action<float> pOnProgressReport = null) {
		yield return null;
		
		//
		//Update type pools
		//
		IEnumerator e = layerObjectPools.UpdateInstanceCounts(pTimer, localProgress => {
			if (pOnProgressReport != null) {
				if (localProgress > 1f) { UnityEngine.Debug.LogError("Did not expect progress above 1: " + localProgress); }
				pOnProgressReport(localProgress * 0.2f);
			}
		});
		
		while (e.MoveNext()) {
			if (pTimer.ShouldYield()) {
				yield return e.Current;
				pTimer.ResumedFromYield();
			}
		}
		
		//
		//Update asset pools
		//
		e = layerAssetPools.UpdatePoolInstanceCounts(pUpdateTypeX, pTimer, localProgress => {
			if (pOnProgressReport != null) { pOnProgressReport(0.2f + localProgress * 0.8f); }
		});
		
		while (e.MoveNext()) {
			if (pTimer.ShouldYield()) {
				yield return e.Current;
				pTimer.ResumedFromYield();
			}
		}
	}

	#endregion Stream Management
	

	#region TrackNodePool BuildTrackPools

	public IEnumerator BuildTrackPools(ResourceMan.Context pCoreThemeContext, YieldTimer pTimer, Action<float> pOnProgressReport = null) {
        // The builder's local transform is reset so that track nodes sit at the parent's origin.
        data.RunValidation();
        
		transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;

		TrackSet set = data.trackSet;
        
        int totalPools = 0;
        // Entries with zero instances are counted out first, so the progress denominator covers
        // only the pools actually built.
        for (int i = 0; i < set.entries.Count; i++) {
            TrackPrefabInfo trackInfo = set.entries[i];
            if (trackInfo.instances == 0) { continue; }
            totalPools++;
        }
        
        int poolCount = 0;
        for (int i = 0; i < set.entries.Count; i++) {
            TrackPrefabInfo trackInfo = set.entries[i];
            if (trackInfo.instances == 0) { continue; }

            // Pools are appended to trackPools and never cleared here. Call DestroyTrackPool
            // before rebuilding, because the later dictionary build throws on a duplicate prefab
            // path.
            TrackNodePool pool = new GameObject("TrackPool: " + ResourceMan.ResMan.PrettyAssetName(trackInfo.trackPrefabPath)).AddComponent<TrackNodePool>();
            pool.Initialise(serviceProvider, trackInfo);
            pool.transform.parent = trackPoolsGroup;
            
            trackPools.Add(pool);
            // Example: with 4 pools, the third pool (poolCount 2) at half its warm-up reports (2 +
            // 0.5) / 4 = 0.625.
            IEnumerator poolE = (pOnProgressReport == null) ? pool.WarmPools(pCoreThemeContext, pTimer,	null) : 
                	pool.WarmPools(pCoreThemeContext, pTimer,	poolProg => { pOnProgressReport(((float)poolCount + poolProg) / totalPools); });
            
            while (poolE.MoveNext()) {
                if (pTimer.ShouldYield()) {
                    yield return poolE.Current;
                    pTimer.ResumedFromYield();
                }
            }
            
            poolCount++;
        }
        
        // The lookup is built only after every pool is warmed, so AddTrack cannot find a pool
        // partway through a build.
        ConstructTrackPoolMaps();
    }
    
    public void DestroyTrackPool() {
        // Destroying the group also destroys every pool under it. The getter creates the group
        // first if it is missing, so this call always has an object to destroy.
        DestroyImmediate(trackPoolsGroup.gameObject);
        
        trackPools.Clear();
        trackPoolsDict = null;
    }

    #endregion TrackNodePool

    #region Track Placement and Visibility

    /// <summary>
    /// Nodes taken from pools and currently placed. CullNode removes entries, and the search
    /// methods at the end of the class scan this list in order.
    /// </summary>
    public List<TrackNode> activeTracks = new List<TrackNode>();
    public List<TrackNodePool> trackPools = new List<TrackNodePool>();
	
    /// <summary>
    /// The node the runner is on. AddTrack sets it only for the first node, SetCurrentNode moves
    /// it, and CullActiveTracks clears it.
    /// </summary>
    public TrackNode current { get; private set; }

    [Header("Track Placement & Management")]
    public List<TrackQueueItem> queue;
    public int queuePos;
    public float approxTotalTrackDistance; //How far the player has traveleled in separate tracks

	/// <summary>
	/// Adds the item at queuePos without advancing queuePos; the caller has to move it along.
	/// </summary>
	public TrackNode NextFromQueue() {
		return AddTrack(queue[queuePos]);
	}

    private void ConstructTrackPoolMaps() {
        //trackPoolTypeMap
        trackPoolsDict = new Dictionary<string, TrackNodePool>(trackPools.Count);
        for (int i = 0; i < trackPools.Count; i++) {
            // Dictionary.Add throws if two entries share a prefab path.
            trackPoolsDict.Add(trackPools[i].trackPrefabInfo.trackPrefabPath, trackPools[i]);
        }
    }

	/// <summary>
	/// The ranges are used both when sizing pool requirements and on every UpdateFromCurrentNode
	/// call. Changing them after the matrices were loaded leaves the pools sized for the earlier
	/// windows.
	/// </summary>
	public float objectRangeAhead = 200f;
	public float objectRangeBehind = 100f;
	public float assetRangeAhead = 100f;
	public float assetRangeBehind = 50f;

	/// <summary>
	/// The Conditional attribute removes call sites when UNITY_EDITOR is not defined, so the check
	/// exists only in editor builds.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void ContextLostCheck(object nullCheck) {
		if (nullCheck == null) {
			ThrowContextLostException();
		}
	}

	public static void ThrowContextLostException() {
		throw new System.Exception("Context has been lost. This will happen if Unity re-compiles. Rebuild track builder.");
	}
	
	/// <summary>
	/// Returns null and logs an error when the theme's matrices or asset pools are missing or no
	/// pool exists for the path. pTipId selects one of the tips found on the current node, and the
	/// new node becomes current only if there was no current node.
	/// </summary>
	public TrackNode AddTrack(TrackQueueItem pItem, int pTipId = 0) {
        if (!themedLayerMatrices.AreMatricesLoadedForContext(pItem.themeContext)) {
            UnityEngine.Debug.LogError("Cannot add TrackQueueItem as Layer Meta is not loaded for theme context:" + pItem.themeContext);
            return null;
        }

        if (!IsAssetThemeLoaded(pItem.themeContext)) {
            UnityEngine.Debug.LogError("Cannot add TrackQueueItem as Assets Pools are not loaded for Theme Context:" + pItem.themeContext);
            return null;
        }
		
        // The list is reused on every call so no new list is allocated. With no current node it
        // stays empty and pTipId is not used.
        scratchAddTrack_tips.Clear();
        if (current != null) {
            current.FindTips(ref scratchAddTrack_tips);
        }
		TrackNodePool nextPool;
		bool hasPool = trackPoolsDict.TryGetValue(pItem.trackPrefabPath, out nextPool);
		if (!hasPool || nextPool == null) {
			UnityEngine.Debug.LogError("Cannot add TrackQueueItem as no TrackNodePool is built for track path:" + pItem.trackPrefabPath);
			return null;
		}
        TrackNode nextNode = nextPool.TakeFromPool();
		
		nextNode.transform.parent = activePooledTrackGroup;
        activeTracks.Add(nextNode);

        //attach to the end of the current node
        if (current == null) {
            current = nextNode;
            // The first node is a root: it is placed at the item's offset and its track instance
            // is zeroed relative to it.
            current.transform.localPosition = pItem.trackOffset;
            current.transform.localRotation = Quaternion.identity;
            current.trackInstance.transform.localPosition = Vector3.zero;
            current.trackInstance.transform.localRotation = Quaternion.identity;
        } else {
            scratchAddTrack_tips[pTipId].ConnectChild(nextNode, 0, 0, pItem.trackOffset);
        }
		
        nextNode.gameObject.SetActive(true);

        if (!themedLayerMatrices.AreMatricesLoadedForContext(pItem.themeContext)) {
			throw new Exception("[TrackBuilder] AddTrack: TrackLayerMatrix has not been built for theme context: " + pItem.themeContext);
		}
        // From here on, failures throw instead of returning null, and the node is already attached
        // and listed in activeTracks when they do.
        TrackLayerMeta bm = null;			//basemesh
        TrackLayerMeta dec = null;			//decoration
        TrackLayerMeta li = null;			//laneitem
        TrackLayerMeta bl = null;			//boostlayer

        TrackLayerMatrix liMat = themedLayerMatrices.GetMatrixWithContext(pItem.themeContext, ThemedLayerMatrices.MatrixLayer.Laneitems);
        TrackLayerMatrix blMat = themedLayerMatrices.GetMatrixWithContext(pItem.themeContext, ThemedLayerMatrices.MatrixLayer.Boost);
        TrackLayerMatrix bmMat = themedLayerMatrices.GetMatrixWithContext(pItem.themeContext, ThemedLayerMatrices.MatrixLayer.BaseMeshes);
        TrackLayerMatrix decMat = themedLayerMatrices.GetMatrixWithContext(pItem.themeContext, ThemedLayerMatrices.MatrixLayer.Decorations);

        // A missing lane-item or boost matrix only logs and leaves that layer's metadata null,
        // while a missing layer name inside a loaded matrix throws.
        if (!string.IsNullOrEmpty(pItem.laneitem)) {
			if(liMat != null) {
				if (!liMat.TryGetMeta(pItem.laneitem, out li)) {
					throw new Exception("[TrackBuilder] AddTrack: LaneItemMatrix TracklayerMatrix does not specify layer:"
									+ pItem.laneitem + " can be used on " + pItem.trackPrefabPath + ". ( Layer Meta not found in themed Matrix:" + liMat.name + " for theme context:" + pItem.themeContext + ")");
				}
			} else {
                UnityEngine.Debug.LogError("[TrackBuilder] Couldn't add laneItem: " + pItem.laneitem + " as no LaneItemMatrix is loaded.", this.gameObject);
			}
		}
        if (!string.IsNullOrEmpty(pItem.boostLayer)) {
			if(blMat != null) {
				if (!blMat.TryGetMeta(pItem.boostLayer, out bl)) {
					throw new Exception("[TrackBuilder] AddTrack: LaneItemMatrix TracklayerMatrix does not specify layer:"
									+ pItem.boostLayer + " can be used on " + pItem.trackPrefabPath + ". ( Layer Meta not found in themed Matrix:" + blMat.name + " for theme context:" + pItem.themeContext + ")");
				}
			} else {
                UnityEngine.Debug.LogError("[TrackBuilder] Couldn't add boostLayer: " + pItem.boostLayer + " as no boostLayerMatrix is loaded.", this.gameObject);
			}
        }

        // The base mesh and decoration matrices are used without a null check, so these two layers
        // need their matrices loaded for the theme.
        if (!string.IsNullOrEmpty(pItem.baseMesh)) {
            if (!bmMat.TryGetMeta(pItem.baseMesh, out bm)) {
				throw new Exception("[TrackBuilder] AddTrack: BaseMesh TrackLayerMatrix does not specify layer:" 
				                    + pItem.baseMesh + " can be used on " + pItem.trackPrefabPath + ". ( Layer Meta not found in themed Matrix:" + bmMat.name + " for theme context:" + pItem.themeContext + ")");
			}
        }
        if (!string.IsNullOrEmpty(pItem.decoration)) {
            if (!decMat.TryGetMeta(pItem.decoration, out dec)) {
				throw new Exception("[TrackBuilder] AddTrack: Decorations TrackLayerMatrix does not specify layer:" 
				                    + pItem.decoration + " can be used on " + pItem.trackPrefabPath + ". ( Layer Meta not found in themed Matrix:" + decMat.name + " for theme context:" + pItem.themeContext + ")");
			}
        }
        
		// A layer whose metadata is null gets the configuration index -1. Otherwise the index is
		// dequeued from that layer's metadata for the item's speed.
		nextNode.AddTrackLayers(pItem.speed,
						   pItem.themeContext,
						   pItem.userData, 
						   li, bm, bl, dec,
						   li == null ? -1 : li.DequeueConfigIdx(pItem.speed),
						   bm == null ? -1 : bm.DequeueConfigIdx(pItem.speed),
						   dec == null ? -1 : dec.DequeueConfigIdx(pItem.speed),
						   bl == null ? -1 : bl.DequeueConfigIdx(pItem.speed)
						   );
		return nextNode;
    }

	public bool TryGetPool(string pTrackPath, out TrackNodePool pPool) {
		return trackPoolsDict.TryGetValue(pTrackPath, out pPool);
	}
	
	/// <summary>
	/// Each time a node becomes current, its pool's playCount goes up by one. The walk goes
	/// pCullStartOffset parents back and then culls what precedes that node; for example, an offset
	/// of 1 spares the previous node. If the chain is shorter than the offset, nothing is culled. A
	/// null node culls every active track.
	/// </summary>
	public void SetCurrentNode(TrackNode pNode, int pCullStartOffset) {
		current = pNode;

		if(current != null) {
			current.parentPool.playCount++;

			TrackNode cullStart = current;
			for(int i=0; i<pCullStartOffset; i++) {
				cullStart = cullStart.parentNode;
				if(cullStart == null) { return; }
			}
			CullBefore(cullStart);
		} else {
			CullActiveTracks();
		}
	}

    public void CullActiveTracks() {
        current = null;

        // Works from the end of the list. CullNode removes the node, and destroyed entries that
        // now test null are removed directly, so each pass shortens the list.
        while (activeTracks.Count > 0) {
            TrackNode node = activeTracks[activeTracks.Count - 1];
            if (node != null) {
                CullNode(node);
            } else {
                activeTracks.RemoveAt(activeTracks.Count - 1);
            }
        }
        // Destroys the now empty container; the activePooledTrackGroup getter creates a new one on
        // its next use.
        DestroyImmediate(activePooledTrackGroup.gameObject);
    }
	
    private void CullNode(TrackNode pNode) {
        // The node is removed from the active list and disconnected before it is returned to its
        // pool.
        activeTracks.Remove(pNode);
        pNode.Disconnect();
        pNode.parentPool.ReturnToPool(pNode);
    }

    public void CullBefore(TrackNode node) {
        // All earlier nodes are collected before any is culled, because culling disconnects nodes
        // and would break the walk.
        List<TrackNode> culled = new List<TrackNode>();
        node.FindAllPrevious(ref culled);
        
        for (int i = 0; i < culled.Count; i++) {
            CullNode(culled[i]);
        }
    }

    /// <summary>
    /// Needs a current node. The travel fraction is converted to an approximate distance along it,
    /// and layers in the tree are updated within the object and asset windows.
    /// </summary>
    public void UpdateFromCurrentNode(float pTravelT, TrackNode.LayerMgrFlags pUpdateLayers) {
        float approxalongTrack = current.GetApproximateLengthFromTravelInTrack(pTravelT);
        current.UpdateNodeTree(approxalongTrack, objectRangeAhead, objectRangeBehind, assetRangeAhead, assetRangeBehind, TrackLayer.RangeType.Partial, pUpdateLayers);
    }

    public int FindActiveLayerCount() {
        if (current == null) { return 0; }
        // Counts depth from the root of the current tree, while FindLayersAhead counts only from
        // the current node.
        return current.FindRoot().FindMaxDepth(0);
    }

    public int FindLayersAhead() {
        if (current == null) { return 0; }
        return current.FindMaxDepth(0);
    }

	public TrackNode FindActiveNodeWithTrack(TrackBase pTrackInstance) {
		for(int i=0; i<activeTracks.Count; i++) {
			if(activeTracks[i].trackInstance == pTrackInstance) {
				return activeTracks[i];
			}
		}
		return null;
	}

    /// <summary>
    /// Relies on activeTracks being ordered by increasing z. The first track whose end lies past
    /// pPosZ is returned. Example: a track starting at z 100 with length 50 and pPosZ 120 gives
    /// (120 - 100) / 50 = 0.4 and returns true.
    /// </summary>
    public bool FindClosestNodeFast(float pPosZ, out TrackNode pNode, out float pTravelNormalised) {
        for (int i = 0; i < activeTracks.Count; i++) {
            TrackNode track = activeTracks[i];
            float pos = track.trackInstance.instance.transform.position.z;
            float approxalongTrack = track.GetApproxLength();
            if (pPosZ < pos + approxalongTrack) {
                pNode = track;
				pTravelNormalised = Mathf.Clamp01((pPosZ - pos) / approxalongTrack);
                // A position before this track's start still returns the track, with travel
                // clamped to 0, but the result is false.
                return pPosZ >= pos;
			}

            // Past the end of the last track, that track is returned with travel 1 and the result
            // is false. An empty list returns null.
            if (i == activeTracks.Count - 1) {
                //the track spans up to the start of the next track to form an unbroken line, so just add the remaining progress to complete
				pNode = track;
				pTravelNormalised = 1;
                return false;
            }
        }
		pNode = null;
		pTravelNormalised = 0;
		return false;
    }
	
	/// <summary>
	/// Checks every active track and keeps the result with the smallest squared distance; the first
	/// result is accepted because the default result has none. Returns null when no track gives a
	/// result.
	/// </summary>
	public TrackNode FindClosestNodeOnLanes(Vector3 pPos, out ClosestSplineResult pClosest) {
		pClosest = new ClosestSplineResult();
		int closestIdx = -1;
		for(int i=0; i<activeTracks.Count; i++) {
			TrackNode track = activeTracks[i];
				ClosestSplineResult res = track.trackInstance.FindClosestPointOnLanes(pPos);
				if(!pClosest.HasResult() || res.distanceSqToSpline < pClosest.distanceSqToSpline) {
					pClosest = res;
					closestIdx = i;
				}
		}
		
		if(closestIdx != -1) {
			return activeTracks[closestIdx];
		}
		return null;
	}
	
	public bool FindLaneSpline(Vector3 pos, out TrackRefSpline spline, out float tf) {
		for(int i=0; i<activeTracks.Count; i++) {
			TrackNode track = activeTracks[i];
			// Only tracks whose z span contains the position are tested, and the first one that
			// yields a spline wins, even if a later track is closer.
			if(pos.z >= track.trackInstance.transform.position.z && pos.z < track.trackInstance.transform.position.z + track.GetApproxLength()) {
				ClosestSplineResult res = track.trackInstance.FindClosestPointOnLanes(pos);
				if(res.spline != null) {
					spline = res.spline;
					tf = res.tf;
					return true;
				}
			}
		}
		spline = null;
		tf = 0;
		return false;
	}

    #endregion Track Placement and Visibility

	
    /// <summary>
    /// Reused by AddTrack for collecting tips, and not serialized, so every instance starts with an
    /// empty list of capacity 16.
    /// </summary>
    [NonSerialized]
    private List<TrackNode> scratchAddTrack_tips = new List<TrackNode>(16);
}
