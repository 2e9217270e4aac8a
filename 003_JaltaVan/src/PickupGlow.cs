/*
 * Turns the pickup to face the camera each frame and animates the child named "Glowy_1". Its scale
 * follows m_ScaleCurve over time since enabling, and when m_useSpin is set it spins about local Z.
 * The camera transform is cached once in a static field shared by all instances.
 */
using UnityEngine;

public class PickupGlow : MonoBehaviour
{
    public AnimationCurve m_ScaleCurve;
    public bool m_useSpin = true;

    private static Transform m_Camera = null;

    Transform m_Transform;
    Transform m_TransformGlow1;
    float m_Spin1=0;
    float m_Spin2=60;
    float m_Time;
    static Vector3 m_Rotation=Vector3.zero;

    private void Start()
    {
        m_Transform = transform;
        m_TransformGlow1 = transform.FindChild("Glowy_1");
        if (m_Camera == null)
        {
            m_Camera = SingletonMonoBehaviour<CameraController>.Instance.mainCameraTransform;
        }
    }

    private void OnEnable()
    {
        m_Time = 0;
        m_Spin1 = 0;
        m_Spin2=60;
    }

    private void Update()
    {
        if (m_Camera != null)
        {
            m_Transform.LookAt(m_Camera.position);
        }

        if (m_TransformGlow1 != null)
        {
            if (m_useSpin)
            {
                m_Rotation = m_TransformGlow1.localRotation.eulerAngles;
                // The angle accumulates at 50 degrees per second, so after 2 seconds Z is 100
                // degrees.
                m_Spin1 += 50 * Time.deltaTime;
                m_Rotation.z = m_Spin1;
                m_TransformGlow1.localRotation = Quaternion.Euler(m_Rotation);
            }

            m_TransformGlow1.localScale = Vector3.one * m_ScaleCurve.Evaluate(m_Time);
        }

        m_Time += Time.deltaTime;
    }
}
