/*
 * Stands in for another prefab inside a prefab: when the object wakes, a copy of prefab is made
 * and placed as a child with its root exactly on the proxy. Editor visualisers (MeshVisualiser)
 * draw the referenced prefab's meshes in its place.
 */
using UnityEngine;

public class ProxyPrefab : MonoBehaviour
{
	public GameObject prefab;

	private void Awake()
	{
		if (!enabled || prefab == null)
		{
			return;
		}

		Transform instance = Instantiate(prefab).transform;
		instance.name = prefab.name;
		instance.parent = transform;
		instance.localPosition = Vector3.zero;
		instance.localRotation = Quaternion.identity;
		instance.localScale = Vector3.one;
	}
}
