/*
 * Stores a grid of track sets against track layers. Each layer entry keeps one enabled flag per
 * track set, so the track-set edit methods insert, remove or swap the matching flag in every layer
 * to keep the columns aligned. GetTracksForLayer collects the tracks of every enabled set for one
 * layer. Layer lookups use a path dictionary that is built lazily and dropped whenever layers are
 * added or removed. RunValidation throws when any layer's flag count differs from the track-set
 * count.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// This holds data about options for how a layer is rendered via a matrix.
/// </summary>
public class TrackLayerMatrixData : MonoBehaviour, ValidationUtility.IValidatable
{
	[Serializable]
	public class LayerEntry
	{
		[ResourceMan.ResManAsset("Prefabs/Track Layers/", ".prefab")]
		public string trackLayerPath;
		public bool ignoreLayer;
		/// <summary>
		/// Flag i belongs to trackSets[i]. Its Count must equal trackSets.Count, which
		/// ValidateEntryCount checks.
		/// </summary>
		public List<bool> enabled = new List<bool>();
	}

	[Serializable]
	public class TrackSetEntry
	{
		public string name;
		[ResourceMan.ResManAsset("Prefabs/Track Prefabs", ".prefab")]
		public List<string> tracks = new List<string>();
	}

	#region Adapter Methods
	public void AddTrackSet(TrackSetEntry pTrack)
	{
		InsertTrackSet(trackSets.Count, pTrack);
	}
	
	public void InsertTrackSet(int pIndex, TrackSetEntry pTrack)
	{
		trackSets.Insert(pIndex, pTrack);
		
		for(int i = 0; i < layers.Count; i++)
		{
			LayerEntry entry = layers[i];
			// New sets start disabled for every layer. Inserting at the same index keeps each flag
			// lined up with its set.
			entry.enabled.Insert(pIndex, false);
		}
	}
	
	public void RemoveTrackSet(int pIndex)
	{
		trackSets.RemoveAt(pIndex);
		
		for(int i = 0; i < layers.Count; i++)
		{
			LayerEntry entry = layers[i];
			entry.enabled.RemoveAt(pIndex);
		}
	}
	
	public void SwapTrackSet(int pIndexA, int pIndexB)
	{
		TrackSetEntry track = trackSets[pIndexA];
		trackSets[pIndexA] = trackSets[pIndexB];
		trackSets[pIndexB] = track;
		
		for(int i = 0; i < layers.Count; i++)
		{
			LayerEntry entry = layers[i];
			// Swapping the flags along with the sets keeps each layer's choices attached to the
			// same set.
			bool enabled = entry.enabled[pIndexA];
			entry.enabled[pIndexA] = entry.enabled[pIndexB];
			entry.enabled[pIndexB] = enabled;
		}
	}

	/// <summary>
	/// Built on the first lookup and reset only by AddLayer and RemoveLayer. Duplicate layer paths
	/// make the build throw.
	/// </summary>
	Dictionary<string, LayerEntry> layersMap = null;
	public LayerEntry FindLayerEntry(string pTrackLayerPath)
	{
		if(layersMap == null)
		{
			layersMap = new Dictionary<string, LayerEntry>();
			for(int i = 0; i < layers.Count; i++)
				layersMap.Add(layers[i].trackLayerPath, layers[i]);
		}

		LayerEntry entry;
		if(layersMap.TryGetValue(pTrackLayerPath, out entry))
			return entry;

		return null;
	}
	
	public void AddLayer(string pTrackLayerPath)
	{
		LayerEntry entry = new LayerEntry();
		entry.trackLayerPath = pTrackLayerPath;
		// Fills with one false per existing set so the new layer matches the grid's width.
		entry.enabled = new List<bool>(trackSets.Count);
		while(entry.enabled.Count < trackSets.Count)
			entry.enabled.Add(false);
		
		layers.Add(entry);
		layersMap = null;
	}
	
	public void RemoveLayer(LayerEntry entry)
	{
		layers.Remove(entry);
		layersMap = null;
	}
	
	public List<string> GetTracksForLayer(string pLayerPath)
	{
		// pLayerPath must name an existing layer, since the entry is used without a null check.
		LayerEntry layerEntry = FindLayerEntry(pLayerPath);
		List<string> tracks = new List<string>();
		
		// If we're set to ignore the layer - just return an empty track set
		if(layerEntry.ignoreLayer)
			return tracks;
		
		// Enumerate through the layer set's track rows, find if the sets are set to true, and if so, add the tracks
		for(int i = 0; i < trackSets.Count; i++)
		{
			TrackSetEntry setEntry = trackSets[i];
			// For example, sets A=[t1,t2] and B=[t3] with flags [true,false] give [t1,t2]. Tracks
			// listed in several enabled sets are added each time.
			if(layerEntry.enabled[i])
				tracks.AddRange(setEntry.tracks);
		}
		
		return tracks;
	}
	
	public Dictionary<string, List<string>> GetTracksForAllLayers()
	{
		Dictionary<string, List<string>> ret = new Dictionary<string, List<string>>();
		for(int i = 0; i < layers.Count; i++)
		{
			List<string> tracks = GetTracksForLayer(layers[i].trackLayerPath);
			// Keyed by path, so duplicate layer paths throw here.
			ret.Add(layers[i].trackLayerPath, tracks);
		}
		
		return ret;
	}
	#endregion Adapter Methods

	#region Serialized Variables
	[HideInInspector]
	public List<TrackSetEntry> trackSets = new List<TrackSetEntry>();
	[HideInInspector]
	public List<LayerEntry> layers = new List<LayerEntry>();
	#endregion Serialized Variables

	#region Validation Methods
	public void RunValidation()
	{
		ValidateEntryCount();
	}
	
	public void ValidateEntryCount()
	{
		if(layers == null)
			return;
		for(int i = 0; i < layers.Count; i++)
		{
			if(layers[i].enabled.Count != trackSets.Count)
				throw new ValidationException("Track Set number(" + trackSets.Count + ") does not match Layer entry information (" + layers[i].enabled.Count + ")! Has SVN been merged? You will need to revert any merge, and re-apply your changes.", gameObject);
		}
	}
	#endregion Validation Methods
}
