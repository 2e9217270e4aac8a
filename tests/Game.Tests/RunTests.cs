// A run through scene 1 as the start builds it: Play from the main menu, the endless track of
// the project's data (coins, a placed pickup and a placed power-up in the middle lane, an obstacle
// in the right lane), the player's touches, the power-ups, the crash.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

/// <summary>
/// Each test drives a fresh game through Play (or Boot) and then watches the runner, the HUD and
/// the pickup manager frame by frame through Engine, asserting on states the game reports rather
/// than on its internals.
/// </summary>
public class RunTests : SceneTest
{
    /// <summary>
    /// Read anew on each access, so after a crash and restart within one test it gives whatever
    /// HugoController.Instance is at that moment.
    /// </summary>
    static HugoController Runner
    {
        get { return HugoController.Instance; }
    }

    /// <summary>Boots as a player past the tutorial, presses Play and runs until the run is on;
    /// gives the states the game went through.</summary>
    static List<GameController.State> Play()
    {
        Boot();
        // Set after Boot has reached the main menu and before the start callback, so the run
        // begins as a returning player's.
        Game.tutorialComplete = true;
        List<GameController.State> lStates = new List<GameController.State>();
        // Only the new state of each transition is kept, and the handler is attached before the
        // start callback so the first state after Play is not missed.
        Game.OnDidBeginState += (pOld, pNew) => lStates.Add(pNew);
        Actions.Call("MainMenuScreen.Callback_StartGame", null);
        // Play returns only once Endless is reached, so every test starting with Play begins with
        // the run already on.
        Assert.True(Engine.RunUntil(() => Game.state == GameController.State.Endless, 600));
        return lStates;
    }

    [Fact]
    public void PlayRunsTheIntroThenTheEndlessRunWithItsHud()
    {
        // Exactly two entries: any other state entered between the menu and the run makes the
        // sequence comparison fail.
        Assert.Equal(new[] { GameController.State.Intro, GameController.State.Endless }, Play());

        Assert.Equal(HugoController.eState.Running, Runner.HugoState);
        // The HUD can come up after the state turns Endless, so it gets its own wait.
        Assert.True(Engine.RunUntil(() => HUDEndlessPage.Instance.IsScreenActive, 90));
        NoException();
    }

    [Fact]
    public void FollowCameraTakesOverFromTheIntroAsTheRunStarts()
    {
        Play();

        CameraController lCamera = CameraController.Instance;
        // Assert.Same compares references: the current behaviour must be the very object
        // registered as "Follow", and InTransition false means the blend from the intro has
        // finished.
        Assert.Same(lCamera.GetBehaviour("Follow"), lCamera.CurrentBehaviour);
        Assert.False(lCamera.InTransition);
    }

    [Fact]
    public void BackKeyInARunOpensThePauseMenuThatHoldsTheRunAndASecondBackGoesOn()
    {
        Play();
        // The HUD must be up first so the back key reaches the running game rather than the intro.
        Assert.True(Engine.RunUntil(() => HUDEndlessPage.Instance.IsScreenActive, 90));

        Engine.PressKey(KeyCode.Escape);
        Engine.Frame();
        Assert.True(PauseMenu.Instance.IsScreenActive);
        // Sampled after the pause menu opens; an unchanged distance 30 frames later shows the run
        // is held.
        float lDistance = Runner.Distance;
        Engine.Frames(30);
        Assert.Equal(lDistance, Runner.Distance);

        Engine.PressKey(KeyCode.Escape);
        Engine.Frame();
        Assert.False(PauseMenu.Instance.IsScreenActive);
        Assert.True(HUDEndlessPage.Instance.IsScreenActive);
        // After the second Escape the distance must grow again within 30, so the run resumes
        // rather than ending.
        Assert.True(Engine.RunUntil(() => Runner.Distance > lDistance, 30));
    }

    [Fact]
    public void SwipeMovesTheRunnerOneLaneAndTheEdgeLaneHolds()
    {
        Play();

        // Lanes sit 3 apart around the middle lane at 0, so one leftward swipe of 300 takes the
        // runner from 0 to -3.
        Swipe(-300f, 0f);
        Assert.True(Engine.RunUntil(() => Runner.CurrentLane == -3f, 30));
        // A second left swipe at the edge must leave both the lane and the interpolated x at -3
        // after 30 frames.
        Swipe(-300f, 0f);
        Engine.Frames(30);

        Assert.Equal(-3f, Runner.CurrentLane);
        Assert.Equal(-3f, Runner.InterpolatedLanePosition.x);
    }

