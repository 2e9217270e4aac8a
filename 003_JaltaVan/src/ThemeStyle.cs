/*
 * Serializable theme settings: the theme's resource context, a debug flag, and an optional
 * alternate context with an interval distance and a length.
 */
using UnityEngine;
using System;
using ResourceMan;

[Serializable]
public class ThemeStyle
{
	public bool isDebugTheme;

	public ResourceMan.Context themeContext;

	public bool enableAltTheme;
	public ResourceMan.Context altThemeContext;
	public float altThemeContextIntervalDistance;
	public float altThemeContextLength;

	/// <summary>
	/// True only when the alternate theme is enabled and its context has at least one entry.
	/// </summary>
	public bool HasAltTheme()
	{
		return enableAltTheme && altThemeContext.count > 0;
	}
}
