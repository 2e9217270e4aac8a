using System;

/// <summary>
/// Factory that creates new instances from an existing asset/prefab.
/// </summary>
public class DefaultAssetFactory : IAssetFactory
{
	UnityEngine.Object referenceObject;
	
	public DefaultAssetFactory(UnityEngine.Object pReferenceObject)
	{
		referenceObject = pReferenceObject;
	}
	
	public AssetToken Create (IAssetTokenHandler pRequestingPool, int pInstanceId)
	{
		return AssetToken.InstantiateFromReference(pRequestingPool, referenceObject, pInstanceId);
	}
}
