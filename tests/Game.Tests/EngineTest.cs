// Base of the tests: a fresh player for each test, reading the test data under Data/ as the
// project's folder, with saved data in a folder of its own.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest : IDisposable
{
    protected static readonly string DataFolder = Path.Combine(AppContext.BaseDirectory, "Data");

    public static string ProjectFolder
    {
        get
        {
            string lFolder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(lFolder, "Game.sln")))
            {
                lFolder = Path.GetDirectoryName(lFolder);
            }
            return lFolder;
        }
    }

    protected EngineTest()
    {
        Engine.Reset();
        Engine.ResourceFolders.Clear();
        Engine.LogToConsole = false;
        Engine.DataPath = DataFolder;
        Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "GameTests", Guid.NewGuid().ToString("N"));
    }

    public void Dispose()
    {
        Engine.Reset();
    }

    protected static string[] Errors
    {
        get { return Engine.Logs.Where(l => l.Key == LogType.Error || l.Key == LogType.Exception).Select(l => l.Value).ToArray(); }
    }

    /// <summary>Runs frames at the pace of the clock until the condition holds, for up to ten seconds.</summary>
    protected static bool Wait(Func<bool> lCondition)
    {
        System.Diagnostics.Stopwatch lClock = System.Diagnostics.Stopwatch.StartNew();
        while (!lCondition())
        {
            if (lClock.Elapsed.TotalSeconds > 10)
            {
                return false;
            }
            Engine.Frame();
            System.Threading.Thread.Sleep(2);
        }
        return true;
    }

    protected static T Create<T>(string name) where T : Component
    {
        return new GameObject(name).AddComponent<T>();
    }
}
