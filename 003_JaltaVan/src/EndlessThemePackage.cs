using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Stores Runtime theme data for an endless level.
/// Generated from an EndlessThemePackageData object by EndlessTrackController
/// </summary>
public class EndlessThemePackage
{
    EndlessThemePackageData data;

    public EndlessThemePackage(EndlessThemePackageData pData)
    {
        data = pData;

        transition = new EndlessThemeTransition(pData.transition);

        themes = new EndlessTheme[data.themes.Length];
        for (int i = 0; i < themes.Length; i++)
        {
            themes[i] = new EndlessTheme(data.themes[i]);
        }

    }

	//Singular context
	public ResourceMan.Context coreThemeContext { get { return data.coreThemeContext; } }
	public EndlessThemeTransition transition { get; private set;}
	public EndlessTheme[] themes { get; private set; }

    /// <summary>
    /// Search all predefined contexts for a context to use for EndlessLayerController.
    /// names can be
    /// - "core", "transition", a subtheme name (defined in the themepackage).
    ///         or an identifier for a whole theme (also defined in the themepackage).
    ///         if( the identifier for a whole theme is found usethe first subtheme in that theme
    /// </summary>
    public ResourceMan.Context FindTrackLayerVisualisation(string pThemeIdentifier)
    {
        string thIdLower = pThemeIdentifier.ToLower();

        if (thIdLower == "core")
            return coreThemeContext;

        if (thIdLower == "transition")
            return transition.themeContext;

        //Search the themes  
        for (int i = 0; i < themes.Length; i++)
        {
            //Search the subthemes for a theme with a matching name
            for (int j = 0; j < themes[i].subThemes.Length; j++)
            {
                if (themes[i].subThemes[j].subThemeName == pThemeIdentifier)
                    return themes[i].subThemes[j].themeContext;
            }

            //We didn't find a specifically named subtheme, so maybe we are looking for
            //the 'default' subtheme for this theme 
            if (themes[i].identifier == pThemeIdentifier)
            {
                return themes[i].subThemes[0].themeContext;
            }
        }

        //Could not find a theme - see if this is because it doesn't exist ...
        EndlessTheme theme = FindTheme(pThemeIdentifier);
        if (theme != null && theme.subThemes.Length >= 1)
            return theme.subThemes[0].themeContext;

        return null;
    }

    /// <summary>
    /// Find a theme by name in the themepackage
    /// </summary>
    public EndlessTheme FindTheme(string pThemeIdentifier)
    {
        for (int i = 0; i < themes.Length; i++)
        {
            if (themes[i].identifier == pThemeIdentifier)
                return themes[i];
        }

        return null;
    }

	/// <summary>
	/// returns a list of references to all contexts referenced by this theme package 
	/// </summary>
	public List<ResourceMan.Context> GetAllContexts()
	{
		List<ResourceMan.Context> themeContexts = new List<ResourceMan.Context> ();

		themeContexts.Add (coreThemeContext);

		themeContexts.Add (transition.themeContext);

		for (int i = 0; i < themes.Length; i++)
		{
			themes[i].AddThemeContextUsage(ref themeContexts);
		}

		return themeContexts;
	}

	/// <summary>
	/// returns a list of unique references to contexts referenced by this theme package 
	/// </summary>
	public List<ResourceMan.Context> GetUniqueContextUsage()
	{
		List<ResourceMan.Context> themeContexts = GetAllContexts();
		int i = themeContexts.Count;
		while(--i >= 0)
		{
			bool iden = false;
			int j = i;
			while(--j >= 0 )
			{
				if(themeContexts[i].Equals(themeContexts[j]))
				{
					iden = true;
				}
			}
			if( iden )
				themeContexts.RemoveAt(i);
		}

		return themeContexts;
	}

}
