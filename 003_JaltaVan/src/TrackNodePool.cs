/*
 * Holds pre-built TrackNode instances for one track prefab as a stack. Initialise sets the list's
 * capacity from the prefab info's instance count, and WarmPools loads the prefab and builds nodes
 * until that capacity is reached. TakeFromPool and Peek use the last element, and ReturnToPool
 * pushes a node back after deactivating it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BrivaRo.FFBaseTools;
using ResourceMan;

public class TrackNodePool : MonoBehaviour
{
	public TrackServiceProvider serviceProvider;

	public TrackPrefabInfo trackPrefabInfo;

	public TrackBase trackPrefab;

	public List<TrackNode> available;

	/// <summary>
	/// Overwritten by every node WarmPools builds, so it holds the last built node's value.
	/// </summary>
	public float approxTrackLength;

	public int playCount;

	public int count
	{
		get
		{
			return this.available.Count;
		}
	}

	public void Initialise(TrackServiceProvider pServiceProvider, TrackPrefabInfo pTrackPrefabInfo)
	{
		this.serviceProvider = pServiceProvider;
		this.trackPrefabInfo = pTrackPrefabInfo;
		this.available = new List<TrackNode>(this.trackPrefabInfo.instances);
	}

	public IEnumerator WarmPools(ResourceMan.Context themeContext, YieldTimer timer, Action<float> OnProgressReport = null)
	{
		this.trackPrefab = ResMan.Instance.LoadObjectWithContext<TrackBase>(themeContext, this.trackPrefabInfo.trackPrefabPath);
		if (this.trackPrefab == null)
		{
			Debug.LogError(string.Format("Cannot find track prefab at: {0}", this.trackPrefabInfo.trackPrefabPath), base.gameObject);
			yield break;
		}
		int start = this.available.Count;
		int built = 0;
		// The target is the capacity set in Initialise; with 5 instances and 2 already present, 3
		// nodes are built and progress reports 1/3, 2/3 and 3/3.
		while (this.available.Count < this.available.Capacity)
		{
			// Numbering from Count + 1 gives the node and its track instance the same suffix,
			// running from 1 to n.
			TrackNode node = this.BuildTrackInstance(this.trackPrefab, this.trackPrefabInfo, this.available.Count + 1);
			node.name = this.trackPrefab.name + " " + (this.available.Count + 1);
			node.parentPool = this;
			this.available.Add(node);
			this.approxTrackLength = node.GetApproxLength();
			node.transform.parent = base.transform;
			if (OnProgressReport != null)
			{
				OnProgressReport((float)(built + 1) / (float)(this.available.Capacity - start));
			}
			if (timer.ShouldYield())
			{
				yield return new WaitForSeconds(0f);
				timer.ResumedFromYield();
			}
			built++;
		}
		yield break;
	}

	private TrackNode BuildTrackInstance(TrackBase pTrackPrefab, TrackPrefabInfo pInfo, int pInstanceNumber)
	{
		TrackNode trackNode = new GameObject().AddComponent<TrackNode>();
		trackNode.transform.position = Vector3.zero;
		TrackBase component = UnityEngine.Object.Instantiate<GameObject>(pTrackPrefab.gameObject).GetComponent<TrackBase>();
		component.name = pTrackPrefab.name + " " + pInstanceNumber;
		trackNode.Initialise(this.serviceProvider, this, component);
		return trackNode;
	}

	/// <summary>
	/// Last in, first out; an empty pool makes the index -1 and throws.
	/// </summary>
	public TrackNode TakeFromPool()
	{
		TrackNode result = this.available[this.available.Count - 1];
		this.available.RemoveAt(this.available.Count - 1);
		result.OnTrackTakenFromPool();
		return result;
	}

	public TrackNode Peek()
	{
		return this.available[this.available.Count - 1];
	}

	/// <summary>
	/// Returning more nodes than were taken grows the list past the capacity set in Initialise.
	/// </summary>
	public void ReturnToPool(TrackNode pNode)
	{
		pNode.OnTrackReturnToToPool();
		pNode.gameObject.SetActive(false);
		pNode.transform.parent = base.transform;
		this.available.Add(pNode);
	}
}
