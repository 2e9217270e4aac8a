/*
 * An extension method that walks track nodes, starting from the one nearest a start position, to
 * find the closest respawn trigger lying ahead of that position.
 */
using UnityEngine;

public static class TrackBuilderTools
{
	/// <summary>
	/// Find the next respawn from worldPos
	/// </summary>
	public static bool FindNextRespawn( this TrackBuilder pTarget, Vector3 pStartPos, out RespawnTriggerTrackView pRespawn )
	{
		TrackNode startTrackNode;
		float startNodeNormalizedPos;
		pTarget.FindClosestNodeFast( pStartPos.z, out startTrackNode, out startNodeNormalizedPos );
		float startSubDistance = startTrackNode.GetApproxLength() * startNodeNormalizedPos;

		// Nodes are visited from the start node along GetAnyChildNode until it returns null. The
		// search stops at the first layer that holds a qualifying respawn, so a nearer respawn in
		// a later layer or node is never considered.
		for ( TrackNode pNode = startTrackNode; pNode != null; pNode = pNode.GetAnyChildNode() )
		{
			RespawnTriggerTrackView closestRespawn = null;
			float closestRespawnDistance = float.MaxValue;

			TrackNode.LayerMgrId[] layersToCheckForRespawns = new TrackNode.LayerMgrId[]{TrackNode.LayerMgrId.BaseMesh, TrackNode.LayerMgrId.LaneItem};
			for ( int pLayerIdx = 0; pLayerIdx < layersToCheckForRespawns.Length; pLayerIdx++ )
			{
				var layer = pNode.GetLayerMgr( layersToCheckForRespawns[pLayerIdx] );
				// check al the track objects for a track respawn
				for ( int i = 0; i < layer.views.Length; i++ )
				{
					var displayedObject = layer.views[i] as RespawnTriggerTrackView;
					if ( displayedObject )
					{
						// calculate distance from pStartPos
						float trackZ = displayedObject.transform.InverseTransformPoint( pStartPos ).z;
						// A positive local z means the start position lies beyond this respawn, so
						// it is skipped; a start at local z -5 counts as a distance of 5.
						if ( trackZ > 0 )
						{
							continue;
						}
						if ( -trackZ < closestRespawnDistance )
						{
							closestRespawn = displayedObject;
							closestRespawnDistance = -trackZ;
						}
					}
				}

				if ( closestRespawn != null )
				{
					pRespawn = closestRespawn;
					return true;
				}
			}
		}
	
		pRespawn = null;
		return false;
	}
}
