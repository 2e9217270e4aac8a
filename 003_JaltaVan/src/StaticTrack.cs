/*
 * A track piece built from a StaticTrackRef. Create adds the component to a new GameObject and
 * initializes it. BuildPassInstance clones the reference under this track and refreshes the
 * clone's splines. GetConnectionPosRot maps a reference connection's alignment control point
 * through the reference-to-instance matrix. While no instance exists, the gizmo draws a box around
 * the reference's spline control points.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public class StaticTrack : TrackBase
{
	#region Factory
	public static StaticTrack Create()
	{
        GameObject obj = new GameObject("Static Track");
        StaticTrack track = obj.AddComponent<StaticTrack>();
        track.Initialize();
        return track;
	}
	#endregion
	
	#region Members
	public  StaticTrackRef staticReference{ get{ return (StaticTrackRef)reference; } }
	public  StaticTrackRef staticInstance{ get{ return (StaticTrackRef)instance; } }
	#endregion Members
	
	protected override TrackRefBase BuildPassInstance()
	{
		// Make a copy and set it up as a child
		StaticTrackRef instancedReference = UnityEngine.Object.Instantiate(staticReference) as StaticTrackRef;
		// Local position and rotation are zeroed so the copy sits exactly at this track's origin.
		// The name is reset because Instantiate appends a clone suffix.
		instancedReference.transform.parent = transform;
		instancedReference.transform.localPosition = Vector3.zero;
		instancedReference.transform.localRotation = Quaternion.identity;
		instancedReference.name = staticReference.name;
		
		// Refresh the splines in this piece
		List<TrackRefSpline> splines = new List<TrackRefSpline>();
		// restrictToThisTrack keeps the search inside this copy. Both alignment and lane splines
		// go into one list, and each is refreshed immediately so the clone's curves are current
		// before it is returned.
		instancedReference.FindConnectedAlignmentSplines(ref splines, restrictToThisTrack:true);
		instancedReference.FindConnectedLaneSplines(ref splines, restrictToThisTrack:true);
		for(int i = 0; i < splines.Count; i++)
			splines[i].RefreshImmediately();

		return instancedReference;
	}

    void PositionARelativeToB(Transform a, Transform aReference, Transform b, Transform bReference)
    {
        Vector3 aPosTransform = b.position - bReference.position;
        Quaternion aRotTransform = Quaternion.Inverse(bReference.rotation) * b.rotation;
        
        a.position = aReference.position + aPosTransform;
        a.rotation = aRotTransform * aReference.rotation;
    }
	
	public override void GetConnectionPosRot(TrackConnectionDirection dir, int connId, out Vector3 pos, out Quaternion rot)
	{
		Transform referenceTransform;
		// Get the reference alignment transform
		if(dir == TrackConnectionDirection.Input)
		{
            referenceTransform = reference.inputs[connId].alignmentSplineCP.transform;
		}
		else // (must be) TrackConnectionDirection.Output
        {
			referenceTransform = reference.outputs[connId].alignmentSplineCP.transform;
		}
		
		// The reference to instance matrix is:
		Matrix4x4 refToInstMat = GetReferenceToInstanceMatrix();
		
		// Output the results
		pos = refToInstMat.MultiplyPoint(referenceTransform.position);
		// The position goes through the full matrix. The rotation combines the matrix's rotation
		// with the control point's world rotation.
		rot = refToInstMat.GetRotation() * referenceTransform.rotation;
	}

	protected override void DrawGizmos(bool selected)
	{
		base.DrawGizmos(selected);
		
		#region Bounds
		if(reference && HasInstance() == false)
		{
			// By default, use the alignment curves
			Bounds bounds = new Bounds();
			// The first control point seeds the center because a default Bounds sits at the origin
			// with zero size, and Encapsulate would otherwise always include the origin.
			bool first = true;
			List<TrackRefSpline> alignmentSplines = new List<TrackRefSpline>();
            reference.FindAllConnectedSplines(ref alignmentSplines, restrictToThisTrack: true);
			foreach(TrackRefSpline spline in alignmentSplines)
			{
				if(spline == null)
					continue;
				
				foreach(CurvySplineSegment cp in spline.ControlPoints)
				{
					if(first)
					{
						bounds.center = cp.Position;
						first = false;
					}
					else
						bounds.Encapsulate(cp.Position);
				}
			}
			// Shifts the box by the offset between this track and its reference, with no rotation
			// applied. For example, reference at (100,0,0), track at (0,0,0) and center (105,0,0)
			// gives (5,0,0).
			bounds.center = transform.position + bounds.center - reference.transform.position;
			
			if(selected)
				Gizmos.color = new Color(1,1,1);
			else
				Gizmos.color = new Color(0.75f, 0.75f, 0.75f);
			Gizmos.DrawWireCube(bounds.center, bounds.size);
		}
		#endregion Bounds
	}
}
