/*
 * Shows a tutorial popup only while no "Currency_Gems" setting is stored. Game time is paused
 * while it is open. Closing it grants 5 gems, restores normal time scale and resumes the
 * SaveMeScreen timer.
 */
using UnityEngine;

public class GemTutorial : UISingletonScreen<GemTutorial>
{
	protected override string m_ScreenName
	{
		get
		{
			return "GetmTutorialPopup";
		}
	}

	public override void ShowMenu()
	{
		int lGems = 0;
		if (!SingletonMonoBehaviour<User>.Instance.GetSetting("Currency_Gems", out lGems))
		{
			Time.timeScale = 0f;
			base.ShowMenu();
		}
	}

	public override void HideMenu()
	{
		base.HideMenu();
		SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud("Currency_Gems", 5);
		Time.timeScale = 1f;
		UISingletonScreen<SaveMeScreen>.Instance.ResumeTimer();
	}
}
