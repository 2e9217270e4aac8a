/*
 * Shakes the camera when Shake is called while this object lies ahead of Hugo's floor along z and
 * closer than m_Distance.
 */
using UnityEngine;

public class ScreenShakeTrigger : MonoBehaviour
{
	public float m_Time = 0.5f;
	public float m_Intensity = 1f;
	public float m_Distance = 50f;

	public void Shake()
	{
		if (base.transform.position.z > SingletonMonoBehaviour<HugoController>.Instance.m_FloorTransform.position.z)
		{
			float lDistance = base.transform.position.z - SingletonMonoBehaviour<HugoController>.Instance.m_FloorTransform.position.z;
			if (lDistance < this.m_Distance)
			{
				// Intensity falls linearly with distance. With m_Distance 50 and lDistance 10, the
				// scale is 1 - 10/50 = 0.8.
				SingletonMonoBehaviour<CameraController>.Instance.DoCamersShake(this.m_Time, this.m_Intensity * (1f - 1f / this.m_Distance * lDistance));
			}
		}
	}
}
