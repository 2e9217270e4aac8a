/*
 * Validation fails unless at least one collider on this object or its children has the
 * ObstacleLaneWalker tag.
 */
using System.Linq;
using UnityEngine;

public class LaneWalkerCollision : TrackObjectCollision
{
	public override void RunValidation()
	{
		base.RunValidation();
		if (!gameObject.GetComponentsInChildren<Collider>().Any(c => c.tag == "ObstacleLaneWalker"))
		{
			throw new ValidationException("Expected collider's with tag ObstacleLaneWalker on Train", gameObject);
		}
	}
}
