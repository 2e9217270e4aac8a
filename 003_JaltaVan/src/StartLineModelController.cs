/*
 * Plays a looping ambient clip for the start line, loading the clip by asset path through the
 * given theme context.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class StartLineModelController : MonoBehaviour
{
    [ResourceMan.ResManAsset("Audio")]
    public string m_AmbienceAudio;
    private AudioSource m_AudioSource;

    public void PlayAmbience(ResourceMan.Context lThemeContext)
    {
        // The AudioSource is fetched on each call; RequireComponent makes sure one is present.
        m_AudioSource = GetComponent<AudioSource>();
		AudioClip ambientClip = ResourceMan.ResMan.Instance.LoadObjectWithContext<AudioClip>(lThemeContext, m_AmbienceAudio);
        // A missing clip is logged, but playback is still attempted.
        if(ambientClip == null){Debug.LogError("Expected to find audio clip at: " + m_AmbienceAudio + " with theme context:" + lThemeContext, gameObject);}
        m_AudioSource.clip = ambientClip;
        m_AudioSource.loop = true;
        m_AudioSource.Play();
    }
}
