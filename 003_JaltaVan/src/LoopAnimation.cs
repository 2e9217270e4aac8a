/*
 * Restarts the attached Animation's default clip whenever it stops playing, checked every frame,
 * so it loops.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class LoopAnimation : MonoBehaviour
{
	private Animation m_Animation;

	private void Start()
	{
		this.m_Animation = base.GetComponent<Animation>();
	}

	private void Update()
	{
		if (!this.m_Animation.isPlaying)
		{
			this.m_Animation.Play();
		}
	}
}
