/*
 * The rotation part of a transform matrix: the rotation that turns forward and up into the
 * matrix's z and y axes, whatever its scale.
 */
using UnityEngine;

public static class Matrix44_GetRotation
{
    public static Quaternion GetRotation(this Matrix4x4 lMatrix)
    {
        return Quaternion.LookRotation(lMatrix.GetColumn(2), lMatrix.GetColumn(1));
    }
}
