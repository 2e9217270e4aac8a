/*
 * Starts a distance-driven blend of the scene look when something enters the box trigger. The zone
 * name comes from the parent track node's data. The blend length comes from the collider's offset
 * and the change in fog distance. The manager singleton then does the blending, and the component
 * also draws editor gizmos and checks its layer.
 */
#define MOONBUG
#define MOONBUG_ARTIST
using UnityEngine;
using UnityEngine.Serialization;
using System;

/// <summary>
/// Optional curve that remaps linear blend progress from 0 to 1 before blending; with no curve,
/// progress stays linear.
/// </summary>
[Serializable]
public class TransitionData
{
    public AnimationCurve transitionCurve;
}

[ExecuteInEditMode]
[RequireComponent(typeof(BoxCollider))]
public class TriggerRenderTransition : MonoBehaviour, ValidationUtility.IValidatable
{
    [FormerlySerializedAs("m_TransitionData")]
    public TransitionData transitionData = new TransitionData();
    public bool changeMusic = true;

    /// <summary>
    /// Walks up the parents to the nearest TrackNode and reads the zone name from its user data. It
    /// logs and returns null when that data is not EndlessTrackNodeData or the name is empty.
    /// </summary>
    public static string GetTransitionName(Component trackObject)
    {
        TrackNode trackNode = trackObject.GetComponentInParent<TrackNode>();
        EndlessTrackNodeData trackNodeData = trackNode.userData as EndlessTrackNodeData;

        if (trackNodeData == null)
        {
            Debug.LogError("[Track] Expected HugoTrackNodeData object on TrackNode user data. Has it not been added when the track was added to the track queue?");
            return null;
        }

        if (string.IsNullOrEmpty(trackNodeData.renderTransitionEffectName))
        {
            Debug.LogError("[RenderTransition] Expected code to have placed a renderTransitionEffectName into tracks where there is a RenderTransition trigger!");
            return null;
        }

        return trackNodeData.renderTransitionEffectName;
    }

    public void  OnTriggerEnter(Collider pCollider)
    {
		MoonBug.Log("[Track] Render Transition Collider Hit");
		
		// Get transition data
		string transitionName = GetTransitionName( this );
		
		float maxDistance = CalculateMaxTransitionDistance();
		float maxTransitionDistance = maxDistance;
		
		// Determine if visible distance would change
		EffectsState currentEffectsState = SingletonMonoBehaviour<EffectsManager>.Instance.CurrentEffect;
		EffectsState possibleTransition = SingletonMonoBehaviour<EffectsManager>.Instance.FindEffectsState(transitionName);
		
		// A null name from GetTransitionName also ends up here, so no blend starts.
		if(possibleTransition == null)
		{
			Debug.LogError("[RenderTransition] Unknown render transition: " + transitionName, gameObject );
			return;
		}
		
		// When the new zone sees less far, the blend shrinks to the drop in fog end. For example,
		// a 50 unit span with fog ends of 300 now and 280 next gives length 20 and startOffset 30.
		// Otherwise the whole span is used and startOffset is 0.
		if(possibleTransition.fog2End < currentEffectsState.fog2End)
		{
			maxTransitionDistance = (currentEffectsState.fog2End - possibleTransition.fog2End);
		}
		
		float startOffset = maxDistance - maxTransitionDistance;//must be applied before the criteria is added to
		SingletonMonoBehaviour<EffectsManager>.Instance.DoEffect( transitionName, transitionData, changeMusic, maxTransitionDistance, startOffset );
    }

    public void OnDrawGizmos()
    {
        DrawGizmos(false);
    }

    public void OnDrawGizmosSelected()
    {
        DrawGizmos(true);
    }
	
	/// <summary>
	/// Measured in world space from the object's origin to the collider centre, so scale and
	/// rotation both count.
	/// </summary>
	public float CalculateMaxTransitionDistance()
	{
		BoxCollider oldCollider = GetComponent<BoxCollider>();
		Vector3 colliderCenterInWorldSpace = transform.TransformPoint( oldCollider.center );
		//only supports a flat planed collider, other shapes should be adjusted to suit
		return  Vector3.Distance(colliderCenterInWorldSpace, transform.position);
	}

    private void DrawGizmos(bool pSelected)
    {
        // Fully opaque blue when selected and quarter alpha otherwise; the ray marks the span used
        // as the maximum blend distance.
        Gizmos.color = (pSelected ? new Color(0.0f, 0.0f, 1.0f, 1.0f) : new Color(0.0f, 0.0f, 1.0f, 0.25f));
        BoxCollider oldCollider = GetComponent<BoxCollider>();

        Gizmos.DrawWireSphere(transform.position, 1.0f);
        Vector3 colliderCenterInWorldSpace = transform.TransformPoint(oldCollider.center);
        Vector3 rayDir = colliderCenterInWorldSpace - transform.position;
        Gizmos.DrawRay(transform.position, rayDir);
    }

    public void RunValidation()
    {
        if(gameObject.layer != (int)Layers.Triggers)
        {
            throw new ValidationException("Expected RenderTransition object to be on Triggers layer to work", gameObject);
        }
    }
}
