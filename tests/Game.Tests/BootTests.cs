/*
 * Boots the full scene offline through SceneTest and checks where the boot ends. One test expects
 * the main menu showing saved values; the other expects a download screen that gives way to the
 * menu when a theme's bundle cannot be fetched. Each test ends with NoException as a final check
 * on the run.
 */
using BrivaRo.LorraNor;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

public class BootTests : SceneTest
{
    [Fact]
    public void OfflineBootReachesTheMainMenuShowingTheSavedCoinsGemsAndBest()
    {
        LoadScene();
        User.Instance.SetSettingCloud("Currency_Coins", 1234);
        User.Instance.SetSettingCloud("Currency_Gems", 56);
        User.Instance.SetSettingCloud("BestScore", 7890);

        Assert.True(Wait(() => Game.state == GameController.State.MainMenu));
        // Reaching the MainMenu state is not taken to mean the screen already has text, so a
        // second wait runs until it has some.
        Assert.True(Engine.RunUntil(() => Texts(MainMenuScreen.Instance).Length > 0, 10));

        Assert.True(MainMenuScreen.Instance.IsScreenActive);
        Assert.False(LoadingScreen.Instance.IsScreenActive);
        Assert.Contains("1234", Texts(MainMenuScreen.Instance));
        Assert.Contains("56", Texts(MainMenuScreen.Instance));
        Assert.Contains("7890", Texts(MainMenuScreen.Instance));
        Assert.Equal(Color.white, TrackTintMgr.Instance.CurrentTint);
        Assert.Null(Game.fuzzNetter.Session);
        NoException();
    }

    [Fact]
    public void ThemeInAnUndownloadedBundleShowsTheDownloadScreenThenWithNoServerTheBootGoesOn()
    {
        LoadScene();

        Assert.True(Wait(() => DownloadScreen.Instance.IsScreenActive));
        Assert.Equal(AssetBundleManager.LoadedState.Undownloaded, AssetBundleManager.Instance.GetLoadedState("desert"));

        // No host holds the bundle: the download fails and the game goes on with the themes at hand.
        Assert.True(Wait(() => Game.state == GameController.State.MainMenu));
        Assert.False(DownloadScreen.Instance.IsScreenActive);
        // The theme whose download failed is still expected among those left to download.
        Assert.Contains("Desert", ThemeManager.Instance.GetThemesToDownload());
        NoException();
    }
}
