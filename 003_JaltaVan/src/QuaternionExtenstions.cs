/*
 * A rotation seen in a mirror lying in the YZ plane (x flipped), as a track object's rotation is
 * when the track is mirrored left to right.
 */
using UnityEngine;

public static class QuaternionExtenstions
{
    public static Quaternion MirrorYZPlane(this Quaternion lRotation)
    {
        return new Quaternion(lRotation.x, -lRotation.y, -lRotation.z, lRotation.w);
    }
}
