/*
 * Builds and serves pools of instantiated track assets, one pool group per theme, and logs their
 * load and creation timings. Pool groups must exist for every theme in a context
 * (CreatePoolGroupsForContext) before lookups, because GetAssetPool throws on a context theme that
 * has no group. AddAssetPool walks a context from its latest theme back to the first, loads the
 * asset (or all its numbered variations) from the first theme whose ResourceMan holds the file,
 * and registers one pool under the base path. TryTakeAsset and TakeAsset then resolve a path
 * through the same backward search and hand out a token from the matched pool. The coroutines
 * share a YieldTimer that decides when to return control to Unity, so long loads can be spread
 * across frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using BrivaRo;
using BrivaRo.TalnoDex;
using Object = UnityEngine.Object;

// Defines the concept of returning references to assets in their fully instantiated form,
// from a collective source or factory.  Equipped with the Context (Theme), resource path (AssetPath) and instantiation parameters,
// a matching object reference will be returned.
// Stats may be computed for the enumeration of references in the factory objects searched.
public class PooledAssetProvider : MonoBehaviour, IThemedAssetProvider
{
	/// <summary>
	/// One log row: a pool paired with the asset path and the theme key it was found under.
	/// </summary>
	public class AssetEntry
	{
		public string assetPath;
		public string theme;

		public AssetPool pool;
	}

	/// <summary>
	/// Keyed by theme name; CreatePoolGroup uses Dictionary.Add, so each theme can have only one
	/// group.
	/// </summary>
	private Dictionary<string, TrackAssetPoolGroup> themedPools = new Dictionary<string, TrackAssetPoolGroup>();

	[ContextMenu("Log Asset Instantiate times")]
	public void LogAssetInstantiateTimes(bool pBriefAssetNames = false, int pMaxEntries = int.MaxValue)
	{
		LogAssetTimes("Asset average INSTANTIATION Times", GetInstantiateTime, pBriefAssetNames, pMaxEntries);
	}

	[ContextMenu("Log Asset load times")]
	public void LogAssetLoadTimes(bool pBriefAssetNames = false, int pMaxEntries = int.MaxValue)
	{
		LogAssetTimes("Asset max LOAD Times", GetLoadTime, pBriefAssetNames, pMaxEntries);
	}

	private float GetInstantiateTime(AssetPool pPool)
	{
		return pPool.averageCreateTime;
	}

	private float GetLoadTime(AssetPool pPool)
	{
		// Returns 0 when the pool's factory is not a TrackAssetFactory.
		return (pPool.assetFactory as TrackAssetFactory)?.MaxReferenceLoadTime ?? 0f;
	}

	/// <summary>
	/// Sorts every pool by the given time, slowest first, and writes one Debug.Log block listing
	/// the loaded themes and then one row per asset.
	/// </summary>
	private void LogAssetTimes(string pTitle, Func<AssetPool, float> pGetTimeFunc, bool pBriefAssetNames = false, int pMaxEntries = int.MaxValue)
	{
		List<AssetEntry> lSortedAssetEntries = CompileAssetEntries();
		lSortedAssetEntries = lSortedAssetEntries.OrderByDescending(entry => pGetTimeFunc(entry.pool)).ToList();
		StringBuilder lStrBldr = new StringBuilder();
		lStrBldr.AppendLine(pTitle + ":" + lSortedAssetEntries.Count);
		lStrBldr.Append("  Loaded Themes: ");
		foreach (KeyValuePair<string, TrackAssetPoolGroup> pair in themedPools)
		{
			lStrBldr.Append(" " + pair.Key);
		}
		lStrBldr.AppendLine();
		for (int i = 0; i < lSortedAssetEntries.Count; i++)
		{
			AssetEntry entry = lSortedAssetEntries[i];
			// Times are in seconds; for example 0.0123 becomes "     12.30", right-aligned in ten
			// characters with two decimals.
			string lTimeStr = string.Format("{0,10:0.00}", pGetTimeFunc(entry.pool) * 1000);
			string lPadding = string.Empty;
			// Pads the theme to 15 characters so asset names line up; a 6-letter theme gets 9
			// spaces, and a theme of 15 or more letters gets none.
			while (lPadding.Length < 15 - entry.theme.Length)
			{
				lPadding += " ";
			}
			string lAssetName = pBriefAssetNames ? ResourceMan.ResMan.PrettyAssetName(entry.assetPath) : entry.assetPath;
			lStrBldr.AppendLine(string.Format(" {0} {1} ms {2}{3} {4}", i.ToString("d2"), lTimeStr, entry.theme, lPadding, lAssetName));
			if (i >= pMaxEntries && i < lSortedAssetEntries.Count)
			{
				lStrBldr.AppendLine(" ...and " + (lSortedAssetEntries.Count - pMaxEntries) + " more assets");
				break;
			}
		}
		Debug.Log(lStrBldr.ToString(), gameObject);
	}

	/// <summary>
	/// Flattens every group's unique pools into a list, tagging each with its group's theme key;
	/// order follows the dictionaries' enumeration.
	/// </summary>
	public List<AssetEntry> CompileAssetEntries()
	{
		List<AssetEntry> lAssetEntries = new List<AssetEntry>();
		foreach (KeyValuePair<string, TrackAssetPoolGroup> kvp in themedPools)
		{
			string lTheme = kvp.Key;
			TrackAssetPoolGroup lGroup = kvp.Value;
			Dictionary<string, AssetPool>.Enumerator lPools = lGroup.GetUniquePoolsEnumerator();
			while (lPools.MoveNext())
			{
				KeyValuePair<string, AssetPool> assetPoolPair = lPools.Current;
				AssetEntry lEntry = new AssetEntry
				{
					assetPath = assetPoolPair.Key,
					theme = lTheme,
					pool = assetPoolPair.Value
				};
				lAssetEntries.Add(lEntry);
			}
		}

		return lAssetEntries;
	}
	
	public Dictionary<string, TrackAssetPoolGroup>.Enumerator GetThemedPoolEnumerator()
	{
		return themedPools.GetEnumerator();
	}

	public TrackAssetPoolGroup[] GetThemedPoolGroups()
	{
		return themedPools.Values.ToArray();
	}

	public int themedPoolCount
	{
		get
		{
			return themedPools.Count;
		}
	}
	
	public bool TryGetAssetPoolGroup(string pTheme, out TrackAssetPoolGroup pPool)
	{
		return themedPools.TryGetValue(pTheme, out pPool);
	}

	/// <summary>
	/// Skips themes that already have a group, so calling it again with an overlapping context does
	/// not hit the duplicate-key throw in CreatePoolGroup.
	/// </summary>
	public void CreatePoolGroupsForContext(ResourceMan.Context pThemeContext)
	{
		for (int i = 0; i < pThemeContext.count; i++)
		{
			TrackAssetPoolGroup lGroup;
			if (!TryGetAssetPoolGroup(pThemeContext[i], out lGroup))
			{
				CreatePoolGroup(pThemeContext[i]);
			}
		}
	}

	public TrackAssetPoolGroup CreatePoolGroup(string theme)
	{
		// The group lives on its own child GameObject under this provider.
		TrackAssetPoolGroup lGroup = new GameObject("PoolGroup:" + theme).AddComponent<TrackAssetPoolGroup>();
		lGroup.transform.parent = transform;
		themedPools.Add(theme, lGroup);
		return lGroup;
	}

	public void ResetAllTargetInstances()
	{
		var lIter = themedPools.GetEnumerator();
		while (lIter.MoveNext())
		{
			lIter.Current.Value.ResetAllTargetInstances();
		}
	}

	/// <summary>
	/// Drives each group's instance-count coroutine in turn, returning to Unity only when the
	/// shared timer asks and otherwise stepping on in the same frame.
	/// </summary>
	public System.Collections.IEnumerator UpdatePoolInstanceCounts(TrackAssetPoolGroup.UpdateType pUpdateType, YieldTimer pYieldTimer, Action<float> pOnProgressReport = null)
	{
		var lIter = themedPools.GetEnumerator();
		int i = 0;
		while (lIter.MoveNext())
		{
			TrackAssetPoolGroup lGroup = lIter.Current.Value;
			// Progress is spread evenly across groups: halfway through the second of four groups
			// reports (1 + 0.5) / 4 = 0.375.
			var lCoroutine = lGroup.UpdateInstanceCounts(pUpdateType, pYieldTimer, (progress) => pOnProgressReport?.Invoke((i + progress) / themedPools.Count));

			while (lCoroutine.MoveNext())
			{
				if (pYieldTimer.ShouldYield())
				{
					yield return lCoroutine.Current;
					pYieldTimer.ResumedFromYield();
				}
			}
			i++;
		}
	}

	/// <summary>
	/// Returns false only when no theme in the context has a pool for the path; an exhausted pool
	/// returns true with a null token, which is how TakeAsset tells the two apart.
	/// </summary>
	public bool TryTakeAsset(string pAssetPath, ResourceMan.Context pContext, out AssetToken pAssetToken)
	{
		AssetPool lPool;
		string lTheme;
		if (!GetAssetPool(pAssetPath, pContext, out lPool, out lTheme))
		{
			pAssetToken = null;
			return false;
		}

		if (lPool.freeInstances > 0)
		{
			pAssetToken = lPool.Take();
			return true;
		}
		else
		{
			pAssetToken = null;
			return true;
		}
	}

	public bool GetAssetPool(string pAssetPath, ResourceMan.Context pContext, out AssetPool pPool, out string pTheme)
	{
		//NOTE: Pool Groups mirror the layers in ResourceMan, and requests must always search from the LATEST theme (i.e. the World theme)
		//back to the Common theme.  For this reason, loop backward from end to front.
		System.Text.StringBuilder lBldr;
		// The first theme, counting from the end, whose group has the path wins, so a later
		// theme's version hides an earlier one.
		for (int i = pContext.count - 1; i >= 0; i--)
		{
			TrackAssetPoolGroup lGroup;
			if (!themedPools.TryGetValue(pContext[i], out lGroup))
			{
				lBldr = new System.Text.StringBuilder();
				foreach (string key in themedPools.Keys)
				{
					lBldr.Append(key + ", ");
				}
				throw new System.Exception("Fatal error; Asset:" + pAssetPath + " requested of theme:" + pContext + " but this theme context doesn't exist in the built ThemePoolGroups:" + lBldr.ToString());
			}

			if (!lGroup.TryGetAssetPool(pAssetPath, out pPool))
			{
				continue;
			}
			else
			{
				pTheme = pContext[i];
				return true;
			}
		}
		pPool = null;
		pTheme = null;
		return false;
	}

	/// <summary>
	/// Reports the three failure cases (empty path, no pool, pool exhausted) as errors; in each one
	/// the token comes back null.
	/// </summary>
	public void TakeAsset(string pAssetPath, ResourceMan.Context pContext, out AssetToken pAssetToken)
	{
		if (string.IsNullOrEmpty(pAssetPath))
		{
			Debug.LogError("[TrackBuilder] ThemePoolGroup.Take: Expected non-null AssetPath to Take", gameObject);
			pAssetToken = null;
			return;
		}

		if (!TryTakeAsset(pAssetPath, pContext, out pAssetToken))
		{
			Debug.LogError("[TrackBuilder] ThemePoolGroup: Expected: " + pAssetPath + " to be built. context:" + pContext, gameObject);
			return;
		}

		if (pAssetToken == null)
		{
			Debug.LogError("[TrackBuilder] ThemePoolGroup: Asset Pool exhausted for Asset:" + pAssetPath + " in context: " + pContext + " You need to increase pool sizes, or check assets are being returned", gameObject);
		}
	}

	/// <summary>
	/// Runs AddAssetPool to completion in the calling frame: NeverYield makes the loads
	/// synchronous, and the loop simply steps past any yield.
	/// </summary>
	public AssetPool AddAssetPoolImmediately(ResourceMan.Context pThemeContext, string pResManPath)
	{
		AssetPool retvalue = null;
		var lCoroutine = AddAssetPool(pThemeContext, pResManPath, YieldTimer.NeverYield, (pool) => retvalue = pool);
		while (lCoroutine.MoveNext());
		return retvalue;
	}

	public System.Collections.IEnumerator AddAssetPool(ResourceMan.Context pThemeContext, string pResManPath, YieldTimer pYieldTimer, System.Action<AssetPool> pOnComplete)
	{
		// Loads go async whenever the timer's budget is smaller than NeverYield's.
		bool asyncLoads = pYieldTimer.maxProcessTime < YieldTimer.NeverYield.maxProcessTime;

		AssetPool pool = null;
		// Searches from the latest theme back, so the newest theme that holds the file supplies
		// the asset.
		for (int i = pThemeContext.count - 1; i >= 0; i--)
		{
			string theme = pThemeContext[i];
			if (ResourceMan.ResMan.Instance.HasFile(theme, pResManPath))
			{
				TrackAssetPoolGroup outGroup;
				bool foundPoolGroup = TryGetAssetPoolGroup(theme, out outGroup);
				if (outGroup.TryGetAssetPool(pResManPath, out pool))
				{
					//We already have a pool of the correct name, just break
					break;
				}

				//Attempt to load the base-asset
				List<float> lLoadTimes = new List<float>();
				// A result of -1 marks a path with no variation number, which is loaded as a
				// single asset.
				if (TrackSystemHelper.GetAssetPathVariation(pResManPath) == -1)
				{
					var lLoadStartTime = Time.realtimeSinceStartup;

					Object reference;
					if (asyncLoads)
					{
						var lLoadOp = ResourceMan.ResMan.Instance.LoadObjectWithThemeAsync(theme, pResManPath, typeof(Object));
						// Waits one frame per check until the async load finishes, forcing a yield
						// each time.
						while (!lLoadOp.IsDone())
						{
							pYieldTimer.ForceYield();
							yield return null;
							pYieldTimer.ResumedFromYield();
						}
						reference = lLoadOp.Asset;
					}
					else
					{
						reference = ResourceMan.ResMan.Instance.LoadObjectWithTheme<Object>(theme, pResManPath);
					}

					
					lLoadTimes.Add(Time.realtimeSinceStartup - lLoadStartTime);

					TrackAssetFactory lFactory = new TrackAssetFactory(new Object[] { reference }, lLoadTimes);
					pool = outGroup.AddAssetPool(lFactory, pResManPath);
					break;
				}
				else //Attempt to load all variants of the asset
				{
					List<Object> variationObj = new List<Object>();

					List<string> variationPaths = new List<string>();
					// Probes variation numbers 0 to 9 and loads each one that exists in this
					// theme; missing numbers are skipped.
					for (int v = 0; v < 10; v++)
					{
						string lVariationPath;
						TrackSystemHelper.SetAssetPathVariation(pResManPath, v, out lVariationPath);

						if (ResourceMan.ResMan.Instance.HasFile(theme, lVariationPath))
						{
							var lLoadStartTime = Time.realtimeSinceStartup;

							Object reference;
							if (asyncLoads)
							{
								var lLoadOp = ResourceMan.ResMan.Instance.LoadObjectWithThemeAsync(theme, lVariationPath, typeof(Object));
								while (!lLoadOp.IsDone())
								{
									pYieldTimer.ForceYield();
									yield return null;
									pYieldTimer.ResumedFromYield();
								}
								reference = lLoadOp.Asset;
							}
							else
							{
								reference = ResourceMan.ResMan.Instance.LoadObjectWithTheme<Object>(theme, lVariationPath);
							}

							variationObj.Add(reference);
							variationPaths.Add(lVariationPath);
							lLoadTimes.Add(Time.realtimeSinceStartup - lLoadStartTime);
						}

						if (pYieldTimer.ShouldYield())
						{
							yield return new WaitForSeconds(0f);
							pYieldTimer.ResumedFromYield();
						}
					}

					//Create an asset pool for the un-modified file
					TrackAssetFactory lFactory = new TrackAssetFactory(variationObj, lLoadTimes);
					pool = outGroup.AddAssetPool(lFactory, pResManPath);

					for (int v = 0; v < variationPaths.Count; v++)
					{
						//We're going to map all these variations back to the original path, so all references by the same name will share a pool.
						//NOTE: We actually additionally perform further sharing on the factory level.  That is, the variations will share the same asset factory
						//This should best reduce the memory footprint of variations.
						if (variationPaths[v] != pResManPath)
						{
							outGroup.AddAssetPoolMap(pResManPath, variationPaths[v]);
						}
					}
					break;
				}
			}

			// Reached only when this theme lacks the file, before moving on to the previous theme.
			if (pYieldTimer.ShouldYield())
			{
				yield return new WaitForSeconds(0f);
				pYieldTimer.ResumedFromYield();
			}
		}

		// Receives null when no theme in the context holds the file.
		if (pOnComplete != null)
		{
			pOnComplete.Invoke(pool);
		}
	}
}
