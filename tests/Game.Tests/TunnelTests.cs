// The run's tunnels through scene 1 as the start builds it: a theme tunnel into the next theme,
// kept in a bundle downloaded before, and, with the boss unlocked, the boss tunnel, the chase and
// the way back to the endless track.
using UnityEngine;
using UnityEngine.Host;
using Xunit;

public class TunnelTests : SceneTest
{
    [Fact]
    public void TheTunnelTakenLoadsTheNextThemeFromItsBundleInPlaceOfTheOldAndSavesIt()
    {
        CopyTheBundles(Application.persistentDataPath);
        Boot();
        StartRun();
        EndlessTrackController lTrack = Game.endlessTrackController;
        EndlessThemePackage lThemes = lTrack.themePackage;
        ResourceMan.Context lForest = lThemes.themes[0].subThemes[0].themeContext;
        ResourceMan.Context lDesert = lThemes.themes[1].subThemes[0].themeContext;

        Assert.True(Engine.RunUntil(() => lTrack.currentNode.themeContext.Equals(lDesert), 3000));
        Assert.True(lTrack.builder.IsAssetThemeLoaded(lDesert));
        Assert.False(lTrack.builder.IsAssetThemeLoaded(lForest));
        // The theme's coin, from the project's prefab with the bundle's mesh and animation.
        Assert.True(ThemeManager.Instance.GetThemeState("Desert").AreAssetsLoaded());
        Transform lCoin = ResourceMan.ResMan.Instance.LoadObjectWithContext<GameObject>(lDesert, "Prefabs/Models/Pickups/Coin.prefab").transform.Find("Model");
        Assert.Equal("Coin", lCoin.GetComponent<MeshFilter>().sharedMesh.name);
        Assert.Equal("Spin", lCoin.GetComponent<Animation>().clip.name);
        EndlessThemeDescriptor lSaved;
        Assert.True(EndlessState.TryGetSavedTheme(lThemes, out lSaved));
        Assert.Equal(1, lSaved.themeIndex);
        NoException();
    }

    [Fact]
    public void WithTodaysWordDoneTheBossTunnelRunsTheChaseBackToTheEndlessTrackAndTheRunEndsOnTheUnlock()
    {
        Boot();
        // Today's word completed, as its letters leave it in the saved data.
        User.Instance.SetSettingCloud("DailyWord.Current.Progress", LetterPickupManager.Instance.CurrentWord.Length);
        LetterPickupManager.Instance.RefreshDailyWordData();
        StartRun();

        Assert.True(Engine.RunUntil(() => Game.state == GameController.State.Boss, 3000));
        Assert.IsType<BossTrackController>(Game.ActiveTrackController);
        Assert.True(Engine.RunUntil(() => Game.state == GameController.State.Endless, 300));
        Assert.Equal(HugoController.eState.Running, HugoController.Instance.HugoState);
        int lBosses;
        User.Instance.GetSetting("Boss_Count", out lBosses);
        Assert.Equal(1, lBosses);
        // Through the exit tunnel onto the endless track's coins again.
        int lCoins = HUDEndlessPage.Instance.Coins;
        Assert.True(Engine.RunUntil(() => HUDEndlessPage.Instance.Coins > lCoins, 300));

        Crash();
        Assert.True(Engine.RunUntil(() => Game.state == GameController.State.Death, 10));
        Click("SaveMeScreen/SaveMe/NoThanks");
        Assert.True(Engine.RunUntil(() => UIScreen.TopScreen == BossUnlockEndScreen.Instance, 300));
        NoException();
    }
}
