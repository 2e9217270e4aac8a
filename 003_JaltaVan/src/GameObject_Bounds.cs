/*
 * The box around a set of meshes or box colliders, measured in the space the given matrix maps
 * world space into.
 */
using UnityEngine;

public static class GameObject_Bounds
{
    public static Bounds MeshBounds(MeshFilter[] lFilters, Matrix4x4 lWorldToSpace)
    {
        Bounds lResult = new Bounds();
        // Stays true until a corner is added, so the first corner starts the box and the origin is
        // never pulled in; with no usable entries the result is the default zero-sized box at the
        // origin.
        bool lFirst = true;
        foreach (MeshFilter lFilter in lFilters)
        {
            // Filters or meshes that are null are skipped.
            if (lFilter == null || lFilter.sharedMesh == null)
            {
                continue;
            }
            Bounds lLocal = lFilter.sharedMesh.bounds;
            // Mesh bounds are in the mesh's local space, so the matrix goes local to world, then
            // world to the target space.
            AddBox(ref lResult, ref lFirst, lLocal.center, lLocal.extents, lWorldToSpace * lFilter.transform.localToWorldMatrix);
        }
        return lResult;
    }

    public static Bounds ColliderBounds(BoxCollider[] lColliders, Matrix4x4 lWorldToSpace)
    {
        Bounds lResult = new Bounds();
        bool lFirst = true;
        foreach (BoxCollider lCollider in lColliders)
        {
            if (lCollider == null)
            {
                continue;
            }
            // Half the size gives the extents; the center and size are local to the collider's
            // transform.
            AddBox(ref lResult, ref lFirst, lCollider.center, lCollider.size * 0.5f, lWorldToSpace * lCollider.transform.localToWorldMatrix);
        }
        return lResult;
    }

    // Adds the eight corners of a local box, moved by the matrix.
    private static void AddBox(ref Bounds lBounds, ref bool lFirst, Vector3 lCenter, Vector3 lExtents, Matrix4x4 lMatrix)
    {
        // Bits 0, 1 and 2 of i pick each axis's sign: i = 5 (101) gives +x, -y, +z.
        for (int i = 0; i < 8; i++)
        {
            Vector3 lCorner = lCenter + new Vector3(
                (i & 1) == 0 ? -lExtents.x : lExtents.x,
                (i & 2) == 0 ? -lExtents.y : lExtents.y,
                (i & 4) == 0 ? -lExtents.z : lExtents.z);
            Vector3 lPoint = lMatrix.MultiplyPoint(lCorner);
            if (lFirst)
            {
                // A zero-sized box at the first corner, which Encapsulate then grows.
                lBounds = new Bounds(lPoint, Vector3.zero);
                lFirst = false;
            }
            else
            {
                lBounds.Encapsulate(lPoint);
            }
        }
    }
}
