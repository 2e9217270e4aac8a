/*
 * Spins its transform about its local axes at rotateSpeed degrees per second (x, y and z).
 * TrolleyBase adds it to trolley parts named in TrolleyManager's rotation list.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
	public Vector3 rotateSpeed;

	private Transform m_Transform;

	private void Awake()
	{
		m_Transform = transform;
	}

	private void Update()
	{
		m_Transform.Rotate(rotateSpeed * Time.deltaTime);
	}
}
