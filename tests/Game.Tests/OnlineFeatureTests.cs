/*
 * Exercises features that talk to a server process: cloud saves across devices and their screens,
 * the required client version, social sign-in from settings, challenges, bulletins and sales,
 * static data, adverts, notifications, achievements and metrics. The constructor points the client
 * at the shared server, deletes every JSON file under its data folder and clears its output, so a
 * test starts with no operator data and writes only what it needs through Operators before
 * booting. Send and Sync block on callbacks through Wait, and ServerCopy and AnotherDeviceSaves
 * build on Send to read and overwrite the server's copy of the UserBase document as a second
 * device would.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BrivaRo.Adverts;
using EvneDor;
using EvneDor.CloudDocument.Core;
using EvneDor.MiderelTrollRace2.LeaderboardOverride;
using EvneDor.UserAccount.Common;
using CloudSyncScreens;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

public partial class OnlineFeatureTests : SceneTest, IClassFixture<ServerProcess>
{
    /// <summary>
    /// Item fields shared by the sale and the push sale: an old cost of 20 gems and a reward item
    /// costing 10 gems that grants 5000 coins. It has no enclosing braces so it can be spliced into
    /// both bulletin objects.
    /// </summary>
    const string kSaleItem = """
        "OldCosts": [{"$classname": "EvneDor.MiderelTrollRace2.StoreItems.GemPackage", "Gems": 20}],
        "RewardItem": {"$classname": "EvneDor.Store.Core.StoreItem", "Name": "CoinPack",
            "Costs": [{"$classname": "EvneDor.MiderelTrollRace2.StoreItems.GemPackage", "Gems": 10}],
            "Rewards": [{"$classname": "EvneDor.MiderelTrollRace2.StoreItems.CoinRewardPackage", "Coins": 5000}]}
        """;
    /// <summary>
    /// A sales bulletin with a TimeWindow of 3600000; the countdown test expects this one hour to
    /// show on the main menu as 00:59:ss shortly after boot.
    /// </summary>
    const string kSale = "{\"$classname\": \"EvneDor.MiderelTrollRace2.GameBulletins.SalesBulletin\", \"Identifier\": \"Sale\", \"TimeWindow\": 3600000, " + kSaleItem + "}";

    readonly ServerProcess m_Server;

    public OnlineFeatureTests(ServerProcess lServer)
    {
        m_Server = lServer;
        lServer.PointClientHere();
        // Each test sets what the operators have set for it.
        foreach (string lFile in Directory.GetFiles(lServer.DataFolder, "*.json", SearchOption.AllDirectories))
        {
            File.Delete(lFile);
        }
        // Clearing the output lets assertions on server log lines see only this test's requests.
        lServer.Output.Clear();
    }

    /// <summary>
    /// The path is taken relative to the server's data folder; File.WriteAllText creates no
    /// directories, so a subfolder must exist first, as in the static data test.
    /// </summary>
    void Operators(string lFile, string lJson)
    {
        File.WriteAllText(Path.Combine(m_Server.DataFolder, lFile), lJson);
    }

    /// <summary>
    /// The success flag of GetSetting is not checked, so the value returned is whatever the call
    /// leaves in the out parameter.
    /// </summary>
    static int Setting(string lKey)
    {
        int lValue;
        User.Instance.GetSetting(lKey, out lValue);
        return lValue;
    }

    /// <summary>
    /// Sends the request and blocks through Wait until its completion callback has run. The same
    /// object is returned so the caller can read its fuzznetResponse or fuzznetError.
    /// </summary>
    static T Send<T>(T lRequest) where T : FuzzNetRequest
    {
        bool lDone = false;
        lRequest.fuzznetRequestCompleteCallback = r => lDone = true;
        Game.fuzzNetter.Send(lRequest, new BasicSelnoRelter.Options() { networkErrorAsSelnoRelError = true });
        Assert.True(Wait(() => lDone));
        return lRequest;
    }

    /// <summary>
    /// Forces a cloud sync and waits for its callback to report true; a false result, or no
    /// callback at all, fails the Wait.
    /// </summary>
    static void Sync()
    {
        bool? lSynced = null;
        User.Instance.CloudSyncForce(l => lSynced = l);
        Assert.True(Wait(() => lSynced == true));
    }

    static CloudDocument ServerCopy()
    {
        // The document is asked for under the user's current data structure version, the same one
        // AnotherDeviceSaves writes back with.
        GetDocument lRequest = Send(new GetDocument() { Name = "UserBase", DataStructureVersion = User.Instance.CloudDataStructureVersion });
        return ((GetDocumentResponse)lRequest.fuzznetResponse).Document;
    }

    /// <summary>Another device of the same player saves its progress over the server's copy.</summary>
    static void AnotherDeviceSaves(params object[] lKeysAndValues)
    {
        CloudDocument lCopy = ServerCopy();
        // Arguments come in key and value pairs, e.g. ("Currency_Coins", 1234L) sets one key; with
        // an odd count the last key has no value and indexing throws.
        for (int i = 0; i < lKeysAndValues.Length; i += 2)
        {
            lCopy.Content[(string)lKeysAndValues[i]] = lKeysAndValues[i + 1];
        }
        // The set carries the timestamp of the copy just fetched, and the assertion below requires
        // the server to accept it with no error.
        SetDocument lSet = Send(new SetDocument() { Name = "UserBase", Timestamp = lCopy.Timestamp, DataStructureVersion = User.Instance.CloudDataStructureVersion, Content = lCopy });
        Assert.Null(lSet.fuzznetError);
    }

    static GameObject Button(UIScreen lScreen, string lField)
    {
        // Takes the first button, inactive ones included, whose object name ends with the field
        // name such as "m_OkButton"; First throws if none matches.
        return lScreen.GetComponentsInChildren<UIButton>(true).First(b => b.name.EndsWith(lField)).gameObject;
    }

    [Fact]
    public void NewerCopyFromAnotherDeviceIsDownloadedThroughTheSyncScreensAndApplied()
    {
        Boot();
        Sync();
        // Numbers are passed as long, the type the later assertions compare the server copy's
        // values against.
        AnotherDeviceSaves("Currency_Coins", 1234L, "BestScore", 5678L, "MissionManager_CurrentScore", 8L);
        List<GameController.State> lStates = new List<GameController.State>();
        // Subscribed after the first sync, so only the states entered by this download are
        // recorded.
        Game.OnDidBeginState += (pOld, pNew) => lStates.Add(pNew);

        // This sync finds the server copy newer and stops at the sync-required screen until OK is
        // clicked.
        User.Instance.CloudSyncForce();
        Assert.True(Wait(() => CloudSyncRequiredScreen.Instance.IsScreenActive));
        UICamera.Click(Button(CloudSyncRequiredScreen.Instance, "m_OkButton"));
        Assert.True(CloudSynchronisingScreen.Instance.IsScreenActive);
        Assert.True(Wait(() => Game.state == GameController.State.MainMenu && MainMenuScreen.Instance.IsScreenActive));

        // The download passes through CloudSyncing and then returns straight to MainMenu, with no
        // other state between.
        Assert.Equal(new[] { GameController.State.CloudSyncing, GameController.State.MainMenu }, lStates);
        Assert.Equal(1234, Setting("Currency_Coins"));
        Assert.Equal(5678, User.Instance.BestScore);
        Assert.Equal(8, MissionManager.Instance.CurrentScore);
        // The menu labels must come to show the downloaded coins and best score within a limit of
        // 10.
        Assert.True(Engine.RunUntil(() => Texts(MainMenuScreen.Instance).Contains("1234") && Texts(MainMenuScreen.Instance).Contains("5678"), 10));
        NoException();
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void StaleDeviceCopyWithChangesOfItsOwnGivesTheConflictScreenAndEitherChoiceIsKept(bool lKeepDevice)
    {
        Boot();
        Sync();
        AnotherDeviceSaves("Currency_Coins", 1234L);
        // Local changes made after the other device's save leave both copies changed, which must
        // bring up the conflict screen.
        User.Instance.SetSettingCloud("TutorialComplete", true);
        User.Instance.SetSettingCloud("Currency_Coins", 50);

        Assert.True(Wait(() => CloudConflictScreen.Instance.IsScreenActive));
        UICamera.Click(Button(CloudConflictScreen.Instance, lKeepDevice ? "m_LocalButton" : "m_RemoteButton"));
        // Choosing the server's copy goes through the sync-required screen, as in the download
        // test; keeping the device copy does not.
        if (!lKeepDevice)
        {
            Assert.True(Wait(() => CloudSyncRequiredScreen.Instance.IsScreenActive));
            UICamera.Click(Button(CloudSyncRequiredScreen.Instance, "m_OkButton"));
        }
        Assert.True(Wait(() => User.Instance.CloudActionRequired == UserBase<User>.eCloudActionRequired.None && MainMenuScreen.Instance.IsScreenActive));

        // For example, keeping the device gives 50 and taking the server gives 1234; the next Sync
        // must leave that same value in the server copy.
        long lKept = lKeepDevice ? 50 : 1234;
        Assert.Equal(lKept, Setting("Currency_Coins"));
        Sync();
        Assert.Equal(lKept, ServerCopy().Content["Currency_Coins"]);
        NoException();
    }

    [Fact]
    public void ClientOlderThanItsPlatformRequiresIsToldToUpdateByTheCloudSave()
    {
        // Both platform entries require version 99.0, so the cloud save must answer this client
        // with the update-required screen.
        Operators("RequiredClientVersion.json", "{\"android\": \"99.0\", \"ios\": \"99.0\"}");

        Boot();

        Assert.True(Wait(() => CloudClientUpdateRequiredScreen.Instance.IsScreenActive));
        UICamera.Click(Button(CloudClientUpdateRequiredScreen.Instance, "m_CloseButton"));
        // Closing the screen leaves no cloud action pending.
        Assert.Equal(UserBase<User>.eCloudActionRequired.None, User.Instance.CloudActionRequired);
        NoException();
    }

    [Fact]
    public void FacebookConnectFromSettingsIsNotSignedInAndRewardsNothingAndDisconnectSignsOut()
    {
        Boot();
        int lGems = Setting("Currency_Gems");

        SettingsScreen.Instance.SettingsFacebookCallback(null);
        // RunUntil with a condition that is never true simply runs 5 frames, giving the connect
        // attempt time to end without sign-in, open wait panel or reward.
        Engine.RunUntil(() => false, 5);

        Assert.False(HugoFacebookMgr.Instance.IsLoggedIn());
        Assert.False(UI.Instance.GetPanel("Wait").gameObject.activeSelf);
        Assert.False(FacebookReward.Instance.IsScreenActive);
        Assert.Equal(lGems, Setting("Currency_Gems"));

        bool? lSignedOut = null;
        HugoFacebookMgr.Instance.DisconnectFacebook(l => lSignedOut = l);
        Assert.True(Wait(() => lSignedOut != null));
        Assert.True(lSignedOut);
        // After the sign-out the stored user id reads "none".
        Assert.Equal("none", PlayerPrefs.GetString("FacebookUserId"));
        NoException();
    }

    [Fact]
    public void RunResultsProgressTheServersChallengesAndTheDailyOnePaysOnce()
    {
        // Challenge 1 is daily and pays 5 gems for 10 coins; challenge 2 is an event that needs 30
        // coins.
        Operators("Challenges.json", """
            [{"$classname": "EvneDor.MiderelTrollRace2.Challenge.SelnorelChallengeDaily", "m_ChallengeID": 1, "m_GoalType": "Coins", "m_TargetValue": 10,
              "m_Reward": {"$classname": "EvneDor.MiderelTrollRace2.Challenge.SelnorelChallengeReward", "m_RewardType": "Gems", "m_RewardValue": 5}},
             {"$classname": "EvneDor.MiderelTrollRace2.Challenge.SelnorelEventChallenge", "m_ChallengeID": 2, "m_GoalType": "Coins", "m_TargetValue": 30,
              "m_StartTime": 0, "m_EndTime": 4102444800000}]
            """);
        Boot();
        Assert.True(Wait(() => ChallengeManager.Instance.EventChallenges.Count == 1));
        int lGems = Setting("Currency_Gems");

        // Two runs' results report their coins, as the result screen does.
        for (int i = 0; i < 2; i++)
        {
            // Two reports of 12 coins: the first already passes the daily target of 10 and pays 5
            // gems, and the second pays nothing more, so gems rise by exactly 5. The event total
            // is 24, short of 30, and its _complete stat reads -1.
            ChallengeManager.Instance.Stats.AddToStats("Coins_Hugo", 12);
            ChallengeManager.Instance.CheckStatsForRewards();
        }

        Assert.Equal(lGems + 5, Setting("Currency_Gems"));
        Assert.Equal(24, ChallengeManager.Instance.Stats.GetStatsValue("2", "Coins_Hugo"));
        Assert.Equal(-1, ChallengeManager.Instance.Stats.GetStatsValue("2", "_complete"));
    }

    [Fact]
    public void RunStatisticsAreSavedAndReadBackByTheNextStart()
    {
        Boot();

        ChallengeManager.Instance.Stats.AddToStats("Score_Hugo", 500);

        // A fresh ChallengeStats reads the stored value back, as the next start would, under the
        // daily challenge id.
        Assert.Equal(500, new ChallengeStats().GetStatsValue(ChallengeStats.DAILY_CHALLENGE_ID, "Score_Hugo"));
    }

    [Fact]
    public void FriendsLeaderboardWithoutFacebookAsksToConnectAndAStrangerCanBeNeitherPokedNorCollected()
    {
        Boot();
        int lCoins = Setting("Currency_Coins");

        MainMenuScreen.Instance.OpenFriendsLeaderboardCallback();
        Assert.True(Engine.RunUntil(() => FriendsLeaderboard.Instance.IsScreenActive, 5));
        // With no social sign-in, the friends board offers to connect.
        Assert.Contains("Connect", Texts(FriendsLeaderboard.Instance));

        FriendsPage lPage = FriendsLeaderboard.Instance.GetComponentInChildren<FriendsPage>();
        // A friend that is not on the board, with a run count of 3 that must stay unchanged.
        FriendRunCounter lStranger = new FriendRunCounter() { User = new BasicSocialUserInformation() { Identifier = "stranger" }, Count = 3 };
        UIButton.current = new GameObject("Poke").AddComponent<UIButton>();
        lPage.OnPoke(lStranger);
        // OnCollect is reached by name through an EventDelegate, with its first parameter set to
        // the stranger.
        EventDelegate lCollect = new EventDelegate(lPage, "OnCollect");
        lCollect.parameters[0].value = lStranger;
        lCollect.Execute();

        // Both actions end in logged errors, and neither the stranger's count nor the coins
        // change.
        Assert.True(Wait(() => Engine.Logs.Any(l => l.Value.Contains("Error collecting from friend"))));
        Assert.Contains(Engine.Logs, l => l.Value.Contains("Could not poke friend"));
        Assert.Equal(3, lStranger.Count);
        Assert.Equal(lCoins, Setting("Currency_Coins"));
    }

    [Fact]
    public void BulletinsReachTheirManagersAndTheGiftList()
    {
        // Three bulletins: a sale, a push sale with an end timestamp, and a gift whose sender is
        // shown as "A friend"; each must reach its own manager.
        Operators("Bulletins.json", "[" + kSale + ","
            + "{\"$classname\": \"EvneDor.MiderelTrollRace2.GameBulletins.PushSalesBulletin\", \"Identifier\": \"Push\", \"EndTimestamp\": 4102444800000, " + kSaleItem + "},"
            + "{\"$classname\": \"EvneDor.MiderelTrollRace2.Gifting.GiftBulletin\", \"Identifier\": \"Gift\", \"Sender\": "
            + "{\"$classname\": \"EvneDor.UserAccount.Common.BasicSocialUserInformation\", \"Identifier\": \"friend\", \"DisplayName\": \"A friend\"}}]");

        Boot();

        Assert.True(Wait(() => BulletinManager.Instance.giftList.Count == 1));
        Assert.Equal("A friend", BulletinManager.Instance.giftList[0].Sender.DisplayName);
        Assert.Equal("Sale", FlashSaleMgr.Instance.activeSale.Identifier);
        Assert.Equal("Push", PushSaleMgr.Instance.activeSale.Identifier);
        NoException();
    }

    [Fact]
    public void BulletinsSaleShowsOnTheMainMenuWithItsCountdown()
    {
        Operators("Bulletins.json", "[" + kSale + "]");
        Boot();

        // The hour-long window shows as 00:59 and seconds; waiting until that exact text
        // disappears shows the countdown ticking.
        Regex lCountdown = new Regex(@"^00:59:\d\d$");
        Assert.True(Wait(() => Texts(MainMenuScreen.Instance).Any(lCountdown.IsMatch)));
        string lShown = Texts(MainMenuScreen.Instance).First(lCountdown.IsMatch);
        Assert.True(Wait(() => !Texts(MainMenuScreen.Instance).Contains(lShown)));
        Assert.True(FlashSaleMgr.Instance.HasActiveSale());
    }

    [Fact]
    public void StaticDataIsAppliedCachedAndReadBackOffline()
    {
        // Operators writes into this subfolder, so it has to be created first.
        Directory.CreateDirectory(Path.Combine(m_Server.DataFolder, "StaticData"));
        Operators(Path.Combine("StaticData", "HTR2StaticConfig.json"), "{\"requiredServerVersion\": \"9.0\"}");
        Boot();
        Assert.True(Wait(() => HTR2StaticConfig.Instance.requiredServerVersion == "9.0"));

        HTR2StaticConfig.Instance.requiredServerVersion = "0";
        Game.fuzzNetter.endPointUrls = new List<string> { "127.0.0.1:1" };
        HTR2StaticConfig.Instance.UpdateStaticConfig();

        Assert.True(Wait(() => HTR2StaticConfig.Instance.requiredServerVersion == "9.0"));
    }

    [Fact]
    public void AdPriorityListIsFetchedAndWithNoAdAvailableEverySectorFails()
    {
        // One rewarded-video sector, MenuRewards, is configured for the platform.
        Operators("AdPriority.json", """
            {"GooglePlay": {"DataVersion": 1, "AllProviders": ["heyzap"], "AdFlags": "",
              "Sectors": [{"$classname": "EvneDor.AdPriority.AdPriority.AdSector", "Name": "MenuRewards", "_providers": ["heyzap"],
                "metaData": {"$classname": "EvneDor.AdPriority.AdPriority.AdSectorMetaData", "sectorType": "RewardedVideo", "deviceBlacklist": "", "versionBlacklist": ""}}]}}
            """);
        Boot();
        Assert.True(Wait(() => FuzzNetAdManager.Instance.FindSector("MenuRewards") != null));

        List<AdvertDisplayResult> lResults = new List<AdvertDisplayResult>();
        // With no advert to show, both displays report Failed through the callback, and the menu's
        // watch-video object stays hidden.
        MiderelAdverts.Instance.DisplayAdvert(MiderelAdverts.AdSector.MENU_OFFERS, lResults.Add);
        MiderelAdverts.Instance.DisplayAdvert(MiderelAdverts.AdSector.SAVE_ME, lResults.Add);

        Assert.False(MiderelAdverts.Instance.IsAdSectorAvailable(MiderelAdverts.AdSector.MENU_OFFERS));
        Assert.Equal(new[] { AdvertDisplayResult.Failed, AdvertDisplayResult.Failed }, lResults);
        Assert.False(MainMenuScreen.Instance.m_watchVideo.activeSelf);
        NoException();
    }

    [Fact]
    public void NotificationRegistrationSendsTheUsersLocaleAndUnregisteringStopsTheLocalNotifications()
    {
        Boot();

        SettingsScreen.Instance.SettingsNotificationsCallback(null);
        Assert.True(Wait(() => HugoNotificationMgr.Instance.IsRegistered));
        // The expected fragment, e.g. "LanguageCode":"en" for an English UI, must appear in a
        // server output line for RegisterUserLocale.
        string lLocale = "\"LanguageCode\":\"" + CultureInfo.CurrentUICulture.TwoLetterISOLanguageName + "\"";
        Assert.True(Wait(() => m_Server.Output.Any(l => l != null && l.Contains("RegisterUserLocale") && l.Contains(lLocale))));

        // A second call of the same handler turns registration off.
        SettingsScreen.Instance.SettingsNotificationsCallback(null);
        Assert.True(Wait(() => !HugoNotificationMgr.Instance.IsRegistered));
        // Pausing the engine reaches the local notification step, whose log must say that creation
        // is skipped.
        Engine.Pause(true);
        Assert.Contains(Engine.Logs, l => l.Value.Contains("Skipping creation of Local Notifications"));
    }

    [Fact]
    public void MissionProgressIsSavedInTheServersCopy()
    {
        Boot();
        Sync();

        // Three points are added and synced; the server copy must hold the current score as a
        // long, along with a MissionGroup_0 entry.
        MissionManager.Instance.IncreaseMissionScore(3);
        Sync();

        CloudDocument lCopy = ServerCopy();
        Assert.Equal((long)MissionManager.Instance.CurrentScore, lCopy.Content["MissionManager_CurrentScore"]);
        Assert.True(lCopy.Content.ContainsKey("MissionGroup_0"));
    }

    [Fact]
    public void ProgressSavedWhileTheUploadIsInFlightIsUploadedByTheNextSync()
    {
        Boot();
        Sync();
        // Reflection reaches the private cloud document manager and its current operation, so the
        // test can wait for the moment the upload is in flight.
        const BindingFlags kField = BindingFlags.NonPublic | BindingFlags.Instance;
        object lManager = typeof(UserBase<User>).GetField("m_CloudDocumentManager", kField).GetValue(User.Instance);
        FieldInfo lOperation = lManager.GetType().GetField("m_CurrentOperation", kField);

        User.Instance.SetSettingCloud("Currency_Coins", 10);
        bool? lSynced = null;
        User.Instance.CloudSyncForce(l => lSynced = l);
        // Waits until the operation's debug status names the step that waits for the set request,
        // then changes the coins to 20 while that upload is under way.
        Assert.True(Wait(() => lOperation.GetValue(lManager) is object o && o.GetType().GetField("s_DebugStatus", kField).GetValue(o).ToString() == "Step6_WaitingForSet"));
        User.Instance.SetSettingCloud("Currency_Coins", 20);
        Assert.True(Wait(() => lSynced == true));
        // The second Sync uploads the value changed mid-flight, so the server ends with 20, not
        // 10.
        Sync();

        Assert.Equal(20L, ServerCopy().Content["Currency_Coins"]);
    }

    [Fact]
    public void SignedOutAchievementsAndLeaderboardScoresAreAcceptedAndDropped()
    {
        Boot();
        // The sign-in attempt must end before the error count is taken.
        Assert.True(Wait(() => !FFAchievementManager.Instance.IsLoggingIn));
        int lErrors = Errors.Length;

        // While signed out, neither call may log a new error; the achievement still counts locally
        // as A_HugoRun 1.
        FFAchievementManager.Instance.CompleteChallengeTriple("A_HugoRun", "Rank{0}_HugoIsBack");
        FFAchievementManager.Instance.UpdateLeaderboard("Single", 100);

        Assert.False(FFAchievementManager.Instance.LoggedIn);
        Assert.Equal(1, Setting("A_HugoRun"));
        Assert.Equal(lErrors, Errors.Length);
    }

    [Fact]
    public void TimedMetricsEventEndsOnceAndASecondEndIsReported()
    {
        Boot();
        int lErrors = Errors.Length;

        // LogEvent with true starts a timed event, which the first End closes with no error; the
        // second End finds no such event and logs "no event with this name".
        MetricsManager.LogEvent("Run", true);
        MetricsManager.EndTimedEvent("Run", new Dictionary<string, string> { { "Distance", "100" } });
        Assert.Equal(lErrors, Errors.Length);

        MetricsManager.EndTimedEvent("Run");
        Assert.Contains(Errors, e => e.Contains("no event with this name"));
    }
}
