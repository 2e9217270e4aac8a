/*
 * Plays either background music or ambient tracks on one AudioSource, switching with fades driven
 * from Update. Setting playing or PlayingAmbient only queues a track and raises a switch flag.
 * Update then fades the current clip to zero and stops it, and PlayQueuedMusic loads the queued
 * clip from m_Music or m_Ambient, indexed by the enum value. OnOff picks music or ambient as the
 * active channel, SoundOnOff mutes ambient, and PauseMusic fades to a pause or fades back in.
 */
using UnityEngine;

public class MusicBehaviour : SingletonMonoBehaviour<MusicBehaviour>
{
	#region Enum

	/// <summary>
	/// Values from 0 are indices into m_Music; None means nothing queued and is never used as an
	/// index.
	/// </summary>
	public enum Music
	{
		None = -1,
		Menu = 0,
		Transition = 1,
        Boss = 2,
        Theme0 = 3,
        Theme1 = 4

    }

    /// <summary>
    /// Values from 0 are indices into m_Ambient; None means nothing queued.
    /// </summary>
    public enum eAmbient
    {
        None = -1,
        Menu = 0,
        Transition = 1,
        Boss = 2,
        Theme0 = 3,
        Theme1 = 4
    }

    private enum eMusicState
    {
        Off = 0,
        Ambient,
        Music
    }

    private enum ePauseState
    {
        /// <summary>
        /// FaneIn ramps volume up to m_VolumeMax, FadeOut ramps down and then pauses, Normal leaves
        /// volume alone; Update only acts on these when no track switch is pending.
        /// </summary>
        FaneIn = 0,
        Normal,
        FadeOut
    }

	#endregion
	#region Public Data Members
    public AudioPoolClip[] m_Music;
    public AudioPoolClip[] m_Ambient;
	#endregion
	#region Private Data Members

    private Music m_QueuedMusic = Music.None;
    private Music m_CurrentMusic = Music.None;
    private eAmbient m_CurrentAmbient = eAmbient.None;
    private eAmbient m_QueuedAmbient = eAmbient.None;

	private AudioSource m_MusicSource;
	/// <summary>
	/// Current fade level, applied to the source through MusicVolume.
	/// </summary>
	private float m_Volume;
	/// <summary>
	/// Target level for a fade in, taken from the clip entry being played.
	/// </summary>
	private float m_VolumeMax;
	/// <summary>
	/// True while a switch to m_QueuedMusic is pending; PlayQueuedMusic clears it when the new clip
	/// starts.
	/// </summary>
	private bool m_PlayOtherMusic;
    private bool m_PlayOtherAmbient;
    private eMusicState m_MusicState;

    private bool m_MusicOn = true;
    private bool m_SoundOn = true;

	public float m_FadeoutTime = 1f;

    private ePauseState m_PauseState = ePauseState.Normal;

	#endregion
	#region Properties

    public Music playing
    {
        get { return m_CurrentMusic; }
        set
        {
            // Setting the current track with no switch pending does nothing, so it doesn't
            // restart; while a switch is pending, any value overwrites the queue.
            if (m_CurrentMusic != value || m_PlayOtherMusic)
            {
                m_PlayOtherMusic = true;
                m_QueuedMusic = value;
            }
        }
    }

    public eAmbient PlayingAmbient
    {
        get { return m_CurrentAmbient; }
        set
        {
            if (m_CurrentAmbient != value || m_PlayOtherAmbient)
            {
                m_PlayOtherAmbient = true;
                m_QueuedAmbient = value;
            }
        }
    }

    public bool OnOff
    {
        get { return m_MusicOn; }
        set 
        { 
            m_MusicOn = value;

            if (m_MusicSource != null)
            {
                // Music turned off: volume is reapplied, which gives zero if sound is also off,
                // and ambient is queued, either the one already queued or the current one again so
                // it restarts.
                if (!m_MusicOn)
                {
                    MusicVolume();

                    //Play Ambient
                    if (m_QueuedAmbient != eAmbient.None)
                    {
                        m_PlayOtherAmbient = true;
                        PlayingAmbient = m_QueuedAmbient;
                    }
                    else
                    {
                        m_PlayOtherAmbient = true;
                        m_QueuedAmbient = m_CurrentAmbient;
                    }
                }
                else
                {
                    //Play Music
                    if (m_QueuedMusic != Music.None)
                    {
                        // Music turned on: the queued track plays if set, otherwise the current
                        // track is queued again; Update fades out the playing ambient first.
                        m_PlayOtherMusic = true;
                    }
                    else
                    {
                        m_PlayOtherMusic = true;
                        m_QueuedMusic = m_CurrentMusic;
                    }

                    // With sound off the ambient was playing at zero volume, so it is stopped at
                    // once instead of faded.
                    if (!m_SoundOn)
                    {
                        m_MusicSource.Stop();
                    }
                }
            }
        }
    }

