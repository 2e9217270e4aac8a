/*
 * Holds the transition theme's resource context, its effect name, and a min and max XZ curve bend,
 * which default to -6 and 6.
 */
using System;
using UnityEngine;

[Serializable]
public class EndlessThemeTransitionData : MonoBehaviour
{
	public ResourceMan.Context	themeContext;

	[Tooltip("The effect to use from EffectsManager")]
	public string				effectsName;

	public float				curveBendXZMin	= -6.0f;
	public float				curveBendXZMax	=  6.0f;
}
