// The screens the main menu leads to, opened as the player's hand would (their buttons' onClick,
// the device's back key) on scene 1 offline; each checks the work done on the saved data.
using System;
using System.IO;
using System.Linq;
using MessageScreens;
using UnityEngine;
using UnityEngine.Host;
using WeeklyHunt;
using Xunit;

public class MenuTests : SceneTest
{
    static GameObject Named(string lName)
    {
        // Takes the first object with that name among the Transforms found, and throws if there is
        // none. Inactive objects are not found.
        return UnityEngine.Object.FindObjectsOfType<Transform>().First(t => t.name == lName).gameObject;
    }

    static void Click(GameObject lObject)
    {
        UICamera.Click(lObject);
        // Two frames let the screen change take effect before the asserts.
        Engine.Frames(2);
    }

    static void Back()
    {
        Engine.PressKey(KeyCode.Escape);
        Engine.Frames(2);
    }

    static void CloseMessages()
    {
        // Presses back at most three times, stopping as soon as the main menu is on top. More than
        // three popups would stay open.
        for (int i = 0; i < 3 && UIScreen.TopScreen != MainMenuScreen.Instance; i++)
        {
            Back();
        }
    }

    /// <summary>Closes what shows over the main menu, leaves it for the settings and comes back: a
    /// new visit of its space.</summary>
    static void VisitMainMenu()
    {
        CloseMessages();
        MainMenuScreen.Instance.ShowSettingsScreen();
        Engine.Frames(2);
        // Back from settings returns to the main menu, and the tests treat that as a new visit on
        // which a queued message may show.
        Back();
    }

    static int Saved(string lKey)
    {
        int lValue;
        User.Instance.GetSetting(lKey, out lValue);
        return lValue;
    }

    /// <summary>Boots a player who has done the tutorial, to the main menu and its first popup.</summary>
    static void BootAfterTutorial()
    {
        LoadScene();
        // Set right after loading and before the main menu is reached, so the game boots as a
        // player past the tutorial.
        Game.tutorialComplete = true;
        Assert.True(Wait(() => Game.state == GameController.State.MainMenu));
        // Within five frames something other than the main menu must be on top: its first popup.
        Assert.True(Engine.RunUntil(() => UIScreen.TopScreen != MainMenuScreen.Instance, 5));
    }

    [Fact]
    public void MainMenuButtonsOpenTheirScreensAndTheBackKeyAsksToQuit()
    {
        BootAfterTutorial();
        Back();

        // Paired by index with lButtons: each MainContent button must open the screen at the same
        // place.
        UIScreen[] lScreens = { GoalsMenu.Instance, UnityEngine.Object.FindObjectOfType<HuntMainMenuPage>(), SettingsScreen.Instance };
        string[] lButtons = { "Goals", "Hunt", "Settings" };
        for (int i = 0; i < lButtons.Length; i++)
        {
            Click(Named("MainContent").transform.Find(lButtons[i]).gameObject);
            Assert.Same(lScreens[i], UIScreen.TopScreen);
            Back();
            Assert.True(MainMenuScreen.Instance.IsScreenActive);
            // Returning may show a queued message. It is closed so the next button's screen ends
            // up on top.
            CloseMessages();
        }

        // Back on the bare main menu asks to exit. The second Back declines and leaves the menu
        // active.
        Back();
        Assert.Contains("Are you sure you want to exit?", Texts(Message.Instance));
        Back();
        Assert.True(MainMenuScreen.Instance.IsScreenActive);
        NoException();
    }

