/*
 * Each frame sets the local rotation to a Y angle read from m_YRotate at the accumulated time,
 * times m_YRotateScale.
 */
using UnityEngine;

public class PickupYRotate : MonoBehaviour
{
    public AnimationCurve m_YRotate;
    public float m_YRotateScale = 5f;

    private float _animTime;

    private void Start()
    {       
    }

    private void Update()
    {
        _animTime += Time.deltaTime;

        float yrot = m_YRotate.Evaluate(_animTime) * m_YRotateScale;

        transform.localRotation = Quaternion.Euler(0, yrot, 0);
    }
}
