using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using BrivaRo.LorraNor;
using BrivaRo.LorraNor.Modules;
using BrivaRo.TalnoDex;
using Object = UnityEngine.Object;
using DatabasePlayerView = BrivaRo.LorraNor.Modules.AssetSeparatorModule.DatabasePlayerView;

// Contains the state of a theme
// - if it uses a bundle
// - the progress of the bundle being downloaded & cached locally
// - The progress of the bundle being loaded and assets being loaded
public class ThemeManager : SingletonMonoBehaviour<ThemeManager>
{
	[System.Serializable]
	public class ThemeState
	{
		public ThemeData m_ThemeData;
		public DatabasePlayerView m_BundleDatabase;

		public enum eAvailability
		{
			Undownloaded, Cached, Loaded
		}

		public bool UsesBundles()
		{
			return m_BundleDatabase != null;
		}

		public bool IsCached()
		{
			return !UsesBundles() ||
				SingletonMonoBehaviour<AssetBundleManager>.Instance.GetLoadedState(m_ThemeData.m_AssetBundleFullName) != AssetBundleManager.LoadedState.Undownloaded;
		}

		public bool AreAssetsLoaded()
		{
			return !UsesBundles() || m_BundleDatabase.BundleAssetState == DatabasePlayerView.eBundleAssetState.LoadedAndReady;
		}
	}

	[System.Serializable]
	public struct ThemeData
	{
		public string m_ThemeName;
		public string m_AssetBundleFullName;
	}


	[Tooltip("Editor only. For quickly iterating changes in the editor")]
	[SerializeField]
	private bool m_DebugDontUseBundleAssets;

	[SerializeField]
	private int m_AssetBundleDownloadQueueId;

	[SerializeField]
	[ResourceMan.ResManThemePopup]
	public string[] m_AssetBundledThemes;

	#region Load Assets from a Theme
	private Dictionary<string, ThemeState> m_ThemeStates;


	private bool DebugSkipAssetBundles
	{
		get
		{
#if UNITY_EDITOR
			return m_DebugDontUseBundleAssets;
#else
			return false;
#endif
		}
	}

	// Check if all themes are cached on phone ready to use:
	public bool IsThemeDescriptorAvailable(EndlessThemeDescriptor lDescriptor)
	{
		var lContext = lDescriptor.GetSubTheme(GameController.Instance.GetActiveThemePackage().endlessThemePackage).themeContext;
		var lContextAlt = lDescriptor.GetSubTheme(GameController.Instance.GetActiveThemePackage().endlessThemePackage).themeContextAlt;
		return IsThemeContextAvailable(lContext) && IsThemeContextAvailable(lContextAlt);
	}

	public string[] GetThemesToDownload()
	{
		List<string> lThemesToDownload = new List<string>();
		foreach(var lState in m_ThemeStates)
		{
			if (!lState.Value.UsesBundles())
			{
				continue;
			}

			if (!lState.Value.IsCached())
			{
				lThemesToDownload.Add(lState.Key);
			}
		}

		return lThemesToDownload.ToArray();
	}

	public static void GetThemesToLoad(EndlessThemeDescriptor pLoadTheme, EndlessThemePackage pThemePackage, out List<string> pLoadThemes)
	{
		List<string> lUnloadThemes;
		GetThemesToLoadAndUnload(null, pLoadTheme, pThemePackage, out pLoadThemes, out lUnloadThemes);
	}

