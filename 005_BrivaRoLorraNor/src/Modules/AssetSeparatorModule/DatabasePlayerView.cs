/*
 * Serves resource requests for one content package through a database asset loaded from Resources.
 * CreateAndInitialise loads the database and builds a lookup by resource path.
 * LoadAssetsFromBundle then pulls every listed bundled asset into m_LoadedAssets, after which Load
 * and LoadAsync answer requests. Paths absent from the database go straight to the fallback
 * adapter. Known GameObject paths become one hidden, combined instance each, and other known paths
 * return the bundled asset or a fallback copy after the combiners have run. UnloadBundleAssets,
 * also run from OnDestroy, destroys the instances and unloads the bundled assets, but refuses
 * while loading is in progress.
 */
using BrivaRo.LorraNor.Modules.AssetSeparatorModule.Combiners;
using BrivaRo.TalnoDex;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using UnityEngine;

namespace BrivaRo.LorraNor.Modules.AssetSeparatorModule
{
	public class DatabasePlayerView : MonoBehaviour, IResourceAdapter
	{
		public enum eBundleAssetState
		{
			Unloaded,
			Loading,
			Loaded,
			LoadedAndReady = Loaded,
			Unloading,
		}

		/// <summary>
		/// True before Initialise has run, and again whenever these private fields have been reset,
		/// since Unity does not serialize them; Load and LoadAsync would otherwise hit a null
		/// dictionary.
		/// </summary>
		public bool HasContextBeenLost { get { return m_ResourceFileDict == null; } }
		public eBundleAssetState BundleAssetState { get; private set; }

		public const string kBundleIndexName = @"AssetSeparatorBundleIndex.txt";
		public const string kAssetSeparatorDatabaseName = @"AssetSeparatorDatabase.asset";

		// ============================================================================ //

		private string											m_AssetBundleFullName;
		private AssetSeparatorDatabase							m_Database;
		/// <summary>
		/// Built once from m_Database.m_ResourceFiles and keyed by exact resource path; whether a
		/// path is in it decides if a request goes through the database or straight to the fallback
		/// adapter.
		/// </summary>
		private Dictionary<string, ResourceFile>				m_ResourceFileDict;
		private ICombiner[]										m_Combiners;
		/// <summary>
		/// Assets pulled from the bundle by LoadAssetsFromBundle, keyed by resource path; it is
		/// also handed to every combiner so they can find the separated parts.
		/// </summary>
		private Dictionary<string , UnityEngine.Object>			m_LoadedAssets;
		/// <summary>
		/// Inactive parent of all prefab instances; because it is inactive, instances under it stay
		/// inactive in the hierarchy even after their own SetActive(true).
		/// </summary>
		private Transform										m_PrefabRoot;
		/// <summary>
		/// One combined instance per GameObject resource path, created on the first request and
		/// returned on every later one.
		/// </summary>
		private Dictionary<string, UnityEngine.GameObject>		m_PrefabInstances;
		private IResourceAdapter								m_ProjectResourcesAdapter;
		private bool											m_DebugLogging;

		public static DatabasePlayerView CreateAndInitialise(string lDatabaseName, bool lDebugLogging)
		{
			// Example: database name "Level1" gives the Resources path
			// "Level1/AssetSeparatorDatabase"; the extension is stripped because Resources.Load
			// takes paths without one.
			var lPath = lDatabaseName + "/" + Path.GetFileNameWithoutExtension(kAssetSeparatorDatabaseName);
			var lDatabase = Resources.Load(lPath) as AssetSeparatorDatabase;
			if (lDatabase == null)
			{
				Debug.LogError("No database at path: " + lPath);
				// Callers must check for null; no object is created when the database is missing.
				return null;
			}
			var lDatabasePlayerView = new GameObject("Database: " + lDatabaseName).AddComponent<DatabasePlayerView>();
			lDatabasePlayerView.Initialise(lDatabaseName, lDatabase, lDebugLogging);
			return lDatabasePlayerView;
		}

		/// <summary>
		/// Destroy is only allowed in play mode, so edit-mode teardown uses DestroyImmediate;
		/// passing false refuses to destroy asset objects.
		/// </summary>
		private static void DestroyEditorSafe(UnityEngine.Object lObject)
		{
			if (Application.isPlaying) {
				Destroy(lObject);
			} else {
				DestroyImmediate(lObject, false);
			}
		}

