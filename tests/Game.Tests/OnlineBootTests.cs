// The boot against the stand-in server: the sign-in, the configuration, and the download of the
// themes kept in bundles (Desert) from the stand-in of the content's host, with its skip.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using BrivaRo.LorraNor;
using UnityEngine.Host;
using UnityEngine;
using Xunit;

public class OnlineBootTests : SceneTest, IClassFixture<ServerProcess>
{
    /// <summary>
    /// The server process is shared by every test in the class; the constructor points the client
    /// at it before each test runs, so any Boot or LoadScene here talks to that process.
    /// </summary>
    readonly ServerProcess m_Server;

    public OnlineBootTests(ServerProcess lServer)
    {
        m_Server = lServer;
        lServer.PointClientHere();
    }

    /// <summary>
    /// Reads the DailyRewards entry of the global configuration and joins its items with commas, so
    /// a list holding only "Gem:9" reads back as "Gem:9". The test fails if the key is absent, and
    /// a value that is not a List&lt;object&gt; throws on the cast.
    /// </summary>
    static string DailyRewards()
    {
        object lRewards;
        Assert.True(HTR2GlobalConfig.Instance.TryGetConfigValue("DailyRewards", out lRewards));
        return string.Join(",", (List<object>)lRewards);
    }

    [Fact]
    public void BootSignsInAndReachesTheMainMenuWithNoException()
    {
        Boot();

        Assert.True(MainMenuScreen.Instance.IsScreenActive);
        Assert.True(Wait(() => Game.fuzzNetter.Session != null));
        NoException();
    }

    [Fact]
    public void GlobalConfigurationFromThePrecachedFileIsReplacedByTheServersAnswer()
    {
        // Written before the scene loads so the server answers with this single reward, which
        // differs from the precached list that starts with Coin:100.
        File.WriteAllText(Path.Combine(m_Server.DataFolder, "GenericConfiguration.json"), "{\"DailyRewards\": [\"Gem:9\"]}");
        LoadScene();
        // After one frame the first assertion expects the precached values; Wait then polls until
        // the server's answer has replaced them.
        Engine.Frame();

        Assert.StartsWith("Coin:100,", DailyRewards());
        Assert.True(Wait(() => DailyRewards() == "Gem:9"));
    }

    /// <summary>Boots to the main menu; whether the download screen showed on the way.</summary>
    static bool BootShowsTheDownloadScreen()
    {
        LoadScene();
        bool lShown = false;
        Assert.True(Wait(() =>
        {
            // The |= keeps the flag true once the download screen has been seen on any polled
            // frame, even if it closes again before the main menu is reached.
            lShown |= DownloadScreen.Instance.IsScreenActive;
            return Game.state == GameController.State.MainMenu;
        }));
        return lShown;
    }

    [Fact]
    public void TheBootDownloadsTheThemesBundleOnceAndTheNextStartFindsItKept()
    {
        // The bundles are copied into the server's data folder so the content request for desert
        // has a file to answer with.
        CopyTheBundles(m_Server.DataFolder);

        Assert.True(BootShowsTheDownloadScreen());
        // A bar value of 1 means the download reached its end before the boot went on.
        Assert.Equal(1f, DownloadScreen.Instance.GetComponentInChildren<ClippedProgressBar>(true).value);
        // The server's own log line shows that the bundle was fetched over the network, on the
        // Android path.
        Assert.Contains(m_Server.Output, l => l == "[Server] GET /AssetBundles/testingAndDev/Android/desert");
        Assert.Equal(AssetBundleManager.LoadedState.eInCache, AssetBundleManager.Instance.GetLoadedState("desert"));
        Assert.Empty(ThemeManager.Instance.GetThemesToDownload());

        // After the restart the bundle is found in cache, so the second boot must not show the
        // download screen at all.
        Restart();
        Assert.False(BootShowsTheDownloadScreen());
        NoException();
    }

    [Fact]
    public void TheSkipShownAfterItsDelayEndsTheWaitAndTheBootGoesOnWithoutTheTheme()
    {
        // A host that takes the request and never answers.
        TcpListener lSilentHost = new TcpListener(IPAddress.Loopback, 0);
        lSilentHost.Start();
        // Port 0 lets the system choose a free port; that port is written into the build
        // configuration so content requests go to this listener, which accepts connections but
        // never replies.
        ServerProcess.WriteBuildConfig(Engine.ResourceFolders[0], ((IPEndPoint)lSilentHost.LocalEndpoint).Port);

        LoadScene();
        Assert.True(Wait(() => DownloadScreen.Instance.IsScreenActive));
        // The skip button is hidden at first and only appears after a delay, for which RunUntil is
        // allowed a limit of 1000.
        Assert.False(DownloadScreen.Instance.m_SkipButtonRoot.activeSelf);
        Assert.True(Engine.RunUntil(() => DownloadScreen.Instance.m_SkipButtonRoot.activeSelf, 1000));
        UICamera.Click(DownloadScreen.Instance.m_SkipButtonRoot);

        Assert.True(Engine.RunUntil(() => Game.state == GameController.State.MainMenu, 100));
        // Skipping leaves Desert on the list of themes still to download.
        Assert.Contains("Desert", ThemeManager.Instance.GetThemesToDownload());
        Assert.False(ThemeManager.Instance.IsThemeDescriptorAvailable(EndlessThemeDescriptor.CreateTheme(1, 0, false)));
        int lSkipped;
        // The skip is counted in the user's settings, once for this single click.
        Assert.True(User.Instance.GetSetting("DownloadScreen.SkippedCount", out lSkipped));
        Assert.Equal(1, lSkipped);
        lSilentHost.Stop();
        NoException();
    }
}
