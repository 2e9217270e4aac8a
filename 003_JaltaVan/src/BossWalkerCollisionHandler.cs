/*
 * Ends a boss walker's run when one of its explode colliders breaks: Awake hooks each collider's
 * CollisionEventBroadcaster, and the handler plays the collision particle at the placeholder and
 * then calls Finish on the sibling BossWalkerController.
 */
using UnityEngine;

[RequireComponent (typeof(BossWalkerController))]
public class BossWalkerCollisionHandler : MonoBehaviour
{
	[SerializeField]
	[TrackParticleName]
	private string collisionParticles;

	[SerializeField]
	private Transform collisionParticlePlaceholder;

	[SerializeField]
	private Collider[] explodeColliders;

	private BossWalkerController walkerController;

	private void Awake()
	{
		walkerController = GetComponent<BossWalkerController>();

		// Each listed collider gets a broadcaster, added when it is missing, so the TriggerBreak
		// subscription below always has a target.
		for (int colliderIter = 0; colliderIter < explodeColliders.Length; ++colliderIter)
		{
			CollisionEventBroadcaster cebc = explodeColliders[colliderIter].GetComponent<CollisionEventBroadcaster>();

			if (cebc == null)
			{
				cebc = explodeColliders[colliderIter].gameObject.AddComponent<CollisionEventBroadcaster>();
			}

			cebc.TriggerBreak += OnTriggerEnter;
		}
	}

	/// <summary>
	/// Because this method carries Unity's OnTriggerEnter name, Unity also calls it for trigger
	/// contacts on this GameObject, not only through TriggerBreak.
	/// </summary>
	private void OnTriggerEnter( Collider pCollider )
	{
		SingletonMonoBehaviour<TrackParticleMgr>.Instance.PlayAtPoint(collisionParticles, collisionParticlePlaceholder.position, collisionParticlePlaceholder.rotation);
		walkerController.Finish();
	}

	public void OnDrawGizmos()
	{
		DrawGizmos(false);
	}

	public void OnDrawGizmosSelected()
	{
		DrawGizmos(true);
	}

	private void DrawGizmos( bool pSelected )
	{
		TrackParticleMgr.DrawGizmoParticlePlaceholder("Particle Placeholder", collisionParticlePlaceholder, pSelected);
	}
}
