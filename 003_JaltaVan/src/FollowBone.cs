/*
 * Copies the world position and rotation of a named bone onto this object every LateUpdate while
 * enabled. The bone is searched by name under the parent of HugoController's rig root each time
 * the component is enabled. If it is not found, LateUpdate does nothing.
 */
using UnityEngine;

public class FollowBone : MonoBehaviour
{

    public string m_BoneName = string.Empty;
    private Transform m_Transform;
    private Transform m_BoneTransform;

    private void LateUpdate()
    {
        if (m_Transform != null && m_BoneTransform != null)
        {
            m_Transform.position = m_BoneTransform.position;
            m_Transform.rotation = m_BoneTransform.rotation;
        }
    }

    private void OnEnable()
    {
        m_Transform = transform;
        m_BoneTransform = SingletonMonoBehaviour<HugoController>.Instance.m_HugoRigTransformRoot.parent.FindChild(m_BoneName);
    }

    private void OnDisable()
    {
        // Clearing the bone stops the copying; OnEnable looks it up again.
        m_BoneTransform = null;
    }
}
