/*
 * The box around a box after it is moved by a matrix, such as a local bounding box taken into
 * world space.
 */
using UnityEngine;

public static class Bounds_Tranform
{
    public static Bounds Tranform(this Bounds lBounds, Matrix4x4 lMatrix)
    {
        Vector3 lCenter = lBounds.center;
        Vector3 lExtents = lBounds.extents;
        Bounds lResult = new Bounds(lMatrix.MultiplyPoint(lCenter - lExtents), Vector3.zero);
        for (int i = 1; i < 8; i++)
        {
            Vector3 lCorner = lCenter + new Vector3(
                (i & 1) == 0 ? -lExtents.x : lExtents.x,
                (i & 2) == 0 ? -lExtents.y : lExtents.y,
                (i & 4) == 0 ? -lExtents.z : lExtents.z);
            lResult.Encapsulate(lMatrix.MultiplyPoint(lCorner));
        }
        return lResult;
    }
}
