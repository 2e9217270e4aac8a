/*
 * Holds one endless theme's identifier, base resource context, alternate theme name, intro model
 * placement and its list of sub themes. RunValidation requires a base context and at least one sub
 * theme, then validates each sub theme in order. Any sub theme error is rethrown with this
 * GameObject attached, so the failure points at the theme object rather than the plain serialized
 * sub theme.
 */
using System;
using UnityEngine;

/// <summary>
/// Stores the (typically) unique data for a single Endless Theme.
/// </summary>
public class EndlessThemeData : MonoBehaviour, ValidationUtility.IValidatable
{
	public string identifier;
	public ResourceMan.Context baseContext;
	[ResourceMan.ResManThemePopup]
	public string altThemeName;

	[Header ("~ Intro Model ~")]
	public Vector3	introPos;
	public Vector3	introRot;
	[ResourceMan.ResManAsset(null, ".model.prefab", null, null, null)]
	public string introModel;

	[Serializable]
	public class SubThemeData : ValidationUtility.IValidatable
	{
		public ResourceMan.Context	subThemeModifier;

		[Tooltip("The effect name to use in EffectsMgr")]
		public string				effectsName;

		[ResourceMan.ResManAsset(null, ".prefab", null, null, null)]
		public string[]				textureReplacements;

		[Header ("~ Curved World Bend ~")]
		[Tooltip("Bend in XZ plane (bend up or down)")]
		public float				curvedWorldBendXZ;

		[Tooltip("Max bend in YZ plane (left or right)")]
		public float				maxCurvedWorldBendYZ;

		/// <summary>
		/// The checks run in order, and the first failure throws, so later fields go unchecked
		/// until the earlier ones pass.
		/// </summary>
		public void RunValidation()
		{
			if (maxCurvedWorldBendYZ < 0)
			{
				throw new ValidationException("Expected maxCurvedWorldBendYZ (bend left or right) to be positive, as its direction is changed at runtime.");
			}

			if (ResourceMan.Context.IsNullOrEmpty(subThemeModifier))
			{
				throw new ValidationException("Expected subThemeName to be set in SubTheme.");
			}

			if (string.IsNullOrEmpty(effectsName))
			{
				throw new ValidationException("Expected effectsName to be set in SubTheme: " + subThemeModifier.ToString());
			}
		}
	}

	[Header ("~ Sub Themes ~")]
	public SubThemeData[]	subThemes;
	
	public void RunValidation()
	{
		if (baseContext.count == 0)
		{
			throw new ValidationException("baseContext hasn't been set in " + identifier, gameObject);
		}

		if (subThemes.Length == 0)
		{
			throw new ValidationException("Expected at least one subTheme in " + identifier, gameObject);
		}

		for (var i = 0; i < subThemes.Length; ++i)
		{
			try
			{
				subThemes[i].RunValidation();
			}
			catch(ValidationException vex)
			{
				throw new ValidationException(vex.Message, gameObject);
			}
		}
	}
}
