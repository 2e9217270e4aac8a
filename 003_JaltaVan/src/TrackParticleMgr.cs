/*
 * Pools particle systems by name. Awake clones each configured prefab poolInstances times under a
 * shared pool object, stopped and inactive. PlayAtPoint and PlayOnTransform take a free instance,
 * add the prefab's own local rotation, place it and play it. Taken instances are tracked in
 * pfxActive, and Update returns finished ones to the pool. When all instances are busy, the first
 * one is stopped and reused.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu( "Gameplay/Particle Mgr" ) ]
public class TrackParticleMgr : SingletonMonoBehaviour<TrackParticleMgr>, ValidationUtility.IValidatable
{
	[System.Serializable]
	public class PfxData
	{
		public string name;
		public ParticleSystem system;
		public int poolInstances;
	}

	[System.Serializable]
	public class PfxPool
	{
		public string						name;
		[HideInInspector]
		public List<ParticleSystem>			pool;
		/// <summary>
		/// Copied from the prefab's local rotation in Awake and multiplied onto every play
		/// rotation, so a prefab authored with a tilt keeps that tilt.
		/// </summary>
		public Vector3						offsetRotation;
	}


	[SerializeField]
	private List<PfxData> pfxListData = new List<PfxData>();
	private Dictionary<string, PfxPool> pfxDict;
	private List<ParticleSystem> pfxActive;
	private Transform _poolGroup;

	/// <summary>
	/// Created on first use and recreated if it has been destroyed, so clones and returned systems
	/// always get a parent.
	/// </summary>
	private Transform poolGroup
	{
		get
		{
			if( _poolGroup == null )
			{
				_poolGroup = new GameObject("HugoParticleMgr Pool").transform;
			}
			return _poolGroup;
		}
	}

	public List<string> GetParticleNames()
	{
		List<string> lList = new List<string>();

		for( int i = 0; i < pfxListData.Count; ++i )
		{
			lList.Add( pfxListData[i].name );
		}

		return lList;
	}

	// Use this for initialization
	public override void Awake() 
	{
		base.Awake();
		
		pfxDict = new Dictionary<string, PfxPool>();
		pfxActive = new List<ParticleSystem>();

		int lPfxDataCount = pfxListData.Count;
		for( int pfxDataIter = 0; pfxDataIter < lPfxDataCount; ++pfxDataIter )
		{
			PfxData pfxData = pfxListData[pfxDataIter];
			
			PfxPool newPfxPool	= new PfxPool();
			newPfxPool.name		= pfxData.name;
			newPfxPool.pool		= new List<ParticleSystem>();
			newPfxPool.offsetRotation = pfxData.system.transform.localRotation.eulerAngles;

			for( int i = 0; i < pfxData.poolInstances; ++i )
			{
				GameObject go				= (GameObject)Instantiate(pfxData.system.gameObject);
				go.name						= newPfxPool.name;
				go.transform.parent			= poolGroup;
				ParticleSystem particle		= go.GetComponent<ParticleSystem>();
				newPfxPool.pool.Add(particle);
				particle.Stop(true);
				particle.gameObject.SetActive(false);
			}

			// Dictionary.Add throws on a repeated name, so each entry name must be unique.
			pfxDict.Add(pfxData.name, newPfxPool);
		}
	}
	
	public void StopAllParticles()
	{
		// Walks backwards because ReturnToPool removes the entry from pfxActive.
		for(int i = pfxActive.Count - 1; i >= 0; --i)
		{
			ReturnToPool(pfxActive[i], true);
		}
	}
	
	public bool PlayAtPoint(string name, Vector3 position, Quaternion rotation)
	{
		PfxPool pfx;
		ParticleSystem pooledPart = TakeFromPool(name, out pfx);
		
		// An unknown name or an empty pool gives null, and the call returns false without playing.
		if(!pooledPart)
			return false;
			
		pooledPart.transform.position = position;
		pooledPart.transform.rotation = rotation * Quaternion.Euler( pfx.offsetRotation );
		
		PlayParticles( pooledPart );
		
		return true;
	}

	public bool PlayOnTransform(string name, Transform target, Vector3 worldPosition, Quaternion worldRotation)
	{
		PfxPool pfx;
		ParticleSystem pooledPart = TakeFromPool(name, out pfx);
		
		if(!pooledPart)
			return false;

		Transform thisTransform = pooledPart.transform;
		// The instance stays parented to target until ReturnToPool moves it back under the pool
		// group.
		thisTransform.parent = target;
		thisTransform.position = worldPosition;
		thisTransform.rotation = worldRotation * Quaternion.Euler( pfx.offsetRotation );
		
		PlayParticles( pooledPart );
		
		return true;
	}

	private void PlayParticles( ParticleSystem pParticles )
	{
		// Stopping first makes a reused system restart from the beginning.
		pParticles.Stop(true);
		pParticles.gameObject.SetActive(true);
		pParticles.Play(true);	
	}
	
	// Additional information: if poolEntry is null it means that the named entity doesn't exist.
	public ParticleSystem TakeFromPool(string name, out PfxPool poolEntry)
	{
		// For an unknown name, TryGetValue leaves poolEntry null, and the callers return before
		// reading it.
		if (pfxDict.TryGetValue(name, out poolEntry))
		{
			ParticleSystem reuse = null;
			// Drops entries destroyed outside the manager, which compare equal to null in Unity.
			poolEntry.pool.RemoveAll(p => p == null);
			for(int i = 0; i < poolEntry.pool.Count; ++i)
			{
				if(!poolEntry.pool[i].isPlaying)
				{
					reuse = poolEntry.pool[i];
					break;
				}
			}
			
			// couldn't find not on, doing last ditch effort to reuse first item and return it to pool first
			{
				// With every instance playing, the first is taken over: a pool of 3 with all busy
				// reuses index 0 after ReturnToPool stops and resets it.
				if(reuse == null)
				{
					if(poolEntry.pool.Count > 0)
					{
						reuse = poolEntry.pool[0];
						ReturnToPool( reuse );
					}
					else
					{
						// an entity without any pooled items
						return null;
					}
				}
			}
			
			// Prevents a double entry when an instance still listed as active is handed out again.
			if(!pfxActive.Contains(reuse))
				pfxActive.Add(reuse);
			return reuse;
		}
		
		return null;
	}
	
	private void ReturnToPool(ParticleSystem pSystem, bool pStop = true)
	{
		// A destroyed system cannot be reset, so only its stale entry is dropped.
		if( pSystem == null )
		{
			pfxActive.Remove(pSystem);
			return;
		}
		if( pStop )
		{
			pSystem.Stop(true);
		}
		pSystem.gameObject.SetActive(false);
		
		Transform pTransform = pSystem.transform;
		pTransform.position = Vector3.zero;
		pTransform.rotation = Quaternion.identity;
		pTransform.parent = poolGroup;
		
		pfxActive.Remove(pSystem);
	}
	
	// Update is called once per frame
	void Update ()
	{
		int lCount = pfxActive.Count;
		for( int i = lCount-1; i >= 0; --i)
		{
			ParticleSystem pSystem = pfxActive[i];

			// Passes pStop as false because a system that is no longer alive has nothing left to
			// stop.
			if( pSystem == null || (pSystem.gameObject.activeSelf && pSystem.IsAlive(true) == false) )
			{
				ReturnToPool(pSystem, false);
			}
		}
	}
	
	public static void DrawGizmoParticlePlaceholder( string label, Transform placeholderTransform, bool isSelected )
	{
		if( placeholderTransform == null )
		{
			return;
		}
	}
	
	/// <summary>
	/// Checks that each entry has a system, does not play on awake and carries no auto-destruct
	/// component, since pooled instances are reused rather than destroyed.
	/// </summary>
	public void RunValidation()
	{
		int lPfxDataCount = pfxListData.Count;
		for( int pfxDataIter = 0; pfxDataIter < lPfxDataCount; ++pfxDataIter )
		{
			PfxData pfxData = pfxListData[pfxDataIter];
			
			if( pfxData.system == null )
			{
				throw new ValidationException( "Empty particle system for entry:" + pfxData.name, gameObject, null );
			}
			if( pfxData.system.playOnAwake )
			{
				throw new ValidationException("Particle system: " + pfxData.name + " should not be set to play on awake as it will show on startup.", pfxData.system.gameObject, null);
			}
			if( pfxData.system.GetComponentsInChildren<CFX_AutoDestructShuriken>(true).Length > 0 )
			{
				throw new ValidationException("Particle system: " + pfxData.name + " should have auto destruct shuriken component removed, so it can be reused", pfxData.system.gameObject, null);
			}
		}
	}
}
