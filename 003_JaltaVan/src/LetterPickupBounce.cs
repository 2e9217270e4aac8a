/*
 * Animates a floating NGUI letter. Each frame the root turns to point along the camera-to-pickup
 * direction, while its first child rocks about Z and bobs in Y from two curves scaled by the
 * public factors. The camera transform is fetched once in Start into a static field shared by all
 * instances, and Update does nothing until it is set. SetLetter writes the same character to the
 * Foreground and Background labels.
 */
using UnityEngine;

public class LetterPickupBounce : MonoBehaviour
{
    public AnimationCurve m_YBounce;
    public float m_YBounceScale = 0.2f;
    public AnimationCurve m_ZRotate;
    public float m_ZRotateScale = 5f;

    private static Transform m_Camera = null;

    private Transform m_Transform;
    private Transform m_TransformChild;

    private float m_Time = 0;
    private UILabel m_foreground;
    private UILabel m_background;

    private void Start()
    {
        if (m_Camera == null)
        {
            m_Camera = SingletonMonoBehaviour<CameraController>.Instance.mainCameraTransform;
        }
    }

    private void Awake()
    {
        m_Transform = transform;
        // The first child carries the rock and bob, which leaves the root free for the
        // camera-facing rotation.
        m_TransformChild = transform.GetChild(0);

        Transform foregroundTransform = Transform_FindInChildren.FindInChildren(m_Transform, "Foreground");
        m_foreground = foregroundTransform.gameObject.GetComponent<UILabel>();

        Transform backgroundTransform = Transform_FindInChildren.FindInChildren(m_Transform, "Background");
        m_background = backgroundTransform.gameObject.GetComponent<UILabel>();
    }

    private void OnEnable()
    {
        // Both curves restart from time zero each time the object is re-enabled.
        m_Time = 0;
    }

    private void Update()
    {
        if (m_Camera != null)
        {
            m_Transform.rotation = Quaternion.LookRotation(m_Transform.position - m_Camera.position);

            float zrot = m_ZRotate.Evaluate(m_Time) * m_ZRotateScale;
            m_TransformChild.localRotation = Quaternion.Euler(0, 0, zrot);

            float yBounce = m_YBounce.Evaluate(m_Time) * m_YBounceScale;
            m_TransformChild.localPosition = new Vector3(m_TransformChild.localPosition.x, yBounce, m_TransformChild.localPosition.z);

            m_Time += Time.deltaTime;
        }
    }

    internal void SetLetter(char v)
    {
        m_foreground.text = v.ToString();
        m_background.text = v.ToString();
    }
}
