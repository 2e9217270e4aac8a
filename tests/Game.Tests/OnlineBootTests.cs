using System.Collections.Generic;
using System.IO;
using UnityEngine.Host;
using UnityEngine;
using Xunit;

public class OnlineBootTests : SceneTest, IClassFixture<ServerProcess>
{
    readonly ServerProcess m_Server;

    public OnlineBootTests(ServerProcess lServer)
    {
        m_Server = lServer;
        lServer.PointClientHere();
    }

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
        File.WriteAllText(Path.Combine(m_Server.DataFolder, "GenericConfiguration.json"), "{\"DailyRewards\": [\"Gem:9\"]}");
        LoadScene();
        Engine.Frame();

        Assert.StartsWith("Coin:100,", DailyRewards());
        Assert.True(Wait(() => DailyRewards() == "Gem:9"));
    }
}
