/*
 * The in-game debug console. Log messages go to the engine's log, and those meant for the console
 * are also kept in its history; the console holds the debug functions and toggles that scripts
 * add (an id of -1 adds a new entry, any other id replaces that entry) and the application data
 * lines it shows at the top. Show opens it.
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

    public static void Show()
    {
        s_Showing = true;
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
