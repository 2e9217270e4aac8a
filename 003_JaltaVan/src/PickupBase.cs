/*
 * Base class for collectable pickups. Each enabled pickup registers with PickupManager and
 * releases itself on disable, and a magnet can pull it toward a point with rising speed.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using LORVIVIO;

public class PickupBase : MonoBehaviour, ValidationUtility.IValidatable
{
    /// <summary>
    /// Each value is a distinct bit, so several behaviours can be combined in m_BehaviourFlags.
    /// </summary>
    [Flags]
    public enum eBehaviour
    {
        IgnoredByMagnet         = 1,
        IgnoredByPickup         = 2,
        DontDisableOnCollect    = 4,
        NoCoinRotation          = 8,
        OnlyConsiderZ           = 16,
        NoAudio                 = 32,
    }

    [NonSerialized] public bool m_Static = true;
    private bool m_InternalStatic = true;

    public bool InternalStatic { get { return m_InternalStatic; } }

    [EnumFlags(typeof(eBehaviour))]
    public eBehaviour m_BehaviourFlags;

    [HideInInspector] public Transform m_Transform;
    [HideInInspector] public CoinPickup m_CoinPickup;
    [HideInInspector] public bool m_AttractMagnet;
    [HideInInspector] public bool m_AttractDoubleJump;

    private float                   m_Velocity;
    /// <summary>
    /// A static scratch vector shared by all pickups; it only holds a meaningful value within one
    /// Attract call.
    /// </summary>
    private static Vector3          m_tDirection;

    public virtual void Awake()
    {
        m_Transform = GetComponent<Transform>();
    }

    public virtual void OnDestroy()
    {
    }

    public virtual void OnEnable()
    {
        m_AttractMagnet = false;
        m_AttractDoubleJump = false;
        
        // m_Static is copied only here, so a change to it takes effect the next time the pickup is
        // enabled.
        m_InternalStatic = m_Static;

        m_Velocity = 0.0f;

        PickupManager.Instance.CollectionRegisterPickup(this);
    }

    public virtual void OnDisable()
    {
        PickupManager.Instance.CollectionReleasePickup(this);
    }

    public virtual void OnPickup()
    {
    }

    public virtual void Magnetize(float pInitialVelocity = 0)
    {
        m_Velocity = pInitialVelocity;
        m_AttractMagnet = true;
    }

    /// <summary>
    /// Each call raises the speed by lStrength per second and moves one frame's step, snapping onto
    /// lPos when that step would pass it. For example, speed 0, strength 100 and a 0.02 s frame
    /// give speed 2 and a step of 0.04, so a pickup 0.03 away lands exactly on lPos.
    /// </summary>
    public void Attract(Vector3 lPos, float lStrength)
    {
        m_Velocity += lStrength * Time.deltaTime;

        if (m_Velocity*Time.deltaTime > Vector3.Distance(lPos, m_Transform.position))
        {
            m_Transform.position = lPos;
        }
        else
        {
            m_tDirection = lPos - m_Transform.position;
            m_tDirection.Normalize();
            m_Transform.position += m_tDirection * m_Velocity * Time.deltaTime;
        }
    }

    public virtual void RunValidation()
    {
        ValidationUtility.CheckMissingMeshes(gameObject);
    }
}
