/*
 * Frees the assigned mesh when this component goes away, in either mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MeshDestroyer : MonoBehaviour 
{
	public Mesh meshToDestroy;
	
	void OnDestroy()
	{
		if (Application.isPlaying)
			Destroy(meshToDestroy);
		else
			DestroyImmediate(meshToDestroy);
	}
}
