/*
 * Slides a top and a bottom panel apart when something enters the trigger. OnEnable resets to
 * Armed at time zero. The first armed trigger entry starts the clock and plays the sound, and
 * Update then places both panels from one curve.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class SlidingDoor : MonoBehaviour
{
	[SerializeField]
	private AnimationCurve anim = new AnimationCurve();
	[SerializeField]
	private float speed = 1;
	[SerializeField]
	private float travel = 5;
	[SerializeField]
	private AudioClip sfx;
	[SerializeField]
	private Transform top;
	[SerializeField]
	private Transform bottom;
	[SerializeField, Header("- Debug -")]
	private float time;

	private State state;
	private float topClosedY;
	private float botClosedY;

	enum State
	{
		Armed,
		Animating
	}

	private void Awake()
	{
		// The closed heights are captured once, so Update offsets from them and does not
		// accumulate movement.
		topClosedY = top.localPosition.y;
		botClosedY = bottom.localPosition.y;
	}

	public void OnEnable()
	{
		Reset();
	}


	private void OnTriggerEnter(Collider other)
	{
		if (state == State.Armed)
		{
			Trigger();
		}
	}

	private void Update()
	{
		if (state == State.Animating)
		{
			// Uses scaled deltaTime, so the slide slows or pauses with Time.timeScale.
			time += Time.deltaTime;
		}

		// The top panel rises and the bottom panel falls by the same amount: travel times the
		// curve at time × speed.
		float travelling = travel * anim.Evaluate(time * speed);
		top.localPosition = new Vector3(top.localPosition.x, topClosedY + travelling, top.localPosition.z);
		bottom.localPosition = new Vector3(bottom.localPosition.x, botClosedY - travelling, bottom.localPosition.z);
	}

	public void Reset()
	{
		state = State.Armed;
		time = 0;
		Update();
	}

	public void Trigger()
	{
		state = State.Animating;
		// The sound goes through the shared AudioPoolManager. It is skipped when no clip is set or
		// no manager instance exists.
		if (sfx != null && SingletonMonoBehaviour<AudioPoolManager>.Instance)
		{
			SingletonMonoBehaviour<AudioPoolManager>.Instance.PlayClip(sfx, 1, 1, false, null);
		}
	}
}
