/*
 * Keeps asset pools keyed by path, each under its own child GameObject. uniquePools holds every
 * pool once under its own path, while poolMap also holds alias paths from AddAssetPoolMap that
 * point at the same pool. Lookups go through poolMap, and bulk reset or destroy walks uniquePools.
 * UpdateInstanceCounts is a coroutine that steps each pool toward its target under a YieldTimer,
 * reports overall progress, and in Destroy mode removes pools whose target is zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrackAssetPoolGroup : MonoBehaviour
{
	[Flags]
	public enum UpdateType
	{
		Add = 0x1,
		Destroy = 0x2
	}

	public const UpdateType kUpdateTypeAll = UpdateType.Add | UpdateType.Destroy;

	private Dictionary<string, AssetPool> uniquePools = new Dictionary<string, AssetPool>();

	private Dictionary<string, AssetPool> poolMap = new Dictionary<string, AssetPool>();

	public AssetPool AddAssetPool(UnityEngine.Object pReference, string pResManAssetPath, int pTargetInstances)
	{
		Transform parentTransform = new GameObject(ResourceMan.ResMan.PrettyAssetName(pResManAssetPath)).transform;
		parentTransform.parent = base.transform;
		AssetPool assetPool = new AssetPool(pReference, pTargetInstances, parentTransform);
		// Dictionary.Add throws on a path that is already present in either map.
		uniquePools.Add(pResManAssetPath, assetPool);
		poolMap.Add(pResManAssetPath, assetPool);
		return assetPool;
	}

	public AssetPool AddAssetPool(IAssetFactory pAssFactory, string pResManAssetPath, int pTargetInstances = 0)
	{
		Transform parentTransform = new GameObject(ResourceMan.ResMan.PrettyAssetName(pResManAssetPath)).transform;
		parentTransform.parent = base.transform;
		AssetPool assetPool = new AssetPool(pAssFactory, pResManAssetPath, pTargetInstances, parentTransform);
		uniquePools.Add(pResManAssetPath, assetPool);
		poolMap.Add(pResManAssetPath, assetPool);
		return assetPool;
	}

	public void AddAssetPoolMap(string pOriginalResManPath, string pLinkedResManPath)
	{
		AssetPool value;
		// An alias is added only when the original path owns a pool and the alias path is not
		// already taken; otherwise the call does nothing.
		if (uniquePools.TryGetValue(pOriginalResManPath, out value) && !poolMap.ContainsKey(pLinkedResManPath))
		{
			poolMap.Add(pLinkedResManPath, value);
		}
	}

	public void ResetAllTargetInstances()
	{
		using (Dictionary<string, AssetPool>.Enumerator enumerator = uniquePools.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				// A zero target marks a pool for removal by the next UpdateInstanceCounts run that
				// includes Destroy.
				enumerator.Current.Value.targetInstanceCount = 0;
			}
		}
	}

	public void ResetHighWatermarkUsage()
	{
		using (Dictionary<string, AssetPool>.Enumerator enumerator = uniquePools.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				enumerator.Current.Value.ResetHighWatermark();
			}
		}
	}

	private bool ShouldUpdate(UpdateType pUpdateType, int pInstancesToBuild)
	{
		// instancesToBuild is signed, with Add matching positive values and Destroy negative ones;
		// with Add only, -3 returns false.
		if (pInstancesToBuild == 0)
		{
			return false;
		}
		if ((pUpdateType & UpdateType.Add) == UpdateType.Add && pInstancesToBuild > 0)
		{
			return true;
		}
		if ((pUpdateType & UpdateType.Destroy) == UpdateType.Destroy && pInstancesToBuild < 0)
		{
			return true;
		}
		return false;
	}

	public IEnumerator UpdateInstanceCounts(UpdateType pUpdateType, YieldTimer pTimer, Action<float> pOnProgressReport = null)
	{
		List<string> emptyPoolKeys = new List<string>(poolMap.Count);
		int poolCounter = 0;
		using (Dictionary<string, AssetPool>.Enumerator enumerator = poolMap.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				AssetPool pool = enumerator.Current.Value;
				// Copied per pool so the progress callback uses this pool's index, not the
				// counter's later value.
				int pPoolCounter = poolCounter;
				if (ShouldUpdate(pUpdateType, pool.instancesToBuild))
				{
					IEnumerator poolE = pool.UpdateInstanceCount(pTimer, delegate(float progress)
					{
						if (pOnProgressReport != null)
						{
							// Scales this pool's own progress into the whole run: the third of
							// four pools at 0.5 reports (0.5 + 2) / 4 = 0.625.
							pOnProgressReport((progress + (float)pPoolCounter) / (float)poolMap.Count);
						}
					});
					while (poolE.MoveNext())
					{
						// Pool steps run back to back until the timer asks to yield, and then the
						// pool's current value is handed up.
						if (pTimer.ShouldYield())
						{
							yield return poolE.Current;
							pTimer.ResumedFromYield();
						}
					}
				}
				// Keys are collected here rather than removed, because the dictionary is being
				// enumerated; an alias path to an empty pool is collected too.
				if ((pUpdateType & UpdateType.Destroy) == UpdateType.Destroy && pool.targetInstanceCount == 0)
				{
					emptyPoolKeys.Add(enumerator.Current.Key);
				}
				poolCounter++;
				pTimer.ForceYield();
				if (pTimer.ShouldYield())
				{
					yield return new WaitForSeconds(0f);
					pTimer.ResumedFromYield();
				}
			}
		}
		for (int i = emptyPoolKeys.Count - 1; i >= 0; i--)
		{
			AssetPool value;
			// Only a pool's own path is in uniquePools, so its GameObject and pool are destroyed
			// once, and alias keys are only dropped from poolMap.
			if (uniquePools.TryGetValue(emptyPoolKeys[i], out value))
			{
				UnityEngine.Object.Destroy(value.parentTransform.gameObject);
				value.Destroy();
				uniquePools.Remove(emptyPoolKeys[i]);
			}
			poolMap.Remove(emptyPoolKeys[i]);
		}
	}

	public bool TryGetAssetPool(string pResManAsset, out AssetPool pPool)
	{
		return poolMap.TryGetValue(pResManAsset, out pPool);
	}

	public bool HasAssetPool(string pResManAsset)
	{
		return poolMap.ContainsKey(pResManAsset);
	}

	public AssetPool GetAssetPool(string pResManAsset)
	{
		// Throws KeyNotFoundException when the path is neither a pool's own path nor an alias.
		return poolMap[pResManAsset];
	}

	public Dictionary<string, AssetPool>.Enumerator GetUniquePoolsEnumerator()
	{
		return uniquePools.GetEnumerator();
	}

	public int GetUniquePoolsCount()
	{
		return uniquePools.Count;
	}

	public Dictionary<string, AssetPool>.Enumerator GetAssetPoolEnumerator()
	{
		return poolMap.GetEnumerator();
	}

	public void DestroyPools()
	{
		using (Dictionary<string, AssetPool>.Enumerator enumerator = uniquePools.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				enumerator.Current.Value.Destroy();
				UnityEngine.Object.Destroy(enumerator.Current.Value.parentTransform.gameObject);
			}
		}
		uniquePools.Clear();
		poolMap.Clear();
	}
}
