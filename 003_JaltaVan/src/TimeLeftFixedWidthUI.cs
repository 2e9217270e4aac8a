/*
 * Shows remaining time either as one formatted sentence or as a separate counter and text label
 * pair, choosing by whether more than a day is left. UpdateTimeLeft sets which labels are active
 * and fills them.
 */
using System;
using UnityEngine;

public class TimeLeftFixedWidthUI : MonoBehaviour
{
	[SerializeField]
	[Header("Full label - non-fixed font")]
	private UILabel m_FullLabel;

	[Header("Split label")]
	[SerializeField]
	private UILabel m_splitCounter;

	[SerializeField]
	private UILabel m_SplitText;

	[ContextMenu("Test")]
	private void Test()
	{
		// Three hours and 59 seconds is under a day, so this shows the split labels.
		UpdateTimeLeft(new TimeSpan(3, 0, 59));
	}

	public void UpdateTimeLeft(TimeSpan lSpan)
	{
		// Exactly one day still counts, so 24:00:00 uses the split layout.
		bool lSplit = lSpan.TotalDays <= 1.0;
		m_FullLabel.gameObject.SetActive(!lSplit);
		m_splitCounter.gameObject.SetActive(lSplit);
		m_SplitText.gameObject.SetActive(lSplit);
		string readableStringWithDays = lSpan.ToReadableStringWithDays();
		if (!lSplit)
		{
			m_FullLabel.text = string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Time_X_Left), readableStringWithDays);
			return;
		}
		// Keeps the first non-empty piece around "{0}", so a sentence that starts with the
		// placeholder yields the text after it.
		string text = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Time_X_Left).Split(new string[1] { "{0}" }, StringSplitOptions.RemoveEmptyEntries)[0];
		text = text.Trim();
		m_splitCounter.text = readableStringWithDays;
		m_SplitText.text = text;
	}
}