    public bool SoundOnOff
    {
        set
        {
            m_SoundOn = value;

            // With music on, m_SoundOn doesn't affect what is heard; with music off it decides
            // whether ambient is audible.
            if (m_MusicOn)
            {
                m_MusicState = eMusicState.Music;
            }

            else
            {
                MusicVolume();

                if (value)
                {
                    m_MusicState = eMusicState.Ambient;
                }
                else
                {
                    m_MusicState = eMusicState.Off;
                }
            }
            
        }
    }

    float FadeDeltaTime
    {
        // Step per frame so a full change of 1.0 takes m_FadeoutTime seconds; with 1 s and a 0.02
        // s frame the step is 0.02. Unscaled time keeps fades running when the time scale is 0.
        get { return (1f / m_FadeoutTime) * Time.unscaledDeltaTime; }
    }

    #endregion

    #region Functions

    public override void Awake()
    {
        base.Awake();
        m_MusicSource = GetComponent<AudioSource>();
    }

    void Update()
    {
        // Only the active channel's switch flag counts: fade the playing clip down, and once
        // nothing is playing start the queued one.
        if ((m_MusicOn && m_PlayOtherMusic) || (!m_MusicOn && m_PlayOtherAmbient))
        {
            if (m_MusicSource.isPlaying)
            {
                m_Volume -= FadeDeltaTime;

                if (m_Volume > 0)
                {
                    MusicVolume();
                }
                else
                {
                    m_Volume = 0;
                    // Stopping makes isPlaying false, so a later frame reaches PlayQueuedMusic.
                    m_MusicSource.Stop();
                }
            }
            else
            {
                PlayQueuedMusic();
            }
        }
        else
        { 
            switch (m_PauseState)
            {
                case ePauseState.FaneIn:
                    m_Volume += FadeDeltaTime;
                    if (m_Volume >= m_VolumeMax)
                    {
                        m_Volume = m_VolumeMax;
                        m_PauseState = ePauseState.Normal;
                    }

                    MusicVolume();

                    break;

                case ePauseState.FadeOut:
                    m_Volume -= FadeDeltaTime;
                    if (m_Volume <= 0)
                    {
                        m_Volume = 0f;
                        // Pause keeps the playback position so PauseMusic(false) can resume with
                        // Play.
                        m_MusicSource.Pause();
                        m_PauseState = ePauseState.Normal;
                    }

                    MusicVolume();

                    break;
            }
        }
    }

    void PlayQueuedMusic()
    {
        if (m_MusicOn)
        {
            if (m_QueuedMusic != Music.None)
            {
                // Music always fades in from zero up to the clip's configured volume.
                m_PauseState = ePauseState.FaneIn;

                m_MusicSource.ignoreListenerVolume = true;
                m_MusicSource.clip = m_Music[(int)m_QueuedMusic].m_Clip;
                m_MusicSource.loop = m_Music[(int)m_QueuedMusic].m_Loop;
                m_Volume = 0;
                m_VolumeMax = m_Music[(int)m_QueuedMusic].m_Volume;
                MusicVolume();
                // Playback is scheduled half a second ahead on the DSP clock.
                m_MusicSource.PlayScheduled(AudioSettings.dspTime + 0.5);

                m_CurrentMusic = m_QueuedMusic;
                m_QueuedMusic = Music.None;
                // Both switch flags are cleared; the other channel's queued value stays, and OnOff
                // re-arms it when channels swap.
                m_PlayOtherMusic = false;
                m_PlayOtherAmbient = false;
            }
        }
        else
        {
            if (m_QueuedAmbient != eAmbient.None)
            {
                // Ambient starts straight at its configured volume with no fade in.
                m_PauseState = ePauseState.Normal;

                m_MusicSource.ignoreListenerVolume = true;
                m_MusicSource.clip = m_Ambient[(int)m_QueuedAmbient].m_Clip;
                m_MusicSource.loop = m_Ambient[(int)m_QueuedAmbient].m_Loop;
                m_Volume = m_Ambient[(int)m_QueuedAmbient].m_Volume;
                m_VolumeMax = m_Volume;
                MusicVolume();
                m_MusicSource.PlayScheduled(AudioSettings.dspTime + 0.5);

                m_CurrentAmbient = m_QueuedAmbient;
                m_QueuedAmbient = eAmbient.None;
                m_PlayOtherAmbient = false;
                m_PlayOtherMusic = false;
            }
        }
    }

    public void PauseMusic(bool lPause)
    {
        if (m_MusicSource != null)
        {
            if (lPause)
            {
                m_PauseState = ePauseState.FadeOut;
            }
            else
            {
                // Play resumes a paused clip at its position, and FaneIn ramps volume up from
                // wherever the fade out left it.
                m_MusicSource.Play();
                m_PauseState = ePauseState.FaneIn;
            }
        }
    }

    void MusicVolume()
    {
        // Sound off mutes only the ambient channel; music volume ignores m_SoundOn.
        if (!m_MusicOn)
        {
            if (m_SoundOn)
            {
                m_MusicSource.volume = m_Volume;
            }
            else
            {
                m_MusicSource.volume = 0f;
            }
        }
        else
        {
            m_MusicSource.volume = m_Volume;
        }
    }

    
    #endregion
}
