/*
 * Animates a dragon on a carriage. When the carriage is placed in the track, it resets its clock
 * and picks a random mouth speed. On each view update, two sine waves sway the dragon root, and a
 * curve opens and closes the mouth if a mouth transform is set.
 */
using System;
using UnityEngine;

public class ChinaTrainCarriageModel : TrainCarriageModel
{
	[SerializeField] private Transform dragonRoot;
	[SerializeField] private Vector3 rotation;

	[Header("Dragon Movement")]
	[SerializeField] private float frequency = 1.0f;

	[Header("Dragon Mouth (Optional)")]
	[SerializeField] private Transform dragonMouthRoot;
	[SerializeField] private AnimationCurve mouthAnim;
	[SerializeField] private float minMouthRot = -50.0f;
	[SerializeField] private float maxMouthRot = 35.0f;

	private float randMouthFrequency;

	private float time;

	[SerializeField]
	[Header("~ Debug ~")]
	int carriageIndex;

	[System.NonSerialized]
	public static bool testMode;

	public override void OnPlacedInTrack(int pCarriageIndex)
	{
		base.OnPlacedInTrack(pCarriageIndex);
		carriageIndex = pCarriageIndex;
		this.time = 0.0f;
		// Ranges from 0.5 to 1.5 times frequency; with frequency 1 that is 0.5 to 1.5.
		this.randMouthFrequency = this.frequency * 0.5f + UnityEngine.Random.Range(0f, this.frequency);
	}

	public override void OnViewUpdate()
	{
		base.OnViewUpdate();
		RockTheDragon();
	}

	private void RockTheDragon()
	{
		float oddBit = 0.0f;
		// Odd-indexed carriages get a half-cycle phase shift, so neighbouring dragons sway
		// opposite ways.
		if ((carriageIndex & 1) == 1)
		{
			oddBit = Mathf.PI;
		}

		this.time += Time.deltaTime;

		// f1 runs at twice f2's rate. With frequency 1, X and Z make two swings per second while Y
		// makes one.
		float f1 = Mathf.Sin(frequency * this.time * 4 * Mathf.PI + oddBit);
		float f2 = Mathf.Sin(frequency * this.time * 2 * Mathf.PI + oddBit);
		Quaternion rot = Quaternion.Euler(rotation.x * f1, rotation.y * f2, rotation.z * f1);
		dragonRoot.localRotation = rot;

		if (dragonMouthRoot)
		{
			// The curve value is the lerp factor, and Mathf.Lerp clamps it to 0..1, so the angle
			// stays between minMouthRot and maxMouthRot.
			float tRot = Mathf.Lerp(minMouthRot, maxMouthRot, mouthAnim.Evaluate(this.time * this.randMouthFrequency));
			dragonMouthRoot.localRotation = Quaternion.Euler(tRot, 0.0f, 0.0f);
		}
	}
}
