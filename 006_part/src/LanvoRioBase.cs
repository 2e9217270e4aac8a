/*
 * Abstract singleton base for a lane-based runner controller that turns input into buffered
 * actions, moves speed toward a target and raises enter and exit callbacks from raycast hits.
 * Start must run first: it takes the InputController owned by the SwipeInterpreter singleton.
 * UpdateControllerInput copies newly activated inputs into buffered flags, then calls virtual
 * hooks for lane change, jump, duck, tap and double tap; a buffered action stays pending until its
 * hook returns true. CollisionsSystem compares this batch of hits with the previous one, and
 * Accelerate steps the current velocity toward a given speed.
 */
using FF;
using System.Collections.Generic;
using UnityEngine;


public abstract class LanvoRioBase<V> : SingletonMonoBehaviour<V> where V : LanvoRioBase<V>
{
    /// State
    public enum eControlState { Off, Normal, Invert, };

    [SerializeField]
    protected ControlSettings[] m_ControlSettings;

    /// Gravity ///
    private float m_Gravity = 9.8f;
    [SerializeField]
    protected float m_Mass = 3.36f;
    /// <summary>
    /// Set in Start to gravity times mass; with the defaults 9.8 * 3.36 = 32.928.
    /// </summary>
    protected float m_GravityScale;

    /// Velocity ///
    [SerializeField]
    protected float m_StartVelocity = 7f;
    [SerializeField]
    protected float m_MinVelocity = 16f;
    [SerializeField]
    protected float m_MaxVelocity = 30f;
    [SerializeField]
    protected float m_Acceleration = 3f;
    [SerializeField]
    protected float m_Deceleration = 16f;
    /// <summary>
    /// Speed the controller heads toward; NormalisedSpeed is computed from this target, not from
    /// m_CurrentVelocity.
    /// </summary>
    protected float m_TargetVelocity;
    protected float m_CurrentVelocity;

    /// <summary>
    /// LaneWidth reads through this reference, so it must be assigned before LaneWidth is used.
    /// </summary>
    protected ControlSettings m_CurrentControlSettings;
    protected bool m_OnGround = true;

    protected float m_LaneOffset = 0.0f;

    /// State ///
    protected eControlState m_ControlState = eControlState.Normal;

    /// Input ///
    protected InputController m_InputController;

    /// <summary>
    /// -1 buffers a left move and +1 a right move after invert handling; ClearControlStates sets 0
    /// for nothing pending.
    /// </summary>
    protected int m_BufferedLaneSwitch = 0;
    protected bool m_BufferedJumping = false;
    protected bool m_BufferedDucking = false;
    protected bool m_BufferedTap = false;
    protected bool m_BufferedDoubleTap = false;

    protected bool m_KnockerActive = false;

    /// Rotation ///
    protected float m_LeanProgress = 0.0f;
    protected Vector3 m_LeanAngle = Vector3.zero;
    protected float m_Tilt = 0.0f;
    protected float m_TiltTime = 0.0f;

    /// Lane Change ///
    protected bool m_GroundSwipe = true;


    protected float m_LaneSwitchingProgress = 0.0f;
    protected Vector3 m_LaneSwipeDirection;

    protected Vector3 m_NextLanePosition;
    protected Vector3 m_CurrentLanePosition;

    protected Vector3 m_InterpolatedLanePosition;
    protected Quaternion m_InterpolatedLaneOrientation;

    protected int m_CurrentLaneChangeDirection = 0;

    protected bool m_LaneChanging = false;

    /// <summary>
    /// Colliders hit in the previous CollisionsSystem call and in the current one; comparing the
    /// two lists decides which enter and exit callbacks fire.
    /// </summary>
    protected List<Collider> m_LastCollider = new List<Collider>();
    protected List<Collider> m_NewCollider = new List<Collider>();


    /// Distance ///
    protected float m_Distance = 0;
    protected float m_OldDistance = 0;

    /// <summary>
    /// Set when any hit in the latest non-empty batch is on the track layer passed in.
    /// </summary>
    protected bool m_TrackCollision = false;
    protected bool m_DebugTopSpeed = false;
    protected bool m_DebugAdvance = false;

    /*
     * ~ Properties ~
     */

    public float Gravity
    {
        get { return m_Gravity; }
    }

    public eControlState ControlState
    {
        get { return m_ControlState; }
        set { m_ControlState = value; }
    }

    public float LaneOffset
    {
        get { return m_LaneOffset; }
    }

    public float LaneWidth
    {
        get { return m_CurrentControlSettings.m_LaneWidth; }
    }

    public bool OnGround
    {
        get { return m_OnGround; }
    }

    public float MaxVelocity
    {
        get { return m_MaxVelocity; }
    }

    public float MinVelocity
    {
        get { return m_MinVelocity; }
    }

    public float StartVelocity
    {
        get { return m_StartVelocity; }
    }

    public float CurrentVelocity
    {
        get { return m_CurrentVelocity; }
    }

