using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Stores information on loading and replacing textures used on materials in Hard, then replacing textures with those in Themed Resources.
/// </summary>
public class TextureReplacementData : MonoBehaviour, ValidationUtility.IValidatable
{
	public const string kExtension = ".replacements";
	
	[ResourceMan.ResManThemePopup]
	public string							materialTheme;
	
	[ResourceMan.ResManThemePopup]
	public string							placeholderTextureTheme;

	[ResourceMan.ResManThemePopup]
	public string							replacementTextureTheme;

	public Replacement[]					replacements;
	
	/// <summary>
	/// Container for a single replacement.
	/// </summary>
	[System.Serializable]
	public class Replacement
	{
		[ResourceMan.ResManAsset(null, ".mat", null, null, null)]
		public string						material;

		[ResourceMan.ResManAsset(null, ".png", null, null, null)]
		public string 						placeholderTexture;

		[ResourceMan.ResManAsset(null, ".png", null, null, null)]
		public string						replacementTexture;

		public Texture LoadReplacementTexture(string pReplacementTextureTheme)
		{
			var result = ResourceMan.ResMan.Instance.LoadObjectWithTheme<Texture>(pReplacementTextureTheme, replacementTexture);

			return result;
		}

		public Texture LoadPlaceholderTexture(string pPlaceholderTextureTheme)
		{
			var result = ResourceMan.ResMan.Instance.LoadObjectWithTheme<Texture>(pPlaceholderTextureTheme, placeholderTexture);

			return result;
		}

		public Material LoadMaterial(string pMaterialTheme)
		{
			var result = ResourceMan.ResMan.Instance.LoadObjectWithTheme<Material>(pMaterialTheme, material);

			return result;
		}

	}

	private void ThemeLoadedCheck(string theme)
	{
		if (!ResourceMan.ResMan.Instance.IsThemeLoaded(theme))
		{
			Debug.LogError(string.Format("Expected texture replacement theme to be loaded. Theme:{0} TextureReplacementData:{1}", theme, name), gameObject);
		}
	}

	/// <summary>
	/// Loads the replacement texture from the theme, without actually doing any replacements.
	/// </summary>
	/// <returns>The replacement textures.</returns>
	public List<Texture> LoadReplacementTextures()
	{
		ThemeLoadedCheck(replacementTextureTheme);

		var result = new List<Texture>();

		for (var i = 0; i < replacements.Length; ++i)
		{
			result.Add(replacements[i].LoadReplacementTexture(replacementTextureTheme));
		}
		
		return result;
	}

	/// <summary>
	/// Loads the placeholder textures.
	/// </summary>
	/// <returns>The placeholder textures.</returns>
	public List<Texture> LoadPlaceholderTextures()
	{
		ThemeLoadedCheck(placeholderTextureTheme);

		var result = new List<Texture>();

		for (var i = 0; i < replacements.Length; ++i)
		{
			result.Add(replacements[i].LoadPlaceholderTexture(placeholderTextureTheme));
		}
		
		return result;
	}

	/// <summary>
	/// Replaces the textures. TIME BASED.
	/// </summary>
	/// <returns>Yields IEnumerator for a Coroutine.</returns>
	/// <param name="pYieldTimer">Yield timer for time-based yielding.</param>
	/// <param name="pOnFinish">Callback for when this process is complete.</param>
	public IEnumerator ReplaceTextures(YieldTimer pYieldTimer, System.Action<List<Texture>> pOnFinish)
	{
		ThemeLoadedCheck(replacementTextureTheme);

		var textures		= new List<Texture>();
		var i				= 0;
		while(i				< replacements.Length)
		{
			var material 	= replacements[i].LoadMaterial(materialTheme);
			var texture		= replacements[i].LoadReplacementTexture(replacementTextureTheme);

			material.mainTexture = texture;
			textures.Add(texture);
			
			if(pYieldTimer.ShouldYield())
			{
				yield return new WaitForSeconds(0);
				pYieldTimer.ResumedFromYield();
			}

			++i;
		}
		
		if(pOnFinish != null)
		{
			pOnFinish(textures);
		}
	}

	/// <summary>
	/// Restores the textures given the configuration, given as comparison as not all data must be good (e.g. animation textures).
	/// </summary>
	/// <returns>A list of textures that have been modifed.</returns>
	public List<Texture> RestoreTextures()
	{
		var result = new List<Texture>();

		//We can compare loaded themes to see if we could even manage a theme restore. Ignoring other assets as replacingAutomatically means this might not be 100% successful.
		if (ResourceMan.ResMan.Instance.IsThemeLoaded(materialTheme) && ResourceMan.ResMan.Instance.IsThemeLoaded(placeholderTextureTheme))
		{
			ThemeLoadedCheck(placeholderTextureTheme);

			for (var i = 0; i < replacements.Length; ++i)
			{
				var material = replacements[i].LoadMaterial(materialTheme);
				var texture = replacements[i].LoadPlaceholderTexture(placeholderTextureTheme);

				material.mainTexture = texture;
				result.Add(texture);
			}
		}

		return result;
	}

	public void RunValidation()
	{
		if (string.IsNullOrEmpty(materialTheme) || string.IsNullOrEmpty(replacementTextureTheme) || string.IsNullOrEmpty(placeholderTextureTheme))
		{
			throw new ValidationException("Expected to have Themes described", gameObject);
		}

		if(!name.EndsWith(kExtension))
		{
			throw new ValidationException("Expected all TextureReplacementData objects to be named with the extension: " + kExtension 
				+ " Otherwise TextureReplacementEditorUtility can't find them to reset textures on play mode exit", gameObject);
		}
		
		for (var i = 0; i < replacements.Length; ++i)
		{
			var replacement = replacements[i];

			if (replacement == null) {
				throw new ValidationException("Expected non null textures at index: " + i, gameObject);
			}

			if (replacement.LoadMaterial(materialTheme) == null)
			{
				throw new ValidationException("Expected replacement at index: " + i + " to have a material at path.", gameObject);
			}
			
			if (replacement.LoadReplacementTexture(replacementTextureTheme) == null)
			{
				throw new ValidationException("Expected replacement at index: " + i + " to have a replacement texture at path.", gameObject);
			}
			
			if (replacement.LoadPlaceholderTexture(placeholderTextureTheme) == null)
			{
				throw new ValidationException("Expected replacement at index: " + i + " to have a placeholder texture at path.", gameObject);
			}
		}
	}
}