    [Fact]
    public void JumpLeavesTheGroundAndLands()
    {
        Play();

        Swipe(0f, 300f);
        // Swipe has already run three frames, so by now the runner has left the ground.
        Assert.False(Runner.OnGround);
        float lTop = 0f;
        // The lambda keeps the highest y seen in lTop; the wait ends only once the runner has been
        // above 0 and is back on the ground.
        Assert.True(Engine.RunUntil(() => (lTop = Mathf.Max(lTop, Runner.m_HugoTransform.localPosition.y)) > 0f && Runner.OnGround, 60));

        Assert.True(lTop > 1f);
        Assert.Equal(0f, Runner.m_HugoTransform.localPosition.y);
    }

    [Fact]
    public void DistanceAndSpeedRiseAlongTheSpeedCurve()
    {
        Play();
        // Sampling starts only past distance 50, away from the run's first frames.
        Assert.True(Engine.RunUntil(() => Runner.Distance > 50f, 300));
        float lDistance = Runner.Distance;
        float lSpeed = Runner.TargetVelocity;

        Engine.Frames(300);

        Assert.True(Runner.Distance > lDistance + 100f);
        Assert.True(Runner.TargetVelocity > lSpeed);
        // With precision 2 xUnit compares the two velocities rounded to two decimals, so by now
        // the runner must have caught up with the target speed.
        Assert.Equal(Runner.TargetVelocity, Runner.CurrentVelocity, 2);
    }

    [Fact]
    public void TrackQueuesPiecesAheadAndRecyclesThoseBehind()
    {
        Play();
        TrackBuilder lBuilder = Game.endlessTrackController.builder;
        TrackNode lFirst = lBuilder.activeTracks[0];
        // The furthest z among the pieces laid when the run starts.
        float lAhead = lBuilder.activeTracks.Max(t => t.transform.position.z);
        Assert.True(Game.endlessTrackController.trackQueueCount > 0);

        // The piece the run began on goes back to its pool once passed and is laid again ahead.
        Assert.True(Engine.RunUntil(() => lFirst.transform.position.z > lAhead, 600));

        // The same object is active again once it lies beyond lAhead, so it was reused rather than
        // replaced.
        Assert.Contains(lFirst, lBuilder.activeTracks);
        // Every active piece now lies at a z above 0.
        Assert.True(lBuilder.activeTracks.Min(t => t.transform.position.z) > 0f);
    }

    [Fact]
    public void CoinCollectedCountsOnTheHud()
    {
        Play();

        Assert.True(Engine.RunUntil(() => HUDEndlessPage.Instance.IsScreenActive && HUDEndlessPage.Instance.Coins >= 3, 300));

        // The count must appear as a HUD text, e.g. a count of 3 as the label "3".
        Assert.Contains(HUDEndlessPage.Instance.Coins.ToString(), Texts(HUDEndlessPage.Instance));
    }

    [Fact]
    public void PlacedPowerUpRunsForItsTimeWithItsBar()
    {
        Play();
        PickupManager lPickups = PickupManager.Instance;
        Assert.True(Engine.RunUntil(() => lPickups.IsPickupEnabled(ePickups.Magnet), 900));
        // The clock starts in the frame the magnet is seen enabled.
        float lStart = Time.time;
        Transform lBars = HUDEndlessPage.Instance.transform.Find("HUDEndless/PickupBars");
        Assert.NotNull(lBars.Find("Magnet"));

        Assert.True(Engine.RunUntil(() => !lPickups.IsPickupEnabled(ePickups.Magnet), 600));

        // Its upgraded duration, then one second of cooling down.
        Assert.Equal(lPickups.GetUpgradedDuration(ePickups.Magnet) + 1f, Time.time - lStart, 0);
        // The bar is removed a frame after the power-up ends, so one frame runs before the check.
        Engine.Frame();
        Assert.Null(lBars.Find("Magnet"));
    }

