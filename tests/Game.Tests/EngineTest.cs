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

    protected EngineTest()
    {
        Engine.Reset();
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

    protected static T Create<T>(string name) where T : Component
    {
        return new GameObject(name).AddComponent<T>();
    }
}
