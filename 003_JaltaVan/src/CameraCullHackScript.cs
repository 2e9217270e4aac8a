using UnityEngine;

public class CameraCullHackScript : MonoBehaviour
{
	private CameraCullController parentController;

	void Awake()
	{
		parentController = gameObject.GetComponentInParent<CameraCullController>();
	}

	// Forwards the render callback to the controller on the parent camera
	public void OnWillRenderObject()
	{
		parentController.OnWillRenderObject();
	}
}
