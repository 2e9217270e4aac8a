/*
 * Keeps a Z range (start and length) along a mesh's local Z axis. While auto-calculation is on,
 * Awake and every Update (in edit mode too) refill it from the MeshFilter's shared mesh bounds.
 * When the object is selected, the range is drawn as a wire box.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DeformToSplineReference : MonoBehaviour 
{
	public float repeatMinZ = 0;
	public float repeatLengthZ = 10;
	public bool autoCalculateRepeatBounds = true;
	
	public Mesh GetSharedMesh()
	{
		MeshFilter mf = GetComponent<MeshFilter>();
		if (mf != null)
			return mf.sharedMesh;
		return null;
	}
	
	void Awake()
	{
		if (autoCalculateRepeatBounds && GetSharedMesh() != null)
			CalcRepeatBounds();
	}
	
	void Update()
	{
		// This refreshes every frame, so mesh edits show up at once. Turning
		// autoCalculateRepeatBounds off keeps values typed in by hand.
		if (autoCalculateRepeatBounds && GetSharedMesh() != null)
			CalcRepeatBounds();
	}
	
	void CalcRepeatBounds()
	{
		Mesh m = GetSharedMesh();
		repeatMinZ = m.bounds.min.z;
		repeatLengthZ = m.bounds.size.z;
	}
	
	public void OnDrawGizmosSelected()
	{
		Mesh m = GetSharedMesh();
		if (m == null)
			return;

		// Corners are built in mesh-local space at the bounds' minimum Y, then moved to world
		// space. For example, repeatMinZ 2 with repeatLengthZ 10 spans z 2 to z 12.
		Vector3 r0 = new Vector3(0, m.bounds.min.y, 0);
		Vector3 r1 = r0, r2 = r0, r3 = r0;
		r2.z = r1.z = repeatMinZ;
		r0.z = r3.z = repeatMinZ + repeatLengthZ;
		r1.x = r0.x = m.bounds.min.x;
		r3.x = r2.x = m.bounds.max.x;
		
		r2 = transform.TransformPoint(r2);
		r3 = transform.TransformPoint(r3);
		r0 = transform.TransformPoint(r0);
		r1 = transform.TransformPoint(r1);
		
		Gizmos.DrawLine(r2,r3);
		Gizmos.DrawLine(r3,r0);
		Gizmos.DrawLine(r0,r1);
		Gizmos.DrawLine(r1,r2);
		
		Vector3 yUp = new Vector3(0, m.bounds.size.y, 0);
		Gizmos.DrawLine(r2, r2+yUp);
		Gizmos.DrawLine(r3, r3+yUp);
		Gizmos.DrawLine(r0, r0+yUp);
		Gizmos.DrawLine(r1, r1+yUp);
		
		Gizmos.DrawLine(r2+yUp, r3+yUp);
		Gizmos.DrawLine(r3+yUp, r0+yUp);
		Gizmos.DrawLine(r0+yUp, r1+yUp);
		Gizmos.DrawLine(r1+yUp, r2+yUp);
	}
}
