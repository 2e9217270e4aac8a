/*
 * Base component for objects placed on the track, also active in edit mode. AppliedToTrack and
 * RemovedFromTrack store or clear the track collision and notify the matching callback.
 * RunValidation throws on mesh colliders or auto-destruct particle components anywhere in the
 * object's hierarchy.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class TrackObjectModel : MonoBehaviour, ValidationUtility.IValidatable
{
	/// <summary>
	/// These are public delegate fields, not events, so listeners combine with += and any code can
	/// invoke or replace them.
	/// </summary>
	public Action<TrackObjectModel>		OnAppliedToTrack	= null;
	public Action<TrackObjectModel>		OnRemovedFromTrack	= null;

	private bool appliedToTrackSanity = false;	// Used to check that OnApplied==OnRemoved is called properly

	[HideInInspector]
	public Transform _transform;
	[HideInInspector]
	public GameObject _gameObject;

	[NonSerialized]
	public GameObject visualiseCollisionObj;
	
	public static bool drawCollision = true;

	public TrackObjectCollision trackObjectCollision	{ get; protected set; }

	/// <summary>
	/// The collision is stored before the callback runs, so listeners can read
	/// trackObjectCollision.
	/// </summary>
	public virtual void AppliedToTrack( TrackObjectCollision pCollision )
	{
		trackObjectCollision = pCollision;
		
		if( OnAppliedToTrack != null )
		{
			OnAppliedToTrack(this);
		}
		
		appliedToTrackSanity = true;
	}
	
	/// <summary>
	/// The callback runs before the cleanup, so listeners still see the collision they were given.
	/// </summary>
	public virtual void RemovedFromTrack()
	{
		if( OnRemovedFromTrack != null )
		{
			OnRemovedFromTrack(this);
		}
		
		// A bit of extra care taken in cleaning up
		
		trackObjectCollision = null;
		appliedToTrackSanity = false;
	}
	
	public virtual void RunValidation()
	{
		ValidationUtility.CheckMissingMeshes( this.gameObject );

		if( this.gameObject.GetComponentsInChildren<MeshCollider>(true).Length != 0 )
		{
			throw new ValidationException("Did not expect mesh colliders on any objects in the project as they cost FPS and require an increase in mesh data size ", gameObject, null );
		}

		CFX_AutoDestructShuriken[] lParticleSystems = this.gameObject.GetComponentsInChildren<CFX_AutoDestructShuriken>(true);
		if( lParticleSystems.Length > 0 )
		{
			throw new ValidationException("Did not expect particle systems with autodestruct enabled on TrackObject as it is poolable and will be reused. This component should be removed. Found: "+lParticleSystems.Length, gameObject, null );
		}
	}
	
	protected virtual void Awake()
	{
		_transform = transform;
		_gameObject = gameObject;
	}

	protected virtual void OnDrawGizmos()
	{
		DrawGizmos( false );
	}

	protected virtual void OnDrawGizmosSelected()
	{
		DrawGizmos( true );
	}
	
	/// <summary>
	/// Subclasses override this; the base only honours the global hide switch.
	/// </summary>
	public virtual void DrawGizmos( bool pSelected )
	{
		if( TrackSystemHelper.hideTrackGizmos == true )
		{
			return;
		}
	}
}
