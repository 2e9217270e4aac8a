// Stand-in for NGUI's TweenRotation: tweens the object's local rotation between the Euler angles
// 'from' and 'to', angle by angle (or by quaternion slerp when quaternionLerp is set).
using UnityEngine;

public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;
    public bool quaternionLerp = false;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        if (quaternionLerp)
        {
            transform.localRotation = Quaternion.Slerp(Quaternion.Euler(from), Quaternion.Euler(to), factor);
        }
        else
        {
            transform.localRotation = Quaternion.Euler(new Vector3(Mathf.Lerp(from.x, to.x, factor), Mathf.Lerp(from.y, to.y, factor), Mathf.Lerp(from.z, to.z, factor)));
        }
    }
}
