/*
 * Raises one of two static events when any collider enters this trigger, choosing the event and
 * theme index from the object's own name.
 */
using UnityEngine;
using System;

public class ThemeSelectTrigger : TrackTriggerBase
{
	public static event Action<int> OnThemeSelected;
	public static event Action OnBossSelected;

	public void OnTriggerEnter(Collider other)
	{
		if(name.EndsWith("Boss"))
		{
			if(OnBossSelected != null)
			{
				OnBossSelected();
			}
		}
		else
		{
			// The character '0' has code 48, so this turns a trailing digit into its value, e.g.
			// "Theme3" gives 3; a name ending in 9 or in a non-digit selects theme 0.
			var themeIdx = name[name.Length - 1] - 48;
			if(themeIdx >= 0 && themeIdx < 9)
			{
				if(OnThemeSelected != null)
				{
					OnThemeSelected(themeIdx);
				}
			}
			else
			{
				if(OnThemeSelected != null)
				{
					OnThemeSelected(0);
				}
			}
		}
	}
}
