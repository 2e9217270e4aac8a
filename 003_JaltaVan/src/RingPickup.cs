/*
 * Runs a ring of coins as one pickup. Awake caches the child coins and their positions in the
 * ring's local space, then flags each coin so that magnet, pickup and audio ignore it on its own.
 * Enabling the ring puts the coins back and flags them again. Collecting the ring clears only the
 * magnet flag; from then on Update pulls each still-active coin toward the player and spins the
 * ring faster. Every frame Update also scales all coins from a curve of the player's distance and
 * keeps each coin at the ring's rotation.
 */
using UnityEngine;

public class RingPickup : PickupBase
{
	public const eBehaviour coinBehaviour = eBehaviour.IgnoredByMagnet | eBehaviour.IgnoredByPickup | eBehaviour.NoAudio;
	public float maxScaleDistance;
	public float scaleTransitionDistance;
	public AnimationCurve scaleCurve;
	public Transform coinRoot;
	public float rotateSpeed;
	public float pickupMagnetStrength = 150f;
	public float pickedUpRotateFactor = 4f;
	private CoinPickup[] coins;
	private Transform[] coinTrans;
	private Vector3[] localCoinPositions;
	private bool isPickedUp;

	public override void Awake()
	{
		base.Awake();
		coins = gameObject.GetComponentsInChildren<CoinPickup>(true);
		coinTrans = new Transform[coins.Length];
		localCoinPositions = new Vector3[coins.Length];
		for (int i = 0; i < coins.Length; i++)
		{
			coinTrans[i] = coins[i].transform;
			// Stored in the ring's local space so that ResetCoinPositions can put the coins back
			// after the ring has moved.
			localCoinPositions[i] = m_Transform.InverseTransformPoint(coinTrans[i].position);
			coins[i].m_BehaviourFlags |= eBehaviour.IgnoredByMagnet | eBehaviour.IgnoredByPickup | eBehaviour.NoAudio;
		}
	}

	public void ResetCoinFlags()
	{
		CoinPickup[] componentsInChildren = gameObject.GetComponentsInChildren<CoinPickup>(true);
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].m_BehaviourFlags |= eBehaviour.IgnoredByMagnet | eBehaviour.IgnoredByPickup | eBehaviour.NoAudio;
		}
	}

	public void ResetCoinPositions()
	{
		for (int i = 0; i < coins.Length; i++)
		{
			coinTrans[i].position = m_Transform.TransformPoint(localCoinPositions[i]);
			coins[i].m_BehaviourFlags |= eBehaviour.IgnoredByMagnet | eBehaviour.IgnoredByPickup | eBehaviour.NoAudio;
			coins[i].gameObject.SetActive(true);
		}
	}

	public override void OnEnable()
	{
		base.OnEnable();
		ResetCoinPositions();
		isPickedUp = false;
	}

	public override void OnDisable()
	{
		// OnPickup has already run the base disable step, so it is skipped here once the ring is
		// picked up to avoid running it twice.
		if (!isPickedUp)
		{
			base.OnDisable();
		}
	}

	public void ArrangeChildCoins()
	{
		CoinPickup[] componentsInChildren = transform.GetComponentsInChildren<CoinPickup>(true);
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].name = "Coin " + i;
			componentsInChildren[i].localRotOffset = (float)i * 180f / (float)componentsInChildren.Length;
			// The angle in radians is negated so the coins run clockwise from the top; with four
			// coins, coin 1 sits at (1.5, 0).
			float angle = (0f - Mathf.Deg2Rad) * (360f * (float)i / (float)componentsInChildren.Length);
			componentsInChildren[i].transform.localPosition = new Vector3(0f - Mathf.Sin(angle) * 1.5f, Mathf.Cos(angle) * 1.5f, 0f);
		}
	}

	public override void OnPickup()
	{
		base.OnPickup();
		isPickedUp = true;
		for (int i = 0; i < coins.Length; i++)
		{
			coins[i].m_BehaviourFlags &= ~eBehaviour.IgnoredByMagnet;
		}
		base.OnDisable();
	}

	private void Update()
	{
		float speed = rotateSpeed;
		if (isPickedUp)
		{
			speed *= pickedUpRotateFactor;
		}
		coinRoot.Rotate(0f, 0f, (0f - speed) * HugoController.Instance.CurrentVelocityDelta / HugoController.Instance.MaxVelocity);
		float distance = (HugoController.Instance.m_HugoTransform.position - m_Transform.position).magnitude;
		// This is 0 within maxScaleDistance + scaleTransitionDistance and rises to 1 over the next
		// scaleTransitionDistance; with 10 and 5, a distance of 17.5 gives 0.5, so the curve is
		// read at 0.5.
		float transition = Mathf.Clamp01((distance - (maxScaleDistance + scaleTransitionDistance)) / scaleTransitionDistance);
		float scale = scaleCurve.Evaluate(1f - transition);
		Vector3 localScale = new Vector3(scale, scale, scale);
		for (int i = 0; i < coins.Length; i++)
		{
			coins[i].m_Transform.localScale = localScale;
			if (isPickedUp && coins[i].gameObject.activeSelf)
			{
				coins[i].Attract(HugoController.Instance.m_HugoTransform.position, pickupMagnetStrength);
			}
			coinTrans[i].rotation = m_Transform.rotation;
		}
	}
}
