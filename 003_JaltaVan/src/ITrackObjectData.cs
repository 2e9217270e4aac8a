/*
 * Describes data for an object placed along a track spline: its name, scene object, chance,
 * pooling range, sky mode, boost behaviour and quality flags. Implementers add their needs to
 * caller-owned count dictionaries for asset pools and object types.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public interface ITrackObjectData
{
	string name { get; set; }

	GameObject gameObject { get; }

	Transform transform { get; }

	int activeConfigs { get; set; }

	DecorationLevelFlags activeQualityFlags { get; set; }

	float chance { get; }

	string contiguousGroup { get; set; }

	string splineName { get; }

	float layerSplineDist { get; }

	float poolingRangeMin { get; }

	float poolingRangeMax { get; }

	eTrackObjectSkyMode skyMode { get; }

	bool visibleDuringBoost { get; }

	bool destroyOnBoostEnd { get; }

	bool indestructable { get; }

	void AddAssetPoolRequirements(ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance);

	void AddObjectTypeRequirements(ref Dictionary<Type, int> pObjectCounts);

	void MirrorAboutSpline();
}