    /// <summary>
    /// Local y of the runner's transform, 0 when it stands on the ground.
    /// </summary>
    static float Height
    {
        get { return Runner.m_HugoTransform.localPosition.y; }
    }

    /// <summary>Runs until the power-up placed on the track has been collected.</summary>
    static void RunUntilCollected(ePickups lPowerUp)
    {
        // Its limit of 1800 is the longest wait in the file.
        Assert.True(Engine.RunUntil(() => PickupManager.Instance.IsPickupEnabled(lPowerUp), 1800));
    }

    /// <summary>The top of the jump a swipe up starts.</summary>
    static float Jump()
    {
        Swipe(0f, 300f);
        float lTop = 0f;
        // The same peak tracking as JumpLeavesTheGroundAndLands, with a limit of 90.
        Assert.True(Engine.RunUntil(() => (lTop = Mathf.Max(lTop, Height)) > 0f && Runner.OnGround, 90));
        return lTop;
    }

    [Fact]
    public void CoinMultiplierCountsEachCoinTwiceUntilItEnds()
    {
        Play();
        RunUntilCollected(ePickups.CoinMultiplier);
        // Coins held when the multiplier turns on; the next rise shows how much one pickup adds.
        int lCoins = HUDEndlessPage.Instance.Coins;
        Assert.True(Engine.RunUntil(() => HUDEndlessPage.Instance.Coins > lCoins, 60));

        // A doubled count gains in steps of two: a rise from 10 to 12 passes, one from 10 to 11
        // fails.
        Assert.Equal(0, (HUDEndlessPage.Instance.Coins - lCoins) % 2);
        Assert.True(HUDEndlessPage.Instance.transform.Find("HUDEndless/CoinMultiplier").gameObject.activeSelf);
        Assert.True(Engine.RunUntil(() => !PickupManager.Instance.IsPickupEnabled(ePickups.CoinMultiplier), 300));
        Assert.False(HUDEndlessPage.Instance.transform.Find("HUDEndless/CoinMultiplier").gameObject.activeSelf);
    }

    [Fact]
    public void DoubleJumpJumpsHigherThanAPlainJump()
    {
        Play();
        float lPlain = Jump();
        // The plain jump is measured first; the same swipe after the pickup must peak more than 1
        // higher.
        RunUntilCollected(ePickups.DoubleJump);

        Assert.True(Jump() > lPlain + 1f);
    }

    [Fact]
    public void InvincibleRunnerMeetingAnObstacleFliesOnInsteadOfCrashing()
    {
        Play();
        RunUntilCollected(ePickups.Invincibility);
        // The saucepan object shows while the runner is invincible.
        Assert.True(Runner.m_Saucepan.activeSelf);

        // The swipe takes the runner into the obstacle's lane; meeting it ends the invincibility
        // within 120.
        Swipe(300f, 0f);
        Assert.True(Engine.RunUntil(() => !PickupManager.Instance.IsPickupEnabled(ePickups.Invincibility), 120));

        // Right after the meeting the runner is in Respawn, not Damaged, and it returns to Running
        // without the revive screen or a change of game state.
        Assert.Equal(HugoController.eState.Respawn, Runner.HugoState);
        Assert.True(Engine.RunUntil(() => Runner.HugoState == HugoController.eState.Running, 150));
        Assert.False(Runner.m_Saucepan.activeSelf);
        Assert.False(UISingletonScreen<SaveMeScreen>.Instance.IsScreenActive);
        Assert.Equal(GameController.State.Endless, Game.state);
        NoException();
    }

    [Fact]
    public void CoinJumpLiftsTheRunnerAlongItsArcThroughTheSkyCoins()
    {
        Play();
        RunUntilCollected(ePickups.CoinJump);
        int lCoins = HUDEndlessPage.Instance.Coins;

        // More than two extra coins while above height 5 shows the arc passes through the sky
        // coins.
        Assert.True(Engine.RunUntil(() => Height > 5f && HUDEndlessPage.Instance.Coins > lCoins + 2, 60));
        Assert.True(Engine.RunUntil(() => Height > Runner.m_CoinJumpHeight - 1f, 90));
        Assert.True(Engine.RunUntil(() => !PickupManager.Instance.IsPickupEnabled(ePickups.CoinJump), 240));
        // Once the pickup ends the runner is on the ground or at least below height 1.
        Assert.True(Runner.OnGround || Height < 1f);
    }

