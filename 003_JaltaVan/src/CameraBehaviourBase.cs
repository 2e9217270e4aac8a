/*
 * Base camera behaviour. Subclasses compute m_Position and m_Rotation in InternalUpdate, and
 * InterpolateUpdateResults copies them onto this object's transform, where the controller reads
 * them.
 */
using UnityEngine;
using UnityEngine.Events;

public class CameraBehaviourBase : MonoBehaviour
{
    [HideInInspector]
    public CameraController m_Controller;
    protected Vector3 m_Position;
    protected Quaternion m_Rotation;
    protected bool m_InUse;

    [RangeAttribute(1f, 179f)]
    public float fieldOfView = 60f;
    public float transitionTime = 1f;
    public bool m_AllowShake = true;

    public Transform m_Transform { get; protected set; }

    public virtual void InternalUpdate() { }

    /// <summary>
    /// Reset must have run first, since m_Transform is only assigned there.
    /// </summary>
    public virtual void InterpolateUpdateResults()
    {
        m_Transform.localPosition = m_Position;
        m_Transform.localRotation = m_Rotation;
    }

    public virtual void Reset()
    {
        m_Transform = this.transform;
        m_Rotation = Quaternion.identity;
    }

    public virtual void BeginUse()
    {
        this.m_InUse = true;
    }

    public virtual void EndUse()
    {
        this.m_InUse = false;
    }
}
