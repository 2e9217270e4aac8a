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

    /// <summary>A static field of the game's classes, with its value and the items of a static
    /// collection, as they were before any test ran.</summary>
    class Static
    {
        public FieldInfo m_Field;
        public object m_Value;
        public List<object> m_Items;
    }

    static readonly List<Static> s_Statics = TakeStatics();

    protected EngineTest()
    {
        Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "GameTests", Guid.NewGuid().ToString("N"));
        Engine.Reset();
        RestoreStatics();
        Engine.ResourceFolders.Clear();
        Engine.LogToConsole = false;
        Engine.DataPath = DataFolder;
        // No Facebook account is named for the sign-in stand-in unless a test names one.
        Environment.SetEnvironmentVariable("FACEBOOK_USER_ID", null);
    }

    static List<Static> TakeStatics()
    {
        // A class's static initialiser may read saved data: a fresh player has none.
        Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "GameTests", Guid.NewGuid().ToString("N"));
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
        List<Static> lStatics = new List<Static>();
        foreach (FieldInfo lField in lTypes.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
        {
            if (!lField.IsLiteral)
            {
                object lValue = lField.GetValue(null);
                bool lCollection = lValue is System.Collections.IEnumerable && !(lValue is string) && !(lValue is Array) && lValue.GetType().GetMethod("Clear", Type.EmptyTypes) != null;
                lStatics.Add(new Static() { m_Field = lField, m_Value = lValue, m_Items = lCollection ? ((System.Collections.IEnumerable)lValue).Cast<object>().ToList() : null });
            }
        }
        return lStatics;
    }

    /// <summary>Gives the game's classes back the static state they had before any test, as a new
    /// start of the player would: what a test's scene left in static fields and collections goes.</summary>
    static void RestoreStatics()
    {
        foreach (Static lStatic in s_Statics)
        {
            if (!lStatic.m_Field.IsInitOnly)
            {
                lStatic.m_Field.SetValue(null, lStatic.m_Value);
            }
            if (lStatic.m_Items != null)
            {
                Type lType = lStatic.m_Value.GetType();
                lType.GetMethod("Clear", Type.EmptyTypes).Invoke(lStatic.m_Value, null);
                MethodInfo lAdd = lType.GetMethod("Add", lType.GetGenericArguments()) ?? lType.GetMethod("Enqueue") ?? lType.GetMethod("Push");
                // A stack gives its items top first: pushed back from the bottom.
                foreach (object lItem in lAdd.Name == "Push" ? Enumerable.Reverse(lStatic.m_Items) : lStatic.m_Items)
                {
                    Type lItemType = lItem.GetType();
                    lAdd.Invoke(lStatic.m_Value, lAdd.GetParameters().Length == 2
                        ? new[] { lItemType.GetProperty("Key").GetValue(lItem), lItemType.GetProperty("Value").GetValue(lItem) } : new[] { lItem });
                }
            }
        }
    }

    /// <summary>Quits the game and gives its classes back the static state they started with, as a
    /// player closing the game does; the saved data stays for the next start.</summary>
    protected static void Restart()
    {
        Engine.Quit();
        Engine.Reset();
        RestoreStatics();
    }

    public void Dispose()
    {
        Engine.Reset();
    }

    protected static string[] Errors
    {
        get { return Engine.Logs.Where(l => l.Key == LogType.Error || l.Key == LogType.Exception).Select(l => l.Value).ToArray(); }
    }

    /// <summary>Runs frames at the pace of the clock until the condition holds, for up to thirty seconds
    /// and three thousand frames: on a machine too busy to run those frames in that time (a test
    /// host's cold start on a busy machine can take most of it), for as long as the frames take.</summary>
    protected static bool Wait(Func<bool> lCondition)
    {
        System.Diagnostics.Stopwatch lClock = System.Diagnostics.Stopwatch.StartNew();
        for (int lFrames = 0; !lCondition(); lFrames++)
        {
            if (lClock.Elapsed.TotalSeconds > 30 && lFrames > 3000)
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
