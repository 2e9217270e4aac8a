/*
 * Inspector-set settings for the endless run: starting track criteria, the tutorial track list,
 * the theme-change transition, zone and transition descriptions with a transition order, and min
 * and max bounds for the first transition distance.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class EndlessStateData : MonoBehaviour, ValidationUtility.IValidatable 
{
	[Header("- Starting tracks -")]
	public EndlessTrackCriteriaData startTrackCriteria;
	[Header("- Track Lists -")]
	public TrackSectionListData tutorialTracks;
	public EndlessTransitionCriteria themeChangeTransition;

	[Header("- Endless Track Descriptions -")]
	public bool disableSpacers;
	public List<ZoneDimensions> zoneDimensions;
	public TransitionDimensions[] transitionDimensions;
	public TransitionData[] transitionOrder;

	/// <summary>
	/// The two FormerlySerializedAs attributes let data saved under either older field name load
	/// into the min field.
	/// </summary>
	[Header("- Transition -")]
	[UnityEngine.Serialization.FormerlySerializedAs("intialTransitionDistance")]
	[UnityEngine.Serialization.FormerlySerializedAs("transitionMinDistance")]
	public float intialTransitionDistanceMin = 600;
	public float intialTransitionDistanceMax = 1000;

	[Serializable]
	public class TransitionData
	{
		// Identifier used by transition rule editor. not used in-game
		public string name;
	}

	/// <summary>
	/// There are no checks here, so validation of this component never fails.
	/// </summary>
	public void RunValidation()
	{
	}
}
