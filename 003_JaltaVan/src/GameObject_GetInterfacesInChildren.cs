/*
 * Finds the components on an object and its children that implement an interface.
 */
using System.Collections.Generic;
using UnityEngine;

public static class GameObject_GetInterfacesInChildren
{
    public static T[] GetInterfacesInChildren<T>(this GameObject lGameObject, bool lIncludeInactive = true)
    {
        List<T> lResults = new List<T>();
        foreach (Component lComponent in lGameObject.GetComponentsInChildren<Component>(lIncludeInactive))
        {
            if (lComponent is T)
            {
                lResults.Add((T)(object)lComponent);
            }
        }
        return lResults.ToArray();
    }
}
