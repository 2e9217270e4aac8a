/*
 * The instance half of TrackBase: the default build pass clones the reference as a child placed
 * at the track's origin, and a connection's position and rotation are read from the instance's
 * alignment control point at that connection. StaticTrack replaces both; DynamicTrack bends the
 * clone onto its path.
 */
using UnityEngine;

public partial class TrackBase
{
	protected virtual TrackRefBase BuildPassInstance()
	{
		TrackRefBase instancedReference = Instantiate(reference);
		instancedReference.transform.parent = transform;
		instancedReference.transform.localPosition = Vector3.zero;
		instancedReference.transform.localRotation = Quaternion.identity;
		instancedReference.name = reference.name;
		return instancedReference;
	}

	public virtual void GetConnectionPosRot(TrackConnectionDirection dir, int connId, out Vector3 pos, out Quaternion rot)
	{
		Transform cp = instance.GetConnections(dir)[connId].alignmentSplineCP.transform;
		pos = cp.position;
		rot = cp.rotation;
	}
}
