// Base of the tests that run the game as the start does: scene 0, then scene 1 as Start/Scenes
// builds it from the project's data; offline, unless a test points the client at a stand-in server.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

public abstract class SceneTest : EngineTest
{
    protected SceneTest()
    {
        Engine.DataPath = ProjectFolder;
        Scenes.Register();
        string lFolder = Path.Combine(Path.GetTempPath(), "GameTests", "offline", "Resources");
        Directory.CreateDirectory(lFolder);
        // No server listens on port 1: the client goes offline, and no bundle is downloaded.
        File.WriteAllText(Path.Combine(lFolder, "SelnoRelterDefinitions.asset"),
            "{\"m_Script\":\"EvneDor.SelnoRelterDefinitions\",\"SelnoRelters\":[{\"Name\":\"Default\",\"DevSeedAddresses\":[\"127.0.0.1:1\"],\"LiveSeedAddresses\":[]}]}");
        ServerProcess.WriteBuildConfig(lFolder, 1);
        Engine.ResourceFolders.Add(lFolder);
    }

    protected static GameController Game
    {
        get { return GameController.Instance; }
    }

    /// <summary>Loads scene 0 and runs until scene 1 is up.</summary>
    protected static void LoadScene()
    {
        Engine.LoadScene(0);
        Assert.True(Engine.RunUntil(() => Game != null, 10));
    }

    /// <summary>Loads the game and runs it, at the clock's pace, to the main menu.</summary>
    protected static void Boot()
    {
        LoadScene();
        Assert.True(Wait(() => Game.state == GameController.State.MainMenu));
    }

    /// <summary>Copies the bundles the content's host serves into the folder, as the host's data
    /// holds them and as the game keeps them once downloaded.</summary>
    protected static void CopyTheBundles(string lFolder)
    {
        string lBundles = Path.Combine(ProjectFolder, "stubs", "Server", "Data");
        foreach (string lFile in Directory.GetFiles(Path.Combine(lBundles, "AssetBundles"), "*", SearchOption.AllDirectories))
        {
            string lCopy = Path.Combine(lFolder, Path.GetRelativePath(lBundles, lFile));
            Directory.CreateDirectory(Path.GetDirectoryName(lCopy));
            File.Copy(lFile, lCopy, true);
        }
    }

    protected static void NoException()
    {
        Assert.DoesNotContain(Engine.Logs, l => l.Key == LogType.Exception);
    }

    /// <summary>From the main menu, a returning player's run until its HUD shows; what was logged
    /// before is the run's start's business, not the test's.</summary>
    protected static void StartRun()
    {
        Game.tutorialComplete = true;
        MainMenuScreen.Instance.Callback_StartGame();
        Assert.True(Engine.RunUntil(() => Game.state == GameController.State.Endless && HUDEndlessPage.Instance.IsScreenActive, 300));
        Engine.Logs.Clear();
    }

    /// <summary>The runner meets an obstacle of the tag, as its collision object reports it.</summary>
    protected static void Crash(string lTag = "ObstacleBreakable")
    {
        GameObject lObstacle = new GameObject(lTag);
        lObstacle.tag = lTag;
        lObstacle.layer = 8;
        HugoController.Instance.transform.Find("Collision").SendMessage("OnTriggerEnter", lObstacle.AddComponent<BoxCollider>());
        UnityEngine.Object.Destroy(lObstacle);
    }

    /// <summary>A swipe across the middle of the screen, over three frames.</summary>
    protected static void Swipe(float x, float y)
    {
        Vector2 lCentre = new Vector2(Screen.width / 2, Screen.height / 2);
        Engine.SetTouches(new Touch() { phase = TouchPhase.Began, position = lCentre });
        Engine.Frame();
        Engine.SetTouches(new Touch() { phase = TouchPhase.Moved, position = lCentre + new Vector2(x, y) });
        Engine.Frame();
        Engine.SetTouches(new Touch() { phase = TouchPhase.Ended, position = lCentre + new Vector2(x, y) });
        Engine.Frame();
        Engine.SetTouches();
    }

    /// <summary>Presses the button at the path below "UI Root".</summary>
    protected static void Click(string lPath)
    {
        UICamera.Click(GameObject.Find("UI Root").transform.Find(lPath).gameObject);
    }

    /// <summary>The texts a screen shows: its active labels and text meshes.</summary>
    protected static string[] Texts(UIScreen lScreen)
    {
        return Report.Texts(lScreen).ToArray();
    }
}
