using System;
using System.IO;
using BrivaRo.LorraNor;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

public class StartTests : EngineTest
{
    [Fact]
    public void LandingSceneLoadsTheRaceTrackWhoseBundleManagerGetsItsManifest()
    {
        Engine.DataPath = ProjectFolder;
        Scenes.Register();

        Engine.LoadScene(0);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<LandingSceneController>());
        Engine.Frames(10);

        Assert.Null(UnityEngine.Object.FindObjectOfType<LandingSceneController>());
        Assert.NotNull(AssetBundleManager.Instance.AssetBundleManifestObject);
        Assert.DoesNotContain(Engine.Logs, l => l.Key == LogType.Exception);
    }
}