	// Fill out two lists:
	// Set of all the themes that need to be loaded before we can load the the current and boss themes
	// Set of all themes that need to be unloaded once we've loaded the current and boss themes
	public static void GetThemesToLoadAndUnload(EndlessThemeDescriptor pUnloadTheme, EndlessThemeDescriptor pLoadTheme, EndlessThemePackage pThemePackage, out List<string> pLoadThemes, out List<string> pUnloadThemes)
	{
		ResourceMan.Context[] lLoadContexts = new ResourceMan.Context[]
		{
			pThemePackage.coreThemeContext,
            GameController.Instance.GetActiveThemePackage().bossThemePackage.themeContext,
			pLoadTheme.GetSubTheme(pThemePackage).themeContext,
			pLoadTheme.GetSubTheme(pThemePackage).themeContextAlt,
		};

		ResourceMan.Context[] lUnloadContexts;
		if (pUnloadTheme != null)
		{
			lUnloadContexts = new ResourceMan.Context[]
			{
				pUnloadTheme.GetSubTheme(pThemePackage).themeContext,
				pUnloadTheme.GetSubTheme(pThemePackage).themeContextAlt,
			};
		}
		else
		{
			lUnloadContexts = new ResourceMan.Context[]
			{
			};
		}

		pLoadThemes = new List<string>();
		for (int i = 0; i < lLoadContexts.Length; i++)
		{
			ResourceMan.Context lContext = lLoadContexts[i];
			for (int lContextI = 0; lContextI < lContext.count; lContextI++)
			{
				if (!pLoadThemes.Contains(lContext[lContextI]))
				{
					pLoadThemes.Add(lContext[lContextI]);
				}
			}
		}

		pUnloadThemes = new List<string>();
		for (int i = 0; i < lUnloadContexts.Length; i++)
		{
			ResourceMan.Context lContext = lUnloadContexts[i];
			for (int lContextI = 0; lContextI < lContext.count; lContextI++)
			{
				if (!pUnloadThemes.Contains(lContext[lContextI]) &&
					!pLoadThemes.Contains(lContext[lContextI])	//don't unload en-route themes!
					)
				{
					pUnloadThemes.Add(lContext[lContextI]);
				}
			}
		}
	}

	public bool IsThemeContextAvailable(ResourceMan.Context lContext)
	{
		for (int themeIndex = 0; themeIndex < lContext.count; themeIndex++)
		{
			ThemeState lState;
			if (m_ThemeStates.TryGetValue(lContext[themeIndex], out lState))
			{
				if (!DebugSkipAssetBundles && !lState.IsCached())
				{
					return false;
				}
			}
			else
			{
				// theme isn't even acknowledged
				return false;
			}
		}
		return true;
	}


	public void Initialise(string[] lThemes, ThemeAssetBundleData lBundleData)
	{
		if (AssetBundleManager.Instance.AssetBundleManifestObject == null)
		{
			Debug.LogError("Too early to load themes");
			return;
		}

		m_ThemeStates = new Dictionary<string, ThemeState>();

		// initially create a resman in non-asset-bundle mode. 
		ResourceMan.ResMan.Instance = new ResourceMan.ResMan(false);

		bool lLoadFromResources = false;

		for (int i = 0; i < lThemes.Length; i++)
		{
			// Create theme state
			// - also creates an adapter into a bundle.

			if (m_ThemeStates.ContainsKey(lThemes[i]))
			{
				Debug.LogError("Did not expect duplicate themes to load");
				continue;
			}

			ThemeData lThemeData = new ThemeData();
			lThemeData.m_ThemeName = lThemes[i];

			var lThemeBundleEntry = lBundleData.FindEntryForTheme(lThemes[i]); // the bundle the theme is located in
			if (lThemeBundleEntry != null)
			{
				lThemeData.m_AssetBundleFullName = lThemeBundleEntry.assetBundleName;
				Log(string.Format("Theme: {0} set to use asset bundle: {1}", lThemeData.m_ThemeName, lThemeData.m_AssetBundleFullName));
			}
			else
			{
				lThemeData.m_AssetBundleFullName = null;
				Log("Theme doesn't use asset bundles:" + lThemeData.m_ThemeName);
			}
			DatabasePlayerView lBundleDatabase;
			if (lLoadFromResources || string.IsNullOrEmpty(lThemeData.m_AssetBundleFullName))
			{
				// no bundle at all
				lBundleDatabase = null;
			}
			else
			{
				// Create an asset for database & helper classes...
				bool lLeaveOnCompleteSubBundles = false; // these assets should NOT be available for general assets to use since they belong to special theme databases
				lBundleDatabase = DatabasePlayerView.CreateAndInitialise(lThemeData.m_ThemeName, lLeaveOnCompleteSubBundles);
				lBundleDatabase.transform.parent = transform; // put it in our game object.
			}
			var lThemeState = new ThemeState()
			{
				m_ThemeData = lThemeData,
				m_BundleDatabase = lBundleDatabase,
			};
			m_ThemeStates.Add(lThemeState.m_ThemeData.m_ThemeName, lThemeState);

			// now give the database to the resource manager so it can query the data when we load assets:

			if (lThemeState.UsesBundles())
			{
				ResourceMan.ResMan.Instance.LoadThemeIndex(lThemeState.m_ThemeData.m_ThemeName, new ResManBundleAdapter(lThemeState.m_ThemeData.m_ThemeName, lThemeState.m_BundleDatabase));
			}
			else
			{
				ResourceMan.ResMan.Instance.LoadThemeIndex(lThemeState.m_ThemeData.m_ThemeName, null); // null == load normally
			}


		}

		if (lLoadFromResources)
		{
			LogError(" *** LOADING THEMES FROM RESOURCES - IGNORING BUNDLES **** ");
		}

		Log("Loaded ResMan Theme Indexes: " + string.Join(", ", lThemes));
	}

