// Stand-in for the Google Analytics v3 plugin's tracker component: holds its settings, accepts
// sessions and hits and drops them.
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
    public enum DebugMode
    {
        ERROR,
        WARNING,
        INFO,
        VERBOSE,
    }

    public string productName;
    public string androidTrackingCode;
    public string IOSTrackingCode;
    public string otherTrackingCode;
    public string bundleIdentifier;
    public string bundleVersion;
    public DebugMode logLevel;

    public void StartSession()
    {
    }

    public void StopSession()
    {
    }

    public void Dispose()
    {
    }

    public void LogEvent(EventHitBuilder builder)
    {
    }

    public void LogTiming(TimingHitBuilder builder)
    {
    }
}