    [Fact]
    public void TrollcopterFliesTheRunnerAboveTheTrackForItsTime()
    {
        Play();
        RunUntilCollected(ePickups.Trollcopter);

        Assert.Equal(HugoController.eBoostState.RocketBoost, Runner.BoostState);
        // Exact float equality: the flight must settle on precisely m_SkyCoins_Height.
        Assert.True(Engine.RunUntil(() => Height == Runner.m_SkyCoins_Height, 60));
        Assert.True(Engine.RunUntil(() => !PickupManager.Instance.IsPickupEnabled(ePickups.Trollcopter), 240));
        Assert.Equal(HugoController.eBoostState.None, Runner.BoostState);
        // After the boost ends the runner comes down to exactly 0.
        Assert.True(Engine.RunUntil(() => Height == 0f, 90));
    }

    [Fact]
    public void GiftDiceAndOneMysteryBoxArePlacedAndCollectedOnceTheDaysWordIsComplete()
    {
        Boot();
        // The letters are counted before the run begins, and tutorialComplete is set afterwards,
        // before the start callback.
        for (int i = 0; i < 4; i++)
        {
            LetterPickupManager.Instance.LetterCollected();
        }
        Game.tutorialComplete = true;
        Actions.Call("MainMenuScreen.Callback_StartGame", null);

        Assert.True(Engine.RunUntil(() => Runner.GiftBoxesCollected == 1, 900));
        // Once the gift box is collected no GiftDice handler remains active.
        Assert.Null(PickupManager.Instance.GetActivePickupHandler(ePickups.GiftDice));
        // The mystery box as its pickup data places it: at most one a run.
        Assert.True(Engine.RunUntil(() => Runner.Distance > 470f, 900));
        // Past distance 470 the count must be exactly 1, neither zero nor two.
        Assert.Equal(1, Runner.MysteryBoxesCollectedCount);
    }

    [Fact]
    public void BoostStartTakesOneFromTheStockAndGivesAHeadStart()
    {
        Play();
        int lStock;
        // The boost stock is read from the user setting before the callback.
        User.Instance.GetSetting("Boost_BoostStart", out lStock);

        Actions.Call("BoostStartUIController.TriggerBoostStartCallback", null);

        int lLeft;
        User.Instance.GetSetting("Boost_BoostStart", out lLeft);
        // One boost start takes exactly one from the stock, and the label shows the new count.
        Assert.Equal(lStock - 1, lLeft);
        Assert.Equal(lLeft.ToString(), UI.Instance.GetLabel("ManagedLabel BoostStartCount").text);
        // The head start pushes the current speed above MaxVelocity within 60.
        Assert.True(Engine.RunUntil(() => Runner.CurrentVelocity > Runner.MaxVelocity, 60));
    }

    [Fact]
    public void ScoreBoostDoublesTheScoreMultiplierOnTheHud()
    {
        Play();

        Actions.Call("BoostStartUIController.TriggerBoostScoreCallback", null);
        Assert.True(Engine.RunUntil(() => HUDEndlessPage.Instance.IsScreenActive, 90));
        float lDistance = Runner.Distance;
        // Distance and score are sampled after the HUD is up, so the 60 frames after it are the
        // ones compared.
        int lScore = HUDEndlessPage.Instance.Score;
        Engine.Frames(60);

        Assert.Contains("x2", Texts(HUDEndlessPage.Instance));
        // The score gain must be twice the distance gain within 2 points, e.g. 30 more distance
        // gives 58 to 62 more score.
        Assert.Equal(2f * (Runner.Distance - lDistance), HUDEndlessPage.Instance.Score - lScore, 2f);
    }

    [Fact]
    public void MissionCounterRisesToItsTargetAndTheCompletedMissionIsToasted()
    {
        Play();
        // One Mission_Jump mission is saved with its counter at 9; the reload makes the manager
        // take it up, so a single jump brings it to the 10 shown as "10/10".
        User.Instance.SetSettingCloud("MissionGroup_0",
            "{\"kVersion\":1,\"m_debugName\":\"\",\"m_missions\":[{\"m_Name\":\"Mission_Jump\",\"m_Counter\":9.0,\"m_Complete\":false,\"m_MissionType\":\"Short\"}]}");
        MissionManager.Instance.LoadActiveMissionGroups();

        Swipe(0f, 300f);

        // includeInactive true finds the toast's labels while they are still hidden; the wait then
        // needs the first one active in the hierarchy.
        UILabel[] lToast = UI.Instance.GetPanel("ToastMessage").GetComponentsInChildren<UILabel>(true);
        Assert.True(Engine.RunUntil(() => lToast.Any(l => l.text == "10/10") && lToast[0].gameObject.activeInHierarchy, 900));
    }

