/*
 * When any collider enters, queues this trigger's bend plane and amount on the camera controller's
 * track curve animator.
 */
using UnityEngine;

public class TrackBendTrigger : TrackTriggerBase
{
	public TrackCurveAnimator.BendPlane plane;
	public float bend;

	public void OnTriggerEnter(Collider other)
	{
		SingletonMonoBehaviour<CameraController>.Instance.trackCurveAnimator.EnqueueBend(plane, bend);
	}
}
