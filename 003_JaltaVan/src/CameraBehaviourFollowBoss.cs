/*
 * Places the camera relative to the HugoController's interpolated lane orientation on each update,
 * writing the inherited m_Rotation and m_Position. The rotation turns to face back down the lane,
 * then adds pitch, roll and a yaw offset. The position starts at CameraHeight, adds the x/y/z
 * offsets and steps distance units along the lane. It is then swung around CameraHeight by
 * m_YRoataionOffset about world up.
 */
using UnityEngine;

public class CameraBehaviourFollowBoss : CameraBehaviour
{

	[Header("~ Follow Boss ~")]
	public float xOffset;
	public float yOffset;
	public float zOffset;
	public float distance;

	[Range(-180.0f, 180.0f)]
	public float pitch;
	[Range(-180.0f, 180.0f)]
	public float roll;
	[Range(-180.0f, 180.0f)]
	public float m_YRoataionOffset;
	public bool m_SwitchLanes;

	Vector3 m_tVector3			= Vector3.zero;
	Vector3 m_tDelta			= Vector3.zero;
	Vector3 m_tLaneOrientation	= Vector3.zero;
	Vector3 m_tScrtchVector		= Vector3.zero;
	
	public override void InternalUpdate()
	{
		m_tLaneOrientation = SingletonMonoBehaviour<HugoController>.Instance.InterpolatedLaneOrientation.eulerAngles;
			
		// Backward direction of the lane from its pitch and yaw only, with lane roll dropped;
		// subtracting it times distance moves the camera forward along the lane.
		m_tDelta = Quaternion.Euler(m_tLaneOrientation.x, m_tLaneOrientation.y, 0.0f) * -Vector3.forward;

		// Adding 180 turns the camera to look back along the lane toward CameraHeight, and facing
		// backwards is why the lane pitch is negated below.
		m_tVector3.y     = m_tLaneOrientation.y + 180.0f + m_YRoataionOffset;
		m_tVector3.x     = -m_tLaneOrientation.x + pitch;
		m_tVector3.z     = roll;

		m_Rotation.eulerAngles = m_tVector3;

		// m_tVector3 is reused as scratch here, so the rotation must already be assigned above
		// before it is overwritten with the offsets.
		m_tVector3     = Vector3.zero;
		m_tVector3.x   = xOffset;
		m_tVector3.y   = yOffset;
		m_tVector3.z   = zOffset;

		// Both branches apply the same yaw-only rotation about CameraHeight; the else branch
		// caches CameraHeight in m_tScrtchVector instead of reading the singleton three times.
		if( m_SwitchLanes == true ) {
			m_Position = SingletonMonoBehaviour<HugoController>.Instance.CameraHeight + m_tVector3 - m_tDelta * distance;
			
			m_Position = m_Position - SingletonMonoBehaviour<HugoController>.Instance.CameraHeight;
			m_Position = Quaternion.Euler( 0.0f, m_YRoataionOffset, 0.0f ) * m_Position;
			m_Position = m_Position + SingletonMonoBehaviour<HugoController>.Instance.CameraHeight;
		} else {
			m_Position = m_tScrtchVector = SingletonMonoBehaviour<HugoController>.Instance.CameraHeight;
			m_Position = m_Position + m_tVector3 - m_tDelta * distance;
			
			m_tVector3	= Vector3.zero;
			m_tVector3.y = m_YRoataionOffset;
			
			m_Position = m_Position - m_tScrtchVector;
			m_Position = Quaternion.Euler( m_tVector3 ) * m_Position;
			m_Position = m_Position + m_tScrtchVector;
		}
	}

	public override void Reset()
	{
		base.Reset();
		if (m_Controller != null && m_Controller.focusTransform) {
			// Only with a controller and focus transform: rotation follows the focus transform
			// tilted by pitch, and position is zeroed; otherwise only the base reset applies.
			m_Rotation = m_Controller.focusTransform.localRotation * Quaternion.Euler (pitch, 0.0f, 0.0f);
			m_Position = Vector3.zero;
		}
	}

	public override void BeginUse()
	{
		base.BeginUse();
	}
}
