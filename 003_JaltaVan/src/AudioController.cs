/*
 * Keeps the sound-effect and music switches. Each combines an SDK-level override with the player's
 * saved settings and pushes changes to MusicBehaviour and the global AudioListener volume. Start
 * applies both values once; the setters persist and apply them when they change.
 */
using UnityEngine;

public class AudioController : SingletonMonoBehaviour<AudioController>
{
    /// <summary>
    /// Null until first read or set; from then on the cached value stands in for the saved setting.
    /// </summary>
    private bool? _sfxEnabled;
    public bool sfxEnabled 
    {
        get
        {
            // An Off or On setting from the SDK helper wins over the saved choice; only
            // GameSettings or any other value reads the saved one.
            switch (MyGamezSDKHelper.Instance.AudioSetting)
            {
                case MyGamezSDKHelper.eAudioSetting.Off: return false;
                case MyGamezSDKHelper.eAudioSetting.On: return true;
                case MyGamezSDKHelper.eAudioSetting.GameSettings: 
                default:
                
                    if (_sfxEnabled == null) {
                        bool b;
                        if (User.Instance.GetSetting("Sound", out b)) {
                            _sfxEnabled = b; }
                        else {
                            // A missing saved setting defaults to on.
                            _sfxEnabled = true; }    }
                    
                    return _sfxEnabled.Value;
            }
        }
        set 
        {
            // A null cache compares unequal to any bool, so the first assignment always saves and
            // applies.
            if (_sfxEnabled != value) {
                _sfxEnabled = value; 
                User.Instance.SetSetting("Sound", _sfxEnabled.Value);
                OnSfxChanged();    }
        }    
    }
    
    private bool? _musicEnabled;
    public bool musicEnabled 
    {
        get 
        {
            switch (MyGamezSDKHelper.Instance.AudioSetting)
            {
                case MyGamezSDKHelper.eAudioSetting.Off: return false;
                case MyGamezSDKHelper.eAudioSetting.On: return true;
                case MyGamezSDKHelper.eAudioSetting.GameSettings: 
                default:
                
                    if (_musicEnabled == null) {
                        bool b;
                        if (User.Instance.GetSetting("Music", out b)) {
                            _musicEnabled = b; }
                        else {
                            _musicEnabled = true; }    }
                    
                    return _musicEnabled.Value;
            }
        }
        
        set 
        {
            // Setting music resets the SDK override to GameSettings, even when the value does not
            // change, so the saved choice is used from now on.
            MyGamezSDKHelper.Instance.AudioSetting = MyGamezSDKHelper.eAudioSetting.GameSettings; // allow override
            
            if (_musicEnabled != value) {
                _musicEnabled = value; 
                User.Instance.SetSetting("Music", _musicEnabled.Value);
                // In the Endless state the choice is saved but not applied to MusicBehaviour here.
                if (GameController.Instance.state != GameController.State.Endless) // endless
                {
                    OnMusicChanged();    
                    MusicBehaviour.Instance.PauseMusic(true);
                }
            }
        }
    }
    
    private void OnMusicChanged()
    {
        MusicBehaviour.Instance.OnOff = musicEnabled;
    }
    
    private void OnSfxChanged()
    {
        bool lSfxEnabled = sfxEnabled;
        MusicBehaviour.Instance.SoundOnOff = lSfxEnabled;
        // Volume 0 on the listener mutes all audio in the scene, not just effects.
        AudioListener.volume = lSfxEnabled ? 1 : 0;
    }
    
    public void Start()
    {
        OnMusicChanged();
        OnSfxChanged();
    }
}
