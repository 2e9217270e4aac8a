/*
 * Poses the camera at a cutscene transform plus offset, and blends to a new one over a given time
 * when NewCameraPositon is called. While updating it keeps overdraw on in CameraCullController
 * with its own pre-cull field of view, and EndUse turns overdraw off. Blends count down with
 * unscaled time, so they still advance when the time scale is zero.
 */
using UnityEngine;

public class CameraBehaviourFollowCutscene : CameraBehaviour 
{

	[Header("~ Follow Cutscene ~")]
	public Transform m_CameraTransform;
	public AnimationCurve m_Tween;
	public float m_CameraMovementSpeed	= 1.0f;
	public Vector3 m_Offset				= Vector3.zero;
	public float m_PreCullFOV			= 70.0f;

	private Transform m_NewCameraTransform;
	private Vector3 m_NewOffset 		= Vector3.zero;
	private float m_NewCameraTime 		= 0.0f;
	private float m_NewCameraTimeDelta  = 0.0f;

	public override void InternalUpdate()
	{
		SingletonMonoBehaviour<CameraCullController>.Instance.EnableOverdraw = true;
		SingletonMonoBehaviour<CameraCullController>.Instance.PreCullFOV = m_PreCullFOV;

		if( m_CameraTransform != null ) {
			if( m_NewCameraTransform != null ) {
				m_NewCameraTime -= Time.unscaledDeltaTime;
				if( m_NewCameraTime <= 0.0f ) {
					// Blend finished: the queued transform and offset become current and the pose
					// snaps to them.
					m_CameraTransform = m_NewCameraTransform;
					m_Offset = m_NewOffset;
					m_NewCameraTransform = null;
					
					FollowPoint();
				} else {
					// t rises from 0 to 1 as the remaining time falls; with lTime 2 and 0.5
					// seconds left, t = 1 - 0.5 * 0.5 = 0.75, then m_Tween shapes it.
					float t = 1.0f - m_NewCameraTime * m_NewCameraTimeDelta;
					m_Rotation = Quaternion.Slerp( m_CameraTransform.rotation,m_NewCameraTransform.rotation,m_Tween.Evaluate(t) );
					m_Position = Vector3.Slerp( m_CameraTransform.position + m_Offset,m_NewCameraTransform.position + m_NewOffset,m_Tween.Evaluate(t) );
				}
			} else {
				FollowPoint();
			}
		}
	}

	void FollowPoint()
	{
		// The pose follows only while the parent's x scale is at least 1; otherwise the last pose
		// stays. A parent transform is required.
		if (m_CameraTransform.parent.localScale.x >= 1.0f) {
			m_Rotation = m_CameraTransform.rotation;
			m_Position = m_CameraTransform.position + m_Offset;
		}
	}

	public override void Reset()
	{
		base.Reset();
		m_NewCameraTransform = null;
		m_NewOffset = Vector3.zero;
	}

	public override void BeginUse()
	{
		base.BeginUse();
	}

	public override void EndUse()
	{
		base.EndUse();
		SingletonMonoBehaviour<CameraCullController>.Instance.EnableOverdraw = false;
	}

	public void NewCameraPositon(Transform lPos, Vector3 lOffset, float lTime)
	{
		if( lPos != null ) {
			// With no current target, or a time of 0.01 seconds or less, the switch is instant;
			// otherwise a blend is queued, replacing any blend in progress. A null lPos is
			// ignored.
			if( m_CameraTransform == null || lTime <= 0.01f ) {
				m_CameraTransform = lPos;
				m_Offset = lOffset;
			} else {
				m_NewCameraTime = lTime;
				m_NewCameraTimeDelta = 1.0f / lTime;
				m_NewCameraTransform = lPos;
				m_NewOffset = lOffset;
			}
		}
	}
}
