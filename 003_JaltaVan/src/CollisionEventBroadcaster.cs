/*
 * Forwards Unity collision and trigger messages to C# events, so other components can subscribe
 * without sitting on this GameObject; each raiser does nothing when no handler is attached.
 */
using UnityEngine;
using System;

public class CollisionEventBroadcaster : MonoBehaviour
{
	public CollisionEventBroadcaster()
	{
	}

	public event System.Action<Collision> CollisionEnter			= null;
	public event System.Action<Collider> TriggerEnter				= null;
	public event System.Action<Collider> TriggerBreak				= null;
	public event System.Action<Collider> TriggerSmash				= null;

	public void OnCollisionEnter( Collision pCollision )
	{
		if(CollisionEnter != null) CollisionEnter(pCollision);
	}

	public void OnTriggerEnter( Collider pCollision )
	{
		if(TriggerEnter != null) TriggerEnter(pCollision);
	}
	
	/// <summary>
	/// Unlike the two methods above, this method and OnTriggerSmash are not Unity messages and fire
	/// only when some code calls them.
	/// </summary>
	public void OnTriggerBreak( Collider pOtherCollider )
	{
		if(TriggerBreak != null) TriggerBreak(pOtherCollider);
	}
	
	public void OnTriggerSmash( Collider pOtherCollider )
	{
		if(TriggerSmash != null) TriggerSmash(pOtherCollider);
	}
}
