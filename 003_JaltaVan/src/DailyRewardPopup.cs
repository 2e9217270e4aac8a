/*
 * The daily reward calendar. CreateMessage runs when the main menu opens: on the first visit of a
 * day it moves the calendar on (to the next day after a visit the day before, back to the first
 * day otherwise, and round to the first day after the last) and queues the DailyReward message
 * until that day's reward is collected. The rewards come from HTR2GlobalConfig.DailyRewardList,
 * one "Type:Quantity" entry per day with Type a MysteryBox.ePrizeType name (a bare number is
 * coins). The popup shows every day as a tile, past days ticked and today's highlighted, and
 * collecting adds today's reward to the player's stock. State is kept in the DailyReward.Day,
 * DailyReward.DayOfYear and DailyRewardCollected user settings.
 */
using System;
using System.Collections.Generic;
using MessageScreens;
using MysteryBox;
using UnityEngine;

public class DailyRewardPopup : UIScreen, MessageScreens.IMessage
{
    private const string kMessageName = "DailyReward";
    /// <summary>
    /// Zero-based index into the reward list of the day the calendar stands on; ShowMenu and
    /// CollectCallback read it through CurrentDay.
    /// </summary>
    private const string kDayKey = "DailyReward.Day";
    /// <summary>
    /// The DateTime.DayOfYear of the last visit; CreateMessage compares it with today and yesterday
    /// to decide whether the calendar moves on.
    /// </summary>
    private const string kDayOfYearKey = "DailyReward.DayOfYear";
    /// <summary>
    /// Whether the current day's reward has been taken; CreateMessage sets it false whenever the
    /// day changes.
    /// </summary>
    private const string kCollectedKey = "DailyRewardCollected";

    [SerializeField] private UILabel m_TitleLabel;
    [SerializeField] private UILabel m_MessageLabel;
    [SerializeField] private UIGrid m_TileGrid;
    [SerializeField] private DailyChallengeTile m_TileTemplate;
    [SerializeField] private UIButton m_CollectButton;

    [Header("-= Tile Colours =-")]
    [SerializeField] private Color m_PastColour = Color.grey;
    [SerializeField] private Color m_TodayColour = Color.yellow;
    [SerializeField] private Color m_FutureColour = Color.white;

    protected override string m_ScreenName
    {
        get { return "DailyReward"; }
    }

    public void CreateMessage()
    {
        string[] lRewards = SingletonMonoBehaviour<HTR2GlobalConfig>.Instance.DailyRewardList();
        // Returns before any setting is written, so a later call still treats the day as a first
        // visit.
        if (lRewards.Length == 0 || MessageManager.Instance == null)
        {
            return;
        }

        User lUser = SingletonMonoBehaviour<User>.Instance;
        int lToday = DateTime.Now.DayOfYear;
        int lLastDayOfYear;
        bool lVisitedBefore = lUser.GetSetting(kDayOfYearKey, out lLastDayOfYear);
        if (!lVisitedBefore || lLastDayOfYear != lToday)
        {
            int lDay = 0;
            // Yesterday is found with AddDays(-1), so a visit on 31 December followed by one on 1
            // January counts as consecutive. Example with 3 rewards: saved day 2 visited yesterday
            // gives (2 + 1) % 3 = 0, back to the first day.
            if (lVisitedBefore && lLastDayOfYear == DateTime.Now.AddDays(-1).DayOfYear)
            {
                lUser.GetSetting(kDayKey, out lDay);
                lDay = (lDay + 1) % lRewards.Length;
            }
            // All three settings are written together, so each new day also clears the collected
            // flag.
            lUser.SetSettingCloud(kDayKey, lDay);
            lUser.SetSettingCloud(kDayOfYearKey, lToday);
            lUser.SetSettingCloud(kCollectedKey, false);
        }

        // This check runs on every call, so returning on the same day without collecting queues
        // the message again.
        if (!IsCollected())
        {
            MessageManager.Instance.CreateMessage(kMessageName);
        }
    }

