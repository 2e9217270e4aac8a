/*
 * A handle on one instantiated asset that belongs to a pool (or another IAssetTokenHandler).
 * InstantiateFromReference clones the reference and records the clone, its GameObject and
 * Transform when it has them, and the instance number. Users take a token, place and activate the
 * asset, and give it back with Return(), never by destroying the asset. Taking a token restores
 * the scale the asset was created with, since the previous user may have stretched it.
 * GetCachedComponent looks a component up once per type; GetAsset also accepts interfaces.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class AssetToken
{
	public Object asset;
	public GameObject assetGameObject;
	public Transform assetTransform;
	public int instance;
	public string debugTakenStackTrace;

	IAssetTokenHandler handler;
	Vector3 createdLocalScale = Vector3.one;
	Dictionary<Type, object> cachedComponents;

	public static AssetToken InstantiateFromReference(IAssetTokenHandler pHandler, Object pReference, int pInstanceId)
	{
		AssetToken token = new AssetToken();
		token.handler = pHandler;
		token.instance = pInstanceId;
		token.asset = Object.Instantiate(pReference);

		GameObject go = token.asset as GameObject;
		if (go == null)
		{
			Component component = token.asset as Component;
			if (component != null)
				go = component.gameObject;
		}

		if (go != null)
		{
			token.assetGameObject = go;
			token.assetTransform = go.transform;
			token.createdLocalScale = go.transform.localScale;
		}
		return token;
	}

	/// <summary>
	/// Give the asset back to the handler it came from.
	/// </summary>
	public void Return()
	{
		handler.Return(this);
	}

	/// <summary>
	/// Destroys the asset itself; only the owning handler should do this.
	/// </summary>
	public void Destroy()
	{
		if (assetGameObject != null)
			Object.Destroy(assetGameObject);
		else if (asset != null)
			Object.Destroy(asset);

		asset = null;
		assetGameObject = null;
		assetTransform = null;
		cachedComponents = null;
	}

	public void OnTakenFromPool()
	{
		if (assetTransform != null)
			assetTransform.localScale = createdLocalScale;
	}

	public void OnReturnToPool()
	{
		debugTakenStackTrace = null;
	}

	public T GetCachedComponent<T>() where T : class
	{
		if (cachedComponents == null)
			cachedComponents = new Dictionary<Type, object>();

		object cached;
		if (!cachedComponents.TryGetValue(typeof(T), out cached))
		{
			cached = assetGameObject != null ? assetGameObject.GetComponent<T>() : null;
			cachedComponents.Add(typeof(T), cached);
		}
		return cached as T;
	}

	/// <summary>
	/// The asset as T: the instantiated object itself when it is one, otherwise a component of that
	/// type on its GameObject (T may be an interface).
	/// </summary>
	public T GetAsset<T>() where T : class
	{
		T direct = asset as T;
		if (direct != null)
			return direct;

		return GetCachedComponent<T>();
	}
}
