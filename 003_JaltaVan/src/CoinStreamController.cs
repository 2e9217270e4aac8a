/*
 * Streams of coins thrown out of smashed obstacles (trains, side poppers) that then fly to the
 * player. EndlessTrackController instantiates it from its data's prefab and track views reach it
 * through HugoTrackServiceProvider. StartCoinStream takes the coins from the themed asset pools,
 * scatters them around the smash point and throws them outwards and upwards; after a short flight
 * each coin is pulled to its target (the player unless one is given) until the pickup system
 * collects it. Collected coins, coins that outlive the stream and, on ReturnAllCoinStreams, every
 * coin still flying go back to their pools.
 */
using System.Collections.Generic;
using UnityEngine;

public class CoinStreamController : MonoBehaviour
{
	const float kBurstTime = 0.35f;
	const float kGravity = 30f;
	const float kAttractStrength = 150f;
	const float kLifeTime = 3f;

	[ResourceMan.ResManAsset("Prefabs/Models/Pickups/", ".prefab", null)]
	public string coinPrefabPath;

	class StreamCoin
	{
		public AssetToken token;
		public PickupBase pickup;
		public Transform target;
		public Vector3 velocity;
		public float age;
	}

	List<StreamCoin> coins = new List<StreamCoin>();

	/// <summary>
	/// Throw pCoinCount coins from pPosition, scattered within pSpread and launched at pSpeed. A null
	/// pTarget streams them to the player; a null pCoinPrefabPath uses this controller's coin.
	/// </summary>
	public void StartCoinStream(IThemedAssetProvider pAssetProvider, ResourceMan.Context pThemeContext, Vector3 pPosition, Transform pTarget, float pSpread, float pSpeed, string pCoinPrefabPath, int pCoinCount)
	{
		string path = string.IsNullOrEmpty(pCoinPrefabPath) ? coinPrefabPath : pCoinPrefabPath;
		if (string.IsNullOrEmpty(path))
		{
			Debug.LogError("[CoinStream] No coin prefab to stream", gameObject);
			return;
		}

		for (int i = 0; i < pCoinCount; i++)
		{
			AssetToken token;
			if (!pAssetProvider.TryTakeAsset(path, pThemeContext, out token) || token == null)
			{
				// no pool for the coin, or the pool is used up
				break;
			}

			StreamCoin coin = new StreamCoin();
			coin.token = token;
			coin.pickup = token.GetCachedComponent<PickupBase>();
			coin.target = pTarget;

			Vector3 direction = Random.onUnitSphere;
			direction.y = Mathf.Abs(direction.y);
			coin.velocity = direction * pSpeed;

			if (coin.pickup != null)
			{
				coin.pickup.m_Static = false;
			}

			token.assetTransform.parent = transform;
			token.assetTransform.position = pPosition + Random.insideUnitSphere * pSpread;
			token.assetGameObject.SetActive(true);
			coins.Add(coin);
		}
	}

	public void ReturnAllCoinStreams()
	{
		for (int i = coins.Count - 1; i >= 0; i--)
		{
			ReturnCoin(i);
		}
	}

	void Update()
	{
		float dt = Time.deltaTime;
		Transform player = HugoController.Instance != null ? HugoController.Instance.m_HugoTransform : null;

		for (int i = coins.Count - 1; i >= 0; i--)
		{
			StreamCoin coin = coins[i];
			coin.age += dt;

			// the pickup system hides a coin when it is collected
			if (!coin.token.assetGameObject.activeSelf || coin.age > kLifeTime)
			{
				ReturnCoin(i);
				continue;
			}

			Transform target = coin.target != null ? coin.target : player;
			if (coin.age < kBurstTime || target == null || coin.pickup == null)
			{
				coin.velocity.y -= kGravity * dt;
				coin.token.assetTransform.position += coin.velocity * dt;
			}
			else
			{
				coin.pickup.Attract(target.position, kAttractStrength);
			}
		}
	}

	void ReturnCoin(int pIndex)
	{
		StreamCoin coin = coins[pIndex];
		coins.RemoveAt(pIndex);

		if (coin.pickup != null)
		{
			coin.pickup.m_Static = true;
		}
		coin.token.Return();
	}
}
