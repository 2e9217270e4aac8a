/*
 * Implements Unity's ILogHandler by formatting each message with string.Format and forwarding it
 * to the static MoonBug logger; the context object is not passed on.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class MoonbugLogHandler : ILogHandler
{
    public void LogException(Exception exception, Object context)
    {
        MoonBug.LogException(exception);

    }

    public void LogFormat(LogType logType, Object context, string format, params object[] args)
    {
        switch (logType)
        {
                case (LogType.Log):
                MoonBug.Log(string.Format(format, args));
                break;

                case (LogType.Warning):
                MoonBug.LogWarning(string.Format(format, args));
                break;

                case (LogType.Error):
                MoonBug.LogError(string.Format(format, args));
                break;

                // Exception-type messages are wrapped in a new Exception so they reach
                // MoonBug.LogException, while asserts go through LogError.
                case (LogType.Exception):
                MoonBug.LogException(new Exception(string.Format(format, args)));
                break;

                case (LogType.Assert):
                MoonBug.LogError(string.Format(format, args));
                break;

        }
    }

}
