/*
 * Any trigger entry makes HugoController centre its camera lane.
 */
using UnityEngine;

public class TriggerCenterCamera : MonoBehaviour
{
	public void OnTriggerEnter(Collider other)
	{
		HugoController.Instance.CenterCameraLane();
	}
}
