/*
 * The pool-free sibling of PooledAssetProvider, for building track layers outside the endless
 * track (TrackBase's test build). Every take loads the asset through the theme context, searching
 * from the latest theme back to the first, and instantiates a fresh copy; returning the token
 * destroys that copy. A path with a variation number gives one of the variations the context
 * holds, as the pooled provider's shared variation pool does.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class UnpooledAssetProvider : IThemedAssetProvider, IAssetTokenHandler
{
	int instanceCount;

	/// <summary>
	/// Returns false, with a null token, when no theme in the context holds the path.
	/// </summary>
	public bool TryTakeAsset(string pAssetPath, ResourceMan.Context pContext, out AssetToken pAssetToken)
	{
		pAssetToken = null;
		if (string.IsNullOrEmpty(pAssetPath))
			return false;

		Object reference = LoadReference(pAssetPath, pContext);
		if (reference == null)
			return false;

		pAssetToken = AssetToken.InstantiateFromReference(this, reference, instanceCount++);
		pAssetToken.OnTakenFromPool();
		return true;
	}

	public void TakeAsset(string pAssetPath, ResourceMan.Context pContext, out AssetToken pAssetToken)
	{
		if (string.IsNullOrEmpty(pAssetPath))
		{
			Debug.LogError("[TrackBuilder] UnpooledAssetProvider.Take: Expected non-null AssetPath to Take");
			pAssetToken = null;
			return;
		}

		if (!TryTakeAsset(pAssetPath, pContext, out pAssetToken))
		{
			Debug.LogError("[TrackBuilder] UnpooledAssetProvider: Expected: " + pAssetPath + " to exist in context:" + pContext);
		}
	}

	public void Return(AssetToken pToken)
	{
		pToken.OnReturnToPool();
		pToken.Destroy();
	}

	Object LoadReference(string pAssetPath, ResourceMan.Context pContext)
	{
		Object reference;
		if (TrackSystemHelper.GetAssetPathVariation(pAssetPath) == -1)
		{
			ResourceMan.ResMan.Instance.TryLoadObjectWithContext(pContext, pAssetPath, out reference);
			return reference;
		}

		List<Object> variations = new List<Object>();
		for (int v = 0; v < TrackSystemHelper.kMaxModelVariations; v++)
		{
			string variationPath;
			TrackSystemHelper.SetAssetPathVariation(pAssetPath, v, out variationPath);
			if (ResourceMan.ResMan.Instance.TryLoadObjectWithContext(pContext, variationPath, out reference))
				variations.Add(reference);
		}

		if (variations.Count == 0)
			return null;

		return variations[Random.Range(0, variations.Count)];
	}
}
