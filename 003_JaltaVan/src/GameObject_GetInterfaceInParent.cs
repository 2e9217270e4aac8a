/*
 * Finds the first component implementing an interface on an object or, failing that, on the
 * nearest of its parents that has one; the default (null) when none does.
 */
using UnityEngine;

public static class GameObject_GetInterfaceInParent
{
    public static T GetInterfaceInParent<T>(this GameObject lGameObject)
    {
        for (Transform lTransform = lGameObject.transform; lTransform != null; lTransform = lTransform.parent)
        {
            T lFound = lTransform.gameObject.GetInterface<T>();
            if (lFound != null)
            {
                return lFound;
            }
        }
        return default(T);
    }
}
