// Stand-in for the engine's platform services: analytics and crash reporting send nothing (no
// service is set up), Java calls reach no Android runtime and return the type's default (the
// device's build names, android.os.Build's strings, read "unknown" as on a device that names
// none), and the download cache has nothing in it to clean.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        internal string m_ClassName;

        internal AndroidJavaObject()
        {
        }

        public T GetStatic<T>(string fieldName)
        {
            if (m_ClassName == "android.os.Build" && typeof(T) == typeof(string))
            {
                return (T)(object)"unknown";
            }
            return default(T);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return default(T);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return default(T);
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
            m_ClassName = className;
        }
    }

    public static class Caching
    {
        public static bool CleanCache()
        {
            return true;
        }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok = 0,
        NotInitialized = 1,
        AnalyticsDisabled = 2,
    }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            return AnalyticsResult.NotInitialized;
        }

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency)
        {
            return AnalyticsResult.NotInitialized;
        }

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
        {
            return AnalyticsResult.NotInitialized;
        }
    }
}

namespace UnityEngine.CrashLog
{
    public static class CrashReporting
    {
        public static void Init(string cloudProjectId, string appVersion, string userMetadata)
        {
        }
    }
}
