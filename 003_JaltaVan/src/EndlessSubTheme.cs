/*
 * Wraps the data for one sub-theme, builds its two resource contexts, and loads, applies and
 * unloads its texture replacements. Replacement assets are loaded through the primary context.
 * ApplyTextureReplacements records each distinct resulting texture, and UnloadTextureReplacements
 * later unloads the recorded textures. The coroutine versions step under a YieldTimer, and
 * ApplyTextureReplacementsImmediately drives the same code to completion in one call.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This class holds relevant data and methods for a subtheme
/// </summary>
public class EndlessSubTheme
{
    private EndlessThemeData.SubThemeData data;
	/// <summary>
	/// Named "base.modifier"; with base context "B" and modifier "M", this is "B.M".
	/// </summary>
	public ResourceMan.Context themeContext;
	/// <summary>
	/// Named "base.alt.modifier"; with alt name "A", this is "B.A.M".
	/// </summary>
	public ResourceMan.Context themeContextAlt;
    /// <summary>
    /// Textures recorded by ApplyTextureReplacements, each held once, so that
    /// UnloadTextureReplacements can release them. PresentTextureReplacements does not add to this
    /// list.
    /// </summary>
    private List<Texture> loadedTextureReplacements = new List<Texture>();

    public EndlessSubTheme(EndlessThemeData.SubThemeData pData, ResourceMan.Context pBaseContext, string pAltThemeName)
    {
        data = pData;
		themeContext = new ResourceMan.Context(string.Format("{0}.{1}", pBaseContext.ToString(), pData.subThemeModifier.ToString()));
		themeContextAlt = new ResourceMan.Context(string.Format("{0}.{1}.{2}", pBaseContext.ToString(), pAltThemeName, pData.subThemeModifier.ToString()));
        subThemeName = pData.subThemeModifier.ToString();
    }

    public string effectsName
    {
        get { return data.effectsName; }
    }

    public string subThemeName { get; private set; }

    public float curvedWorldBendXZ
    {
        get { return data.curvedWorldBendXZ; }
    }

    public float maxCurvedWorldBendYZ
    {
        get { return data.maxCurvedWorldBendYZ; }
    }

    /// <summary>
    /// This method loads each referenced avatar pack for the subtheme from the resource manager
    /// </summary>
    /// <returns>Returns an array for each texture replacment for the theme</returns>
    public TextureReplacementData[] LoadReplacementData()
    {
        // The result has one slot per configured path. A path that fails to load leaves a null
        // slot and logs an error, and both callers skip null slots.
        TextureReplacementData[] textures = new TextureReplacementData[data.textureReplacements.Length];

        for (int i = 0; i < textures.Length; i++)
        {
            textures[i] = ResourceMan.ResMan.Instance.LoadObjectWithContext<TextureReplacementData>(themeContext, data.textureReplacements[i]);

            if (textures[i] == null)
            {
                Debug.LogError("Expected to find TextureReplacementData at path:" + data.textureReplacements[i] + " with themeContext: " + themeContext);
            }
        }

        return textures;
    }

    public void PresentTextureReplacements()
    {
        TextureReplacementData[] textureReplacments = LoadReplacementData();
        for (int i = 0; i < textureReplacments.Length; ++i)
        {
            if (textureReplacments[i] != null)
            {
                List<Texture> textureReplacmentList = textureReplacments[i].LoadReplacementTextures();
                SingletonMonoBehaviour<HugoMaterialServices>.Instance.texturePresenter.Present(textureReplacmentList, true);
            }
        }
    }

	/// <summary>
	/// Adds each context at most once, so several sub-themes can add to one shared list without
	/// duplicates.
	/// </summary>
	public void AddThemeContextUsage(ref List<ResourceMan.Context> pList)
	{
		if(!pList.Contains(themeContext))
		{
			pList.Add(themeContext);
		}
		if(!pList.Contains(themeContextAlt))
		{
			pList.Add(themeContextAlt);
		}
	}

	public IEnumerator ApplyTextureReplacements(YieldTimer pYieldTimer)
	{
		TextureReplacementData[] replacements = LoadReplacementData();

		for(int i = 0; i < replacements.Length; ++i)
		{
			if (replacements[i] != null)
            {
                List<Texture> textures = null;

				// The inner enumerator hands back its texture list through this callback, which
				// sets textures.
				IEnumerator it = replacements[i].ReplaceTextures(pYieldTimer, delegate (List<Texture> result) { textures = result; });
               	// Steps the inner work by hand and yields only when the timer asks, so several
               	// steps can run within one frame.
               	while(it.MoveNext())
				{
					if(pYieldTimer.ShouldYield())
					{
						yield return it.Current;
						pYieldTimer.ResumedFromYield();
					}
				}

                for (int j = 0; j < textures.Count; ++j)
                {
                    // Skips a texture already recorded, so each one is unloaded only once.
                    if (loadedTextureReplacements.Contains(textures[j]))
                    {
                        continue;
                    }
                    loadedTextureReplacements.Add(textures[j]);
                }
            }
		}
	}

	public void ApplyTextureReplacementsImmediately()
	{
		// Passes YieldTimer.NeverYield and drains the enumerator inside this call.
		IEnumerator it = ApplyTextureReplacements(YieldTimer.NeverYield);

		while(it.MoveNext()) {}
	}

	public IEnumerator UnloadTextureReplacements(YieldTimer pYieldTimer)
	{
		yield return null; // Return now, so that outstanding textures show values at unload
		// Walks backward so that RemoveAt(i) does not move entries that have not been visited yet.
		for(int i = loadedTextureReplacements.Count; --i >= 0; )
		{
			// Unity's implicit bool is false for destroyed objects. Such entries are skipped and
			// stay in the list.
			if(loadedTextureReplacements[i])
			{
				Resources.UnloadAsset(loadedTextureReplacements[i]);
				loadedTextureReplacements.RemoveAt(i);
				// Forces a yield after each unload, so at most one texture is released per resume.
				pYieldTimer.ForceYield();
				yield return new WaitForSeconds(0f);
			}
		}
	}
}
