using UnityEngine;

[ExecuteInEditMode]
public class DynamicTrackRef : TrackRefBase
{
	#region Unity Editor Menu Options
	public static void Create()
	{
		TrackRefBase.Create<DynamicTrackRef>(typeof(DynamicTrackRef).Name);
	}
	#endregion

	/// <summary>
	/// This is the part of the mesh that should be stretched. Everything below 
	/// minZ and everything above boundsMaxZ won't be repeated and stretched, instead
	/// they will be rendered at a fixed size.
	/// 
	/// I.e.: The beginning and end of the track (like the start and finish lines)
	/// shouldn't be stretched and repeated.
	/// </summary>
	public float boundsMinZ
	{ get { return inputs[0].alignmentSplineCP.Position.z; } }

	/// <summary>
	/// This is the part of the mesh that should be stretched. Everything below 
	/// boundsMinZ and everything above maxZ won't be repeated and stretched, instead
	/// they will be rendered at a fixed size.
	/// 
	/// I.e.: The beginning and end of the track (like the start and finish lines)
	/// shouldn't be stretched and repeated.
	/// </summary>
	public float boundsMaxZ
	{ get { return outputs[0].alignmentSplineCP.Position.z; } }

	public float boundsLengthZ
	{ get { return boundsMaxZ - boundsMinZ; } }

	public TrackRefSpline alignmentSpline
	{ get { return (TrackRefSpline)inputs[0].alignmentSplineCP.Spline; } }

	public int laneCount
	{ get { return inputs[0].laneCPs.Count; } }

	public TrackRefSpline GetLane(int index)
	{ return (TrackRefSpline)inputs[0].laneCPs[index].Spline; }

	public int FindLaneId(TrackRefSpline spline)
	{
		for (int i = 0; i < laneCount; i++)
			if (inputs[0].GetLane(i) == spline)
				return i;

		return -1;
	}

    public override bool CanConnectToType(TrackRefBase target)
    {
        return target is DynamicTrackRef ||
            target is StaticTrackRef;
    }

    public override bool ValidateSetupForReference(bool logErrors = true)
	{
		bool validated = base.ValidateSetupForReference(logErrors);

	    int controlPointCount = alignmentSpline.transform.childCount;
	    if (controlPointCount <= 2)
	    {
	        if(logErrors)Debug.LogError("[TrackBuilder] Alignment spline is not detailed enough! Ideally, it should match the mesh for detail.");
	        validated = false;
	    }

		return validated;
	}


	
	public void DrawBoundsLocal(Transform t, Bounds b)
	{
		Vector3 r0 = new Vector3(0, b.min.y, 0);
		Vector3 r1 = r0, r2 = r0, r3 = r0;
		r2.z = r1.z = b.min.z;
		r0.z = r3.z = b.max.z;
		r1.x = r0.x = b.min.x;
		r3.x = r2.x = b.max.x;
		

		Gizmos.DrawLine(t.TransformPoint(r2), t.TransformPoint(r3));
		Gizmos.DrawLine(t.TransformPoint(r3), t.TransformPoint(r0));
		Gizmos.DrawLine(t.TransformPoint(r0), t.TransformPoint(r1));
		Gizmos.DrawLine(t.TransformPoint(r1), t.TransformPoint(r2));
		
		Vector3 yUp = new Vector3(0, b.size.y, 0);
		Gizmos.DrawLine(t.TransformPoint(r2), t.TransformPoint(r2+yUp));
		Gizmos.DrawLine(t.TransformPoint(r3), t.TransformPoint(r3+yUp));
		Gizmos.DrawLine(t.TransformPoint(r0), t.TransformPoint(r0+yUp));
		Gizmos.DrawLine(t.TransformPoint(r1), t.TransformPoint(r1+yUp));
		
		Gizmos.DrawLine(t.TransformPoint(r2+yUp), t.TransformPoint(r3+yUp));
		Gizmos.DrawLine(t.TransformPoint(r3+yUp), t.TransformPoint(r0+yUp));
		Gizmos.DrawLine(t.TransformPoint(r0+yUp), t.TransformPoint(r1+yUp));
		Gizmos.DrawLine(t.TransformPoint(r1+yUp), t.TransformPoint(r2+yUp));
	}
	
	public void DrawBoundsWorld(Bounds b)
	{
		Vector3 r0 = new Vector3(0, b.min.y, 0);
		Vector3 r1 = r0, r2 = r0, r3 = r0;
		r2.z = r1.z = b.min.z;
		r0.z = r3.z = b.max.z;
		r1.x = r0.x = b.min.x;
		r3.x = r2.x = b.max.x;

		Gizmos.DrawLine(r2, r3);
		Gizmos.DrawLine(r3, r0);
		Gizmos.DrawLine(r0, r1);
		Gizmos.DrawLine(r1, r2);
		
		Vector3 yUp = new Vector3(0, b.size.y, 0);
		Gizmos.DrawLine(r2, r2+yUp);
		Gizmos.DrawLine(r3, r3+yUp);
		Gizmos.DrawLine(r0, r0+yUp);
		Gizmos.DrawLine(r1, r1+yUp);
		
		Gizmos.DrawLine(r2+yUp, r3+yUp);
		Gizmos.DrawLine(r3+yUp, r0+yUp);
		Gizmos.DrawLine(r0+yUp, r1+yUp);
		Gizmos.DrawLine(r1+yUp, r2+yUp);
	}

    public override TrackBase CreateTrackPiece()
    {
		DynamicTrack track = DynamicTrack.Create();
		track.SetReference(this);

		return track;
    }
}
