/*
 * Tests clips that play themselves on AudioSources found under the AudioPoolManager. The
 * constructor creates that manager, places an AudioListener under it and steps one frame before
 * any test runs. Time passes only through Engine.Frames, so clip ends and play delays are checked
 * a counted number of frames apart.
 */
using UnityEngine;
using UnityEngine.Host;
using Xunit;

public class AudioPoolTests : EngineTest
{
    readonly AudioPoolManager m_Manager;

    public AudioPoolTests()
    {
        m_Manager = Create<AudioPoolManager>("AudioPoolManager");
        Create<AudioListener>("Listener").transform.parent = m_Manager.transform;
        Engine.Frame();
    }

    static AudioPoolClip Clip(string name, float seconds)
    {
        // Samples are seconds times 1000 at 1000 Hz with one channel, so the clip lasts the given
        // seconds: for example, Clip("Coin", 0.5f) makes 500 samples, which is half a second.
        return new AudioPoolClip() { m_Clip = AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false), m_Volume = 0.3f, m_Pitch = 1.2f };
    }

    [Fact]
    public void PooledClipPlaysOnAnIdleSourceThatIsReusedOnceTheClipEnds()
    {
        AudioPoolClip lClip = Clip("Coin", 0.5f);
        AudioSource lSource = lClip.PlayClip();

        Assert.True(lSource.isPlaying);
        Assert.Same(lClip.m_Clip, lSource.clip);
        Assert.Equal(0.3f, lSource.volume);
        Assert.Equal(1.2f, lSource.pitch);
        Assert.NotSame(lSource, Clip("Jump", 0.5f).PlayClip());

        Engine.Frames(30);
        Assert.False(lSource.isPlaying);
        Assert.Same(lSource, Clip("Land", 0.5f).PlayClip());
    }

    [Fact]
    public void RandomClipPlaysOneOfItsClips()
    {
        AudioPoolRandomClip lRandom = new AudioPoolRandomClip() { m_Clips = new[] { Clip("A", 1f), Clip("B", 1f), Clip("C", 1f) } };

        AudioSource lSource = lRandom.PlayClip();

        Assert.Contains(lRandom.m_Clips, c => c.m_Clip == lSource.clip);
        lRandom.Stop();
        Assert.False(lSource.isPlaying);
    }

    [Fact]
    public void TimedClipWaitsForItsDelay()
    {
        AudioPoolRandomClip lRandom = new AudioPoolRandomClip() { m_Clips = new[] { Clip("Late", 5f) } };

        lRandom.PlayClipTimed(0.5f);
        Engine.Frames(10);
        Assert.DoesNotContain(m_Manager.GetComponentsInChildren<AudioSource>(), s => s.isPlaying);

        Engine.Frames(10);
        Assert.Contains(m_Manager.GetComponentsInChildren<AudioSource>(), s => s.isPlaying);
    }

    [Fact]
    public void FullPoolDropsTheSoundAndLoopsHoldTheirSource()
    {
        AudioPoolClip lLoop = Clip("Music", 0.1f);
        lLoop.m_Loop = true;
        for (int i = 0; i < 16; i++)
        {
            Assert.NotNull(lLoop.PlayClip());
        }

        Engine.Frames(30);
        // Sixteen looping plays still hold their sources after 30 frames, so an extra sound gets
        // no source and PlayClip returns null.
        Assert.Null(Clip("Extra", 1f).PlayClip());
    }
}
