/*
 * Serializable settings for one kind of transition: its length, exit zone length, whether it can
 * be skipped, and optional midway and end tracks.
 */
using UnityEngine;
using System;

[Serializable]
public class TransitionDimensions
{
	// Identifier used by transition rule editor. not used in-game
	public string name;

	public float transitionLength;
	public float exitZoneLength;

	public bool isSkippable;

	/// <summary>
	/// The midway and end sections each have a toggle plus their own pair of LayerCategory
	/// requirement and exclusion fields.
	/// </summary>
	[Header("Midway transition")]
	[Tooltip("A 'setpiece' track that appears halfway along a transition")]
	public bool useMidwayTrack;
	[EnumFlags(typeof(LayerCategory))]
	public LayerCategory midwayLaneItemRequirements;
	[EnumFlags(typeof(LayerCategory))]
	public LayerCategory midwayLaneItemExclusions;

	[Header("End of transition")]
	public bool useTransitionEndTrack;
	[EnumFlags(typeof(LayerCategory))]
	public LayerCategory endLaneItemRequirements;
	[EnumFlags(typeof(LayerCategory))]
	public LayerCategory endLaneItemExclusions;
}