		public void Initialise(string lAssetBundleFullName, AssetSeparatorDatabase lDatabase, bool lDebugLogging)
		{
			m_AssetBundleFullName = lAssetBundleFullName;
			m_Database = lDatabase;
			// Fallback adapter used for every path the database does not know, and for loading
			// prefabs and assets the bundle did not supply.
			m_ProjectResourcesAdapter = new ResourceAdapterCustomRoot(m_AssetBundleFullName);
			BundleAssetState = eBundleAssetState.Unloaded;

			m_DebugLogging = lDebugLogging;

			// A duplicate path is logged and only its first entry is kept, so later entries with
			// the same path are never served.
			m_ResourceFileDict = new Dictionary<string, ResourceFile>(m_Database.m_ResourceFiles.Count);
			for (int i = 0; i < m_Database.m_ResourceFiles.Count; i++) {
				if (m_ResourceFileDict.ContainsKey(m_Database.m_ResourceFiles[i].m_ResourcePath)) {
					Debug.LogError("Did not expect duplicate files in FileList of AssetSepratorDatabase for bundle:" + lAssetBundleFullName);
				} else {
					m_ResourceFileDict.Add(m_Database.m_ResourceFiles[i].m_ResourcePath, m_Database.m_ResourceFiles[i]);
				}
			}
			// Every combined load runs these in this order, meshes before animations.
			m_Combiners = new ICombiner[] {
				new MeshCombiner(m_Database.m_MeshDatabase),
				new AnimCombiner(m_Database.m_AnimDatabase),
			};
			m_LoadedAssets = new Dictionary<string, UnityEngine.Object>();
			m_PrefabInstances = new Dictionary<string, GameObject>();
			// Parented under this object, so destroying the view also destroys all cached
			// instances.
			m_PrefabRoot = new GameObject("PrefabInstances").transform;
			m_PrefabRoot.transform.parent = transform;
			m_PrefabRoot.gameObject.SetActive(false);
		}

		private void OnDestroy()
		{
			UnloadBundleAssets();
		}

		public IEnumerator LoadAssetsFromBundle(string lAssetBundleFullName, int lQueue = -1, Action<float> lOnProgress = null)
		{
			return LoadAssetsFromBundle(new AssetBundleResourceAdapter(lAssetBundleFullName, lQueue), lOnProgress);
		}

