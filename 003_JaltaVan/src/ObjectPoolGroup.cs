using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Maintains AssetPools sorted by type.
/// 
/// Note: Because Unity doesn't support Type as a serializable member, pools are created at runtime (at this time)
/// and can't be created from editor values.
/// </summary>
public class ObjectPoolGroup : MonoBehaviour
{
	Dictionary<Type, AssetPool> assetPools = new Dictionary<Type, AssetPool>();
	
	public AssetPool AddAssetPool(Type pType, UnityEngine.Object pReferenceObject, int pTargetInstances)
	{
		// Create a game object to hold the assets in the pool, and make it a child of the group
		Transform poolGroup = new GameObject(pReferenceObject.name).transform;
		poolGroup.parent = transform;

		// Create a new asset pool from the reference object
		AssetPool assetPool = new AssetPool(pReferenceObject, pTargetInstances, poolGroup);
		
		// Add it
		assetPools.Add(pType, assetPool);
		
		return assetPool;
	}
	
	public System.Collections.IEnumerator UpdateInstanceCounts(YieldTimer pTimer, Action<float> pOnProgressReport = null)
	{
		int steps = 0;
		var assetPoolEnumerator = assetPools.GetEnumerator();
		while(assetPoolEnumerator.MoveNext())
		{
			AssetPool pool = assetPoolEnumerator.Current.Value;
			
			// This is weird/gross we need to get around enumerator boundaries.
			var updateEnumerator = pool.UpdateInstanceCount(pTimer, (progress) => 
			{
				if(pOnProgressReport != null)
					pOnProgressReport((progress + steps) / (assetPools.Count));	
			});
			while(updateEnumerator.MoveNext())
			{
				if(pTimer.ShouldYield())
				{
					// Relinquish control
					yield return updateEnumerator.Current;
					pTimer.ResumedFromYield();
				}
			}
			
			steps++;
		}
	}

	public void ResetHighWatermarkUsage()
	{
		var assetPoolEnumerator = assetPools.GetEnumerator();
		while(assetPoolEnumerator.MoveNext())
		{
			assetPoolEnumerator.Current.Value.ResetHighWatermark();
		}
	}

	public Dictionary<Type, AssetPool>.Enumerator GetAssetPoolEnumerator()
	{
		return assetPools.GetEnumerator();
	}
	
	public bool TryGetAssetPool(Type pType, out AssetPool pPool)
	{
		return assetPools.TryGetValue(pType, out pPool);
	}
	
	public bool HasAssetPool(Type pType)
	{
		return assetPools.ContainsKey(pType);
	}

    public bool TryGetValue(Type pType, out AssetPool pPool)
    {
        return assetPools.TryGetValue(pType, out pPool);
    }

    public void DestroyPools()
	{
		var assetPoolEnumerator = assetPools.GetEnumerator();
		while(assetPoolEnumerator.MoveNext())
		{
			assetPoolEnumerator.Current.Value.Destroy();
			Destroy(assetPoolEnumerator.Current.Value.parentTransform.gameObject);
		}
		
		assetPools.Clear();
	}
	
	public void ResetAllTargetInstances()
	{
		var assetPoolEnumerator = assetPools.GetEnumerator();
		while(assetPoolEnumerator.MoveNext())
		{
			assetPoolEnumerator.Current.Value.targetInstanceCount = 0;
		}
	}
}