    public override void ShowMenu()
    {
        base.ShowMenu();

        LocalisationManager lLocalisation = SingletonMonoBehaviour<LocalisationManager>.Instance;
        m_TitleLabel.text = lLocalisation.GetLocalisation(LocalisationEnum.DailyRewardTitle.ToString());
        m_MessageLabel.text = lLocalisation.GetLocalisation(LocalisationEnum.DailyRewardMessage.ToString());

        string[] lRewards = SingletonMonoBehaviour<HTR2GlobalConfig>.Instance.DailyRewardList();
        // CurrentDay clamps the saved day, so if the list has shrunk since it was saved, the last
        // tile is today's.
        int lToday = CurrentDay(lRewards);

        m_TileTemplate.gameObject.SetActive(false);
        // Walks the children from last to first, so destroying one does not shift the indices
        // still to visit. The hidden template is skipped because it is cloned below.
        for (int i = m_TileGrid.transform.childCount - 1; i >= 0; i--)
        {
            Transform lChild = m_TileGrid.transform.GetChild(i);
            if (lChild != m_TileTemplate.transform)
            {
                SingletonMonoBehaviour<UI>.Instance.DestroyItemNGUI(lChild);
            }
        }
        for (int i = 0; i < lRewards.Length; i++)
        {
            ePrizeType lType;
            int lQuantity;
            ParseReward(lRewards[i], out lType, out lQuantity);

            DailyChallengeTile lTile = Instantiate(m_TileTemplate);
            lTile.name = string.Format("Day_{0}", i + 1);
            Generic.ObjectAttach(lTile.transform, m_TileGrid.transform);
            lTile.gameObject.SetActive(true);

            // Example with 5 rewards and lToday 2: tiles 0 and 1 take the past colour, tile 2 the
            // today colour, tiles 3 and 4 the future colour.
            Color lColour = i < lToday ? m_PastColour : (i == lToday ? m_TodayColour : m_FutureColour);
            string lDayLabel = string.Format("{0} {1}", lLocalisation.GetLocalisation(LocalisationEnum.Day.ToString()), i + 1);
            lTile.Init(lDayLabel, i == lToday, lQuantity, lColour, i < lToday, i == lToday);
        }
        m_TileGrid.repositionNow = true;

        // Assigning a new list instead of adding to it keeps reopening the popup from registering
        // CollectCallback twice.
        m_CollectButton.onClick = new List<EventDelegate> { new EventDelegate(CollectCallback) };
    }

    private void CollectCallback()
    {
        // After collection, a second press or the back button only hides the popup.
        if (!IsCollected())
        {
            string[] lRewards = SingletonMonoBehaviour<HTR2GlobalConfig>.Instance.DailyRewardList();
            if (lRewards.Length > 0)
            {
                ePrizeType lType;
                int lQuantity;
                // Uses the same CurrentDay index as ShowMenu, so the reward paid is the one on the
                // highlighted tile.
                ParseReward(lRewards[CurrentDay(lRewards)], out lType, out lQuantity);
                SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud(SettingForPrize(lType), lQuantity);
                SingletonMonoBehaviour<UI>.Instance.UpdateValues();
                SingletonMonoBehaviour<UI>.Instance.RefreshCurrency("MainMenu", "TopRightBar");
            }
            // Set even when no rewards are configured, so the day counts as done.
            SingletonMonoBehaviour<User>.Instance.SetSettingCloud(kCollectedKey, true);
        }
        HideMenu();
    }

    protected override void BackButton()
    {
        // Leaving collects, so today's reward is never lost.
        CollectCallback();
    }

    private static bool IsCollected()
    {
        bool lCollected;
        SingletonMonoBehaviour<User>.Instance.GetSetting(kCollectedKey, out lCollected);
        return lCollected;
    }

    private static int CurrentDay(string[] lRewards)
    {
        int lDay;
        SingletonMonoBehaviour<User>.Instance.GetSetting(kDayKey, out lDay);
        return Mathf.Clamp(lDay, 0, Mathf.Max(lRewards.Length - 1, 0));
    }

    /// <summary>
    /// The quantity always comes from the last part. "Gem:5" gives Gem and 5, and "20" gives Coin
    /// and 20. A quantity that is not a number leaves 0. The type name is matched ignoring case,
    /// and a name the enum lacks makes Enum.Parse throw.
    /// </summary>
    private static void ParseReward(string lReward, out ePrizeType lType, out int lQuantity)
    {
        lType = ePrizeType.Coin;
        lQuantity = 0;
        string[] lParts = lReward.Split(':');
        if (lParts.Length > 1)
        {
            lType = (ePrizeType)Enum.Parse(typeof(ePrizeType), lParts[0].Trim(), true);
        }
        int.TryParse(lParts[lParts.Length - 1].Trim(), out lQuantity);
    }

    /// <summary>
    /// Gives the user setting that CollectCallback increments. Every type not listed, Coin
    /// included, goes to coins.
    /// </summary>
    private static string SettingForPrize(ePrizeType lType)
    {
        switch (lType)
        {
            case ePrizeType.Gem:
                return "Currency_Gems";
            case ePrizeType.StartBoost:
                return "Boost_BoostStart";
            case ePrizeType.ScoreBoost:
                return "Boost_BoostScore";
            default:
                return "Currency_Coins";
        }
    }

    #region Message Handling

    public void MessageSetup(MessageManager.MessageData pMsg)
    {
    }

    /// <summary>
    /// Repeats CreateMessage's conditions when the message is about to show. It is not ready once
    /// today's reward is collected, or when no rewards are configured.
    /// </summary>
    public bool ReadyToDisplayMessage()
    {
        return !IsCollected() && SingletonMonoBehaviour<HTR2GlobalConfig>.Instance.DailyRewardList().Length > 0;
    }

    public void OnMessageManagerWillShow()
    {
    }

    public void OnTestMessage(out object pMessageData)
    {
        pMessageData = null;
    }

    /// <summary>
    /// Explicit interface member that forwards to the screen's own IsScreenActive.
    /// </summary>
    bool MessageScreens.IMessage.IsScreenActive { get { return IsScreenActive; } }

    #endregion
}
