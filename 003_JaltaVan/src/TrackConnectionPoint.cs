/*
 * A scene marker for one input or output connection of a track. It is looked up by direction and
 * index in the parent track's instance, which supplies its lane count, splines and position, and
 * it can be linked pairwise with another point.
 */
using UnityEngine;

public class TrackConnectionPoint : MonoBehaviour
{
	public TrackBase parentTrack;

	[SerializeField, HideInInspector] private int _connectionId;
	public int connectionId
	{
		get
		{
			return _connectionId;
		}
	}

	public TrackConnectionPoint other;

	public TrackConnectionDirection direction;

	public int laneCount
	{
		get
		{
			return GetRefConnectionPoint().laneCount;
		}
	}

	public TrackRefSpline GetAlignSplineSpline()
	{
		return GetRefConnectionPoint().alignmentSplineCP.Spline as TrackRefSpline;
	}

	public TrackRefSpline GetLaneSpline( int laneIndex )
	{
		return GetRefConnectionPoint().laneCPs[laneIndex].Spline as TrackRefSpline;
	}

	public TrackRefConnectionPoint GetRefConnectionPoint()
	{
		return parentTrack.instance.GetConnections( direction )[connectionId];
	}

	public void Setup( TrackBase parentTrack, TrackConnectionDirection direction, int connectionId )
	{
		this.parentTrack = parentTrack;
		this.direction = direction;

		// Runs after direction is set because the name it builds reads direction, giving for
		// example "Input 2".
		SetConnectionId( connectionId );
	}

	public void SetConnectionId( int id )
	{
		_connectionId = id;

		UpdateName();
	}

	public void UpdateName()
	{
		name = direction == TrackConnectionDirection.Input ? "Input" : "Output";

		name += " " + connectionId;
	}

	/// <summary>
	/// Links both points to each other; a previous partner of either point keeps its own link back.
	/// </summary>
	public void ConnectTo( TrackConnectionPoint other )
	{
		this.other = other;
		other.other = this;
	}

	public void UpdatePosition()
	{
		TrackRefConnectionPoint conn = parentTrack.instance.GetConnections( direction )[connectionId];
		transform.position = conn.alignmentSplineCP.Position;
	}

	public void Disconnect()
	{
		if ( HasConnection() )
		{
			// Clears the partner's link first, while other is still set.
			other.other = null;

			other = null;
		}
	}

	public bool HasConnection()
	{
		return other != null;
	}
}
