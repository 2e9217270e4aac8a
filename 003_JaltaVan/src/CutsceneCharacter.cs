/*
 * Each frame, copies this object's world position and rotation onto HugoController's
 * m_HugoTransform, so it follows this object.
 */
using UnityEngine;

public class CutsceneCharacter : MonoBehaviour
{
	private Transform m_Transform;

	private void Awake()
	{
		m_Transform = GetComponent<Transform>();
	}

	private void Update()
	{
		SingletonMonoBehaviour<HugoController>.Instance.m_HugoTransform.position = m_Transform.position;
		SingletonMonoBehaviour<HugoController>.Instance.m_HugoTransform.rotation = m_Transform.rotation;
	}
}
