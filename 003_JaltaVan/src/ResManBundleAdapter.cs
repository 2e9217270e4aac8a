/*
 * Adapts theme-prefixed resource paths to loads from a DatabasePlayerView. Each path has the theme
 * name prefix stripped before loading. When the requested type is a Component, a loaded GameObject
 * is replaced by that component. Async loads are wrapped so the same cast is applied once the
 * wrapped request reports done.
 */
using BrivaRo.LorraNor.Modules.AssetSeparatorModule;
using BrivaRo.TalnoDex;
using UnityEngine;

using System;

public class ResManBundleAdapter : IResourceAdapter
{
	DatabasePlayerView m_Target;
	string m_ThemeName;

	public ResManBundleAdapter(string lThemeName, DatabasePlayerView lTarget)
	{
		this.m_Target = lTarget;
		this.m_ThemeName = lThemeName;
		// The trailing slash makes Substring drop the separator too. With theme "Forest", the path
		// "Forest/trees/oak" is cut at 7 to give "trees/oak". Each path passed to Load or
		// LoadAsync must start with this prefix.
		if (!m_ThemeName.EndsWith ("/"))
			m_ThemeName += "/";
	}

	
	static System.Type m_ComponentType = typeof(Component);

	public UnityEngine.Object Load (string lResourcePath, System.Type lType)
	{
		return SmartComponentCast (m_Target.Load(lResourcePath.Substring(m_ThemeName.Length), lType), lType);
	}

	/// <summary>
	/// A GameObject lacking the component yields null. Non-GameObject results, and non-Component
	/// types, are returned unchanged.
	/// </summary>
	public static UnityEngine.Object SmartComponentCast(UnityEngine.Object lObject, System.Type lCastType)
	{
		if (m_ComponentType.IsAssignableFrom (lCastType))
		{
			GameObject lGameObject = lObject as GameObject;
			if (lGameObject)
				return lGameObject.GetComponent (lCastType);
		}
		return (lObject);
	}

	public IResourceAdapterRequest LoadAsync (string lResourcePath, System.Type lType)
	{
		return new ResManResourceRequest(m_Target.LoadAsync(lResourcePath.Substring(m_ThemeName.Length), lType), lType);
	}

	class ResManResourceRequest : IResourceAdapterRequest, IResourceAsyncOperation
	{
		IResourceAdapterRequest m_WrappedRequest;
		System.Type m_TargetType;

		public ResManResourceRequest(IResourceAdapterRequest lRequest, System.Type lTargetType)
		{
			m_WrappedRequest = lRequest;
			m_TargetType = lTargetType;

			// A request that is already complete is cast at once. Otherwise Asset stays null until
			// IsDone is called after completion.
			if (m_WrappedRequest.IsDone())
				Finalise ();
		}

		void Finalise()
		{
			Asset = SmartComponentCast (m_WrappedRequest.Asset, m_TargetType);
		}

		public UnityEngine.Object Asset { get; private set; }

		public bool AllowSceneActivation {
			get {return m_WrappedRequest.AllowSceneActivation;}
			set {m_WrappedRequest.AllowSceneActivation = value;}
		}

		public bool IsDone()
		{
			if (m_WrappedRequest.IsDone ())
			{
				// If the cast produced null, for example when the component is missing, Finalise
				// runs again on each later IsDone call.
				if (Asset == null)
					Finalise ();

				return true;
			}
			return false;
		}

		public int Priority {
			get {return m_WrappedRequest.Priority;}
			set {m_WrappedRequest.Priority = value;}
		}

		public float Progress ()
		{
			return m_WrappedRequest.Progress ();
		}
	}
}
