/*
 * Gives each shop screen one static instance, claimed in Awake or found lazily under the scene
 * object named "UI Root", as UISingletonScreen does for the other screens.
 */
using UnityEngine;

public abstract class ShopBaseSingleton<T> : ShopBase where T : class
{
    private static T m_Instance;

    public static T Instance
    {
        get
        {
            if (m_Instance == null)
            {
                GameObject rootGO = GameObject.Find("UI Root");
                if (rootGO != null)
                {
                    // Inactive children are searched too, so a hidden shop can still be found.
                    T[] goArray = rootGO.GetComponentsInChildren<T>(true);
                    if (goArray.Length > 0)
                    {
                        m_Instance = goArray[0];
                    }
                }
            }
            return m_Instance;
        }
    }

    public override void Awake()
    {
        base.Awake();
        // A second copy logs a warning and keeps the first as the instance.
        if ((m_Instance as Object) != null && m_Instance != (this as T))
        {
            Debug.LogWarning(string.Format("[Singleton]{0}.Awake DEFINED", GetType().Name));
            return;
        }
        m_Instance = this as T;
        if (transform.parent == null)
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}
