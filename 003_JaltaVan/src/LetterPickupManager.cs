/*
 * Runs the daily word: each day the player can spell one word by collecting its letters, in
 * order, from letter pickups on the track, and completing it unlocks the boss for that day. The
 * word comes from the global configuration's daily word list, taken in turn, and lasts until the
 * next midnight (UTC, on the server's clock). The word, its day, the progress and the expiry are
 * cloud settings under DailyWord.*, so the word and the letters found survive restarts and
 * devices.
 */
using System;
using EvneDor;
using UnityEngine;

public class LetterPickupManager : SingletonMonoBehaviour<LetterPickupManager>
{
    private const string kWordKey = "DailyWord.Current.Word";
    private const string kDayOfYearKey = "DailyWord.Current.DayOfYear";
    private const string kProgressKey = "DailyWord.Current.Progress";
    private const string kExpiryKey = "DailyWord.Current.ExpiryDateUTC";
    private const string kWordIdKey = "DailyWord.FallbackWordId";
    private const string kLastCompleteKey = "DailyWord.LastComplete";
    private const string kLastCompleteTimeKey = "DailyWord.LastCompleteTime";

    [SerializeField]
    private AudioPoolClip m_LetterToastSound;

    private string m_Word = string.Empty;
    private int m_Progress;
    private int m_DayOfYear = -1;
    private long m_Expiry;

    /// <summary>
    /// Fired when the last letter of the day's word is collected.
    /// </summary>
    public event Action OnWordComplete;

    /// <summary>
    /// Today's word, or empty when there is none to play.
    /// </summary>
    public string CurrentWord
    {
        get { return m_Word; }
    }

    /// <summary>
    /// How many of the word's letters have been collected.
    /// </summary>
    public int Progress
    {
        get { return m_Progress; }
    }

    public int WordDayOfYear
    {
        get { return m_DayOfYear; }
    }

    public bool TodayComplete
    {
        get { return !string.IsNullOrEmpty(m_Word) && m_Progress >= m_Word.Length; }
    }

    /// <summary>
    /// True while there is a word with letters left to find, so letters may be placed on the track.
    /// </summary>
    public bool WordActive
    {
        get { return !string.IsNullOrEmpty(m_Word) && m_Progress < m_Word.Length; }
    }

    /// <summary>
    /// Loads the day's word, or starts a new one when the saved word has expired.
    /// </summary>
    public void RefreshDailyWordData()
    {
        User lUser = User.Instance;
        long lNow = FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow);
        string lWord;
        lUser.GetSetting(kWordKey, out lWord);
        long lExpiry;
        if (string.IsNullOrEmpty(lWord) || !lUser.GetSetting(kExpiryKey, out lExpiry) || lExpiry <= lNow)
        {
            StartNewWord();
            return;
        }

        m_Word = lWord;
        m_Expiry = lExpiry;
        lUser.GetSetting(kProgressKey, out m_Progress);
        if (!lUser.GetSetting(kDayOfYearKey, out m_DayOfYear))
        {
            m_DayOfYear = FuzzNetTime.EpochToDateTime(lExpiry).AddDays(-1).DayOfYear;
        }
    }

    private void StartNewWord()
    {
        User lUser = User.Instance;
        string[] lWords = HTR2GlobalConfig.Instance != null ? HTR2GlobalConfig.Instance.DailyWordFallbacks : null;
        DateTime lToday = FuzzNetTime.UtcNow.Date;
        m_Progress = 0;
        m_DayOfYear = lToday.DayOfYear;
        if (lWords == null || lWords.Length == 0)
        {
            m_Word = string.Empty;
            m_Expiry = 0;
            return;
        }

        int lWordId;
        if (!lUser.GetSetting(kWordIdKey, out lWordId))
        {
            lWordId = -1;
        }
        lWordId = (lWordId + 1) % lWords.Length;
        m_Word = lWords[lWordId];
        m_Expiry = FuzzNetTime.DateTimeToEpoch(lToday.AddDays(1));

        lUser.SetSettingCloud(kWordKey, m_Word);
        lUser.SetSettingCloud(kWordIdKey, lWordId);
        lUser.SetSettingCloud(kDayOfYearKey, m_DayOfYear);
        lUser.SetSettingCloud(kProgressKey, m_Progress);
        lUser.SetSettingCloud(kExpiryKey, m_Expiry);
        lUser.SetSettingCloud(kLastCompleteKey, false);
    }

    /// <summary>
    /// Makes sure the next run starts on the current day's word.
    /// </summary>
    public void ResetPerRunValues()
    {
        RefreshDailyWordData();
    }

    /// <summary>
    /// The next letter to collect.
    /// </summary>
    public char GetCurrentLetter()
    {
        return WordActive ? m_Word[m_Progress] : '\0';
    }

    public void LetterCollected()
    {
        if (!WordActive)
        {
            return;
        }
        User lUser = User.Instance;
        m_Progress++;
        lUser.SetSettingCloud(kProgressKey, m_Progress);
        SingletonMonoBehaviour<ToastManager>.Instance.QueueToast(ToastMessageData.CreateDailyWord(m_Word.Substring(0, m_Progress), m_Word, null, m_LetterToastSound));

        if (TodayComplete)
        {
            lUser.SetSettingCloud(kLastCompleteKey, true);
            lUser.SetSettingCloud(kLastCompleteTimeKey, FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow));
            SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_completeDailyChallenge, 1);
            if (OnWordComplete != null)
            {
                OnWordComplete();
            }
        }
    }

    /// <summary>
    /// The time until the day's word is replaced, for display.
    /// </summary>
    public string GetDailyChallengeTimeRemain()
    {
        TimeSpan lRemaining = FuzzNetTime.EpochToDateTime(m_Expiry) - FuzzNetTime.UtcNow;
        if (lRemaining < TimeSpan.Zero)
        {
            lRemaining = TimeSpan.Zero;
        }
        return lRemaining.ToReadableString();
    }
}
