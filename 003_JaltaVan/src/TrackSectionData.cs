/*
 * Serializable named track section with an ignore flag, lane item prefab paths, a repeat count and
 * track category flags to require or exclude for its lane items.
 */
using UnityEngine;
using System;
using ResourceMan;

[Serializable]
public class TrackSectionData
{

	public string name;
	public bool ignore;
	public int repeatLaneItems;
	[ResManAsset("Prefabs/Track Layers/LaneItems/", ".prefab", null, null, null)]
	public string[] laneItems;
	public Criteria laneItemCriteria;

	[Serializable]
	public class Criteria
	{
		[EnumFlags(typeof(TrackCategory))]
		public TrackCategory trackCatsRequire;
		[EnumFlags(typeof(TrackCategory))]
		public TrackCategory trackCatsExclude;
	}

}
