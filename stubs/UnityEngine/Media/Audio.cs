// Stand-in for the engine's audio: no sound is made, but a source plays for its clip's length on
// the player loop's clock, so isPlaying turns false when a clip would have ended.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float m_Length;

        public float length
        {
            get { return m_Length; }
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip lClip = new AudioClip();
            lClip.name = name;
            lClip.m_Length = (float)lengthSamples / frequency;
            return lClip;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        bool m_Playing;
        double m_StartTime;
        double m_OneShotEnd;
        float m_PausedAt = -1f;

        public AudioClip clip { get; set; }
        /// <summary>
        /// The volume is stored exactly as set in this stub, whereas Unity clamps it to the range 0
        /// to 1.
        /// </summary>
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool ignoreListenerVolume { get; set; }
        public float maxDistance { get; set; } = 500f;

        static double Now
        {
            get { return AudioSettings.dspTime; }
        }

        public float time
        {
            get { return m_Playing ? (m_PausedAt >= 0f ? m_PausedAt : (float)(Now - m_StartTime) * Mathf.Abs(pitch)) : 0f; }
            set { m_StartTime = Now - value / Mathf.Max(Mathf.Abs(pitch), 0.0001f); }
        }

        public bool isPlaying
        {
            get
            {
                if (Now < m_OneShotEnd)
                {
                    return true;
                }
                if (!m_Playing || m_PausedAt >= 0f || clip == null || Now < m_StartTime)
                {
                    return false;
                }
                return loop || time < clip.length;
            }
        }

        public void Play()
        {
            PlayScheduled(Now);
        }

        public void PlayScheduled(double time)
        {
            m_Playing = clip != null;
            m_StartTime = time;
            m_PausedAt = -1f;
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip != null)
            {
                m_OneShotEnd = System.Math.Max(m_OneShotEnd, Now + clip.length);
            }
        }

        public void Pause()
        {
            if (m_Playing && m_PausedAt < 0f)
            {
                m_PausedAt = time;
            }
        }

        public void Stop()
        {
            m_Playing = false;
            m_OneShotEnd = 0;
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public static class AudioSettings
    {
        public static double dspTime
        {
            // Unity derives dspTime from the samples its audio system has processed, but this stub
            // returns the realtime clock instead.
            get { return Time.realtimeSinceStartup; }
        }
    }
}
