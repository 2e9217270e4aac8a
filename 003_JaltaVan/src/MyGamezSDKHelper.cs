/*
 * Provides the audio mode that AudioController checks before the player's saved settings, and a
 * fixed operator name. The serialized debug fields let the inspector hold test values.
 */
using UnityEngine;

public class MyGamezSDKHelper : SingletonMonoBehaviour<MyGamezSDKHelper>
{
    // -- Testing --
    [Header("-Testing-")]
    public string debugOperator;

    [SerializeField] private bool debugAudioOverrideEnabled;
    [SerializeField] private eAudioSetting debugAudioOverride = eAudioSetting.GameSettings;
    // -- Testing --

    public enum eAudioSetting {Off, On, GameSettings, Unknown};
    /// <summary>
    /// Unknown marks a value not yet chosen. The getter turns it into GameSettings, so reads never
    /// return Unknown.
    /// </summary>
    private eAudioSetting m_AudioSetting = eAudioSetting.Unknown;
    public eAudioSetting AudioSetting {
        get {
            if (m_AudioSetting == eAudioSetting.Unknown) {
                AudioSetting = eAudioSetting.GameSettings; }
            return m_AudioSetting; }
        set {
            m_AudioSetting = value; }
    }

    /// <summary>
    /// Always returns the same string as Operators.None.
    /// </summary>
    public string GetOperator()
    {
        return "None";
    }

    public void OnApplicationPause(bool pause)
    {
    }

    public void OnApplicationQuit()
    {
    }

    /// <summary>
    /// String constants for the operator names the helper can report.
    /// </summary>
    public class Operators
    {
        public const string None = "None";
        public const string Evaluation = "Evaluation";
        public const string ChinaMobile = "ChinaMobile";
        public const string ChinaTelecom = "ChinaTelecom";
        public const string ChinaUnicom = "ChinaUnicom";
    }
}
