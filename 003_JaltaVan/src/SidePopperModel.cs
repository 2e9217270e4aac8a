/*
 * Model for a side popper. When wheels are set, validation requires a nonzero radius and no null
 * wheel, and it always requires a smash particle name and a sound. UpdateWheels turns the wheels
 * by how far the model moved since the previous call. It relies on lastPosition being seeded in
 * OnEnable and refreshed after each call.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SidePopperModel : TrackObjectModel
{
	public Transform[] wheels;
	public float wheelRadius;

	/// <summary>
	/// Position at the last UpdateWheels call or at enable; each distance is measured from it.
	/// </summary>
	private Vector3 lastPosition;
	[TrackParticleName]
	public string smashParticlesName;
	public AudioClip smashSfx;

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
	}

	protected override void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected();
	}

	public override void DrawGizmos(bool pSelected)
	{
		base.DrawGizmos(pSelected);
	}

	public override void RunValidation()
	{
		// Wheels are optional; a null or empty array skips the radius and null checks.
		if (wheels != null && wheels.Length > 0)
		{
			if (wheelRadius == 0f)
			{
				throw new ValidationException("Wheel radius cannot be zero in SidePopperModel", gameObject);
			}
			for (int i = 0; i < wheels.Length; i++)
			{
				if (wheels[i] == null)
				{
					throw new ValidationException("Null Wheel on SidePopperModel at index:" + i, gameObject);
				}
			}
		}
		if (string.IsNullOrEmpty(smashParticlesName))
		{
			throw new ValidationException("smashParticlesName not setup on SidePopperModel: " + name, gameObject);
		}
		if (smashSfx == null)
		{
			throw new ValidationException("smashSfx not setup on SidePopperModel:" + name, gameObject);
		}
	}

	private void OnEnable()
	{
		lastPosition = _transform.position;
	}

	/**
	 * Use the model transform avoids problem with the view transform having a numeric error on position
	 **/
	public void UpdateWheels()
	{
		if (wheels == null || wheels.Length == 0)
		{
			return;
		}

		if (wheelRadius == 0f)
		{
			return;
		}

		float distance = Vector3.Distance(lastPosition, _transform.position);
		float circumference = 2.0f * Mathf.PI * wheelRadius;
		// Turns distance into degrees of roll: with radius 0.5 the circumference is about 3.14, so
		// moving 1.57 gives 180 degrees.
		float angle = 360.0f * distance / circumference;

		// The plane faces forward through the current position, so position + forward is on its
		// front side. If lastPosition is also there, the model moved backward and the wheels roll
		// in reverse.
		Plane lastPlane = new Plane(_transform.forward, _transform.position);
		if (lastPlane.GetSide(lastPosition) == lastPlane.GetSide(_transform.position + _transform.forward))
		{
			angle = -angle;
		}

		for (int i = 0; i < wheels.Length; ++i)
		{
			if (wheels[i] != null)
			{
				// Rotate defaults to local space, so each wheel turns about its own X axis.
				wheels[i].Rotate(new UnityEngine.Vector3(angle, 0.0f, 0.0f));
			}
		}

		// Stored last, so the next call measures only new movement.
		lastPosition = _transform.position;
	}
}
