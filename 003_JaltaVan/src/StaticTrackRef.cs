using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public class StaticTrackRef : TrackRefBase
{
	const float AngleIncrement = 45;

	#region Unity Editor Menu Options
	public static void Create()
	{
		TrackRefBase.Create<StaticTrackRef>(typeof(StaticTrackRef).Name);
	}
	#endregion

	#region Connections
	public override bool CanConnectOutputTo(int outputId, TrackRefBase target, int targetInputId)
	{
		return TrackRefConnectionPoint.AreConnectionsSymetrical(outputs[outputId], target.inputs[targetInputId]);
	}
	#endregion Connections

	public override bool ValidateSetupForReference(bool logErrors = true)
	{
		bool validated = base.ValidateSetupForReference(logErrors);

		var inputsAndOutputs = new List<TrackRefConnectionPoint>[] { inputs, outputs };
		foreach(List<TrackRefConnectionPoint> points in inputsAndOutputs)
		{
			foreach (TrackRefConnectionPoint alignmentCP in points)
			{
				// Check the alignment control points of each connection to make sure they're all angles that are divisible by 45 degrees
				// Otherwise when we set it up - floating point error will jack the whole mesh up
				CurvySplineSegment cp = alignmentCP.alignmentSplineCP;
				
				// Convert from world -> alignment space
				Quaternion rot = Quaternion.Inverse(transform.rotation) * cp.transform.rotation;
				
				// Get the y rotation
				float yRot = rot.eulerAngles.y % AngleIncrement;
				
				// We can get away with a tiny bit away from zero or from the increment (in whole numbers - floating point errors are being transformed to a large value!)
				if(Mathf.Abs(yRot) > 0.0001f && Mathf.Abs(yRot - AngleIncrement) > 0.0001f)
				{
					if(logErrors)
                        Debug.LogError("[TrackBuilder] Expected control points at ends of alignment curves to be in 45 degree increments to reduce floating point error.", cp.gameObject);
					validated = false;
				}
             }
		}

		return validated;
	}
	
	public override TrackBase CreateTrackPiece()
    {
		StaticTrack track = StaticTrack.Create();
		track.SetReference(this);

		return track;
	}
}
