// Stand-in for the Prime31 Flurry analytics plugin: accepts sessions and events and drops them.
using System.Collections.Generic;

namespace Prime31
{
    /// <summary>
    /// The real plugin hands each of these calls to the native Flurry SDK.
    /// </summary>
    public static class FlurryAnalytics
    {
        public static void startSession(string apiKey)
        {
        }

        public static void logEvent(string eventName, bool isTimed)
        {
        }

        public static void logEvent(string eventName, Dictionary<string, string> parameters)
        {
        }

        public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed)
        {
        }

        public static void endTimedEvent(string eventName, Dictionary<string, string> parameters)
        {
        }

        public static void setAge(int age)
        {
        }
    }
}
