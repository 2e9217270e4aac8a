/*
 * Drives a dynamite obstacle. The fuse effect starts when the player is about to reach it, and an
 * explosion replaces the mesh when the collision component fires its break trigger. Being applied
 * to the track shows the mesh, re-arms the fuse and subscribes to the break event. Removal
 * unsubscribes. Update predicts the arrival time from the z gap and the player's current velocity,
 * and plays the fuse particles at most once per placement.
 */
using UnityEngine;

[RequireComponent(typeof(TrackObjectModel))]
public class DynamiteExplosionEffect : MonoBehaviour, ValidationUtility.IValidatable
{
	[SerializeField]
	private float fuseTriggerTime = 0.5f;
	[SerializeField]
	private GameObject dynamiteMesh;
	[Tooltip("A placeholder position for the pooled track particles to play")]
	[SerializeField]
	private Transform explosionTransform;
	[SerializeField]
	[TrackParticleName]
	private string explosionParticles;
	[SerializeField]
	[TrackParticleName]
	private string fuseParticles;
	[Tooltip("A placeholder position for the pooled track particles to play")]
	[SerializeField]
	private Transform fuseTransform;
	[SerializeField, Header("- Debug Internal -")]
	private bool isFuseTriggered;

	private Transform _transform;

	private void OnHugoCollision(TrackObjectCollision sender, Collider collider)
	{
		
		SingletonMonoBehaviour<TrackParticleMgr>.Instance.PlayAtPoint(explosionParticles, explosionTransform.position, explosionTransform.rotation);
		
        // Only the mesh is hidden. The object stays active and shows the mesh again when next
        // applied to the track.
        dynamiteMesh.SetActive(false);
		
	}

	public void Awake()
	{
		TrackObjectModel model = GetComponent<TrackObjectModel>();
		model.OnAppliedToTrack += new System.Action<TrackObjectModel>(OnAppliedToTrack);
		model.OnRemovedFromTrack += new System.Action<TrackObjectModel>(OnRemovedFromTrack);
		_transform = transform;
	}

	private void OnAppliedToTrack(TrackObjectModel pModel)
	{
		dynamiteMesh.SetActive(true);
		pModel.trackObjectCollision.OnTriggerBreakEvent += OnHugoCollision;
		isFuseTriggered = false;
	}

	private void OnRemovedFromTrack(TrackObjectModel pModel)
	{
		pModel.trackObjectCollision.OnTriggerBreakEvent -= OnHugoCollision;
	}

	public void OnDrawGizmos()
	{
		if (explosionTransform && !TrackSystemHelper.hideTrackGizmos)
		{
			TrackParticleMgr.DrawGizmoParticlePlaceholder("Explosion", explosionTransform, false);
		}
	}

	public void OnDrawGizmosSelected()
	{
		if (explosionTransform && !TrackSystemHelper.hideTrackGizmos)
		{
			TrackParticleMgr.DrawGizmoParticlePlaceholder("Explosion", explosionTransform, true);
		}

		if (fuseTransform && !TrackSystemHelper.hideTrackGizmos)
		{
			TrackParticleMgr.DrawGizmoParticlePlaceholder("Fuse", fuseTransform, true);
		}
	}

	public void RunValidation()
	{
		if (explosionTransform == null)
		{
			throw new ValidationException("You haven't setup the dynamite explosion transform", gameObject);
		}

		if (fuseTransform == null)
		{
			throw new ValidationException("You haven't setup the fuse particles transform", gameObject);
		}

		if (string.IsNullOrEmpty(explosionParticles))
		{
			throw new ValidationException("No track particles set to be used on dynamite", gameObject);
		}

		if (!StaticTrackServiceProvider.Get().trackParticleMgr.GetParticleNames().Contains(explosionParticles))
		{
			throw new ValidationException("Unknown Track Particle name for explosionParticles: " + explosionParticles, gameObject);
		}

		// fuseParticles is only checked against the registered names, not for being empty on its
		// own.
		if (!StaticTrackServiceProvider.Get().trackParticleMgr.GetParticleNames().Contains(fuseParticles))
		{
			throw new ValidationException("Unknown Track Particle name for fuseParticles: " + fuseParticles, gameObject);
		}
	}

	public void Update()
	{
		if (!isFuseTriggered)
		{
			// This is the gap along z only. It is positive while the object is still ahead of the
			// front of the player's collision.
			float distanceToHugo = _transform.position.z - SingletonMonoBehaviour<HugoController>.Instance.GetHugoCollisionFront().z;
			float timeToReach = distanceToHugo / SingletonMonoBehaviour<HugoController>.Instance.CurrentVelocity;
			// Example: 6 units ahead at velocity 20 gives 0.3 s, which is under the default 0.5,
			// so the fuse starts. Once the object is behind, the time is negative and the check
			// also passes. At zero velocity a positive gap gives infinity, and the fuse waits.
			if (timeToReach < fuseTriggerTime)
			{
				SingletonMonoBehaviour<TrackParticleMgr>.Instance.PlayAtPoint(fuseParticles, fuseTransform.position, fuseTransform.rotation);
				isFuseTriggered = true;
			}
		}
	}
}
