/*
 * Checks its particle system every half second. Once neither it nor its children are alive, it
 * deactivates or destroys its game object, as OnlyDeactivate says.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoDestructShuriken : MonoBehaviour
{
	public bool OnlyDeactivate;

	void OnEnable()
	{
		// Starts again on each enable, so an object that was only deactivated is watched again
		// when reused.
		StartCoroutine("CheckIfAlive");
	}

	IEnumerator CheckIfAlive()
	{
		while (true)
		{
			yield return new WaitForSeconds(0.5f);
			if (!GetComponent<ParticleSystem>().IsAlive(true))
			{
				if (OnlyDeactivate)
				{
					gameObject.SetActive(false);
				}
				else
				{
					GameObject.Destroy(gameObject);
				}
				break;
			}
		}
	}
}