		/// <summary>
		/// Coroutine: run it with StartCoroutine and let it finish before calling
		/// UnloadBundleAssets, which refuses while BundleAssetState is Loading.
		/// </summary>
		public IEnumerator LoadAssetsFromBundle(IResourceAdapter lBundleAdapter, Action<float> lOnProgress = null)
		{
			if(m_DebugLogging)
				Debug.Log("[AssetSeparator] Loading assets for bundle: " + m_AssetBundleFullName);

			// Loading twice without UnloadBundleAssets in between throws here instead of mixing
			// two sets of assets.
			if(m_LoadedAssets.Count!=0) throw new Exception("[AssetSeparator] Error Expected previous assets to be cleared in AssetSeparator database:" + m_AssetBundleFullName);

			var lIndexText = (TextAsset)lBundleAdapter.Load(m_Database.m_BundleIndexPath, typeof(TextAsset));
			if(lIndexText == null) throw new Exception("[AssetSeparator] Expected to find BundleIndex in AssetBundle at: " + m_Database.m_BundleIndexPath);
			// The index maps each resource path to its path inside the bundle; only the parsed map
			// is kept, so the text asset is unloaded straight away.
			var lBundleIndex = JsonUtility.FromJson<BundleIndex>(lIndexText.text);
			Resources.UnloadAsset(lIndexText);

			BundleAssetState = eBundleAssetState.Loading;

			var lLoadingAssets = new Dictionary<string, IResourceAdapterRequest>();
			// All requests are started before any is awaited, so they load side by side; a path
			// missing from the index throws and stops the load.
			for (int i = 0; i < m_Database.m_BundledAssetList.Count; i++) {
				var lPath = m_Database.m_BundledAssetList[i];
				BundleIndex.AssetEntry lAssetEntry;
				if(lBundleIndex.ResourceBundlePathMap.TryGetValue(lPath, out lAssetEntry)) {
					var lRequest = lBundleAdapter.LoadAsync(lAssetEntry.m_BundlePath, typeof(UnityEngine.Object));
					lLoadingAssets.Add(lPath, lRequest);
				} else {
					BundleAssetState = eBundleAssetState.Unloaded;
					throw new Exception("[AssetSeparator] Error database expected asset to exist at path in bundle. Incompatible bundle?. Bundle:" + m_AssetBundleFullName + " Asset:" + lPath);
				}
			}

			// Polls once per frame until every request is done; finished paths are removed after
			// the enumeration because a dictionary can't change while it is enumerated.
			while(lLoadingAssets.Count>0) {
				var lRemove = new List<string>();
				float lProgress = 0;
				using (var lEnum = lLoadingAssets.GetEnumerator())
					while (lEnum.MoveNext()) {
						var lRequest = lEnum.Current.Value;
						var lPath = lEnum.Current.Key;
						if(lRequest.IsDone()) {
							lRemove.Add(lPath);
							if(lRequest.Asset == null) { BundleAssetState = eBundleAssetState.Unloaded; throw new Exception("[AssetSeparator] Error database expected asset to exist at path in bundle. Incompatible bundle?. Bundle:" + m_AssetBundleFullName + " Asset:" + lPath); }
							if(m_LoadedAssets.ContainsKey(lPath)) { BundleAssetState = eBundleAssetState.Unloaded; throw new Exception("[AssetSeparator] Error Did not expect duplicate resource. Bundle:" + m_AssetBundleFullName + " Asset:" + lPath); }
							m_LoadedAssets.Add(lPath, lRequest.Asset);
						} else {
							lProgress += lRequest.Progress();
						}
					}
				for (int i = 0; i < lRemove.Count; i++) {
					lLoadingAssets.Remove(lRemove[i]);
				}
				// Each finished asset counts 1 and each pending one its own fraction. Example: 4
				// assets, 2 done and 2 at 0.5 give (1 + 2) / 5 = 0.6; the +1 in the divisor keeps
				// the last report at 4/5 = 0.8. With no assets the loop never runs and no progress
				// is reported.
				lProgress += m_Database.m_BundledAssetList.Count - lLoadingAssets.Count;
				var lAggregateProgress = lProgress/(m_Database.m_BundledAssetList.Count + 1);
				if(lOnProgress != null) {
					lOnProgress(lAggregateProgress);
				}
				yield return null;
			}
			BundleAssetState = eBundleAssetState.Loaded;
		}

		public void UnloadBundleAssets()
		{
			// The coroutine would still be adding to m_LoadedAssets, so nothing is released and
			// the state is left as it is.
			if(BundleAssetState == eBundleAssetState.Loading) {
				Debug.LogError("[AssetSeparator] UnloadBundleAssets can't be done before loading task has finished");
				return;
			}

			BundleAssetState = eBundleAssetState.Unloading;
			// The null checks cover a view whose Initialise never ran, since OnDestroy still calls
			// this.
			if(m_PrefabInstances!=null) {
				using (var lEnum = m_PrefabInstances.GetEnumerator())
					while (lEnum.MoveNext()) {
						var lPrefab = lEnum.Current.Value;
						DestroyEditorSafe(lPrefab);
					}
				m_PrefabInstances.Clear();
			}
			if(m_LoadedAssets!=null) {
				using (var lEnum = m_LoadedAssets.GetEnumerator())
					while (lEnum.MoveNext()) {
						var lAsset = lEnum.Current.Value;
						// Bundled assets are unloaded rather than destroyed, while the instances
						// above are scene objects owned here and are destroyed.
						Resources.UnloadAsset(lAsset);
					}
				m_LoadedAssets.Clear();
			}
			BundleAssetState = eBundleAssetState.Unloaded;
		}

		/// <summary>
		/// An unknown path gets the fallback adapter's own request; a known path gets a wrapper
		/// whose work only happens while IsDone is polled.
		/// </summary>
		public IResourceAdapterRequest LoadAsync(string lResourcePath, Type lType)
		{
			ResourceFile lFile;
			if(!m_ResourceFileDict.TryGetValue(lResourcePath, out lFile)) {
				if(m_DebugLogging) Debug.LogWarning(string.Format("[AssetSeparator] Expected all files loaded to be known by the AssetSeparator database. Database: {0} File: '{1}' \n Do the asset bundles need rebuilding since adding files? Is the path correct? The database expects all resource paths to be strictly formatted so that there is minimal processing at run time. No leading '/' or backslashes, paths are case sensitive and shouldn't include extensions.", m_AssetBundleFullName, lResourcePath));
				var lRequest = m_ProjectResourcesAdapter.LoadAsync(lResourcePath, lType);
				return lRequest;
			}
			var lQuickFakeRequest = new DatabasePlayerViewRequest(this, lFile, lType);
			return lQuickFakeRequest;
		}