	public ThemeState GetThemeState(string lTheme)
	{
		ThemeState lState;
		if (m_ThemeStates.TryGetValue(lTheme, out lState))
		{
			return lState;
		}
		return null;
	}

	// Loads asset bundles for all themes. This requires a cache/download to happen
	// This may take an amount of time so it is run as a coroutine, a few jobs at a time.
	// When it is all complete the asset bundle will be immediately unloaded, leaving the loaded copied gameobjects ready.
	// lConcurrentLoads = 1 just loads one theme bundle at a time.
	public IEnumerator LoadThemeAssets(string[] lThemes, int lConcurrentLoads = 1, System.Action<float> lOnProgress = null)
	{
		List<ThemeState> lStatesToLoad = new List<ThemeState>();
		for (int i = 0; i < lThemes.Length; i++)
		{
			var lState = m_ThemeStates[lThemes[i]];
			if (lState.UsesBundles() && !lState.AreAssetsLoaded())
			{
				lStatesToLoad.Add(lState);
			}
		}
		int lTotalJobs = lStatesToLoad.Count;

		List<LoadThemeJob> lPendingJobs = new List<LoadThemeJob>();

		int lQueue;
		if (lConcurrentLoads == 1)
		{
			lQueue = m_AssetBundleDownloadQueueId;
		}
		else
		{
			lQueue = -1;
		}
		for (int i = 0; i < lStatesToLoad.Count; i++)
		{
			var lJob = new LoadThemeJob();
			lJob.Initialise(lStatesToLoad[i], lQueue);
			lPendingJobs.Add(lJob);
		}

		List<LoadThemeJob> lCurrentJobs = new List<LoadThemeJob>();

		List<LoadThemeJob> lCompleteJobs = new List<LoadThemeJob>();
		while (lCompleteJobs.Count != lTotalJobs)
		{
			while (lPendingJobs.Count > 0 && lCurrentJobs.Count < lConcurrentLoads)
			{
				lCurrentJobs.Add(lPendingJobs[0]);
				lPendingJobs.RemoveAt(0);
			}

			float lTotalProgress = 0;
			for (int i = lCurrentJobs.Count - 1; i >= 0; i--)
			{
				if (lCurrentJobs[i].m_Job.MoveNext())
				{
					lTotalProgress += lCurrentJobs[i].m_Progress;
				}
				else
				{
					lCompleteJobs.Add(lCurrentJobs[i]);
					lCurrentJobs.RemoveAt(i);
				}
			}

			lTotalProgress += lCompleteJobs.Count;

			if (lOnProgress != null)
			{
				lOnProgress(lTotalProgress / lTotalJobs);
			}
			yield return null;
		}
	}

