/*
 * Finds the child at a path below a transform ("Layers/Decorations"), creating each missing part
 * of the path as an empty object sitting exactly on its parent.
 */
using UnityEngine;

public static class Transform_FindOrCreateChildTransform
{
    public static Transform FindOrCreateChildTransform(this Transform lParent, string lPath)
    {
        Transform lCurrent = lParent;
        foreach (string lName in lPath.Split('/'))
        {
            Transform lChild = lCurrent.Find(lName);
            if (lChild == null)
            {
                lChild = new GameObject(lName).transform;
                Generic.ObjectAttach(lChild, lCurrent);
            }
            lCurrent = lChild;
        }
        return lCurrent;
    }
}
