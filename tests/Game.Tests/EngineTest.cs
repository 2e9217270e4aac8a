// Base of the tests: a fresh player for each test, reading the test data under Data/ as the
// project's folder, with saved data in a folder of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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
        // Before the statics are touched: a class's static constructor may read saved data.
        Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "GameTests", Guid.NewGuid().ToString("N"));
        ForgetStatics();
        // The player's identity is saved data too: a fresh player has none yet.
        typeof(EvneDor.AnonymousIdentifierManager).GetField("_anonymousIdentifier", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        Engine.ResourceFolders.Clear();
        Engine.LogToConsole = false;
        Engine.DataPath = DataFolder;
    }

    /// <summary>Makes the game's classes forget the objects of the scenes before, as a new start of
    /// the player would: static references to objects and listeners dropped, static lists and
    /// maps of objects emptied.</summary>
    static void ForgetStatics()
    {
        List<Type> lTypes = new List<Type>();
        foreach (Type lType in typeof(GameController).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
        {
            for (Type lClass = lType; lClass != null && lClass.Assembly == lType.Assembly; lClass = lClass.BaseType)
            {
                if (!lTypes.Contains(lClass))
                {
                    lTypes.Add(lClass);
                }
            }
        }
        foreach (FieldInfo lField in lTypes.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
        {
            object lValue = lField.IsLiteral ? null : lField.GetValue(null);
            Type[] lArguments = lValue == null ? new Type[0] : lValue.GetType().GetGenericArguments();
            if ((lValue is UnityEngine.Object || lValue is Delegate) && !lField.IsInitOnly)
            {
                lField.SetValue(null, null);
            }
            else if ((lValue is System.Collections.IList && !(lValue is Array) || lValue is System.Collections.IDictionary)
                && lArguments.Any(a => typeof(UnityEngine.Object).IsAssignableFrom(a)))
            {
                lValue.GetType().GetMethod("Clear").Invoke(lValue, null);
            }
        }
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
