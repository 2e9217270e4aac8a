/*
 * Serializable package that ties a core theme context to one transition and a list of endless
 * themes. RunValidation checks the core context, then the transition and its context, then each
 * theme in order, and stops at the first exception.
 */
using System;

[Serializable]
public class EndlessThemePackageData : ValidationUtility.IValidatable
{
	public ResourceMan.Context coreThemeContext;
	public EndlessThemeTransitionData transition;
	public EndlessThemeData[] themes;

	public void RunValidation()
	{
		if (ResourceMan.Context.IsNullOrEmpty(coreThemeContext))
		{
			throw new ValidationException("coreThemeContext hasn't been set.");
		}

		if (transition == null)
		{
			throw new ValidationException("Expected EndlessThemeTransitionData transition data to have been set");
		}

		if (ResourceMan.Context.IsNullOrEmpty(transition.themeContext))
		{
			throw new ValidationException("transitionThemeContext hasn't been set.");
		}

		for (var i = 0; i < themes.Length; ++i)
		{
			themes[i].RunValidation();
		}
	}
}
