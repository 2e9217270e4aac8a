/*
 * Finds the first component on an object that implements an interface; the default (null) when
 * none does.
 */
using UnityEngine;

public static class GameObject_GetInterface
{
    public static T GetInterface<T>(this GameObject lGameObject)
    {
        foreach (Component lComponent in lGameObject.GetComponents<Component>())
        {
            if (lComponent is T)
            {
                return (T)(object)lComponent;
            }
        }
        return default(T);
    }
}
