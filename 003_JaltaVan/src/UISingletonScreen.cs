/*
 * Gives each UIScreen subclass one static instance, claimed in Awake or found lazily under the
 * scene object named "UI Root".
 */
using UnityEngine;

// Singleton pattern. Using object derived from
// this define an unique instance accessible through Instance property
public class UISingletonScreen<T> : UIScreen where T:class {
    private static T m_Instance;
    protected GameObject m_GameObject;
    protected Transform m_Transform;
    public static T Instance {
        get {
            if (m_Instance == null) {
                GameObject rootGO = GameObject.Find("UI Root");
                if (rootGO != null) {
                    // Passing true also searches inactive children, so a hidden screen can still
                    // be found.
                    T[] goArray = rootGO.GetComponentsInChildren<T>(true);
                    if (goArray.Length > 0) {
                        m_Instance = goArray[0];
                    }
                }
            }
            return m_Instance;
        }
    }

    public override void Awake() {
        base.Awake();
        // A second copy logs a warning and keeps the first as the instance.
        if ((m_Instance as Object) != null && m_Instance != (this as T)) {
            Debug.LogWarning(string.Format("[Singleton]{0}.Awake DEFINED", GetType().Name));
            return;
        }
        m_Instance = this as T;
        m_Transform = transform;
        m_GameObject = gameObject;
        // Only root objects are kept across scene loads, since a child moves with its parent.
        if (m_Transform.parent == null) {
            DontDestroyOnLoad(this.gameObject);
        }
    }
}
