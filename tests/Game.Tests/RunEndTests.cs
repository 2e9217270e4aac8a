/*
 * Plays runs to their end and checks the revive offer, the death scene and result screens, coin
 * and score banking, mystery box prizes, goal crediting and drawing, restart and continue, and
 * pausing. CrashInARun boots, sets the gems, starts a run and crashes until the Death state;
 * Decline refuses the revive and presses Escape on any message screen until the results page is on
 * top. Setting reads an integer user setting, as in the online tests.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

public class RunEndTests : SceneTest
{
    static int Setting(string lKey)
    {
        int lValue;
        User.Instance.GetSetting(lKey, out lValue);
        return lValue;
    }

    /// <summary>A returning player with the given gems crashes in a run.</summary>
    static void CrashInARun(int lGems = 0)
    {
        Boot();
        User.Instance.SetSettingCloud("Currency_Gems", lGems);
        StartRun();
        Crash();
        Assert.True(Engine.RunUntil(() => Game.state == GameController.State.Death, 10));
    }

    /// <summary>Declines the revive and runs the result screens down to the results page, closing
    /// the messages on the way with the back key.</summary>
    static void Decline()
    {
        Click("SaveMeScreen/SaveMe/NoThanks");
        Assert.True(Engine.RunUntil(() =>
        {
            // Messages in the result flow are closed with the back key, so the loop can reach
            // ScoreEndFlow within its limit of 300.
            if (UIScreen.TopScreen is MessageScreens.IMessage)
            {
                Engine.PressKey(KeyCode.Escape);
            }
            return UIScreen.TopScreen == ScoreEndFlow.Instance;
        }, 300));
    }

    [Fact]
    public void ACrashOffersARevivalThatGemsBuyToResumeTheRunAndTooFewGemsCannot()
    {
        // One gem buys the first revive and is spent down to 0; the video option is hidden.
        CrashInARun(1);
        Assert.True(SaveMeScreen.Instance.IsScreenActive);
        Assert.False(GameObject.Find("UI Root").transform.Find("SaveMeScreen/SaveMe/Video").gameObject.activeSelf);

        Click("SaveMeScreen/SaveMe/Gems");
        Assert.True(Engine.RunUntil(() => Game.state == GameController.State.Endless, 10));
        Assert.Equal(HugoController.eState.Running, HugoController.Instance.HugoState);
        Assert.Equal(0, Setting("Currency_Gems"));
        NoException();

        // The second revival of a run costs more than the first.
        User.Instance.SetSettingCloud("Currency_Gems", 1);
        Crash();
        Assert.True(Engine.RunUntil(() => Game.state == GameController.State.Death, 10));
        Click("SaveMeScreen/SaveMe/Gems");
        Engine.Frames(5);
        Assert.Equal(GameController.State.Death, Game.state);
        Assert.Equal(1, Setting("Currency_Gems"));
    }

    [Fact]
    public void WhenTheOfferRunsOutTheRunEndsAndTheDeathScenePrecedesTheResults()
    {
        CrashInARun();
        List<UIScreen> lShown = new List<UIScreen>();
        Assert.True(Engine.RunUntil(() =>
        {
            // A screen is added only when the top screen changes, so the list holds the order of
            // distinct screens: save-me, death scene, then results.
            if (lShown.Count == 0 || lShown[lShown.Count - 1] != UIScreen.TopScreen)
            {
                lShown.Add(UIScreen.TopScreen);
            }
            return UIScreen.TopScreen == ScoreEndFlow.Instance;
        }, 400));

        Assert.Equal(new UIScreen[] { SaveMeScreen.Instance, DeathCutsceneScreen.Instance, ScoreEndFlow.Instance }, lShown);
        Assert.Equal(GameController.State.Result, Game.state);
        NoException();
    }

    [Fact]
    public void TheResultsBankTheRunsCoinsSaveANewBestAndDoubleNothingWithoutAnAdvert()
    {
        Boot();
        // A best of 300 lies below a run given 500 points, so the results must save a new best and
        // show the banner.
        User.Instance.SetSettingCloud("Currency_Coins", 100);
        User.Instance.SetSettingCloud("BestScore", 300);
        int lRuns = Setting("NumberOfRuns");
        User.Instance.SetSettingCloud("Currency_Gems", 0);
        StartRun();
        HUDEndlessPage.Instance.AddCoins(25);
        HUDEndlessPage.Instance.AddScore(500);
        Crash();
        Assert.True(Engine.RunUntil(() => Game.state == GameController.State.Death, 10));
        Decline();
        int lCoins = HUDEndlessPage.Instance.Coins;
        int lScore = HUDEndlessPage.Instance.Score;

        // The coins banked are the 100 set before the run plus the coins the HUD shows at its end.
        Assert.Equal(100 + lCoins, Setting("Currency_Coins"));
        Assert.Equal(lScore, User.Instance.BestScore);
        Assert.Equal(lRuns + 1, Setting("NumberOfRuns"));
        Assert.Contains(lScore.ToString(), Texts(ScoreEndFlow.Instance));
        Assert.True(Engine.RunUntil(() => GameObject.Find("UI Root").transform.Find("ScoreEndFlow/ScoreEndFlowInner/ScoreGroup/HighScoreBanner").gameObject.activeSelf, 30));

        // With no advert the Double button is hidden; pressing it anyway opens a message and banks
        // nothing extra.
        Assert.False(GameObject.Find("UI Root").transform.Find("ScoreEndFlow/ScoreEndFlowInner/Bottom/Buttons/Double").gameObject.activeSelf);
        ScoreEndFlow.Instance.DoubleNowPressed();
        Assert.True(Message.Instance.IsScreenActive);
        Assert.Equal(100 + lCoins, Setting("Currency_Coins"));
        NoException();
    }

    [Fact]
    public void ACollectedMysteryBoxShowsItsPrizeAfterTheDeathScene()
    {
        CrashInARun();
        // A tier-0 prize is collected before declining; the rewards page must queue it and the
        // collected count return to 0.
        HugoController.Instance.AddMysteryBoxCollected(MysteryBox.MysteryBoxManager.Instance.RandomPrize(MysteryBox.EMysteryBoxType.Tier0, MysteryBox.EMysteryBoxStyle.Default));
        Click("SaveMeScreen/SaveMe/NoThanks");

        Assert.True(Engine.RunUntil(() => UIScreen.TopScreen == MysteryBoxRewardsPage.Instance, 300));
        Assert.Equal(1, MysteryBoxRewardsPage.Instance.MysteryBoxQueueSize);
        Assert.Equal(0, HugoController.Instance.MysteryBoxesCollectedCount);
        NoException();
    }

    [Fact]
    public void TheGoalsPageCreditsTheGoalsCompletedInTheRunBeforeTheResults()
    {
        Boot();
        User.Instance.SetSettingCloud("Currency_Gems", 0);
        StartRun();
        // Each of four objective types is given 100, so at least one active goal completes during
        // the run.
        foreach (Mission.EObjectiveType lType in new[] { Mission.EObjectiveType.k_collectCoins, Mission.EObjectiveType.k_jump, Mission.EObjectiveType.k_roll, Mission.EObjectiveType.k_laneChange })
        {
            MissionManager.Instance.IncrementMissionScore(lType, 100);
        }
        Assert.NotEmpty(MissionManager.Instance.GetCompletedLastRun());
        int lLevel = MissionManager.Instance.CurrentLevel;
        int lScore = MissionManager.Instance.CurrentScore;
        Crash();
        Assert.True(Engine.RunUntil(() => Game.state == GameController.State.Death, 10));
        Click("SaveMeScreen/SaveMe/NoThanks");

        Assert.True(Engine.RunUntil(() => UIScreen.TopScreen == GoalsEndScreen.Instance, 300));
        // The goals page credits them: the completed list empties and the level or the score
        // rises.
        Assert.True(Engine.RunUntil(() => MissionManager.Instance.GetCompletedLastRun().Count == 0, 200));
        Assert.True(MissionManager.Instance.CurrentLevel > lLevel || MissionManager.Instance.CurrentScore > lScore);
        // Two taps take the player past the goals page to the results.
        Click("GoalsEndScreen/GoalsEndFlowInner/Tap");
        Click("GoalsEndScreen/GoalsEndFlowInner/Tap");
        Assert.True(Engine.RunUntil(() => UIScreen.TopScreen == ScoreEndFlow.Instance, 10));
        NoException();
    }

    [Fact]
    public void AGoalLeftToCreditIsCreditedOnceAtTheNextLoadAndGoalPointsAddToTheSavedScore()
    {
        Boot();
        // An outstanding completed goal is stored as a JSON string inside a JSON array; after two
        // loads the score reads 2, so the goal was credited a single time.
        User.Instance.SetSettingCloud("MissionManager_Outstanding", "[\"{\\\"m_Name\\\":\\\"Mission_Jump\\\",\\\"m_Counter\\\":10.0,\\\"m_Complete\\\":true,\\\"m_MissionType\\\":\\\"Medium\\\"}\"]");
        MissionManager.Instance.LoadActiveMissionGroups();
        MissionManager.Instance.LoadActiveMissionGroups();
        Assert.Equal(2, MissionManager.Instance.CurrentScore);

        // The saved score is set to 0 and re-read from cloud data; one more point then gives 1, so
        // goal points add to the saved score.
        User.Instance.SetSettingCloud("MissionManager_CurrentScore", 0);
        MissionManager.Instance.OnCloudDataDownloaded();
        MissionManager.Instance.IncreaseMissionScore(1);
        Assert.Equal(1, MissionManager.Instance.CurrentScore);
    }

    [Fact]
    public void TheFirstGroupDrawsAShortOrMediumGoalAndADrawEndsWhenNoGoalIsNew()
    {
        Boot();
        MissionManager lManager = MissionManager.Instance;
        MissionGroup[] lGroups = lManager.GetActiveMissions();
        // Single yields the one goal of the four that no active group holds and throws if there is
        // not exactly one.
        string lLeftName = new[] { "Mission_CollectCoins", "Mission_Jump", "Mission_Roll", "Mission_LaneChange" }.Except(lGroups.Select(g => g.TopMission.m_Name)).Single();
        Mission lLeft = lManager.GetMissionFromPool(lLeftName);
        // That goal is made Long and put back, and a new Short slam goal added; twenty draws for
        // group 0 must each return Short, so the Long goal is never drawn there.
        lLeft.m_MissionType = Mission.EMissionType.Long;
        lManager.RepoolMission(lLeft);
        lManager.RepoolMission(new Mission { m_Name = "Short", m_ObjectiveType = Mission.EObjectiveType.k_slam });
        for (int i = 0; i < 20; i++)
        {
            Mission lDrawn = lManager.PopRandomPooledMission(0);
            Assert.Equal("Short", lDrawn.m_Name);
            lDrawn.m_MissionType = Mission.EMissionType.Short;
            lManager.RepoolMission(lDrawn);
        }

        // Short is taken out, and the Long goal given the objective of group 1's top goal, so no
        // pooled goal is new for group 1; the draw must still end within 5 seconds and return that
        // same goal.
        lManager.GetMissionFromPool("Short");
        lLeft.m_ObjectiveType = lGroups[1].TopMission.m_ObjectiveType;
        Mission lSame = null;
        Assert.True(Task.Run(() => lSame = lManager.PopRandomPooledMission(1)).Wait(5000));
        Assert.Same(lLeft, lSame);
    }

    [Fact]
    public void RestartFromTheResultsStartsANewRunAndContinueGoesToTheMainMenu()
    {
        CrashInARun();
        HUDEndlessPage.Instance.AddCoins(25);
        Decline();

        Click("ScoreEndFlow/ScoreEndFlowInner/Bottom/Buttons/Restart");
        // Restart passes through Intro with the coins back at 0, then into a new Endless run.
        Assert.True(Engine.RunUntil(() => Game.state == GameController.State.Intro, 300));
        Assert.Equal(0, HUDEndlessPage.Instance.Coins);
        Assert.True(Engine.RunUntil(() => Game.state == GameController.State.Endless && HUDEndlessPage.Instance.IsScreenActive, 300));
        // As in StartRun, the run's start is not this test's business.
        Engine.Logs.Clear();

        Crash();
        Assert.True(Engine.RunUntil(() => Game.state == GameController.State.Death, 10));
        Decline();
        // Continue from the results leads back to the main menu.
        Click("ScoreEndFlow/ScoreEndFlowInner/Bottom/Buttons/Continue");
        Assert.True(Engine.RunUntil(() => Game.state == GameController.State.MainMenu, 100));
        Assert.True(Engine.RunUntil(() => MainMenuScreen.Instance.IsScreenActive, 10));
        NoException();
    }

    [Fact]
    public void LosingTheAppPausesTheRunUntilResumeAndExitLeavesForTheMainMenu()
    {
        Boot();
        StartRun();
        // Losing focus and pausing, then getting both back, leaves the pause menu up; Time.time
        // stays still over 10 frames while it shows.
        Engine.Focus(false);
        Engine.Pause(true);
        Engine.Pause(false);
        Engine.Focus(true);
        Engine.Frame();
        Assert.True(PauseMenu.Instance.IsScreenActive);
        float lTime = Time.time;
        Engine.Frames(10);
        Assert.Equal(lTime, Time.time);

        Click("PauseMenu/PauseInternal/Layout/Resume");
        Engine.Frames(10);
        // Resume lets time run again and brings the HUD back.
        Assert.True(Time.time > lTime);
        Assert.True(HUDEndlessPage.Instance.IsScreenActive);

        PauseMenu.Instance.ShowMenu();
        Click("PauseMenu/PauseInternal/Layout/Exit");
        // Exit asks for confirmation, and Yes returns to the main menu.
        Click("Message/Message.m_YesButton");
        Assert.True(Engine.RunUntil(() => Game.state == GameController.State.MainMenu, 100));
        NoException();
    }
}
