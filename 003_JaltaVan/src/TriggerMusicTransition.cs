/*
 * Plays the zone music for this trigger's track node whenever any collider enters the box trigger.
 */
#define MOONBUG
#define MOONBUG_ARTIST
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(BoxCollider))]
public class TriggerMusicTransition : MonoBehaviour
{

    public void  OnTriggerEnter(Collider pCollider)
    {
		string transitionName = TriggerRenderTransition.GetTransitionName( this );
		SingletonMonoBehaviour<EffectsManager>.Instance.PlayMusic(transitionName);
	}
}
