/*
 * Finds the components on an object (not its children) that implement an interface.
 */
using System.Collections.Generic;
using UnityEngine;

public static class GameObject_GetInterfaces
{
    public static List<T> GetInterfaces<T>(this GameObject lGameObject)
    {
        List<T> lResults = new List<T>();
        foreach (Component lComponent in lGameObject.GetComponents<Component>())
        {
            if (lComponent is T)
            {
                lResults.Add((T)(object)lComponent);
            }
        }
        return lResults;
    }
}
