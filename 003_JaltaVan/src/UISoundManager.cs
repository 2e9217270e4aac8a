/*
 * The interface's sounds by name. Each entry of the list pairs a name, as buttons give it in
 * UIFFPlaySound, with the clips to pick from; an unknown name has no sound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UISoundManager : SingletonMonoBehaviour<UISoundManager>
{
    [Serializable]
    public class UISound
    {
        public string m_Name;
        public AudioPoolRandomClip m_Sound;
    }

    [SerializeField]
    private List<UISound> m_Sounds = new List<UISound>();

    private Dictionary<string, AudioPoolRandomClip> m_SoundsByName;

    public AudioPoolRandomClip GetSound(string pName)
    {
        if (m_SoundsByName == null)
        {
            m_SoundsByName = new Dictionary<string, AudioPoolRandomClip>();
            for (int i = 0; i < m_Sounds.Count; ++i)
            {
                m_SoundsByName[m_Sounds[i].m_Name] = m_Sounds[i].m_Sound;
            }
        }
        AudioPoolRandomClip lSound;
        if (!m_SoundsByName.TryGetValue(pName, out lSound))
        {
            Debug.LogWarning("[UISoundManager] No sound named " + pName);
        }
        return lSound;
    }
}