    [Fact]
    public void SettingsTogglesAreSavedAndTheDebugConsoleRunsWhatTheGameRegistered()
    {
        BootAfterTutorial();
        MainMenuScreen.Instance.ShowSettingsScreen();
        Engine.Frames(3);
        Transform lTable = SettingsScreen.Instance.m_table.transform;

        // Child 0 turns sound off and child 2 turns notifications on, so their labels read "Turn
        // on" and "Turn off".
        Click(lTable.GetChild(0).Find("Toggle").gameObject);
        Click(lTable.GetChild(2).Find("Toggle").gameObject);
        bool lSound;
        User.Instance.GetSetting("Sound", out lSound);
        Assert.False(lSound);
        Assert.True(Game.UserNotificationsEnabled);
        Assert.Equal("Turn on", lTable.GetChild(0).Find("ButtonText").GetComponent<UILabel>().text);
        Assert.Equal("Turn off", lTable.GetChild(2).Find("ButtonText").GetComponent<UILabel>().text);

        // Child 5's button clears tutorialComplete.
        Click(lTable.GetChild(5).Find("Button").gameObject);
        Assert.False(Game.tutorialComplete);
        Back();

        // Child 8 opens the debug console, where "Advert Logs" saves verbose advert logging as
        // true.
        Click(lTable.GetChild(8).Find("Button").gameObject);
        Click(Named("MoonBug").transform.Find("Advert Logs").gameObject);
        bool lVerbose;
        User.Instance.GetSetting("HugoAdverts.VerboseLogging", out lVerbose);
        Assert.True(lVerbose);

        Restart();
        Boot();
        // After Restart the cleared tutorial still holds: the main menu content stays hidden, as
        // for a new player.
        Assert.False(MainMenuScreen.Instance.m_MainContent.activeSelf);
        NoException();
    }

    [Fact]
    public void TheChosenLanguageIsSavedForTheNextStart()
    {
        Boot();
        MainMenuScreen.Instance.ShowSettingsScreen();
        Engine.Frames(3);
        // Child 7's button opens the language list.
        Click(SettingsScreen.Instance.m_table.transform.GetChild(7).Find("Button").gameObject);

        // The French label's parent is the row that takes the click.
        Click(UnityEngine.Object.FindObjectsOfType<UILabel>().First(l => l.text == "French").transform.parent.gameObject);

        Assert.Equal("fr", PlayerPrefs.GetString("GameLanguage"));
        Assert.Contains("The new language is used from the next time the game starts.", Texts(Message.Instance));
        NoException();
    }

    [Fact]
    public void WithoutAnAdvertTheVideoOfferIsHiddenAndGivesNothing()
    {
        Boot();
        // With no advert loaded, the offer is hidden from the start. Calling ShowVideoAd directly
        // still gives no gems and opens no screen.
        Assert.False(MainMenuScreen.Instance.m_watchVideo.activeSelf);

        MainMenuScreen.Instance.ShowVideoAd();
        Engine.Frames(2);

        Assert.Equal(0, Saved("Currency_Gems"));
        Assert.Same(MainMenuScreen.Instance, UIScreen.TopScreen);
        NoException();
    }

    [Fact]
    public void SkippingAMissionTakesItsGemsAndReplacesIt()
    {
        Boot();
        // 40 gems, so the balance after the skip must be 40 minus the cost the mission reports.
        User.Instance.SetSettingCloud("Currency_Gems", 40);
        MainMenuScreen.Instance.GoalsCallback();
        Engine.Frames(2);
        MissionGroupDisplay lGroup = Named("Group0").GetComponent<MissionGroupDisplay>();
        Mission lSkipped = lGroup.GetTopMission();

        Click(lGroup.TopCard.transform.Find("Card/Skip").gameObject);
        Assert.Contains(string.Format("Skip this goal for {0}?", lSkipped.GetSkipCost), Texts(Message.Instance));
        Click(Named("Message.m_YesButton"));
        // Fifteen frames let the replacement card take the skipped one's place.
        Engine.Frames(15);

        Assert.Equal(40 - lSkipped.GetSkipCost, Saved("Currency_Gems"));
        Mission lNew = lGroup.GetTopMission();
        Assert.NotEqual(lSkipped.m_Name, lNew.m_Name);
        Assert.Contains(lNew.GetMissionText(), Texts(GoalsMenu.Instance));
        Assert.DoesNotContain(lSkipped.GetMissionText(), Texts(GoalsMenu.Instance));
        string lSaved;
        User.Instance.GetSetting("MissionGroup_0", out lSaved);
        // The new mission's name must be saved in MissionGroup_0.
        Assert.Contains(lNew.m_Name, lSaved);
        NoException();
    }

