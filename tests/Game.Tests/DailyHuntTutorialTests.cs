// What a run adds through the project's track data: the daily word's letter pickups, the weekly
// hunt's tokens, and the first run's tutorial piece.
using System.Linq;
using UnityEngine;
using UnityEngine.Host;
using WeeklyHunt;
using Xunit;

public class DailyHuntTutorialTests : SceneTest
{
    [Fact]
    public void LastLetterCollectedCompletesTheWordSavedAndUnlocksTheBossForTheDay()
    {
        Boot();
        LetterPickupManager lLetters = LetterPickupManager.Instance;
        int lLength = lLetters.CurrentWord.Length;
        // All but the last letter found in the day's earlier runs.
        User.Instance.SetSettingCloud("DailyWord.Current.Progress", lLength - 1);
        lLetters.RefreshDailyWordData();
        StartRun();

        // The letter placed on the track shows the word's last letter.
        LetterPickup lPlaced = null;
        Assert.True(Engine.RunUntil(() => (lPlaced = Object.FindObjectOfType<LetterPickup>()) != null, 300));
        Assert.Equal(new[] { "Letter_" + char.ToUpper(lLetters.CurrentWord[lLength - 1]) },
            lPlaced.letterModelRoot.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));
        Assert.True(Engine.RunUntil(() => lLetters.TodayComplete, 600));

        int lSaved;
        User.Instance.GetSetting("DailyWord.Current.Progress", out lSaved);
        Assert.Equal(lLength, lSaved);
        bool lComplete;
        User.Instance.GetSetting("DailyWord.LastComplete", out lComplete);
        Assert.True(lComplete);
        Assert.True(Scylla.Instance.IsUnlocked());
        Assert.Equal(ThemeSelectState.Mode.BossUnlocked, ThemeSelectState.GetPendingMode());
        NoException();
    }

    [Fact]
    public void HuntTokenCollectedCountsTowardTheWeekAndTheWeeksLastIsToasted()
    {
        Boot();
        HuntWeek lWeek = WeeklyHuntMgr.Instance.FindActiveHuntWeek();
        int lTarget = lWeek.Reward.TargetTokens;
        lWeek.Progress = lTarget - 2;
        StartRun();

        Assert.True(Engine.RunUntil(() => lWeek.Progress == lTarget - 1, 300));
        Assert.True(Engine.RunUntil(() => lWeek.IsComplete, 300));

        UILabel[] lToast = UI.Instance.GetPanel("ToastMessage").GetComponentsInChildren<UILabel>(true);
        Assert.True(Engine.RunUntil(() => lToast.Any(l => l.text == lTarget + "/" + lTarget && l.gameObject.activeInHierarchy), 900));
        NoException();
    }

    [Fact]
    public void NewPlayersMainMenuStartsTheTutorialRunFromTapToPlay()
    {
        Boot();
        Assert.False(MainMenuScreen.Instance.m_MainContent.activeInHierarchy);

        Click("MainMenuScreen/TapToPlay");

        Assert.True(Engine.RunUntil(() => Game.state == GameController.State.Intro, 300));
        Assert.True(Engine.RunUntil(() => Game.state == GameController.State.Endless && HUDEndlessPage.Instance.IsScreenActive, 600));
        Assert.True(Engine.RunUntil(() => UI.Instance.IsPanelActive("Tutorial_SwipeLeft"), 600));
        NoException();
    }

    [Fact]
    public void TutorialCrashRespawnsTheRunnerAndItsEndIsSaved()
    {
        Boot();
        HugoController lRunner = HugoController.Instance;
        MainMenuScreen.Instance.Callback_StartGame();
        Assert.True(Engine.RunUntil(() => UI.Instance.IsPanelActive("Tutorial_SwipeLeft"), 600));

        // The step's barrier stands in the middle lane: the runner goes back to the respawn point.
        float lStep = lRunner.InterpolatedLanePosition.z;
        Assert.True(Engine.RunUntil(() => lRunner.InterpolatedLanePosition.z < lStep, 120));
        Assert.Equal(GameController.State.Endless, Game.state);
        Assert.Equal(HugoController.eState.Running, lRunner.HugoState);
        Assert.False(Game.tutorialComplete);

        // Past the barrier, the tutorial's end: done, in the player's saved settings.
        Swipe(-300f, 0f);
        Assert.True(Engine.RunUntil(() => Game.tutorialComplete, 120));
        Assert.Equal(GameController.State.Endless, Game.state);
        NoException();
    }
}
