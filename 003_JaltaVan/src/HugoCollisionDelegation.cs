/*
 * Passes trigger-enter events from this object's collider to the HugoController singleton.
 */
using UnityEngine;

public class HugoCollisionDelegation : MonoBehaviour {

    private GameObject m_GameObject;

    private void Start()
    {
        m_GameObject = gameObject;
    }

	private void OnTriggerEnter(Collider collider)
	{	
		SingletonMonoBehaviour<HugoController>.Instance.OnTriggerEnterInternal(collider);
	}
}
