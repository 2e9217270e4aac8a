/*
 * Each frame sets the local rotation to a Z angle read from m_ZRotate at the accumulated time,
 * times m_ZRotateScale.
 */
using UnityEngine;

public class PickupZRotate : MonoBehaviour
{
    public AnimationCurve m_ZRotate;
    public float m_ZRotateScale = 5f;

    private float _animTime;

    private void Start()
    {       
    }

    private void Update()
    {
        _animTime += Time.deltaTime;

        float zrot = m_ZRotate.Evaluate(_animTime) * m_ZRotateScale;

        transform.localRotation = Quaternion.Euler(0, 0, zrot);
    }
}
