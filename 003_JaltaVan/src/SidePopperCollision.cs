/*
 * Collision data for a side popper: an optional length and the smash particle placeholder
 * transforms. It draws both as editor gizmos, and validation fails if the placeholder array
 * contains a null.
 */
using System;
using UnityEngine;

public class SidePopperCollision : TrackObjectCollision
{
	// Only used if objects spawned on top are longer than the standard carriage width
	[Tooltip("Only Required if used with multiple carriages")]
	public float length;

	public Transform[] smashParticlePlaceholders;

	protected override void Awake()
	{
		base.Awake();
	}

	public void OnDrawGizmos() { DrawGizmos(false); }
	public void OnDrawGizmosSelected() { DrawGizmos(true); }

	private void DrawGizmos(bool pSelected)
	{
		Gizmos.matrix = transform.localToWorldMatrix;
		if (pSelected)
		{
			Gizmos.color = new Color(0.1f, 0.1f, 1.0f);
		}
		else
		{
			Gizmos.color = Color.gray;
		}

		// The ray is centred on the object: with length 4 it runs from z = -2 to z = 2 in local
		// space.
		Vector3 start = -Vector3.forward * length * 0.5f;
		Vector3 direction = Vector3.forward * length;

		Gizmos.DrawRay(start, direction);

		// Reset so the placeholder drawing below does not use this object's matrix.
		Gizmos.matrix = Matrix4x4.identity;

		if (smashParticlePlaceholders != null)
		{
			for (int i = 0; i < smashParticlePlaceholders.Length; i++)
			{
				// Null entries are skipped when drawing but rejected by RunValidation.
				if (smashParticlePlaceholders[i])
				{
					TrackParticleMgr.DrawGizmoParticlePlaceholder("Smash Particle Placeholder " + i, smashParticlePlaceholders[i], pSelected);
				}
			}
		}
	}

	public override void RunValidation()
	{
		base.RunValidation();
		// A null array passes; an array with any null entry fails.
		if (smashParticlePlaceholders != null && Array.IndexOf(smashParticlePlaceholders, null) != -1)
		{
			throw new ValidationException("Expected non-null smashParticlePlaceholders in:" + name, gameObject);
		}
	}
}
