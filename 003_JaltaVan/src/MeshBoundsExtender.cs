/*
 * On Awake, replaces the shared mesh's bounds with a box of sizeOverride around the existing
 * centre. The same box is drawn as a gizmo, blue normally and cyan when selected.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class MeshBoundsExtender : MonoBehaviour
{
	public Vector3 sizeOverride = new Vector3(1f, 1f, 1f);

	private void Awake()
	{
		Mesh msh = GetComponent<MeshFilter>().sharedMesh;
		Bounds bds = new Bounds(msh.bounds.center, this.sizeOverride);
		// This is the shared mesh, so every renderer using it sees the new bounds.
		msh.bounds = bds;
	}

	void OnDrawGizmos()
	{
		BoundsCube(Color.blue);
	}

	void BoundsCube(Color color)
	{
		Gizmos.matrix = transform.localToWorldMatrix;
		Mesh msh = GetComponent<MeshFilter>().sharedMesh;
		Gizmos.color = color;
		Gizmos.DrawWireCube(msh.bounds.center, sizeOverride);
		// Reset so later gizmo drawing does not inherit this object's matrix.
		Gizmos.matrix = Matrix4x4.identity;
	}

	void OnDrawGizmosSelected()
	{
		BoundsCube(Color.cyan);
	}
}
