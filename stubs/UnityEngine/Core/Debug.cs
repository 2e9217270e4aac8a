// Stand-in for the engine's Debug log: every message goes to the player loop's log (Engine.Logs)
// and, unless switched off, to the console.
using System;
using UnityEngine.Host;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public static class Debug
    {
        internal static void Write(LogType type, object message)
        {
            string lText = message == null ? "Null" : message.ToString();
            Engine.Logs.Add(new System.Collections.Generic.KeyValuePair<LogType, string>(type, lText));
            if (Engine.LogToConsole)
            {
                Console.WriteLine((type == LogType.Log ? "" : "[" + type + "] ") + lText);
            }
        }

        public static void Log(object message)
        {
            Write(LogType.Log, message);
        }

        /// <summary>
        /// The context object is ignored in this stub; Unity uses it to link the message to that
        /// object in the editor.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Write(LogType.Log, message);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, message);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message);
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, message);
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception);
        }

        public static void LogException(Exception exception, Object context)
        {
            Write(LogType.Exception, exception);
        }

        /// <summary>
        /// Does nothing in this stub; in Unity it pauses the editor.
        /// </summary>
        public static void Break()
        {
        }
    }
}

namespace UnityEngine
{
    public class UnityException : System.Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }
}
