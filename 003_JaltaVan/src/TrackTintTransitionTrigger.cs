/*
 * On trigger entry, gets a transition name for this trigger, finds that effects state, and sends
 * its character tint and the transition distance to the tint manager. A null name does nothing.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class TrackTintTransitionTrigger : MonoBehaviour
{
	[SerializeField]
	private float						m_TransitionDistance			= 10.0f;
	
	public void OnTriggerEnter(Collider other)
	{
		var transitionName = TriggerRenderTransition.GetTransitionName(this);
		
		if(transitionName != null)
		{
			var state = SingletonMonoBehaviour<EffectsManager>.Instance.FindEffectsState(transitionName);

			SingletonMonoBehaviour<TrackTintMgr>.Instance.SetColor(state.characterTint, m_TransitionDistance);
		}
	}
}