	public IEnumerator LoadThemeAssets(ThemeState lThemeState, int lQueue, Action<float> lOnProgress)
	{
		if (!lThemeState.UsesBundles())
		{
			Log("This theme doesn't use a bundle. No need to load it " + lThemeState.m_ThemeData.m_ThemeName);
			yield break;
		}
		if (!lThemeState.IsCached())
		{
			LogError("This theme's bundle needs downloading first " + lThemeState.m_ThemeData.m_ThemeName);
			yield break;
		}
		if (lThemeState.AreAssetsLoaded())
		{
			Log("This theme is already loaded! " + lThemeState.m_ThemeData.m_ThemeName);
			yield break;
		}

		float lStartedTime = Time.realtimeSinceStartup;
		Log("Load asset bundle");

		// LOAD THE ASSET BUNDLE
		string lError;
		var lAssetBundle = AssetBundleManager.Instance.GetLoadedAssetBundle(lThemeState.m_ThemeData.m_AssetBundleFullName, out lError);
		if (lAssetBundle == null)
		{
			var lAssetBundleLoadOp = AssetBundleManager.Instance.LoadAssetBundle(lThemeState.m_ThemeData.m_AssetBundleFullName, lQueue);
			while (!lAssetBundleLoadOp.IsDone())
			{
				lOnProgress(0.3f * lAssetBundleLoadOp.Progress());
				yield return null;
			}
		}
		else
		{
			LogError("Did not expect Asset bundle to be already loaded. It should have got unloaded immediately after loading theme:" + lThemeState.m_ThemeData.m_ThemeName);
		}


		// Record time of preloading bundles

		float lBundleLoadedTime = Time.realtimeSinceStartup - lStartedTime;
		lStartedTime = Time.realtimeSinceStartup;

		Log("Load bundle assets");

		// LOAD ASSETS FROM THE BUNDLE
		var lLoadBundleAssetsIter = lThemeState.m_BundleDatabase.LoadAssetsFromBundle(lThemeState.m_ThemeData.m_AssetBundleFullName, lQueue,
			delegate(float lProgress)
			{
				if (lOnProgress != null)
				{
					lOnProgress(0.3f + lProgress * 0.7f);
				}
			});

		while (lLoadBundleAssetsIter.MoveNext())
		{
			yield return null;
		}

		float lAssetsLoadedTime = Time.realtimeSinceStartup - lStartedTime;
		lStartedTime = Time.realtimeSinceStartup;

		// UNLOAD THE BUNDLE (all assets now in-memory)
		AssetBundleManager.Instance.UnloadAssetBundle(lThemeState.m_ThemeData.m_AssetBundleFullName);

		float lBundleUnloaded = Time.realtimeSinceStartup - lStartedTime;

		Log(string.Format("Loaded bundle assets for theme: {0} Loaded bundle in {1} Loaded assets in {2} Unloaded bundle in {3}", lThemeState.m_ThemeData.m_ThemeName, 
			lBundleLoadedTime, lAssetsLoadedTime, lBundleUnloaded));

	}

	public void LogBundleStates()
	{
		StringBuilder lBundlelessStates = new StringBuilder();
		StringBuilder lLoadedStates = new StringBuilder();
		StringBuilder lCachedStates = new StringBuilder();
		StringBuilder lUndownloadedStates = new StringBuilder();

		foreach (var lThemeStatesPair in m_ThemeStates)
		{
			var lThemeState = lThemeStatesPair.Value;

			StringBuilder lSB;

			if (!lThemeState.UsesBundles())
			{
				lSB = lBundlelessStates;
			}
			else if (lThemeState.AreAssetsLoaded())
			{
				lSB = lLoadedStates;
			}
			else if (lThemeState.IsCached())
			{
				lSB = lCachedStates;
			}
			else
			{
				lSB = lUndownloadedStates;
			}

			lSB.AppendFormat("{0}\n", lThemeState.m_ThemeData.m_ThemeName);
		}

		Log(string.Format("THEME STATES:\nNon-bundled:\n{0}\nLoaded:\n{1}\nCached:\n{2}\nNeeds Downloading:\n{3}", lBundlelessStates.ToString(),
			lLoadedStates.ToString(), lCachedStates.ToString(), lUndownloadedStates.ToString()));


	}
	public void UnloadThemeAssets(ThemeState lState)
	{
		if (lState.UsesBundles() && lState.m_BundleDatabase.BundleAssetState == DatabasePlayerView.eBundleAssetState.LoadedAndReady)
		{
			lState.m_BundleDatabase.UnloadBundleAssets();
		}
	}


