/*
 * On Awake, sets a random yaw in whole degrees from 0 to 359 and a random height scale from 0.6 to
 * 1.
 */
using UnityEngine;

public class MountainTallCentreStartRotation : MonoBehaviour {


	
	void Awake() {
		transform.rotation = Quaternion.Euler( 0, (float)Random.Range(0,360), 0 );
		transform.localScale = new Vector3(1,Random.Range(0.6f,1),1);
	}
}
