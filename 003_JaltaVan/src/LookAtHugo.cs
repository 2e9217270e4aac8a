using UnityEngine;

/// <summary>
/// Rotates the transform to face Hugo.
/// </summary>
public class LookAtHugo : MonoBehaviour
{
	private Transform m_transform;

	private void Awake()
	{
		m_transform = transform;
	}

	void Update()
	{
		m_transform.rotation = Quaternion.LookRotation(SingletonMonoBehaviour<HugoController>.Instance.GetHugoCollisionFront() - m_transform.position);
	}
}