	bool m_SkipDownloadPending;
	public void SkipDownload()
	{
		m_SkipDownloadPending = true;
		Log("Skip download pressed");
	}

	
	// Download the asset bundles for all themes that aren't cached yet.
	// Each bundle is downloaded in a queue
	// will return an error by calling lOnError
	public IEnumerator DownloadThemes(System.Action<float> lOnProgress, System.Action lOnError = null)
	{
		m_SkipDownloadPending = false;

		var lThemesToDownload = GetThemesToDownload();
		for (int i = 0; i < lThemesToDownload.Length; i++)
		{
			var lState = GetThemeState(lThemesToDownload[i]);
			var lAssetBundleLoadOp = AssetBundleManager.Instance.LoadAssetBundle(lState.m_ThemeData.m_AssetBundleFullName, m_AssetBundleDownloadQueueId);
			while (true)
			{
				// error?
				string lDownloadError = AssetBundleManager.Instance.GetDownloadError(lState.m_ThemeData.m_AssetBundleFullName);
				if (!string.IsNullOrEmpty(lDownloadError))
				{
					LogError(string.Format("[ThemeMgr] Error downloading bundle: {0} Error:{1}", lState.m_ThemeData.m_AssetBundleFullName, lDownloadError));
					if (lOnError != null)
					{
						lOnError();
					}
					yield break;
				}

				// progress?
				float lDownloadProgress = AssetBundleManager.Instance.GetLoadingProgress(lState.m_ThemeData.m_AssetBundleFullName);
				if (lOnProgress != null)
				{
					lOnProgress((i + lDownloadProgress) / lThemesToDownload.Length);
				}

				if (m_SkipDownloadPending)
				{
					Log("Skipping downloads during download of " + lState.m_ThemeData.m_AssetBundleFullName);
					m_SkipDownloadPending = false;
					AssetBundleManager.Instance.UnloadAssetBundle(lState.m_ThemeData.m_AssetBundleFullName);
					yield break;
				}

				// done?
				if (AssetBundleManager.Instance.GetLoadedState(lState.m_ThemeData.m_AssetBundleFullName) == AssetBundleManager.LoadedState.UsingBundle)
				{
					break;
				}

				yield return null;
			}

			// got it - cached now. Unload so we don't waste memory
			string lError;
			var lLoadedBundle = AssetBundleManager.Instance.GetLoadedAssetBundle(lState.m_ThemeData.m_AssetBundleFullName, out lError);
			if (lLoadedBundle == null)
			{
				LogError(string.Format("[ThemeMgr] Error downloading bundle for theme: {0} Error:{1}", lThemesToDownload[i], lError));
				if (lOnError != null)
				{
					lOnError();
				}
				yield break;
			}

			AssetBundleManager.Instance.UnloadAssetBundle(lState.m_ThemeData.m_AssetBundleFullName);
		}
	}

	#endregion

	private class LoadThemeJob
	{
		public IEnumerator m_Job;
		public float m_Progress;

		public void Initialise(ThemeState lState, int lQueue)
		{
			m_Job = ThemeManager.Instance.LoadThemeAssets(lState, lQueue, (float lProgress) =>
				{
					m_Progress = lProgress;
				});
		}
	}

	private static void Log(string lMsg)
	{
		MoonBug.Log("[ThemeMgr] " + lMsg);
	}
	private static void LogError(string lMsg)
	{
		MoonBug.LogError("[ThemeMgr] " + lMsg);
	}
}
