/*
 * Turns a crocodile trolley's animation to face the lane Hugo is in. When the trolley first comes
 * less than 25 units ahead of Hugo's floor position along z, it picks a direction once. It then
 * picks again on each LaneChangeComplete callback from HugoController while still inside that
 * range, which also holds once the trolley is behind Hugo. ChangeDirection plays a transition clip
 * based on the previous and new direction, and OnEnable resets the state so a reused trolley
 * starts centred.
 */
using UnityEngine;

public class CrocoTrolleyHandler : MonoBehaviour
{
	private enum eDirection
	{
		Center,
		Left,
		Right
	}

	public Animation m_CrocoAnimation;
	private CrocoTrolleyHandler.eDirection m_Direction;
	private bool m_InRange;

	private void Start()
	{
		HugoController instance = SingletonMonoBehaviour<HugoController>.Instance;
		instance.CharacterActionCallback += new HugoController.ActionCallback(this.CharacterActionCallback);
	}

	private void Update()
	{
		// m_InRange stops the first-approach check from running again each frame. Later updates
		// come only from the lane change callback.
		if (!this.m_InRange && base.transform.position.z - SingletonMonoBehaviour<HugoController>.Instance.FloorPosition.z < 25f)
		{
			this.ChangeDirection(SingletonMonoBehaviour<HugoController>.Instance.FloorPosition.x);
			this.m_InRange = true;
		}
	}

	private void OnEnable()
	{
		if (this.m_CrocoAnimation != null)
		{
			this.m_CrocoAnimation.Play("Trolley_Cycle");
		}
		// OnEnable resets these fields so a reused trolley starts centred and re-runs the
		// first-approach check.
		this.m_InRange = false;
		this.m_Direction = CrocoTrolleyHandler.eDirection.Center;
	}

	private void CharacterActionCallback(HugoController.eAction lAction)
	{
		switch (lAction)
		{
		case HugoController.eAction.LaneChangeComplete:
			if (base.transform.position.z - SingletonMonoBehaviour<HugoController>.Instance.FloorPosition.z < 25f)
			{
				this.ChangeDirection(SingletonMonoBehaviour<HugoController>.Instance.FloorPosition.x);
			}
			break;
		}
	}

	/// <summary>
	/// The trolley's own x has a dead zone of 0.5 units on each side. With the trolley at x 0, lane
	/// 2 gives Right because 1.5 &gt; 0, lane -2 gives Left because -1.5 &lt; 0, and lane 0.3 gives
	/// Center. Leaving a side always crossfades that side's Out clip first, then queues the next In
	/// and cycle clips, so the animation never jumps straight between sides. A direction equal to
	/// the current one plays nothing.
	/// </summary>
	private void ChangeDirection(float lLane)
	{
		CrocoTrolleyHandler.eDirection direction = CrocoTrolleyHandler.eDirection.Center;
		if (lLane - 0.5f > base.transform.position.x)
		{
			direction = CrocoTrolleyHandler.eDirection.Right;
		}
		else if (lLane + 0.5f < base.transform.position.x)
		{
			direction = CrocoTrolleyHandler.eDirection.Left;
		}
		switch (this.m_Direction)
		{
		case CrocoTrolleyHandler.eDirection.Center:
			switch (direction)
			{
			case CrocoTrolleyHandler.eDirection.Left:
				this.m_CrocoAnimation.CrossFade("Trolley_LeftCycle_In");
				this.m_CrocoAnimation.PlayQueued("Trolley_LeftCycle");
				break;
			case CrocoTrolleyHandler.eDirection.Right:
				this.m_CrocoAnimation.CrossFade("Trolley_RightCycle_In");
				this.m_CrocoAnimation.PlayQueued("Trolley_RightCycle");
				break;
			case CrocoTrolleyHandler.eDirection.Center:
				break;
			}
			break;
		case CrocoTrolleyHandler.eDirection.Left:
			switch (direction)
			{
			case CrocoTrolleyHandler.eDirection.Left:
				break;
			case CrocoTrolleyHandler.eDirection.Right:
				this.m_CrocoAnimation.CrossFade("Trolley_LeftCycle_Out");
				this.m_CrocoAnimation.PlayQueued("Trolley_RightCycle_In");
				this.m_CrocoAnimation.PlayQueued("Trolley_RightCycle");
				break;
			case CrocoTrolleyHandler.eDirection.Center:
				this.m_CrocoAnimation.CrossFade("Trolley_LeftCycle_Out");
				this.m_CrocoAnimation.PlayQueued("Trolley_Cycle");
				break;
			}
			break;
		case CrocoTrolleyHandler.eDirection.Right:
			switch (direction)
			{
			case CrocoTrolleyHandler.eDirection.Right:
				break;
			case CrocoTrolleyHandler.eDirection.Left:
				this.m_CrocoAnimation.CrossFade("Trolley_RightCycle_Out");
				this.m_CrocoAnimation.PlayQueued("Trolley_LeftCycle_In");
				this.m_CrocoAnimation.PlayQueued("Trolley_LeftCycle");
				break;
			case CrocoTrolleyHandler.eDirection.Center:
				this.m_CrocoAnimation.CrossFade("Trolley_RightCycle_Out");
				this.m_CrocoAnimation.PlayQueued("Trolley_Cycle");
				break;
			}
			break;
		}
		this.m_Direction = direction;
	}
}
