using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AssetPool : IAssetTokenHandler
{
	public bool debugLostAssets = false;
	
	/// <summary>
	/// The details of the asset pool.
	/// </summary>
	public Transform parentTransform { get; private set; }
	public int targetInstanceCount { get; set; }
	public int actualInstances { get { return allAssets.Count; } }
	public int freeInstances { get { return freeAssets.Count; } }
	public int instancesToBuild { get { return targetInstanceCount - actualInstances; } }
	public int usedInstances { get { return allAssets.Count - freeAssets.Count; } }
	public int highWatermark { get; private set; }
	public float averageCreateTime { get { return totalAssetCreateTime / allAssetsCreateTime.Count; } }
	public float GetAssetLoadTime( int pInstanceId ) { return allAssetsCreateTime[ pInstanceId ]; }

	/// <summary>
	/// Resets the high watermark. This is useful for setting up a loading assertion
	/// assert( playslip.pickupAssets.pool.highMark == 0 ) and then resetting the 
	/// high watermark so when we transition to results it doesn't flag up as loading assertion failure
	/// assert( playslip.pickupAssets.pool.highMark == 0 )
	/// </summary>
	public void ResetHighWatermark()
	{
		highWatermark = 0;
	}
	
	public AssetPool( UnityEngine.Object pReferenceObject, int pTargetInstances, Transform pTarget = null )
	{
		Init( new DefaultAssetFactory( pReferenceObject ), pReferenceObject.name, pTargetInstances, pTarget );
	}
	
	public AssetPool( IAssetFactory pFactory, string pPoolName, int pTargetInstances, Transform pTarget = null )
	{
		Init( pFactory, pPoolName, pTargetInstances, pTarget );
	}
	
	private void Init( IAssetFactory pFactory, string pPoolName, int pTargetInstances, Transform pTarget = null )
	{
		assetFactory = pFactory;
		poolName = pPoolName;
		parentTransform = pTarget;
		targetInstanceCount = pTargetInstances;
		freeAssets = new Queue<AssetToken>( targetInstanceCount );
		allAssets = new List<AssetToken>( targetInstanceCount );
		allAssetsCreateTime = new List<float>( targetInstanceCount );
	}
	
	public IAssetFactory assetFactory { get; private set; }
	
	public int UpdateInstanceStepsRemaining { get { return Mathf.Abs( targetInstanceCount - actualInstances ); } }
	
	public void UpdateInstanceCountImmediately()
	{
		IEnumerator updateCoroutine = UpdateInstanceCount( YieldTimer.NeverYield, null );
		while( updateCoroutine.MoveNext() )
		{
			if( freeAssets.Count == 0 && allAssets.Count > targetInstanceCount )
			{
				Debug.LogWarning( "AssetPool:" + poolName + " cannot shrink to " + targetInstanceCount + " now, all instances are taken." );
				break;
			}
		}
	}
	
	/// <summary>
	/// Call this to update the count of the asset. For example if we want to create more at runtime.
	/// </summary>
	public IEnumerator UpdateInstanceCount( YieldTimer pYieldTimer, Action<float> pOnProgress )
	{
		var steps = Mathf.Abs( allAssets.Count - targetInstanceCount );
		var step = 0;
		while( allAssets.Count != targetInstanceCount )
		{
			if( allAssets.Count > targetInstanceCount )
			{
				while( freeAssets.Count == 0 ) { yield return null; pYieldTimer.ResumedFromYield(); }
				var token = freeAssets.Dequeue();
				var allId = allAssets.IndexOf( token );
				// Do not count the time taken to destroy an asset towards the yield time
				pYieldTimer.OffsetLastYieldTime( -maxAssetCreateTime );
				totalAssetCreateTime -= allAssetsCreateTime[ allId ];
				allAssetsCreateTime.RemoveAt( allId );
				allAssets.RemoveAt( allId );
				token.Destroy();
			}
			else
			{
				var createTime = Time.realtimeSinceStartup;
				var token = assetFactory.Create( this, allAssets.Count );
				if( token.assetTransform != null ) token.assetTransform.parent = parentTransform;
				if( token.assetGameObject ) token.assetGameObject.SetActive( false );
				createTime = Time.realtimeSinceStartup - createTime;
				if ( maxAssetCreateTime < createTime ) maxAssetCreateTime = createTime;
				freeAssets.Enqueue( token );
				allAssets.Add( token );
				allAssetsCreateTime.Add( createTime );
				totalAssetCreateTime += createTime;
			}
			if(  pOnProgress != null ) pOnProgress( (float)step/(float)steps );
			step++;
			if( pYieldTimer.ShouldYield() )
			{
				yield return new WaitForSeconds( 0.0f );
				pYieldTimer.ResumedFromYield();
			}
		}
	}
	
	/// <summary>
	/// Use this to get an asset from the pool. When your done call Return with the token
	/// that you got back. You should never Destroy() an asset from this pool as we are
	/// using a very hacky way of preventing stale references to the asset.
	/// </summary>
	public AssetToken Take()
	{
		if( freeAssets.Count == 0 )
		{
			var lostAssets = CheckForLostAssets();
			if( lostAssets > 0 )
			{
				throw new Exception( "Asset Pool: " + poolName + " exhausted all " + allAssets.Count + " instances. " + lostAssets + " Assets are being destroyed instead of being returned to the pool which is very bad!" );
			}
			else
			{
				throw new Exception( "Asset Pool: " + poolName + " exhausted all " + allAssets.Count + " instances. Build larger pools or return some earlier." );
			}
		}
		var token = freeAssets.Dequeue();
		if( debugLostAssets ) 
		{
			CheckForLostAssets();
			var stackTrace = new System.Diagnostics.StackTrace(1, true);
			var stackFrame = stackTrace.GetFrame(0);
			token.debugTakenStackTrace = string.Format( "{0}({1},{2}): \n{3}", stackFrame.GetFileName(), stackFrame.GetFileLineNumber(), stackFrame.GetFileColumnNumber(), stackTrace );
		}
		
		if( token.assetTransform ) token.assetTransform.parent = null;
		token.OnTakenFromPool();
		highWatermark = Mathf.Max( highWatermark, usedInstances );
		return token;
	}
	
	/// <summary>
	/// Use this to return an asset to be reused by the pool later.
	/// </summary>
	public void Return( AssetToken pToken )
	{
		if( debugLostAssets ) CheckForLostAssets();
		pToken.OnReturnToPool();
		freeAssets.Enqueue( pToken );
		if( pToken.assetGameObject && pToken.assetGameObject.activeSelf ) pToken.assetGameObject.SetActive( false );
		if( pToken.assetTransform ) pToken.assetTransform.parent = parentTransform;
	}
	
	/// <summary>
	/// Use this to destroy an asset created and stored in the pool. Make sure your no longer
	/// using this pool after you call this.
	/// 
	/// If you want to reuse assets but want their number increased or decreased or they don't
	/// persist see UpdateInstanceCount()
	/// </summary>
	public void Destroy()
	{
		for( var i = 0; i < allAssets.Count; i++ )
		{
			allAssets[i].Destroy();
		}
		allAssets.Clear();
		freeAssets.Clear();
	}

	public int CheckForLostAssets()
	{
		var lostAssetCount = 0;
		System.Text.StringBuilder errorMsg = null;
		for( int i = 0; i < allAssets.Count; i++ )
		{
			var asset = allAssets[i];
			if( asset.asset == null )
			{
				lostAssetCount++;
				if( errorMsg == null ) errorMsg = new System.Text.StringBuilder( allAssets.Count * 256 );
				else errorMsg.Append( "\n" );
				errorMsg.Append( string.Format( "Instance {0} Taken At: {1}", asset.instance, asset.debugTakenStackTrace ) );
			}
		}
		if( lostAssetCount > 0 ) Debug.LogError( "[TrackBuilder] AssetPool:" + poolName + " has " + lostAssetCount + " missing asset instance(s). Assets from pools should NEVER be destroyed manually, always returned. You need to find what object is destroying the asset requested at:\n" + errorMsg.ToString() );
		return lostAssetCount;
	}

	private Queue< AssetToken > freeAssets;
	private List< AssetToken > allAssets;
	private List<float> allAssetsCreateTime;
	private float totalAssetCreateTime;
	private float maxAssetCreateTime;
	private string poolName;
} // public class AssetPool
