/*
 * Shows target for duration seconds each time a random countdown between minTime and maxTime runs
 * out, then restarts the countdown.
 */
using UnityEngine;

public class RandomFlash : MonoBehaviour
{
	public GameObject target;

	private float countdown;

	public float minTime = 1f;

	public float maxTime = 3f;

	public float duration = 0.1f;

	public void OnEnable()
	{
		countdown = Random.Range(minTime, maxTime);
	}

	public void Update()
	{
		countdown -= Time.deltaTime;
		target.SetActive(countdown < 0f);
		if (countdown < (0f - duration))
		{
			countdown = Random.Range(minTime, maxTime);
		}
	}
}
