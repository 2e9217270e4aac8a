/*
 * Wraps theme data in an EndlessTheme, building one EndlessSubTheme per data entry with the
 * theme's base context and alternate theme name. The data's values are exposed read-only. Callers
 * can collect the contexts the sub-themes use, or find which sub-theme owns a given context.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EndlessTheme
{
	EndlessThemeData data;
	public EndlessSubTheme[] subThemes;

	public EndlessTheme(EndlessThemeData pData)
	{
		data = pData;
		subThemes = new EndlessSubTheme[pData.subThemes.Length];

		for(int i=0; i<subThemes.Length;i++)
		{
			// baseContext reads from data, so data has to be assigned before this loop runs.
			subThemes[i] = new EndlessSubTheme(pData.subThemes[i], baseContext, data.altThemeName);
		}
	}

	public string identifier{ get { return data.identifier;}}
	public ResourceMan.Context baseContext{ get{ return data.baseContext;} }

	public Vector3 introPos{ get{ return data.introPos; }}
	public Vector3 introRot{ get{ return data.introRot; }}
	public string introModel{ get{ return data.introModel; }}

	public void AddThemeContextUsage(ref List<ResourceMan.Context> pList)
	{
		for(int i=0; i<subThemes.Length;i++)
		{
			subThemes[i].AddThemeContextUsage(ref pList);
		}
	}

	/// <summary>
	/// Sub-themes are checked in array order, and within each one the main context is tested before
	/// the alternate; the first match wins. With no match the outputs stay at -1 and false and the
	/// method returns false.
	/// </summary>
	public bool FindSubThemeIndex(ResourceMan.Context pContext, out int pIndex, out bool pIsAltTheme)
	{
		pIndex = -1;
		pIsAltTheme = false;

		for(int i=0; i<subThemes.Length;i++)
		{
			if(subThemes[i].themeContext.Equals(pContext))
			{
				pIndex = i;
				pIsAltTheme = false;
				return true;
			}
			else if(subThemes[i].themeContextAlt.Equals(pContext))
			{
				pIndex = i;
				pIsAltTheme = true;
				return true;
			}

		}

		return false;
	}
}
