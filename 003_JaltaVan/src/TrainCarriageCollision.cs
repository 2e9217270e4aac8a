/*
 * Collision data for a train carriage: carriage and pickup lengths, the pickup offset, a smash
 * placeholder and a coin count. It draws these as two translucent flat boxes plus the placeholder.
 * The drawing can be placed with this object's transform or, through DrawGizmosForModel, with a
 * model's transform.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TrainCarriageCollision : TrackObjectCollision
{
	public float carriageLength;
	public Vector3 carriagePickupOffset;
	public float carriagePickupLength;

	public Transform smashParticlePlaceholder = null;
	public int smashCoinCount = 3;

	protected override void Awake()
	{
		base.Awake();
	}

	public override void RunValidation()
	{
		base.RunValidation();
		// A carriage with no smash placeholder fails validation.
		if (smashParticlePlaceholder == null)
		{
			throw new ValidationException("Expected a SmashParticlePlaceholder transform to be setup on Train", gameObject);
		}
	}

	void OnDrawGizmos()
	{
		base.OnDrawGizmos();
		DrawGizmosForTransform(transform.localToWorldMatrix, false);
	}

	void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected();
		DrawGizmosForTransform(transform.localToWorldMatrix, true);
	}

	public void DrawGizmosForModel(TrainCarriageModel pModel, bool pSelected)
	{
		DrawGizmosForTransform(pModel.transform.localToWorldMatrix, pSelected);
	}

	void DrawGizmosForTransform(Matrix4x4 localToWorld, bool pSelected)
	{
		Gizmos.matrix = localToWorld;
		// Selected gizmos are drawn more opaque, 0.6 against 0.2.
		float alpha = pSelected ? 0.6f : 0.2f;

		Gizmos.color = new Color(0.1f, 0.1f, 1.0f, alpha);
		// A zero-height box: a flat blue strip one unit wide and carriagePickupLength long. Only
		// the Y of carriagePickupOffset is used.
		Gizmos.DrawCube(
				new Vector3(0f, carriagePickupOffset.y, 0f),
				new Vector3(1f, 0f, carriagePickupLength));

		Gizmos.color = new Color(0.1f, 1.0f, 0.1f, alpha);
		// A zero-width box: an upright green sheet one unit tall and carriageLength long, at the
		// same height.
		Gizmos.DrawCube(
				new Vector3(0f, carriagePickupOffset.y, 0f),
				new Vector3(0f, 1f, carriageLength));

		if (smashParticlePlaceholder)
		{
			TrackParticleMgr.DrawGizmoParticlePlaceholder("Smash Particle Placeholder", smashParticlePlaceholder, pSelected);
		}
	}
}