    public float CurrentVelocityDelta
    {
        // Distance to move this frame, e.g. 20 units/s over a 0.02 s frame gives 0.4; zero while
        // m_DebugAdvance is set.
        get { return (!m_DebugAdvance) ? m_CurrentVelocity * Time.deltaTime : 0; }
    }

    public float NormalisedSpeed
    {
        // Maps the target into 0..1 between min and max: with 16 and 30, a target of 23 gives 1 -
        // (30 - 23) / 14 = 0.5, and targets below 16 clamp to 0.
        get { return Mathf.Clamp01(1 - ((m_MaxVelocity - m_TargetVelocity) / (m_MaxVelocity - m_MinVelocity))); }
    }

    public float TargetVelocity
    {
        get { return m_TargetVelocity; }
        set
        {
            // With debug top speed on, every assignment is replaced by the max, pinning the target
            // there.
            if (m_DebugTopSpeed)
            {
                m_TargetVelocity = m_MaxVelocity;
            }
            else
            {
                m_TargetVelocity = value;
            }
        }
    }

    public Vector3 PrimaryLanePosition
    {
        get { return m_NextLanePosition; }
    }

    public float CurrentLane
    {
        get { return m_CurrentLanePosition.x; }
    }

    public Vector3 InterpolatedLanePosition
    {
        get { return m_InterpolatedLanePosition; }
    }

    public Quaternion InterpolatedLaneOrientation
    {
        get { return m_InterpolatedLaneOrientation; }
    }

    public float Distance
    {
        get { return m_Distance; }
    }

    /*
    * ~ Base Functions ~
    */

    public virtual void Start()
    {
        // Relies on SwipeInterpreter.Instance already holding the InputController it creates in
        // its Awake.
        m_InputController = SwipeInterpreter.Instance.InputController;
        m_GravityScale = m_Gravity * m_Mass;
    }

    /*
    * ~ Controls ~
    */

    protected virtual void UpdateControllerInput()
    {
        // Off mode reads no input: nothing new is buffered and tilt is forced to zero, but
        // ControlsLaneChange still runs on each call.
        if (m_ControlState != eControlState.Off)
        {
            ControlsTilt();

            //Lane switching
            if (!m_KnockerActive)
            {
                // Left and right are skipped while m_KnockerActive is set, though jump, duck and
                // taps are still buffered. Left is tested first, so if both activate in one frame
                // only Left counts.
                if (m_InputController.WasActivated(InputController.State.Left))
                {
                    // Invert mode mirrors the swipe, so Left buffers +1 and Right buffers -1; a
                    // new swipe overwrites any lane switch still buffered.
                    if (m_ControlState == eControlState.Normal)
                    {
                        m_BufferedLaneSwitch = -1;
                    }
                    else
                    {
                        m_BufferedLaneSwitch = 1;
                    }
                }
                else if (m_InputController.WasActivated(InputController.State.Right))
                {
                    if (m_ControlState == eControlState.Normal)
                    {
                        m_BufferedLaneSwitch = 1;
                    }
                    else
                    {
                        m_BufferedLaneSwitch = -1;
                    }
                }
            }

            if (m_InputController.WasActivated(InputController.State.Up))
            {
                m_BufferedJumping = true;
            }

            if (m_InputController.WasActivated(InputController.State.Down))
            {
                m_BufferedDucking = true;
            }

            if (m_InputController.WasActivated(InputController.State.DoubleTap))
            {
                m_BufferedDoubleTap = true;
            }

            if (m_InputController.WasActivated(InputController.State.Tap))
            {
                m_BufferedTap = true;
            }

            // Runs after this frame's swipe is buffered, so an override can act on it in the same
            // call.
            ControlsLaneChange();

            //Jump
            if (m_BufferedJumping && ControlsJump())
            {
                // Cleared only when ControlsJump reports success; if an override returns false the
                // request stays buffered and is retried on later calls, and the same holds for
                // duck, tap and double tap.
                m_BufferedJumping = false;
            }

            //Duck
            if (m_BufferedDucking && ControlsDuck())
            {
                m_BufferedDucking = false;
            }

            if (m_BufferedTap && ControlsTap())
            {
                m_BufferedTap = false;
            }

            if (m_BufferedDoubleTap && ControlsDoubleTap())
            {
                m_BufferedDoubleTap = false;
            }
        }
        else
        {
            ControlsLaneChange();
            m_Tilt = 0.0f;
        }
    }

    protected virtual void ControlsTilt()
    {
    }

    protected virtual void ControlsLaneChange()
    {

    }

    /// <summary>
    /// The base hooks do nothing and report success, so without an override each buffered action is
    /// consumed at once.
    /// </summary>
    protected virtual bool ControlsJump()
    {
        return true;
    }

    protected virtual bool ControlsDuck()
    {
        return true;
    }

    protected virtual bool ControlsTap()
    {
        return true;
    }

    protected virtual bool ControlsDoubleTap()
    {
        return true;
    }

