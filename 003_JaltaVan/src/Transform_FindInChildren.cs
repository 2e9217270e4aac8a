/*
 * Finds a transform by name anywhere below the given one, searching each child and its own
 * children before the next child.
 */
using UnityEngine;

public static class Transform_FindInChildren
{
    public static Transform FindInChildren(this Transform lParent, string lName)
    {
        for (int i = 0; i < lParent.childCount; i++)
        {
            Transform lChild = lParent.GetChild(i);
            if (lChild.name == lName)
            {
                return lChild;
            }
            Transform lFound = FindInChildren(lChild, lName);
            if (lFound != null)
            {
                return lFound;
            }
        }
        return null;
    }
}
