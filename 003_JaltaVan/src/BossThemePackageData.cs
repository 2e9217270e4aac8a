/*
 * Serializable container holding one resource context for the boss theme package.
 */
using System;

[Serializable]
public class BossThemePackageData
{
	public ResourceMan.Context themeContext;
}
