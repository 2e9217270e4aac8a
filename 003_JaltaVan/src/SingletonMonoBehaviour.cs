/*
 * Gives a MonoBehaviour class one scene instance, claimed in Awake. Before any Awake has run,
 * Instance looks for an active one in the scene; it never creates one, so it may be null.
 */
using UnityEngine;

public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
{
    private static T m_Instance;
    protected Transform m_Transform;

    public static T Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = FindObjectOfType<T>();
            }
            return m_Instance;
        }
    }

    public virtual void Awake()
    {
        // A second copy logs a warning and keeps the first as the instance.
        if (m_Instance != null && m_Instance != this)
        {
            Debug.LogWarning(string.Format("[Singleton]{0}.Awake DEFINED", GetType().Name));
            return;
        }
        m_Instance = (T)this;
        m_Transform = transform;
    }
}