    [Fact]
    public void AFinishedHuntWeeksRewardIsCollectedOnce()
    {
        Boot();
        // Completing the week through the debug call makes tile 1 show Collect.
        WeeklyHuntMgr.Instance.DebugCompleteCurrentWeek();
        UnityEngine.Object.FindObjectOfType<HuntMainMenuPage>().ShowMenu();
        Engine.Frames(2);
        GameObject lCollect = Named("HuntWeekTile 1").transform.Find("Active/Collect").gameObject;

        Click(lCollect);
        Assert.True(MysteryBoxRewardsPage.Instance.IsScreenActive);
        // Forty frames for the rewards page before Back closes it.
        Engine.Frames(40);
        Back();

        // The week's reward from the test data comes to 30 gems.
        Assert.Equal(30, Saved("Currency_Gems"));
        Assert.True(WeeklyHuntMgr.Instance.ActiveHunt.GetWeek(0).RewardCollected);
        Assert.False(Named("HuntWeekTile 1").transform.Find("Active/Collect").gameObject.activeSelf);
        string lSaved;
        User.Instance.GetSetting(WeeklyHuntMgr.kSettingsKey, out lSaved);
        Assert.Contains("\"RewardCollected\":true", lSaved);
        NoException();
    }

    [Fact]
    public void TheDailyRewardIsGivenOnceADayAndTheNextDayGivesTheNext()
    {
        BootAfterTutorial();
        DailyRewardPopup lPopup = UnityEngine.Object.FindObjectOfType<DailyRewardPopup>();
        Assert.True(Engine.RunUntil(() => lPopup.IsScreenActive, 5));

        Click(lPopup.transform.Find("DailyReward/Collect").gameObject);
        // The first day gives 100 coins. The next two visits must not show the popup again the
        // same day.
        Assert.Equal(100, Saved("Currency_Coins"));
        VisitMainMenu();
        Back();
        VisitMainMenu();
        Assert.False(lPopup.IsScreenActive);

        // Saving yesterday's day of the year makes the next visit a new day. The second day's
        // reward adds 200, for 300.
        User.Instance.SetSettingCloud("DailyReward.DayOfYear", DateTime.Now.AddDays(-1).DayOfYear);
        VisitMainMenu();
        Assert.True(lPopup.IsScreenActive);
        Click(lPopup.transform.Find("DailyReward/Collect").gameObject);
        Assert.Equal(300, Saved("Currency_Coins"));
        NoException();
    }

