/*
 * Each frame, picks what to show from LetterPickupManager state. When today is complete, it shows
 * the boss-unlocked text. While a word is active, it shows the daily word display with progress
 * and a title. Otherwise it shows the boss-locked text. Only the boss text, or only the word
 * display and title, is left active.
 */
using UnityEngine;

public class StartLineTextController : MonoBehaviour
{
	[SerializeField]
	private DailyWord3DDisplay dailyWordDisplay;
	[SerializeField]
	private TextMesh wordTitle;
	[SerializeField]
	private TextMesh bossText;

	public void Update()
	{
		bool dailyWordActive = false;
		if (LetterPickupManager.Instance.TodayComplete)
		{
			bossText.text = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Signpost_BossUnlocked);
			dailyWordActive = false;
		}
		else if (LetterPickupManager.Instance.WordActive)
		{
			string word = LetterPickupManager.Instance.CurrentWord;
			dailyWordDisplay.gameObject.SetActive(true);
			dailyWordDisplay.SetWord(word);
			dailyWordDisplay.SetWordProgress(LetterPickupManager.Instance.Progress);
			wordTitle.text = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Signpost_DailyWord);
			dailyWordActive = true;
		}
		else 
		{
			bossText.text = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Signpost_BossLocked);
			dailyWordActive = false;
		}
		// These calls decide the final visibility and override the SetActive at 658; the display's
		// setters only flag a rebuild on change, so calling them every frame is cheap.
		bossText.gameObject.SetActive(!dailyWordActive);
		dailyWordDisplay.gameObject.SetActive(dailyWordActive);
		wordTitle.gameObject.SetActive(dailyWordActive);
	}
}
