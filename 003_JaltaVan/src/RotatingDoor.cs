/*
 * Swings a pair of doors open when something enters the trigger. Reset sets the Armed state and
 * time zero and redraws the pose, and it runs on every enable. The first trigger entry while armed
 * switches to Animating and plays the sound. Update then advances time and poses each door from
 * its own curve.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider), typeof(AudioSource))]
public class RotatingDoor : MonoBehaviour
{
	[SerializeField]
	private AnimationCurve animLeftDoor = new AnimationCurve();
	[SerializeField]
	private AnimationCurve animRightDoor = new AnimationCurve();
	[SerializeField]
	private float speed = 1;
	[SerializeField]
	private float totalRotation = 5;
	[SerializeField]
	private AudioClip sfx;
	[SerializeField]
	private Transform leftDoor;
	[SerializeField]
	private Transform rightDoor;
	[SerializeField, Header("- Debug -")]
	private float time;

	private State state;
	private float leftDoorClosedRot;
	private float rihtDoorClosedRot;

	private AudioSource audioSource;

	enum State
	{
		Armed,
		Animating
	}

	private void Awake()
	{
		leftDoorClosedRot = leftDoor.localRotation.eulerAngles.y;
		rihtDoorClosedRot = rightDoor.localRotation.eulerAngles.y;
		audioSource = GetComponent<AudioSource>();
	}

	private void OnTriggerEnter(Collider other)
	{
		// Later entries are ignored until Reset re-arms the door.
		if (state == State.Armed)
		{
			Trigger();
		}
	}

	public void OnEnable()
	{
		Reset();
	}

	private void Update()
	{
		if (state == State.Animating)
		{
			// Uses unscaled time, so the swing keeps its pace when Time.timeScale changes or is
			// zero.
			time += Time.unscaledDeltaTime;
		}

		// Curves are sampled at time × speed and scaled by totalRotation. At speed 2 and 0.25 s
		// the curve is sampled at 0.5, and a curve value of 0.5 with totalRotation 5 gives 2.5
		// degrees.
		float l = totalRotation * animLeftDoor.Evaluate(time * speed);
		float r = totalRotation * animRightDoor.Evaluate(time * speed);
		leftDoor.localRotation = Quaternion.Euler(0, l, 0);
		// The right door's angle is negated so the two doors turn in opposite directions about y.
		rightDoor.localRotation = Quaternion.Euler(0, -r, 0);
	}

    [ContextMenu("Reset")]
	public void Reset()
	{
		state = State.Armed;
		time = 0;
		// Calling Update once poses the doors at curve time zero right away, before the next
		// frame.
		Update();
	}

	[ContextMenu("Trigger")]
	public void Trigger()
	{
		state = State.Animating;
		if (sfx != null && audioSource != null)
		{
			audioSource.PlayOneShot(sfx);
		}
	}
}
