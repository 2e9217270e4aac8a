using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class TrackTriggerBase : MonoBehaviour, ValidationUtility.IValidatable
{
	// base class to ensure all trigger objects are automated validated
	public virtual void RunValidation()
	{
		// ensure layer is set correctly
		if (this.gameObject.layer != 14)
		{
			throw new ValidationException("Expected layer to be Triggers for ThemeSelectTrigger:" + this.name,
				this.gameObject, null);
		}
	}
}
