/*
 * The in-game debug console. Log messages go to the engine's log, and those meant for the console
 * are also kept in its history; the console holds the debug functions and toggles that scripts
 * add (an id of -1 adds a new entry, any other id replaces that entry) and the application data
 * lines it shows at the top. Show opens it as an object whose children, one per entry, run the
 * entry when pressed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class MoonBug
{
    public enum ApplicationDataIndex
    {
        Build,
        Config,
    }

    public delegate void CustomFunctionCallback();

    private class LogEntry
    {
        public LogType type;
        public string message;
    }

    private class FunctionEntry
    {
        public int id;
        public string label;
        public CustomFunctionCallback callback;
    }

    private class ToggleEntry
    {
        public int id;
        public string label;
        public bool state;
        public Action<bool> callback;
    }

    private const int kMaxLogEntries = 500;

    private static readonly List<LogEntry> s_Log = new List<LogEntry>();
    private static readonly List<FunctionEntry> s_Functions = new List<FunctionEntry>();
    private static readonly List<ToggleEntry> s_Toggles = new List<ToggleEntry>();
    private static readonly Dictionary<int, string> s_ApplicationData = new Dictionary<int, string>();
    private static int s_NextId = 0;

    private const string kConsoleName = "MoonBug";
    private const string kCloseLabel = "Close";

    private static GameObject s_Console;

    private static bool s_Showing { get; set; }

    public static void Log(string lMessage, bool lToConsole = true)
    {
        Debug.Log(lMessage);
        AddLog(LogType.Log, lMessage, lToConsole);
    }

    public static void LogWarning(string lMessage, bool lToConsole = true)
    {
        Debug.LogWarning(lMessage);
        AddLog(LogType.Warning, lMessage, lToConsole);
    }

    public static void LogError(string lMessage, bool lToConsole = true)
    {
        Debug.LogError(lMessage);
        AddLog(LogType.Error, lMessage, lToConsole);
    }

    public static void LogException(Exception lException)
    {
        Debug.LogException(lException);
        AddLog(LogType.Exception, lException.ToString(), true);
    }

    public static int AddFunction(int lId, string lLabel, CustomFunctionCallback lCallback)
    {
        FunctionEntry lEntry = s_Functions.Find(e => e.id == lId);
        if (lEntry == null)
        {
            lEntry = new FunctionEntry { id = lId == -1 ? s_NextId++ : lId };
            s_Functions.Add(lEntry);
        }
        lEntry.label = lLabel;
        lEntry.callback = lCallback;
        return lEntry.id;
    }

    public static void RemoveFunction(int lId)
    {
        s_Functions.RemoveAll(e => e.id == lId);
    }

    public static int AddToggle(int lId, string lLabel, bool lState, Action<bool> lCallback)
    {
        ToggleEntry lEntry = s_Toggles.Find(e => e.id == lId);
        if (lEntry == null)
        {
            lEntry = new ToggleEntry { id = lId == -1 ? s_NextId++ : lId };
            s_Toggles.Add(lEntry);
        }
        lEntry.label = lLabel;
        lEntry.state = lState;
        lEntry.callback = lCallback;
        return lEntry.id;
    }

    public static void RemoveToggle(int lId)
    {
        s_Toggles.RemoveAll(e => e.id == lId);
    }

    public static void ApplicationData(int lIndex, string lText)
    {
        s_ApplicationData[lIndex] = lText;
    }

    /// <summary>
    /// Opens the console: an object named MoonBug with one child for each function and toggle,
    /// named by its label, that runs it when pressed, and a Close child; the lines it shows are
    /// logged.
    /// </summary>
    public static void Show()
    {
        s_Showing = true;
        if (s_Console == null)
        {
            s_Console = new GameObject(kConsoleName);
            UnityEngine.Object.DontDestroyOnLoad(s_Console);
        }
        for (int i = s_Console.transform.childCount - 1; i >= 0; i--)
        {
            UnityEngine.Object.DestroyImmediate(s_Console.transform.GetChild(i).gameObject);
        }
        foreach (string lText in s_ApplicationData.Values)
        {
            Debug.Log("[MoonBug] " + lText);
        }
        foreach (FunctionEntry lEntry in s_Functions)
        {
            AddEntry(lEntry.label, lEntry.id, false);
            Debug.Log("[MoonBug] Function: " + lEntry.label);
        }
        foreach (ToggleEntry lEntry in s_Toggles)
        {
            AddEntry(lEntry.label, lEntry.id, true);
            Debug.Log("[MoonBug] Toggle: " + lEntry.label + (lEntry.state ? " (on)" : " (off)"));
        }
        AddEntry(kCloseLabel, -1, false);
    }

    public static void Hide()
    {
        s_Showing = false;
        if (s_Console != null)
        {
            UnityEngine.Object.Destroy(s_Console);
        }
    }

    /// <summary>
    /// What pressing an entry of the console does: runs the function, or flips the toggle and
    /// tells its owner the new state.
    /// </summary>
    public static void Choose(int lId, bool lToggle)
    {
        if (!lToggle)
        {
            FunctionEntry lFunction = s_Functions.Find(e => e.id == lId);
            if (lFunction == null)
            {
                Hide();
                return;
            }
            Debug.Log("[MoonBug] Run: " + lFunction.label);
            lFunction.callback();
            return;
        }
        ToggleEntry lEntry = s_Toggles.Find(e => e.id == lId);
        if (lEntry != null)
        {
            lEntry.state = !lEntry.state;
            Debug.Log("[MoonBug] Toggle: " + lEntry.label + (lEntry.state ? " (on)" : " (off)"));
            lEntry.callback(lEntry.state);
        }
    }

    private static void AddEntry(string lLabel, int lId, bool lToggle)
    {
        GameObject lObject = new GameObject(lLabel);
        lObject.transform.parent = s_Console.transform;
        MoonBugEntry lEntry = lObject.AddComponent<MoonBugEntry>();
        lEntry.m_Id = lId;
        lEntry.m_Toggle = lToggle;
    }

    private static void AddLog(LogType lType, string lMessage, bool lToConsole)
    {
        if (!lToConsole)
        {
            return;
        }
        s_Log.Add(new LogEntry { type = lType, message = lMessage });
        if (s_Log.Count > kMaxLogEntries)
        {
            s_Log.RemoveAt(0);
        }
    }
}
