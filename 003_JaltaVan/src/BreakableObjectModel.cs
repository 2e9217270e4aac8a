/*
 * Describes a breakable track obstacle: the intact and broken models, an optional sound, and the
 * named track particles fired from a placeholder transform. Validation throws on the first missing
 * or unknown piece. Awake only logs, and only during play, when the original model is missing. The
 * collision component is exposed as a BreakableObjectCollision, and the gizmo hooks forward to the
 * base class before adding a marker for the particle placeholder.
 */
using System.Linq;
using UnityEngine;

public class BreakableObjectModel : TrackObjectModel, ValidationUtility.IValidatable
{
	public GameObject original;
	public GameObject broken;
	[Tooltip("You only need to set this if the object is indestructible, as destructable sfx are played by hugo")]
	public AudioClip sfx;

	[TrackParticleName]
	public string particlesName;
	public Transform particlePlaceholder;

	public BreakableObjectCollision breakableObjectCollision
	{
		// This is a direct cast, so it throws InvalidCastException if the base collision component
		// is some other TrackObjectCollision type.
		get { return (BreakableObjectCollision)base.trackObjectCollision; }
	}

	public override void RunValidation()
	{
		base.RunValidation();

		if (original == null) throw new ValidationException("Original model is not setup on BreakableObjectModel", gameObject);
		if (!ValidationUtility.IsTransformDescendant(transform, original.transform)) throw new ValidationException("Expected 'Original' model to be a child of this object", gameObject);

		if (particlePlaceholder == null) throw new ValidationException("particlePlaceholder is not setup on BreakableObjectModel to determine which way to fire particles on break", gameObject);
		if (string.IsNullOrEmpty(particlesName)) throw new ValidationException("Particles haven't been chosen.", gameObject);
		// The name must be one of those registered in the track particle manager, so a renamed or
		// removed effect fails validation.
		if (!StaticTrackServiceProvider.Get().trackParticleMgr.GetParticleNames().Contains(particlesName)) throw new ValidationException("Unknown particles:" + particlesName + " in TrackParticleMgr prefab ", gameObject);
	}

	protected override void Awake()
	{
		base.Awake();

		// Outside play mode nothing is logged here. RunValidation reports the same missing field
		// as an exception.
		if (Application.isPlaying && original == null)
		{
			UnityEngine.Debug.LogError("[Track] BreakableObjectModel is not setup on prefab: " + TrackSystemHelper.TryGetPrefabPath(gameObject), gameObject);
		}
	}

	public new void OnDrawGizmos()
	{
		base.OnDrawGizmos();
	}

	public new void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected();
	}

	public override void DrawGizmos(bool selected)
	{
		base.DrawGizmos(selected);

		// The placeholder marker is drawn only once the transform is assigned. The base drawing
		// still runs without it.
		if (particlePlaceholder) 
		{
			TrackParticleMgr.DrawGizmoParticlePlaceholder("Particle Placeholder", particlePlaceholder, selected );
		}
	}
}
