using System;
using UnityEngine;


public class TrackLane
{
	private TrackRefSpline _lane;
	public TrackRefSpline lane
	{
		get { return _lane; }
		set
		{
			if(_lane != value)
			{
				_lane = value;
				if(_lane != null)
				{
					// * Cache the spline
					_laneBaked = _lane.owner.owner.GetCachedSpline(_lane);
				}
				else
				{
					_laneBaked = null;
				}
			}
		}
	}
	private ICurvyBaked _laneBaked;
	public ICurvyBaked laneBaked { get { return _laneBaked; }}

	public float lanePosition;
	public float laneStartingPosition;
	public TrackRefSpline nextLane;
	public float nextLaneStartingPosition;


	public void AdvancePosition(float distance)
	{
		// Convert this TF positon to position on the spline
		float lPositionOnLane = laneBaked.TFToDistance(lanePosition);

		if(lPositionOnLane + distance > lane.Length)
		{
			// * First check if we need to find the next lane
			if(nextLane == null)
				GetConnectedLane();

			if(nextLane != null)
			{
				distance -= lane.Length - lPositionOnLane;
				lane = nextLane;
				lanePosition = nextLaneStartingPosition;
				nextLane = null;
				AdvancePosition(distance);
			}
			else
			{
				// * Stop at end of line
				lanePosition = 1.0f;
				return;
			}
		}
		else
		{
			lPositionOnLane += distance;

			// Convert this to a position on the spline (cached)
			lanePosition = laneBaked.DistanceToTF(lPositionOnLane);
		}
	}

	public void UpdateClosestPosition(Vector3 position)
	{
		if(lane != null && lane.IsInitialized)
		{		
			if(nextLane == null || nextLane == lane)
				GetConnectedLane();

			// Find closest position on spline
			lanePosition = FindClosestLanePosition(position);

			// * Update line change because of find
			if(lanePosition > 1.0f)
			{
				lane = nextLane;
				lanePosition--;
				lanePosition += nextLaneStartingPosition;
				GetConnectedLane();
			}
		}
	}

	public Vector3 GetPosition(float lookAhead=0.0f)
	{
		if(!lane.IsInitialized)
			lane.RefreshImmediately();

		// Give back cached position
		float lPosition = lanePosition + lookAhead / lane.Length;
		if(lPosition > 1.0f)
		{
			if(nextLane == null)
					GetConnectedLane();

			if(nextLane != null)
			{
				lPosition--;
				lPosition = lPosition * lane.Length / nextLane.Length;
				return nextLane.owner.owner.GetCachedSpline(nextLane).Interpolate(lPosition+nextLaneStartingPosition);
			}
			else
				lPosition = 1.0f;
	 	}

		return laneBaked.Interpolate(lPosition);
	}
	
	public Vector3 GetTangent()
	{
		if(lane != null)
			return laneBaked.GetTangentFast(lanePosition);
		else
			return Vector3.zero;
	}
	
	public Quaternion GetOrientation()
	{
		if(lane != null)
			return laneBaked.GetOrientationFast(lanePosition);
		else
			return Quaternion.identity;
	}
	
	public TrackBase GetTrack()
	{
		return lane.owner.owner;
	}
	
	public TrackNode GetTrackNode()
	{
		return lane.owner.owner.parentNode;
	}



	private void GetConnectedLane()
	{
		if(lane.ControlPoints != null && lane.ControlPoints.Count > 0)
		{
			CurvySplineSegment lCurvySplitSegment = lane.ControlPoints[lane.ControlPoints.Count - 1];
			CurvyConnection lCurvyConnection = lCurvySplitSegment.Connection;
			if(lCurvyConnection != null)
			{
				CurvySplineSegment lNextSegment = lCurvyConnection.Other;
				nextLane = (TrackRefSpline)lNextSegment.Spline;
				nextLaneStartingPosition = nextLane.SegmentToTF(lNextSegment);
			}
		}
	}

	private float FindClosestLanePosition(Vector3 position)
	{
		float lPositionOnCurrentLane = laneBaked.GetNearestPointTFCatmulRom(position);
		if(nextLane == null)
			return lPositionOnCurrentLane;
		else 
		{
			// * Since stuff behind should have been dealt with, just find the closest between here and actual connected lane
			//  - At nextLaneStartingPosition an alternative is found else there is just one closest point
			if(nextLaneStartingPosition > 0.0f && lPositionOnCurrentLane < 1.0f)
				return lPositionOnCurrentLane;
			else
			{
				// * Find point on next
				if(!nextLane.IsInitialized)
					nextLane.RefreshImmediately();
				ICurvyBaked lNextLaneBaked = nextLane.owner.owner.GetCachedSpline(nextLane);
				float lPositionOnNextLane = lNextLaneBaked.GetNearestPointTFCatmulRom(position);

				Vector3 lCurrentLaneClosestPosition = laneBaked.InterpolateFast(lPositionOnCurrentLane);
				Vector3 lNextLaneClosestPosition = nextLane.InterpolateFast(lPositionOnNextLane);

				// * Which is closer to the position?
				float lDistFromLane = (lCurrentLaneClosestPosition - position).sqrMagnitude;
				float lDistFromNext = (lNextLaneClosestPosition - position).sqrMagnitude;
				if(lDistFromLane < lDistFromNext)
				{
					// * The current lane is closest
					return lPositionOnCurrentLane;
				}
				else
				{
					return 1 + lPositionOnNextLane;
				}
			}
		}
	}
}
