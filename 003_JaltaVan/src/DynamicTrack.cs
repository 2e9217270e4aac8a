/*
 * A track piece whose shape comes from its own path spline (dynamicPath) rather than from the
 * reference. The reference (a DynamicTrackRef) is authored straight along its alignment spline,
 * from the input control point to the output one. Building the instance clones the reference and
 * bends every control point of its alignment and lane splines onto the path: a point's distance
 * along the reference, as a fraction of the reference length, becomes the same fraction of the
 * path length, and its sideways and vertical offset is kept in the path's frame. The track's
 * length is therefore the path's length, whatever the reference length was.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class DynamicTrack : TrackBase
{
	#region Factory
	public static DynamicTrack Create()
	{
		GameObject obj = new GameObject("Dynamic Track");
		DynamicTrack track = obj.AddComponent<DynamicTrack>();
		track.Initialize();
		return track;
	}
	#endregion

	#region Members
	[HideInInspector, SerializeField]
	DynamicTrackSpline _dynamicPath;

	public DynamicTrackSpline dynamicPath
	{
		get
		{
			if (_dynamicPath == null)
				CreateDynamicPath();
			return _dynamicPath;
		}
	}
	#endregion Members

	public override void Initialize()
	{
		base.Initialize();

		if (_dynamicPath == null)
			CreateDynamicPath();
	}

	void CreateDynamicPath()
	{
		_dynamicPath = DynamicTrackSpline.CreateDefault();
		_dynamicPath.name = "Dynamic Path";
		_dynamicPath.owner = this;
		_dynamicPath.transform.parent = transform;
		_dynamicPath.transform.localPosition = Vector3.zero;
		_dynamicPath.transform.localRotation = Quaternion.identity;
	}

	protected override TrackRefBase BuildPassInstance()
	{
		DynamicTrackRef instancedReference = (DynamicTrackRef)base.BuildPassInstance();
		DeformToPath(instancedReference);
		return instancedReference;
	}

	/// <summary>
	/// Bend the splines of the freshly cloned instance onto the dynamic path.
	/// </summary>
	void DeformToPath(DynamicTrackRef pInstance)
	{
		CurvySpline path = dynamicPath;
		path.RefreshImmediately();

		// the straight frame of the reference: its alignment input, with z running to the output
		Transform start = pInstance.inputs[0].alignmentSplineCP.transform;
		Vector3 startPos = start.position;
		Quaternion toStartFrame = Quaternion.Inverse(start.rotation);
		float refLength = (toStartFrame * (pInstance.outputs[0].alignmentSplineCP.transform.position - startPos)).z;
		float pathLength = path.Length;

		List<TrackRefSpline> splines = new List<TrackRefSpline>();
		pInstance.FindAllConnectedSplines(ref splines);

		// work out every target first, as moving one control point must not disturb the reading of another
		List<Transform> cps = new List<Transform>();
		List<Vector3> positions = new List<Vector3>();
		List<Quaternion> rotations = new List<Quaternion>();
		for (int s = 0; s < splines.Count; s++)
		{
			var controlPoints = splines[s].ControlPoints;
			for (int c = 0; c < controlPoints.Count; c++)
			{
				Transform cp = controlPoints[c].transform;
				Vector3 local = toStartFrame * (cp.position - startPos);

				float along = refLength > 0f ? Mathf.Clamp01(local.z / refLength) : 0f;
				float tf = path.DistanceToTF(along * pathLength);
				Quaternion pathRot = path.GetOrientationFast(tf);

				cps.Add(cp);
				positions.Add(path.Interpolate(tf) + pathRot * new Vector3(local.x, local.y, 0f));
				rotations.Add(pathRot * (toStartFrame * cp.rotation));
			}
		}

		// parents before children, so a moved parent does not carry an already placed child
		int[] order = new int[cps.Count];
		int[] depth = new int[cps.Count];
		for (int i = 0; i < cps.Count; i++)
		{
			order[i] = i;
			for (Transform t = cps[i].parent; t != null; t = t.parent)
				depth[i]++;
		}
		System.Array.Sort(depth, order);

		for (int i = 0; i < order.Length; i++)
		{
			cps[order[i]].position = positions[order[i]];
			cps[order[i]].rotation = rotations[order[i]];
		}

		for (int s = 0; s < splines.Count; s++)
			splines[s].RefreshImmediately();
	}
}
