/*
 * Ends the configured pickup whenever a collider enters; validation throws unless the object is on
 * layer 14.
 */
using UnityEngine;

public class TriggerEndPickup : MonoBehaviour, ValidationUtility.IValidatable
{
	[SerializeField]
	private ePickups pickup;

	public void OnTriggerEnter(Collider other)
	{
		PickupManager.Instance.EndPickup(pickup);
	}

	public void RunValidation()
	{
		if (base.gameObject.layer != 14)
		{
			throw new ValidationException("Expected layer to be Trigger layer", base.gameObject, null);
		}
	}
}
