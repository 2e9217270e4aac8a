/*
 * Shows a one-time end-of-run page that stages the Scylla model in front of the cutscene camera
 * and plays its "Cutscene_Boss_Unlocked" animation once today's letters are complete. NeedToShow
 * checks today's completion and a stored "BossUnlocked" flag, and writes that flag in the same
 * call, so the page is offered once. ShowMenu stops any running cutscene before the base show, and
 * the staging waits for ShowMenu_InvokeNextFrame. HideMenu puts the Scylla transform back at the
 * origin with no rotation and stops the cutscene again.
 */
using UnityEngine;

public class BossUnlockEndScreen : EndFlowPage<BossUnlockEndScreen>
{
	[SerializeField]
	private DailyWordDisplay m_WordDisplay;

	[SerializeField]
	private Vector3 m_ScyllaPosition;

	[SerializeField]
	private Vector3 m_ScyllaRotation;

	public BossUnlockEndScreen()
	{
	}

	protected override string m_ScreenName
	{
		get
		{
			return "BossUnlockEndFlowInner";
		}
	}

	public override void ShowMenu()
	{
		SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();
		base.ShowMenu();
	}

	public override void ShowMenu_InvokeNextFrame()
	{
		base.ShowMenu_InvokeNextFrame();
		Camera cutsceneCamera = SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCamera;
		// A depth of 15 draws this camera after any camera with a lower depth, so the staged model
		// appears over the game view.
		cutsceneCamera.depth = 15f;
		cutsceneCamera.fieldOfView = 35f;
		SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCameraGameObject = true;
		SingletonMonoBehaviour<Scylla>.Instance.m_Scylla.position = this.m_ScyllaPosition;
		SingletonMonoBehaviour<Scylla>.Instance.m_Scylla.rotation = Quaternion.Euler(this.m_ScyllaRotation);
		SingletonMonoBehaviour<Scylla>.Instance.m_ScyllaAnimationManager.PlayAnimation("Cutscene_Boss_Unlocked", false);
		SingletonMonoBehaviour<Scylla>.Instance.m_ScyllaSub.gameObject.SetActive(true);
		// The word display is optional, so the page still works without one assigned.
		if (this.m_WordDisplay != null)
		{
			this.m_WordDisplay.SetWord(SingletonMonoBehaviour<LetterPickupManager>.Instance.CurrentWord, SingletonMonoBehaviour<LetterPickupManager>.Instance.CurrentWord.Length, 0.5f, null);
		}
	}

	public override void HideMenu()
	{
		SingletonMonoBehaviour<Scylla>.Instance.m_Scylla.position = Vector3.zero;
		SingletonMonoBehaviour<Scylla>.Instance.m_Scylla.rotation = Quaternion.identity;
		SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();
		base.HideMenu();
	}

	public override bool NeedToShow()
	{
		bool lBossUnlocked = false;
		SingletonMonoBehaviour<User>.Instance.GetSetting("BossUnlocked", out lBossUnlocked);
		if (SingletonMonoBehaviour<LetterPickupManager>.Instance.TodayComplete && !lBossUnlocked)
		{
			// Asking the question marks the flag as set, so a second NeedToShow call returns false
			// even if the page was never displayed.
			SingletonMonoBehaviour<User>.Instance.SetSettingCloud("BossUnlocked", true);
			return true;
		}
		return false;
	}

	public override void Next()
	{
		base.Next();
	}
}
