/*
 * Turns contacts on a breakable obstacle into a single OnBreakableCollision event, and checks
 * during validation that the prefab's colliders can produce them. Awake subscribes to every
 * CollisionEventBroadcaster below this object. Contacts on child colliders then reach the same
 * handlers as contacts on this object's own collider. Collision enters, break triggers and trigger
 * enters all raise the same event with this component as sender, so subscribers cannot tell which
 * kind of contact occurred.
 */
using System.Linq;
using UnityEngine;

public class BreakableObjectCollision : TrackObjectCollision
{
	public delegate void BreakableCollision(BreakableObjectCollision pSender);
	public event BreakableCollision OnBreakableCollision;

	protected override void Awake()
	{
		base.Awake();

		CollisionEventBroadcaster[] listeners = GetComponentsInChildren<CollisionEventBroadcaster>(true);

		for (int i = 0; i < listeners.Length; i++)
		{
			listeners[i].CollisionEnter += OnCollisionEnter;
			listeners[i].TriggerBreak += OnTriggerBreak;
			// Plain trigger entries on children are routed to the break handler, so they count the
			// same as break triggers.
			listeners[i].TriggerEnter += OnTriggerBreak;
		}
	}

	public override void RunValidation()
	{
		base.RunValidation();
		
		ValidateHasCollision();
		ValidateCollisionSetup();
	}

	public void ValidateHasCollision()
	{
		Collider[] colliders = GetComponentsInChildren<Collider>(true);

		if (colliders.Length == 0)
		{
			throw new ValidationException("No Colliders BreakableObjectCollision " + TrackSystemHelper.TryGetPrefabPath(gameObject), gameObject);
		}

		string kTag_ObstacleBreakable = "ObstacleBreakable";
		string kTag_ObstacleNoKill = "ObstacleNoKill";

		// A collider passes if it is tagged ObstacleBreakable or ObstacleNoKill and sits on layer
		// 11. If none passes, any collider on layer 14 is also accepted. Otherwise validation
		// throws.
		bool hasCorrectCollisionSetup = colliders.Any((collider) => { return ((collider.tag == kTag_ObstacleBreakable) || (collider.tag == kTag_ObstacleNoKill)) && (collider.gameObject.layer == 11); });
		if (!hasCorrectCollisionSetup)
		{
			bool hasTriggerSetup = colliders.Any((collider) => { return (collider.gameObject.layer == 14); });
			if (!hasTriggerSetup)
			{
				throw new ValidationException("Expected at least one collider with tag:" + kTag_ObstacleBreakable + " or " + kTag_ObstacleNoKill + " and game layer:" + GameController.GameLayers.Obstacle, gameObject);
			}
		}
	}

	public void ValidateCollisionSetup()
	{
		ValidateHasCollision();

		// A collider on this object gets Unity's messages directly. Without one, at least one
		// child broadcaster is required to forward contacts here.
		if (GetComponent<Collider>() == null && GetComponentsInChildren<CollisionEventBroadcaster>(true).Length == 0)
		{
			throw new ValidationException("No CollisionEventListener's on child colliders to pass collision message to BreakableObjectCollision " + TrackSystemHelper.TryGetPrefabPath(gameObject), gameObject);
		}
	}

	public void OnCollisionEnter(Collision pCollision) 
	{
		// The null check skips raising the event when nothing is subscribed, for example while no
		// model has attached a listener.
		if( OnBreakableCollision != null)
		{
			OnBreakableCollision( this );
		}
	}

	public void OnTriggerBreak(Collider pOtherCollider) 
	{
		if( OnBreakableCollision != null)
		{
			OnBreakableCollision( this );
		}
	}

	public void OnTriggerEnter( Collider pOtherCollider)
	{
		if( OnBreakableCollision != null)
		{
			OnBreakableCollision( this );
		}
	}
}
