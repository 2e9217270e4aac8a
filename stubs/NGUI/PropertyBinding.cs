// Stand-in for NGUI's PropertyBinding: every frame copies the value of its source member to its
// target member (for example a count to a label's text) when the value has changed.
using UnityEngine;

public class PropertyBinding : MonoBehaviour
{
    public PropertyReference source;
    public PropertyReference target;

    object mLastValue;

    void Start()
    {
        UpdateTarget();
    }

    void Update()
    {
        UpdateTarget();
    }

    void UpdateTarget()
    {
        if (source != null && target != null && source.isValid && target.isValid)
        {
            object lValue = source.Get();
            if (mLastValue == null || !mLastValue.Equals(lValue))
            {
                mLastValue = lValue;
                target.Set(lValue);
            }
        }
    }
}
