/*
 * Each time the object is enabled, one random roll against enableChance switches all non-null
 * targets on or off together.
 */
using UnityEngine;

public class RandomEnable : MonoBehaviour
{
    public GameObject[] targets;
    [Range(0, 1)]
    public float enableChance = 1;

	void OnEnable()
    {
        bool state = Random.RandomRange(0.0f, 1.0f) <= enableChance;

        for (int i = 0; i < targets.Length; ++i)
        {
            if (targets[i] != null)
            {
                targets[i].SetActive(state);
            }
        }
	}
}
