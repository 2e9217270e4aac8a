/*
 * Loading screen that swaps its hint text every m_HintUpdateFreqSeconds and reveals a skip button
 * after a delay. The delay is shorter once a persisted skip counter is above zero. ShowMenu starts
 * the hint coroutine and schedules the button, and HideMenu stops both. Pressing skip raises
 * OnSkipPressed, increments the counter and logs a metrics event with the new count.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class DownloadScreen : LoadingScreenBase<DownloadScreen>
{
	public event System.Action OnSkipPressed;
	public GameObject m_SkipButtonRoot;

	[SerializeField]private float m_HintUpdateFreqSeconds = 7.0f;
	[SerializeField]private float m_SkipButtonDelayFirstTime = 30f;
	[SerializeField] private float m_SkipButtonDelaySubsequent = 2f;
	
	public override void ShowMenu()
	{
		base.ShowMenu();

		StartCoroutine("UpdateHint");

		float lSkipDelay = m_SkipButtonDelayFirstTime;
		int lSkippedCount;
		// With the serialized defaults, a first visit with no saved counter, or a counter of 0,
		// waits 30 s. After any earlier skip it waits 2 s.
		if (User.Instance.GetSetting("DownloadScreen.SkippedCount", out lSkippedCount) && lSkippedCount > 0)
		{
			lSkipDelay = m_SkipButtonDelaySubsequent;
		}
		
		m_SkipButtonRoot.SetActive(false);
		Invoke("ShowSkipButtonCallback", lSkipDelay);
		MoonBug.Log("[DownloadScreen] Skip button delay: " + lSkipDelay);
	}

	public override void HideMenu()
	{
		base.HideMenu();
		
		// These calls stop work by name, so the strings must match the coroutine and callback
		// method names.
		StopCoroutine("UpdateHint");
		CancelInvoke("ShowSkipButtonCallback");
	}

	[ContextMenu("Skip")]
	public void SkipPressed()
	{
		OnSkipPressed();

		int lSkippedCount = User.Instance.IncrementSetting("DownloadScreen.SkippedCount", 1);
		
		MetricsManager.LogEventWithParameters("SkippedDownload", new Dictionary<string, string> {{"SkippedCount", lSkippedCount.ToString()}});
	}

	IEnumerator UpdateHint()
	{
		while (true)
		{
			yield return new WaitForSeconds(m_HintUpdateFreqSeconds);

			if (m_HintLabel != null)
			{
        		m_HintLabel.text = HintManager.Instance.GetHint();
			}
		}
	}

	void ShowSkipButtonCallback()
	{
		m_SkipButtonRoot.SetActive(true);
	}
}
