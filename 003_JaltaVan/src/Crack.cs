/*
 * Each time the object is enabled, it is scaled uniformly by a random 1.5 to 3, flipped 180
 * degrees about Y and rolled randomly about Z.
 */
using UnityEngine;

public class Crack : MonoBehaviour
{
	#region Variables ------------------>>>

	Transform m_Transform;

	#endregion <<<------------------ Variables

	#region Unity Messages ------------------>>>

	void Awake()
	{
		// The transform is cached once in Awake so every later OnEnable can reuse it.
		m_Transform = transform;
	}

	void OnEnable()
	{
		m_Transform.localScale = Vector3.one * Random.Range(1.5f, 3f);
		m_Transform.localRotation = Quaternion.Euler(0f, 180f, Random.Range(0f, 360f));
	}

	#endregion <<<------------------ Unity Messages
}
