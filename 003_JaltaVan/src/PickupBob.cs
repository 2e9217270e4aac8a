/*
 * Moves the object along local Y from a curve, using time since enabling, and optionally spins it
 * about Y, where one curve unit is a full turn.
 */
using UnityEngine;

public class PickupBob : MonoBehaviour
{
	public AnimationCurve m_YAxisCurve;
	public AnimationCurve m_YRotCurve;

	Vector3 _scratchPos;

	private float _animTime;

	public void OnEnable()
	{
		_animTime = 0f;
	}

	private void Update()
	{
		_animTime += Time.deltaTime;

		_scratchPos.y = m_YAxisCurve.Evaluate(_animTime);
		transform.localPosition = _scratchPos;
		if(m_YRotCurve != null)
			transform.localRotation = Quaternion.Euler(0f, m_YRotCurve.Evaluate(_animTime)*360f, 0f);
	}
}