		public UnityEngine.Object Load(string lResourcePath, Type lType)
		{
			ResourceFile lFile;
			if(!m_ResourceFileDict.TryGetValue(lResourcePath, out lFile)) {
				if(m_DebugLogging) Debug.LogWarning(string.Format( "[AssetSeparator] Expected all files loaded to be known by the AssetSeparator database. Database: {0} File: '{1}' \n Do the asset bundles need rebuilding since adding files? Is the path correct? The database expects all resource paths to be strictly formatted so that there is minimal processing at run time. No leading '/' or backslashes, paths are case sensitive and shouldn't include extensions.", m_AssetBundleFullName, lResourcePath));
				return m_ProjectResourcesAdapter.Load(lResourcePath, lType);
			}

			// Every call for the same GameObject path returns the same instance.
			if(lFile.HasFlags(ResourceFile.eFlags.IsGameObject)) {
				GameObject lInstance;
				if(!m_PrefabInstances.TryGetValue(lResourcePath, out lInstance)) {
					var lPrefab = m_ProjectResourcesAdapter.Load(lResourcePath, typeof(GameObject)) as GameObject;
					if (lPrefab == null) {
						throw new Exception(string.Format("[AssetSeparator] Expected file at resource path as it was in database. File: {0} Database: {1}", lResourcePath, m_AssetBundleFullName));
					}
					// Deactivating the prefab first makes Instantiate produce an inactive copy, so
					// none of its components wake before it sits under the inactive root; the copy
					// is then re-enabled locally and the prefab restored.
					var lPrev = lPrefab.gameObject.activeSelf;
					if(lPrev) {
						lPrefab.gameObject.SetActive(false);
					}
					lInstance = Instantiate(lPrefab);
					lInstance.name = lPrefab.name;
					lInstance.transform.parent = m_PrefabRoot;
					if(lPrev) {
						lInstance.SetActive(true);
						lPrefab.gameObject.SetActive(true);
					}
					// Combined once, at creation; later calls return the already combined
					// instance.
					Combine(lResourcePath, lInstance);
					m_PrefabInstances.Add(lResourcePath, lInstance);
				}
				return lInstance;
			}

			UnityEngine.Object lObject;
			// Bundled assets are combined on every request, not just once; known paths the bundle
			// did not supply are loaded through the fallback adapter each time and are not cached.
			var lCached = m_LoadedAssets.TryGetValue(lResourcePath, out lObject);
			if (lCached) {
				Combine(lResourcePath, lObject);
				return lObject;
			} else {
				var lAsset = m_ProjectResourcesAdapter.Load(lResourcePath, lType);
				if(lAsset!=null) Combine(lResourcePath, lAsset);
				return lAsset;
			}
		}

		/// <summary>
		/// Each combiner sees the object and all loaded bundle assets; an error from one is logged
		/// and the rest still run.
		/// </summary>
		private void Combine(string lResourcePath, UnityEngine.Object lObject)
		{
			string lError;
			for (int i = 0; i < m_Combiners.Length; i++) {
				m_Combiners[i].OnProjectPrefabLoaded(lResourcePath, lObject, m_LoadedAssets, out lError);
				if(lError != null) Debug.LogError(lError);
			}
		}

		/// <summary>
		/// Reads the raw database list, so a path listed twice appears twice here even though only
		/// its first entry is served.
		/// </summary>
		public List<string> ListAllResourceFiles()
		{
			var lList = new List<string>(m_Database.m_ResourceFiles.Count);
			for (int i = 0; i < m_Database.m_ResourceFiles.Count; i++) {
				lList.Add(m_Database.m_ResourceFiles[i].m_ResourcePath);
			}
			return lList;
		}

