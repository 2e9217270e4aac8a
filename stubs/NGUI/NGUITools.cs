// Stand-in for NGUI's NGUITools: adding prefab copies under a parent, finding a component up the
// hierarchy, and the screen size.
using UnityEngine;

public static class NGUITools
{
    public static Vector2 screenSize
    {
        get { return new Vector2(Screen.width, Screen.height); }
    }

    /// <summary>A copy of the prefab as the parent's last child, reset to its parent's origin, on the parent's layer.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject lObject = Object.Instantiate(prefab);
        if (lObject != null && parent != null)
        {
            Transform lTransform = lObject.transform;
            lTransform.SetParent(parent.transform, false);
            lTransform.localPosition = Vector3.zero;
            lTransform.localRotation = Quaternion.identity;
            lTransform.localScale = Vector3.one;
            lObject.layer = parent.layer;
        }
        return lObject;
    }

    /// <summary>The component on the object or the nearest parent that has one, active or not.</summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null)
        {
            return null;
        }
        for (Transform lTransform = go.transform; lTransform != null; lTransform = lTransform.parent)
        {
            T lComponent = lTransform.GetComponent<T>();
            if (lComponent != null)
            {
                return lComponent;
            }
        }
        return null;
    }

    /// <summary>Nothing is drawn, so no draw calls are created.</summary>
    public static void ImmediatelyCreateDrawCalls(GameObject root)
    {
    }
}
