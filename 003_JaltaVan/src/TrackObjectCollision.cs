/*
 * Acts as the collision hub for a track object. On Awake it caches every child collider, including
 * inactive ones, along with their names. It also subscribes to the listed
 * CollisionEventBroadcaster components, re-raising their break and smash triggers as events that
 * carry this component as the sender. Grind groups are marked by renaming all cached colliders
 * with a "Grind:" prefix and are read back from any collider's name. AppliedToTrack and
 * RemovedFromTrack set and clear the owning TrackObjectModel around their callbacks. RunValidation
 * rejects mesh colliders, colliders without a ColliderMeta and colliders on the Default layer.
 */
using System;
using System.Linq;
using Object = UnityEngine.Object;
using UnityEngine;

public class TrackObjectCollision : MonoBehaviour, ValidationUtility.IValidatable
{
	public const string kGrindGroupPrefix = "Grind:";

	public delegate void CollisionEvent(TrackObjectCollision sender, Collider pOtherCollider);

	private CollisionEvent _OnTriggerBreak;

	public event CollisionEvent OnTriggerBreakEvent
	{
		add { _OnTriggerBreak += value; }
		remove { _OnTriggerBreak -= value; }
	}

	private CollisionEvent _OnTriggerSmash;

	public event CollisionEvent OnTriggerSmashEvent
	{
		add { _OnTriggerSmash += value; }
		remove { _OnTriggerSmash -= value; }
	}

	[HideInInspector]
	public Transform _transform;

	[HideInInspector]
	public GameObject _gameObject;

	[Tooltip("This assumes the object won't be grindable as it stops the grind groups working on this object, so you won't build up your grind multiplier. But is useful for some special colliders")]
	[Header("Collisions")]
	public bool preserveColliderNames;

	[Tooltip("Add CollisionEventBroadcaster components to any child colliders in order for their collision with Hugo to be passed on by this component, this allows TrackObjectModel's to subscribe to HugoTrigger event.\nAlternately, just add colliders to this very gameobject, and you wont need to do anything more.")]
	public CollisionEventBroadcaster[] hugoCollisions;

	[HideInInspector]
	private Collider[] colliders;

	[HideInInspector]
	private string[] defaultColliderNames;

	public TrackObjectModel trackObjectModel { get; protected set; }

    public System.Action<TrackObjectCollision> OnAppliedToTrack;
    public System.Action<TrackObjectCollision> OnRemovedFromTrack;

    protected virtual void Awake()
    {
		_transform = transform;
		_gameObject = gameObject;

		// Collected once, so colliders added later are not renamed by SetGrindGroup;
		// defaultColliderNames is filled in the same order.
		colliders = _gameObject.GetComponentsInChildren<Collider>( true );
		defaultColliderNames = new string[colliders.Length];
		for ( int i = 0; i < colliders.Length; i++ )
		{
			defaultColliderNames[i] = colliders[i].name;
		}

		// hugoCollisions must not contain null entries, since each one is subscribed to without a
		// check.
		for ( int i = 0; i < hugoCollisions.Length; i++ )
		{
			hugoCollisions[i].TriggerBreak += OnTriggerBreak;
			hugoCollisions[i].TriggerSmash += OnTriggerSmash;
		}
	}

	private void OnTriggerBreak( Collider pOtherCollider )
	{
		if ( _OnTriggerBreak != null )
		{
			_OnTriggerBreak( this, pOtherCollider );
		}
	}

	private void OnTriggerSmash( Collider pOtherCollider )
	{
		if ( _OnTriggerSmash != null )
		{
			_OnTriggerSmash( this, pOtherCollider );
		}
	}

	/// <summary>
	/// Meant to be called by the collision when it get added to the track
	/// </summary>
	/// <param name="pCollision"></param>
	public virtual void AppliedToTrack( TrackObjectModel pCollision )
	{
		// Set before the callback so that handlers can read trackObjectModel.
		trackObjectModel = pCollision;

        if ( OnAppliedToTrack != null )
        {
            OnAppliedToTrack(this);
        }
	}

	/// <summary>
	/// Meant to be called by the collision when it is removed from track
	/// </summary>
	public virtual void RemovedFromTrack()
	{
        if ( OnRemovedFromTrack != null )
        {
            OnRemovedFromTrack(this);
        }
		// Cleared after the callback so that handlers still see the model being removed.
		trackObjectModel = null;
	}


	public virtual void RunValidation()
	{
		if ( gameObject.GetComponentsInChildren<MeshCollider>( true ).Length > 0 )
		{
			throw new ValidationException("Did not expect mesh colliders on any objects in the project as they cost FPS and require an increase in mesh data size ", gameObject);
		}

        var allColliders = gameObject.GetComponentsInChildren<Collider>(true);

        ColliderMeta meta;
        // Colliders on layer 14 are exempt from the ColliderMeta check; the meta that is found is
        // discarded.
        var untaggedCollider = allColliders.Where(c => c.gameObject.layer != 14 && !TrackSystemHelper.FindFirstColliderMetaData(c, out meta)).ToArray();
        if(untaggedCollider.Length > 0)
        {
            throw new ValidationException("Expected all colliders to have a ColliderMeta component on themselves, or an ancestor (eg this gameobject). But found " + untaggedCollider.Length + " without.", untaggedCollider[0].gameObject);
        }
        // Layer 0 is Unity's Default layer.
        var layerCountCollider = allColliders.Where(c => c.gameObject.layer == 0).ToArray();
        if(layerCountCollider.Length > 0)
        {
            throw new ValidationException("Expected all colliders to have a layer set to collide with, but found " + layerCountCollider.Length + " colliders set to 'Default'.", layerCountCollider[0].gameObject);
        }
    }

	public void ResetColliderNames()
	{
		// With preserveColliderNames set, names are left as they are, including any grind-group
		// name.
		if ( !preserveColliderNames )
		{
			SetGrindGroup( null );
		}
	}

	/// <summary>
	/// For example, "Rail" renames every cached collider to "Grind:Rail". Null or empty restores
	/// each collider's name from Awake by index.
	/// </summary>
	public void SetGrindGroup( string pName )
	{
		if ( !String.IsNullOrEmpty( pName ) )
		{
			string name = kGrindGroupPrefix + pName;

			for ( int i = 0; i < colliders.Length; i++ )
			{
				colliders[i].name = name;
			}
		}
		else
		{
			for ( int i = 0; i < colliders.Length; i++ )
			{
				colliders[i].name = defaultColliderNames[i];
			}
		}
	}

    /// <summary>
    /// Returns the text after the prefix, so "Grind:Rail" gives "Rail"; a name without the prefix
    /// gives null.
    /// </summary>
    public static string FindGrindGroup(Collider collider)
    {
        if(collider.name.StartsWith(kGrindGroupPrefix))
        {
            return collider.name.Substring(kGrindGroupPrefix.Length);
        }
        return null;
    }

	public void OnDrawGizmos()
	{
		DrawGizmos( false );
	}

	public void OnDrawGizmosSelected()
	{
		DrawGizmos( true );
	}

	private void DrawGizmos( bool pSelected )
	{
	}
}