    public virtual void ClearControlStates()
    {
        // Also resets the shared swipe state and input flags, so a gesture already in progress
        // cannot fire afterwards.
        SwipeInterpreter.Instance.Reset();
        m_BufferedJumping = false;
        m_BufferedDucking = false;
        m_BufferedDoubleTap = false;
        m_BufferedTap = false;
        m_BufferedLaneSwitch = 0;
    }

    /// <summary>
    /// Raises enter and exit events for the colliders hit this frame.
    /// </summary>
    /// <param name="lColliderList"></param>
    /// <param name="lTrackLayer"></param>
    protected virtual void CollisionsSystem(RaycastHit[] lColliderList, int lTrackLayer)
    {
        // Null or empty input means nothing is hit: every collider from the last call gets an exit
        // callback and the history is emptied.
        if (lColliderList != null && lColliderList.Length > 0)
        {
            m_NewCollider.Clear();

            m_TrackCollision = false;

            // Order matters: the new list must be built before exits are checked against it, and
            // the last list may only be replaced after that check.
            CheckCollisions(lColliderList, lTrackLayer);

            CheckForColliderExit();

            m_LastCollider.Clear();
            m_LastCollider.AddRange(m_NewCollider);
        }
        else
        {
            m_NewCollider.Clear();
            CheckForColliderExit();
            m_LastCollider.Clear();
        }
    }

    protected virtual void CheckCollisions(RaycastHit[] lColliderList, int lTrackLayer)
    {
        if (lColliderList != null)
        {
            int i = 0;

            for (i = 0; i < lColliderList.Length; ++i)
            {
                // Only decides whether any hit is on the track layer, stopping at the first match.
                if (lColliderList[i].collider.gameObject.layer == lTrackLayer)
                {
                    m_TrackCollision = true;
                    break;
                }
            }

            Collider lCheckCollider = null;

            for (i = 0; i < lColliderList.Length; ++i)
            {

                lCheckCollider = lColliderList[i].collider;

                // A collider not hit last time gets one enter callback even if several hits in
                // this batch share it, since the m_NewCollider check keeps the list free of
                // duplicates.
                if (!m_LastCollider.Contains(lCheckCollider))
                {
                    if (!m_NewCollider.Contains(lCheckCollider))
                    {
                        OnTriggerEnterInternal(lColliderList[i].collider);
                        m_NewCollider.Add(lCheckCollider);
                    }
                }
                else
                {
                    // Colliders still being hit carry over into the new list without another enter
                    // callback.
                    if (!m_NewCollider.Contains(lCheckCollider))
                    {
                        m_NewCollider.Add(lCheckCollider);
                    }
                }
            }
        }
    }

    public virtual void OnTriggerEnterInternal(Collider lCollider)
    {

    }

    protected virtual void CheckForColliderExit()
    {
        // Example: last time A and B were hit, now B and C; B stays, C got its enter callback
        // above, and A gets its exit here.
        for (int i = 0; i < m_LastCollider.Count; ++i)
        {
            if (!m_NewCollider.Contains(m_LastCollider[i]))
            {
                OnTriggerExitInternal(m_LastCollider[i]);
            }
        }
    }

    public virtual void OnTriggerExitInternal(Collider lCollider)
    {

    }

    /// <summary>
    /// Steps toward lNewSpeed at a per-second rate and snaps to it instead of overshooting; e.g. at
    /// 29.98 with acceleration 3 and a 0.02 s frame, 29.98 + 0.06 passes 30 and is clamped to 30.
    /// </summary>
    protected void Accelerate(float lNewSpeed, float lAcceleration, float lDeceleration)
    {
        if (m_CurrentVelocity < lNewSpeed)
        {
            //Speed up
            m_CurrentVelocity += lAcceleration * Time.deltaTime;

            if (m_CurrentVelocity >= lNewSpeed)
            {
                m_CurrentVelocity = lNewSpeed;
            }
        }
        else if (m_CurrentVelocity > lNewSpeed)
        {
            //Slow down
            m_CurrentVelocity -= lDeceleration * Time.deltaTime;

            if (m_CurrentVelocity <= lNewSpeed)
            {
                m_CurrentVelocity = lNewSpeed;
            }
        }
    }

    /*
     * ~ Flow Controls ~
     */

    public virtual void ResetVelocity()
    {
        // Current speed starts at 7 and can rise toward the 16 target through Accelerate; with
        // debug top speed both become the max.
        m_TargetVelocity = m_MinVelocity;
        m_CurrentVelocity = m_StartVelocity;

        if (m_DebugTopSpeed)
        {
            m_TargetVelocity = m_MaxVelocity;
            m_CurrentVelocity = m_MaxVelocity;
        }
    }


    /// <summary>
    /// Stores the given x offset as the lane offset and returns it; the overload below passes the
    /// current lane's x.
    /// </summary>
    public float CenterCameraLane(float lOffset)
    {
        m_LaneOffset = lOffset;
        return m_LaneOffset;
    }

    public float CenterCameraLane()
    {
        return CenterCameraLane(m_CurrentLanePosition.x);
    }
}//End Class:LanvoRioBase
