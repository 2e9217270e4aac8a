/*
 * On any trigger entry, cross-fades target into triggerAnim unless it is already playing, then
 * queues defaultAnim to follow.
 */
using UnityEngine;

public class AnimationTrigger : MonoBehaviour
{
	public Animation target;

	public string triggerAnim;

	public string defaultAnim;

	public float fadeLength = 1f;

	private void OnTriggerEnter(Collider other)
	{
		if (!target.IsPlaying(triggerAnim))
		{
			target.CrossFade(triggerAnim, fadeLength);
			target.PlayQueued(defaultAnim);
		}
	}
}
