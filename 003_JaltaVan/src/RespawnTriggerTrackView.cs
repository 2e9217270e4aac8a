using UnityEngine;
using ResourceMan;

/// <summary>
/// This track object moves the player to a respawn point when hit 
/// </summary>
public class RespawnTriggerTrackView : TriggerObjectTrackView
{
	public new RespawnTriggerData data
	{
		get { return (RespawnTriggerData)base.data; }
	}

	public ITrackObjectData iData { get { return data; } }

    public override void OnAppliedToTrack( TrackBase pTrack, TrackServiceProvider pServiceProvider, TrackLayerCache pLayerCache, Context pThemeContext, ITrackObjectData pData, float pTrackLayerDistanceOffset, float pTrackLayerDistanceMax, float pTrackLayerScale )
    {
		base.OnAppliedToTrack( pTrack, pServiceProvider, pLayerCache, pThemeContext, pData, pTrackLayerDistanceOffset, pTrackLayerDistanceMax, pTrackLayerScale );
	}

	/// <summary>
	/// Get the world position of this respawn
	/// </summary>
	public Vector3 GetRespawnPoint()
	{
		return _transform.position;
	}
}