    [Fact]
    public void ObstacleDodgedAtTheLastMomentIsANearMissScoredOnce()
    {
        Play();
        // The next obstacle in the right lane: passed from the middle lane, then the one after from its lane.
        Func<float> lNext = () => UnityEngine.Object.FindObjectsOfType<Collider>()
            .Where(c => c.gameObject.layer == 11 && c.transform.position.x == 3f && c.transform.position.z > Runner.InterpolatedLanePosition.z)
            .Min(c => c.transform.position.z);
        float lObstacle = lNext();
        // The first obstacle in the right lane is passed from the middle lane, one unit beyond it.
        Assert.True(Engine.RunUntil(() => Runner.InterpolatedLanePosition.z > lObstacle + 1f, 300));
        // The runner moves into the right lane behind the obstacle just passed, and the next one
        // there is looked up.
        Swipe(300f, 0f);
        lObstacle = lNext();
        Assert.True(Engine.RunUntil(() => Runner.InterpolatedLanePosition.z > lObstacle - 5f, 300));
        float lDistance = Runner.Distance;
        int lScore = HUDEndlessPage.Instance.Score;

        // The left swipe comes 5 units before that obstacle, the last moment of the dodge.
        Swipe(-300f, 0f);
        Assert.True(Engine.RunUntil(() => Runner.NearMisses == 1, 30));
        Engine.Frames(30);

        // The count still being 1 after 30 more frames shows the near miss is scored only once.
        Assert.Equal(1, Runner.NearMisses);
        Assert.True(UI.Instance.GetPanel("NearMiss").gameObject.activeSelf);
        // The score gain is the multiplier times the near-miss points plus the distance run,
        // within 2; with a multiplier of 2, 10 points and 20 distance it is 60.
        Assert.Equal(Runner.CurrentScoreMultiplier * (Runner.m_NearMissPoints + Runner.Distance - lDistance), HUDEndlessPage.Instance.Score - lScore, 2f);
        Assert.Equal(HugoController.eState.Running, Runner.HugoState);
        NoException();
    }

    [Fact]
    public void RunnerStayingInTheObstaclesLaneCrashesIntoTheReviveOffer()
    {
        Play();

        // Staying in the right lane means meeting its obstacle without a dodge.
        Swipe(300f, 0f);
        Assert.True(Engine.RunUntil(() => UISingletonScreen<SaveMeScreen>.Instance.IsScreenActive, 300));

        Assert.Equal(HugoController.eState.Damaged, Runner.HugoState);
        // The game moves to Death within 5 of the revive screen showing.
        Assert.True(Engine.RunUntil(() => Game.state == GameController.State.Death, 5));
        NoException();
    }

    [Fact]
    public void RunAfterACrashStartsAgainInTheMiddleLaneAtTheTracksStart()
    {
        Play();
        Swipe(300f, 0f);
        Assert.True(Engine.RunUntil(() => Game.state == GameController.State.Death, 300));
        // BeginExitGame goes back to the main menu; tutorialComplete is still set from Play, so
        // the second start goes as the first one did.
        Game.BeginExitGame(null);
        Assert.True(Engine.RunUntil(() => Game.state == GameController.State.MainMenu, 300));

        Actions.Call("MainMenuScreen.Callback_StartGame", null);
        Assert.True(Engine.RunUntil(() => Game.state == GameController.State.Endless, 600));

        Assert.Equal(0f, Runner.CurrentLane);
        // The run restarts in the middle lane and near z 0, not where the crash happened.
        Assert.True(Runner.InterpolatedLanePosition.z < 1f);
        Engine.Frames(60);
        // After 60 frames the runner is still Running, so no state from the crash carries over.
        Assert.Equal(HugoController.eState.Running, Runner.HugoState);
    }
}
