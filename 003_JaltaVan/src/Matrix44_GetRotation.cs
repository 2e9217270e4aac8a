/*
 * The rotation part of a transform matrix: the rotation that turns forward and up into the
 * matrix's z and y axes, whatever its scale.
 */
using UnityEngine;

public static class Matrix44_GetRotation
{
    public static Quaternion GetRotation(this Matrix4x4 lMatrix)
    {
        Vector3 lForward = ((Vector3)lMatrix.GetColumn(2)).normalized;
        Vector3 lUp = lMatrix.GetColumn(1);
        if (lForward.sqrMagnitude == 0f)
        {
            return Quaternion.identity;
        }
        Vector3 lRight = Vector3.Cross(lUp, lForward);
        if (lRight.sqrMagnitude < 1E-12f)
        {
            return Quaternion.LookRotation(lForward);
        }
        lRight.Normalize();
        lUp = Vector3.Cross(lForward, lRight);

        // The quaternion of the rotation matrix whose columns are right, up and forward.
        float lTrace = lRight.x + lUp.y + lForward.z;
        Quaternion lResult;
        if (lTrace > 0f)
        {
            float s = Mathf.Sqrt(lTrace + 1f) * 2f;
            lResult = new Quaternion((lUp.z - lForward.y) / s, (lForward.x - lRight.z) / s, (lRight.y - lUp.x) / s, 0.25f * s);
        }
        else if (lRight.x > lUp.y && lRight.x > lForward.z)
        {
            float s = Mathf.Sqrt(1f + lRight.x - lUp.y - lForward.z) * 2f;
            lResult = new Quaternion(0.25f * s, (lUp.x + lRight.y) / s, (lForward.x + lRight.z) / s, (lUp.z - lForward.y) / s);
        }
        else if (lUp.y > lForward.z)
        {
            float s = Mathf.Sqrt(1f + lUp.y - lRight.x - lForward.z) * 2f;
            lResult = new Quaternion((lUp.x + lRight.y) / s, 0.25f * s, (lForward.y + lUp.z) / s, (lForward.x - lRight.z) / s);
        }
        else
        {
            float s = Mathf.Sqrt(1f + lForward.z - lRight.x - lUp.y) * 2f;
            lResult = new Quaternion((lForward.x + lRight.z) / s, (lForward.y + lUp.z) / s, 0.25f * s, (lRight.y - lUp.x) / s);
        }
        return lResult;
    }
}
