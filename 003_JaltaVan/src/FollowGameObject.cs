using UnityEngine;

public class FollowGameObject : MonoBehaviour
{
	public Transform followGameObject;
	public float     distance;
	public float     height = 1;

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		Vector3 actualHeight = new Vector3(0, height, 0);
		Vector3 direction = transform.localPosition - actualHeight - followGameObject.localPosition; // Get the direction to orbit from
		direction.Normalize(); // Normalize the direction, otherwise thedistance from the target is the scale of the distance vector.
		transform.localPosition = followGameObject.localPosition + direction * distance + actualHeight; // Multiplythe normalized direction by the distance we want to be from the target and apply the target's position
		transform.localRotation = Quaternion.LookRotation(-direction);
	}

	public void SetInitialPositionAndOrientation()
	{
		if( followGameObject != null ) {
			transform.localRotation = followGameObject.localRotation;
			transform.localPosition = followGameObject.localPosition;
			transform.localPosition += followGameObject.forward * distance + new Vector3(0, height, 0);
		}
	}
}
