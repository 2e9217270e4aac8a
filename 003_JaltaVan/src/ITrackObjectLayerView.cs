/*
 * Describes a Unity view of track object data within a track layer, set through SetData, refreshed
 * on demand, and able to measure a range from a model.
 */
using UnityEngine;

public interface ITrackObjectLayerView
{
	TrackLayer parent { get; }

	MonoBehaviour viewMonoBehaviour { get; }

	bool enabled { get; }

	GameObject gameObject { get; }

	void SetData(ITrackObjectData pData);

	void RefreshAll(bool includeVisualisation);

	void CalculateRangeAndOriginFromModel(GameObject model, out float min, out float max);
}
