/*
 * Works out once, shortly after start, how much detail the device can afford. Desktop and editor
 * machines get the highest level; a mobile device is timed over a short run of frames after the
 * first few have settled, and its average frame time gives the level. Until then the level is
 * UNKNOWN; once decided, isComplete is set and onDetectionComplete fires.
 */
using System;
using System.Collections;
using UnityEngine;

public class PerformanceDetector : SingletonMonoBehaviour<PerformanceDetector>
{
    /// <summary>
    /// In rising order, so levels compare with &lt; and &gt;.
    /// </summary>
    public enum PerformanceLevel
    {
        UNKNOWN,
        LOW,
        MEDIUM,
        HIGH,
    }

    [SerializeField]
    private int m_SettleFrames = 5;
    [SerializeField]
    private int m_SampleFrames = 30;
    /// <summary>
    /// The longest average frame time, in seconds, still rated HIGH; and likewise MEDIUM.
    /// </summary>
    [SerializeField]
    private float m_HighFrameTime = 1f / 45f;
    [SerializeField]
    private float m_MediumFrameTime = 1f / 28f;

    public PerformanceLevel performanceLevel { get; private set; }

    public bool isComplete { get; private set; }

    public event Action onDetectionComplete;

    private void Start()
    {
        StartCoroutine(Detect());
    }

    private IEnumerator Detect()
    {
        for (int i = 0; i < m_SettleFrames; ++i)
        {
            yield return null;
        }
        float lStart = Time.realtimeSinceStartup;
        for (int i = 0; i < m_SampleFrames; ++i)
        {
            yield return null;
        }
        float lFrameTime = (Time.realtimeSinceStartup - lStart) / Mathf.Max(1, m_SampleFrames);

        if (!Application.isMobilePlatform)
        {
            performanceLevel = PerformanceLevel.HIGH;
        }
        else if (lFrameTime <= m_HighFrameTime)
        {
            performanceLevel = PerformanceLevel.HIGH;
        }
        else if (lFrameTime <= m_MediumFrameTime)
        {
            performanceLevel = PerformanceLevel.MEDIUM;
        }
        else
        {
            performanceLevel = PerformanceLevel.LOW;
        }
        Debug.Log(string.Format("[PerformanceDetector] {0} ({1:F1} ms a frame on {2})", performanceLevel, lFrameTime * 1000f, Application.platform));

        isComplete = true;
        if (onDetectionComplete != null)
        {
            onDetectionComplete();
        }
    }

    /// <summary>
    /// The Android SDK level of the device, or 0 on any other platform.
    /// </summary>
    public int androidApiVersion()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return 0;
        }
        using (AndroidJavaClass lVersion = new AndroidJavaClass("android.os.Build$VERSION"))
        {
            return lVersion.GetStatic<int>("SDK_INT");
        }
    }
}