		/// Quick encapsulation class to wrap around a resource adapter request and combine any found prefabs easily
		/// i.e. this is only for async loading scenarios and knows which files need combining
		private class DatabasePlayerViewRequest : IResourceAdapterRequest
		{
			/// <summary>
			/// The fallback request being awaited; it stays null when the answer came from the
			/// cache.
			/// </summary>
			private IResourceAdapterRequest m_WrappedRequest;
			private IEnumerator m_LoadJob;
			/// <summary>
			/// Kept so a wrapped request created later still receives the priority set before it
			/// existed.
			/// </summary>
			private int m_Priority;

			public DatabasePlayerViewRequest(DatabasePlayerView lParent, ResourceFile lFile, Type lType)
			{
				// Only creates the job; its steps run as IsDone is polled, so nothing loads until
				// the caller polls.
				m_LoadJob = Load(lParent, lFile, lType);
			}

			/// <summary>
			/// Follows the same steps as the synchronous Load, yielding while a fallback request is
			/// pending; Asset stays null until the job ends.
			/// </summary>
			private IEnumerator Load(DatabasePlayerView lParent, ResourceFile lFile, Type lType)
			{
				if(lFile.HasFlags(ResourceFile.eFlags.IsGameObject)) {
					GameObject lInstance;
					if(!lParent.m_PrefabInstances.TryGetValue(lFile.m_ResourcePath, out lInstance)) {
						WrappedRequest = lParent.m_ProjectResourcesAdapter.LoadAsync(lFile.m_ResourcePath, typeof(GameObject));
						while(!m_WrappedRequest.IsDone()) {
							yield return null;
						}
						if(lParent.m_PrefabInstances.TryGetValue(lFile.m_ResourcePath, out lInstance)) {
							Asset = lInstance;
							yield break;
						}
						var lPrefab = WrappedRequest.Asset as GameObject;
						if (lPrefab == null) {
							throw new Exception(string.Format("[AssetSeparator] Expected file at resource path as it was in database. File: {0} Database: {1}", lFile.m_ResourcePath, lParent.m_AssetBundleFullName));
						}
						var lPrev = lPrefab.gameObject.activeSelf;
						if(lPrev) {
							lPrefab.gameObject.SetActive(false);
						}
						lInstance = Instantiate(lPrefab);
						lInstance.name = lPrefab.name;
						lInstance.transform.parent = lParent.m_PrefabRoot;
						if(lPrev) {
							lInstance.SetActive(true);
							lPrefab.gameObject.SetActive(true);
						}
						lParent.Combine(lFile.m_ResourcePath, lInstance);
						lParent.m_PrefabInstances.Add(lFile.m_ResourcePath, lInstance);
					}
					Asset = lInstance;
				} else {
					UnityEngine.Object lObject;
					var lCached = lParent.m_LoadedAssets.TryGetValue(lFile.m_ResourcePath, out lObject);
					if (lCached) {
						lParent.Combine(lFile.m_ResourcePath, lObject);
						Asset = lObject;
					} else {
						WrappedRequest = lParent.m_ProjectResourcesAdapter.LoadAsync(lFile.m_ResourcePath, lType);
						while(!WrappedRequest.IsDone()) {
							yield return null;
						}
						if(WrappedRequest.Asset != null) lParent.Combine(lFile.m_ResourcePath, WrappedRequest.Asset);
						Asset = WrappedRequest.Asset;
					}
				}
			}

			// -------------------------------------------------------------------------- //

			public UnityEngine.Object Asset { get; private set; }
			public bool AllowSceneActivation { get; set; }

			/// <summary>
			/// Each call advances the job one step, and after the job ends it returns true from
			/// then on. Example: a cached bundled asset finishes on the first call.
			/// </summary>
			public bool IsDone()
			{
				if(m_LoadJob==null) return true;
				if(!m_LoadJob.MoveNext()) {
					m_LoadJob = null;
					return true;
				}
				return false;
			}

			public int Priority
			{
				get { return m_Priority; }
				set {
					m_Priority = value;
					if (m_WrappedRequest != null) m_WrappedRequest.Priority = m_Priority;
				}
			}

			private IResourceAdapterRequest WrappedRequest
			{
				get { return m_WrappedRequest; }
				set {
					m_WrappedRequest = value;
					// Each new wrapped request takes the stored priority at once.
					m_WrappedRequest.Priority = m_Priority;
				}
			}

			public float Progress()
			{
				if(WrappedRequest != null) return WrappedRequest.Progress();
				// With no wrapped request this calls IsDone, so reading Progress also advances the
				// job.
				return IsDone() ? 1 : 0;
			}
		}
	}
}
