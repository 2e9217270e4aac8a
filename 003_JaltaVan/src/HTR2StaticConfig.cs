/*
 * Keeps one scene-wide instance of this config: the first object to wake is stored as Instance,
 * later ones only log a warning, and a root-level object is kept across scene loads.
 */
using UnityEngine;
using FFCloudUserPrizes.Common;
using EvneDor.Chance;

public class HTR2StaticConfig : FuzzNetStaticConfig< HTR2StaticConfig >
{
    private static HTR2StaticConfig m_Instance = null;
    public static HTR2StaticConfig Instance
    {
        get { return m_Instance; }
    }

    #region Unity Events

    public virtual void Awake()
    {
        if (null != m_Instance && this != m_Instance)
        {
            Debug.LogWarning(string.Format("[Singleton]{0}.Awake DEFINED", this.GetType().Name));
            return;
        }

        m_Instance = this;

        // This mean the game object has been set to DontDestroyOnLoad
        if (transform == transform.root)
        {
            DontDestroyOnLoad(gameObject);
        }
    }
    #endregion

}
