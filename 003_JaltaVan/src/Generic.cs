/*
 * Small transform and hierarchy helpers shared by the game's scripts.
 */
using System.Text;
using UnityEngine;

public static class Generic
{
    /// <summary>
    /// Parents the child and zeroes its local position, rotation and scale, so it sits exactly on
    /// the parent.
    /// </summary>
    public static void ObjectAttach(this Transform lChild, Transform lParent)
    {
        lChild.parent = lParent;
        ObjectLocalReset(lChild);
    }

    public static void ObjectReset(Transform lTransform)
    {
        lTransform.position = Vector3.zero;
        lTransform.rotation = Quaternion.identity;
        lTransform.localScale = Vector3.one;
    }

    public static void ObjectLocalReset(Transform lTransform)
    {
        lTransform.localPosition = Vector3.zero;
        lTransform.localRotation = Quaternion.identity;
        lTransform.localScale = Vector3.one;
    }

    /// <summary>
    /// Takes the children off the parent at once and destroys them, so a list rebuilt in the same
    /// frame finds only its new children.
    /// </summary>
    public static void DestroyChildren(Transform lParent)
    {
        for (int i = lParent.childCount - 1; i >= 0; i--)
        {
            Transform lChild = lParent.GetChild(i);
            lChild.parent = null;
            Object.Destroy(lChild.gameObject);
        }
    }

    public static void DestroyChildren(GameObject lParent)
    {
        DestroyChildren(lParent.transform);
    }

    public static void HideChildren(Transform lParent, bool lRecursive = true)
    {
        for (int i = 0; i < lParent.childCount; i++)
        {
            Transform lChild = lParent.GetChild(i);
            lChild.gameObject.SetActive(false);
            if (lRecursive)
            {
                HideChildren(lChild, true);
            }
        }
    }

    /// <summary>
    /// Sets the layer of the object and of everything below it.
    /// </summary>
    public static void ForceLayer(this GameObject lObject, int lLayer)
    {
        lObject.layer = lLayer;
        Transform lTransform = lObject.transform;
        for (int i = 0; i < lTransform.childCount; i++)
        {
            ForceLayer(lTransform.GetChild(i).gameObject, lLayer);
        }
    }

    /// <summary>
    /// The object's place in the scene, e.g. "UI Root/Camera/MainMenu".
    /// </summary>
    public static string GameObjectPath(GameObject lObject)
    {
        StringBuilder lPath = new StringBuilder(lObject.name);
        for (Transform lParent = lObject.transform.parent; lParent != null; lParent = lParent.parent)
        {
            lPath.Insert(0, lParent.name + "/");
        }
        return lPath.ToString();
    }
}
