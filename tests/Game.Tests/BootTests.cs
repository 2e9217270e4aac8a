using System.IO;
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
        Assert.True(Engine.RunUntil(() => Texts(MainMenuScreen.Instance).Length > 0, 10));

        Assert.True(MainMenuScreen.Instance.IsScreenActive);
        Assert.False(LoadingScreen.Instance.IsScreenActive);
        Assert.Contains("1234", Texts(MainMenuScreen.Instance));
        Assert.Contains("56", Texts(MainMenuScreen.Instance));
        Assert.Contains("7890", Texts(MainMenuScreen.Instance));
        Assert.Null(Game.fuzzNetter.Session);
        NoException();
    }

    [Fact]
    public void ThemeInAnUndownloadedBundleShowsTheDownloadScreenThenTheBootGoesOn()
    {
        // The project's bundles, with one more in the manifest that was never downloaded.
        string lData = Path.Combine(Path.GetTempPath(), "GameTests", System.Guid.NewGuid().ToString("N"));
        string lBundles = Path.Combine("StreamingAssets", "AssetBundles", "testingAndDev", "Android");
        foreach (string lFile in Directory.GetFiles(Path.Combine(ProjectFolder, lBundles), "*", SearchOption.AllDirectories))
        {
            string lCopy = Path.Combine(lData, Path.GetRelativePath(ProjectFolder, lFile));
            Directory.CreateDirectory(Path.GetDirectoryName(lCopy));
            File.Copy(lFile, lCopy);
        }
        string lManifest = Path.Combine(lData, lBundles, "Android", "AssetBundleManifest.asset");
        File.WriteAllText(lManifest, File.ReadAllText(lManifest).Replace("\"basic_cart\"", "\"basic_cart\", \"blockworld\""));
        Directory.CreateDirectory(Path.Combine(lData, "Resources", "Blockworld"));
        File.WriteAllText(Path.Combine(lData, "Resources", "Blockworld", "AssetSeparatorDatabase.asset"),
            "{\"m_Script\": \"BrivaRo.LorraNor.Modules.AssetSeparatorModule.AssetSeparatorDatabase\", \"m_BundleIndexPath\": \"AssetSeparatorBundleIndex\"}");
        Engine.ResourceFolders.Add(Path.Combine(ProjectFolder, "Resources"));
        Engine.DataPath = lData;

        LoadScene();
        ThemeAssetBundleData lBundleData = Object.FindObjectOfType<ThemeAssetBundleData>();
        lBundleData.themeBundleData = new[] { new ThemeAssetBundleData.ThemeEntry() { themeName = "Blockworld", assetBundleName = "blockworld" } };

        Assert.True(Wait(() => DownloadScreen.Instance.IsScreenActive));
        Assert.Equal(AssetBundleManager.LoadedState.Undownloaded, AssetBundleManager.Instance.GetLoadedState("blockworld"));

        // No server holds the bundle: the download fails and the game goes on with the themes at hand.
        Assert.True(Wait(() => Game.state == GameController.State.MainMenu));
        Assert.False(DownloadScreen.Instance.IsScreenActive);
    }
}
