/*
 * Base of the track reference pieces (StaticTrackRef, DynamicTrackRef): a GameObject holding the
 * alignment and lane splines of one piece of track, with input and output connection points that
 * name the end control points of those splines. A reference is the authored copy; TrackBase clones
 * it into an instance (BuildPassInstance) that it owns and connects to the instances of the
 * neighbouring tracks. Spline searches start at the connection points and follow the spline
 * connections; on an instance they can be kept to the splines this piece owns.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public abstract class TrackRefBase : MonoBehaviour
{
	public enum TrackRefType
	{
		Reference,
		Instance
	}

	[HideInInspector]
	public TrackRefType trackRefType;

	// The track that built this instance; null on a reference
	[HideInInspector]
	public TrackBase owner;

	public List<TrackRefConnectionPoint> inputs = new List<TrackRefConnectionPoint>();
	public List<TrackRefConnectionPoint> outputs = new List<TrackRefConnectionPoint>();

	#region Factory
	/// <summary>
	/// Creates a new reference with a straight alignment spline running from one input to one output.
	/// </summary>
	public static T Create<T>(string name) where T : TrackRefBase
	{
		T track = new GameObject(name).AddComponent<T>();
		track.trackRefType = TrackRefType.Reference;

		TrackRefSpline alignment = TrackRefSpline.CreateDefault();
		alignment.name = "Alignment";
		alignment.owner = track;
		alignment.transform.parent = track.transform;
		alignment.transform.localPosition = Vector3.zero;
		alignment.transform.localRotation = Quaternion.identity;

		track.AddConnectionPoint(TrackConnectionDirection.Input, alignment.ControlPoints[0]);
		track.AddConnectionPoint(TrackConnectionDirection.Output, alignment.ControlPoints[alignment.ControlPoints.Count - 1]);
		return track;
	}

	TrackRefConnectionPoint AddConnectionPoint(TrackConnectionDirection direction, CurvySplineSegment alignmentCP)
	{
		List<TrackRefConnectionPoint> connections = GetConnections(direction);

		TrackRefConnectionPoint point = new GameObject().AddComponent<TrackRefConnectionPoint>();
		point.transform.parent = transform;
		point.alignmentSplineCP = alignmentCP;
		point.Setup(this, direction, connections.Count);
		connections.Add(point);
		return point;
	}
	#endregion

	public abstract TrackBase CreateTrackPiece();

	public List<TrackRefConnectionPoint> GetConnections(TrackConnectionDirection direction)
	{
		return direction == TrackConnectionDirection.Input ? inputs : outputs;
	}

	#region Connections
	public virtual bool CanConnectToType(TrackRefBase target)
	{
		return target != null && target.GetType() == GetType();
	}

	public virtual bool CanConnectOutputTo(int outputId, TrackRefBase target, int targetInputId)
	{
		return outputs[outputId].laneCount == target.inputs[targetInputId].laneCount;
	}

	public void ConnectOutputTo(int outputId, TrackRefBase target, int targetInputId, CurvyConnection.SyncMode syncMode, CurvyConnection.HeadingMode headingMode)
	{
		outputs[outputId].ConnectTo(target.inputs[targetInputId], syncMode, headingMode);
	}

	public void DisconnectOutput(int outputId)
	{
		outputs[outputId].Disconnect();
	}

	public void DisconnectAll()
	{
		for (int i = 0; i < inputs.Count; i++)
		{
			if (inputs[i] != null)
				inputs[i].Disconnect();
		}

		for (int i = 0; i < outputs.Count; i++)
		{
			if (outputs[i] != null)
				outputs[i].Disconnect();
		}
	}
	#endregion

	#region Spline finding
	public void FindAllConnectedSplines(ref List<TrackRefSpline> foundSplines, bool restrictToThisTrack = false)
	{
		FindConnectedAlignmentSplines(ref foundSplines, restrictToThisTrack);
		FindConnectedLaneSplines(ref foundSplines, restrictToThisTrack);
	}

	public void FindConnectedLaneSplines(ref List<TrackRefSpline> foundSplines, bool restrictToThisTrack)
	{
		for (int i = 0; i < inputs.Count; i++)
			inputs[i].FindConnectedLaneSplines(ref foundSplines, restrictToThisTrack);

		for (int i = 0; i < outputs.Count; i++)
			outputs[i].FindConnectedLaneSplines(ref foundSplines, restrictToThisTrack);
	}

	public void FindConnectedAlignmentSplines(ref List<TrackRefSpline> foundSplines, bool restrictToThisTrack)
	{
		for (int i = 0; i < inputs.Count; i++)
			inputs[i].FindConnectedAlignmentSplines(ref foundSplines, restrictToThisTrack);

		for (int i = 0; i < outputs.Count; i++)
			outputs[i].FindConnectedAlignmentSplines(ref foundSplines, restrictToThisTrack);
	}

	public void RefreshAllMySplines()
	{
		List<TrackRefSpline> splines = new List<TrackRefSpline>();
		FindAllConnectedSplines(ref splines, true);
		for (int i = 0; i < splines.Count; i++)
			splines[i].RefreshImmediately();
	}
	#endregion

	#region Setup
	/// <summary>
	/// Every connection point must exist and name its alignment control point and all its lane control points.
	/// </summary>
	public bool AreAllConnectionsSetup(bool logErrors)
	{
		bool setup = true;
		var inputsAndOutputs = new List<TrackRefConnectionPoint>[] { inputs, outputs };
		foreach (List<TrackRefConnectionPoint> points in inputsAndOutputs)
		{
			for (int i = 0; i < points.Count; i++)
			{
				TrackRefConnectionPoint point = points[i];
				if (point == null)
				{
					if (logErrors) Debug.LogError("[TrackBuilder] Missing connection point in track reference:" + name, gameObject);
					setup = false;
					continue;
				}

				if (point.alignmentSplineCP == null)
				{
					if (logErrors) Debug.LogError("[TrackBuilder] Connection point has no alignment control point:" + point.name + " in track reference:" + name, point.gameObject);
					setup = false;
				}

				for (int l = 0; l < point.laneCPs.Count; l++)
				{
					if (point.laneCPs[l] == null)
					{
						if (logErrors) Debug.LogError("[TrackBuilder] Connection point is missing lane control point " + l + ":" + point.name + " in track reference:" + name, point.gameObject);
						setup = false;
					}
				}
			}
		}
		return setup;
	}

	public virtual bool ValidateSetupForReference(bool logErrors = true)
	{
		bool validated = AreAllConnectionsSetup(logErrors);

		if (inputs.Count == 0 || outputs.Count == 0)
		{
			if (logErrors) Debug.LogError("[TrackBuilder] Track reference needs at least one input and one output:" + name, gameObject);
			validated = false;
		}

		return validated;
	}

	/// <summary>
	/// Marks this as the authored reference and makes it the owner of its connection points and splines.
	/// </summary>
	public void FinaliseForReference()
	{
		trackRefType = TrackRefType.Reference;
		owner = null;
		TakeOwnership();
	}

	/// <summary>
	/// Marks this as the instance built by pTrack, owning its own connection points and splines.
	/// </summary>
	public void FinaliseForInstance(TrackBase pTrack)
	{
		trackRefType = TrackRefType.Instance;
		owner = pTrack;
		TakeOwnership();
	}

	void TakeOwnership()
	{
		var dirs = new TrackConnectionDirection[] { TrackConnectionDirection.Input, TrackConnectionDirection.Output };
		for (int j = 0; j < dirs.Length; j++)
		{
			List<TrackRefConnectionPoint> points = GetConnections(dirs[j]);
			for (int i = 0; i < points.Count; i++)
				points[i].Setup(this, dirs[j], i);
		}

		// the splines of a piece live in its hierarchy
		TrackRefSpline[] splines = GetComponentsInChildren<TrackRefSpline>(true);
		for (int i = 0; i < splines.Length; i++)
			splines[i].owner = this;
	}
	#endregion
}