    [Fact]
    public void TheMessageQueueShowsTheHighestPriorityFirstAndOnePerVisit()
    {
        BootAfterTutorial();
        HuntStartedMessage lHunt = UnityEngine.Object.FindObjectOfType<HuntStartedMessage>();
        Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<DailyRewardPopup>().IsScreenActive, 5));
        // The daily reward shows first and the hunt message waits behind it.
        Assert.False(lHunt.IsScreenActive);

        // Closing the daily reward does not bring the next message, even after five frames. It
        // only shows on the next visit.
        Back();
        Engine.Frames(5);
        Assert.False(lHunt.IsScreenActive);

        VisitMainMenu();
        Assert.True(lHunt.IsScreenActive);
        NoException();
    }

    [Fact]
    public void ToastsShowOneAfterAnotherAndABadgeCountsOnItsButton()
    {
        BootAfterTutorial();
        Back();
        ToastManager.Instance.QueueToast(ToastMessageData.CreateMessage("First"));
        ToastManager.Instance.QueueToast(ToastMessageData.CreateMessage("Second"));
        UILabel lToast = UI.Instance.GetPanel("ToastMessage").GetComponentInChildren<UILabel>(true);

        // "First" must show within 300 frames and "Second" only after it, within 600: one toast at
        // a time.
        Assert.True(Engine.RunUntil(() => lToast.gameObject.activeInHierarchy, 300));
        Assert.Equal("First", lToast.text);
        Assert.True(Engine.RunUntil(() => lToast.text == "Second", 600));

        // One gift in the list plus CreateGiftBadges gives the Leaderboards button a cloned badge
        // reading "1".
        BulletinManager.Instance.giftList.Add(new EvneDor.MiderelTrollRace2.Gifting.GiftBulletin());
        MainMenuScreen.Instance.CreateGiftBadges();
        Engine.Frames(2);
        Assert.Equal("1", Named("Leaderboards").transform.Find("Badge(Clone)/Count").GetComponent<UILabel>().text);
        NoException();
    }

    [Fact]
    public void APromotionOpensFromItsTileAndWithoutAStorePriceTellsThePlayerAndGivesNothing()
    {
        Boot();
        // The tile is hidden, so the pack is opened directly. Buying without a store price shows
        // an error and adds no gems.
        Assert.False(MainMenuScreen.Instance.transform.Find("LeftGrid/StarterPack").gameObject.activeSelf);

        MainMenuScreen.Instance.OpenStarterPack();
        Engine.Frames(2);
        StarterPackPromoPopup lPromo = UnityEngine.Object.FindObjectOfType<StarterPackPromoPopup>();
        Assert.True(lPromo.IsScreenActive);
        Click(lPromo.transform.Find("StarterPackPromo/Buy").gameObject);

        Assert.Contains("Error", Texts(Message.Instance));
        Assert.Equal(0, Saved("Currency_Gems"));
        NoException();
    }

    [Fact]
    public void RateMeLaterIsSavedAndTheQuestionWaits()
    {
        BootAfterTutorial();
        RateMeScreen lRateMe = RateMeScreen.Instance;
        // Visits the menu up to five times, closing each popup first, until the rating question
        // appears.
        for (int i = 0; i < 5 && !lRateMe.IsScreenActive; i++)
        {
            Back();
            VisitMainMenu();
        }
        Assert.True(lRateMe.IsScreenActive);

        Click(Named("RateThisApp").transform.Find("Later").gameObject);

        long lShown;
        User.Instance.GetSetting("MM_RateMe", out lShown);
        // Later saves a positive MM_RateMe and does not mark the app as rated.
        Assert.True(lShown > 0);
        Assert.False(PlayerPrefs.HasKey("RateThisApp.UserHasRated"));
        // The message is queued again, yet three more visits must not show it.
        MessageManager.Instance.CreateMessage("RateMe");
        for (int i = 0; i < 3; i++)
        {
            VisitMainMenu();
            Back();
        }
        Assert.False(lRateMe.IsScreenActive);
        NoException();
    }

    [Fact]
    public void UpdateAndNewContentNoticesShowWhenTheServerSaysSo()
    {
        // The configuration publishes new content (version 2) and the server asks for a newer app.
        string lFolder = Path.Combine(Path.GetTempPath(), "GameTests", Guid.NewGuid().ToString("N"), "Resources");
        // A PreCache config with timestamp 1 publishes content version 2, and a static config
        // requires server version 9.0.0.
        Directory.CreateDirectory(Path.Combine(lFolder, "PreCache", "Default"));
        File.WriteAllText(Path.Combine(lFolder, "PreCache", "Default", "PreCached_GlobalConfig.json"), "{\"$timestamp\": 1, \"NewContentVersion\": 2, \"WeeklyHunt\": {\"Rewards\": [], \"Hunts\": []}}");
        File.WriteAllText(Path.Combine(lFolder, "PreCache", "StaticDataPreCache_HTR2StaticConfig_Default.json"),
            "{\"TimeStamp\": 0, \"VariationName\": \"Default\", \"Data\": {\"requiredServerVersion\": \"9.0.0\"}}");
        // Inserted first, so this folder's files are found before the ones under Data.
        Engine.ResourceFolders.Insert(0, lFolder);
        LoadScene();
        Game.tutorialComplete = true;
        Assert.True(Wait(() => Game.state == GameController.State.MainMenu));

        Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<UpdateAvailablePopup>().IsScreenActive, 5));
        // Back closes the update popup. The next visit shows the new content notice.
        Back();
        VisitMainMenu();
        NewContent lNewContent = UnityEngine.Object.FindObjectOfType<NewContent>();
        Assert.True(lNewContent.IsScreenActive);
        Click(lNewContent.transform.Find("NewContent/Continue").gameObject);

        // Continue saves version 2, so later visits skip the notice.
        Assert.Equal(2, Saved("NewContentVersion"));
        VisitMainMenu();
        Assert.False(lNewContent.IsScreenActive);
        NoException();
    }

    [Fact]
    public void WithoutAnInterstitialAdvertASubMenuOpensAndClosesAsUsual()
    {
        Boot();
        MainMenuScreen.Instance.GoalsCallback();
        Engine.Frames(3);

        Assert.Same(GoalsMenu.Instance, UIScreen.TopScreen);
        // With no interstitial advert the message stays hidden, and Back returns straight to the
        // main menu.
        Assert.False(UnityEngine.Object.FindObjectOfType<SubMenuInterstitialMessage>().IsScreenActive);
        Back();
        Assert.Same(MainMenuScreen.Instance, UIScreen.TopScreen);
        NoException();
    }
}
