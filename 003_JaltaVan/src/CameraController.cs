/*
 * Owns the camera behaviours found among its children, keyed by part of their names. In each
 * LateUpdate it drives the main camera from the current behaviour, or blends from the last
 * behaviour to the current one during a transition. It also writes a curved-world state to
 * HugoCurvedWorldController, lerped between the two behaviours while transitioning. A timed shake
 * is added only outside transitions. BeginUse switches behaviours, and Start must run first
 * because it builds the lookup dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CameraController : SingletonMonoBehaviour<CameraController>
{
    /// <summary>
    /// The four global curved-world parameters, bundled so they can be blended and written
    /// together.
    /// </summary>
    public struct CurvedWorldState
    {
        public float _V_CW_X_Bend_Size_GLOBAL;
        public float _V_CW_Y_Bend_Size_GLOBAL;
        public float _V_CW_X_Camera_Bend_Offset_GLOBAL;
        public float _V_CW_Y_Camera_Bend_Offset_GLOBAL;

        /// <summary>
        /// Blends component by component with Mathf.Lerp, so lNorm is clamped to the range 0 to 1.
        /// </summary>
        public static CurvedWorldState Lerp(CurvedWorldState lStart, CurvedWorldState lTarget, float lNorm)
        {
            return new CurvedWorldState
            {
                _V_CW_X_Bend_Size_GLOBAL = Mathf.Lerp(lStart._V_CW_X_Bend_Size_GLOBAL, lTarget._V_CW_X_Bend_Size_GLOBAL, lNorm),
                _V_CW_Y_Bend_Size_GLOBAL = Mathf.Lerp(lStart._V_CW_Y_Bend_Size_GLOBAL, lTarget._V_CW_Y_Bend_Size_GLOBAL, lNorm),
                _V_CW_Y_Camera_Bend_Offset_GLOBAL = Mathf.Lerp(lStart._V_CW_Y_Camera_Bend_Offset_GLOBAL, lTarget._V_CW_Y_Camera_Bend_Offset_GLOBAL, lNorm),
                _V_CW_X_Camera_Bend_Offset_GLOBAL = Mathf.Lerp(lStart._V_CW_X_Camera_Bend_Offset_GLOBAL, lTarget._V_CW_X_Camera_Bend_Offset_GLOBAL, lNorm)
            };
        }

        public void Apply(HugoCurvedWorldController lTarget)
        {
            lTarget._V_CW_X_Bend_Size_GLOBAL = this._V_CW_X_Bend_Size_GLOBAL;
            lTarget._V_CW_X_Camera_Bend_Offset_GLOBAL = this._V_CW_X_Camera_Bend_Offset_GLOBAL;
            lTarget._V_CW_Y_Bend_Size_GLOBAL = this._V_CW_Y_Bend_Size_GLOBAL;
            lTarget._V_CW_Y_Camera_Bend_Offset_GLOBAL = this._V_CW_Y_Camera_Bend_Offset_GLOBAL;
        }
    }

    public UnityEngine.Transform focusTransform;
    public string defaultBehaviour;
    public Camera mainCamera;
    public Transform mainCameraTransform;
    public GameObject mainCameraSkyGradient;

    //Camera Shake:
    [HeaderAttribute("- Camera Shake -")]
    public AnimationCurve m_Shake;
    public Vector3 m_ShakeAmplify = Vector3.zero;
    public Vector3 m_TimeAmplify = Vector3.zero;
    public float m_ShakeFade = 1.0f;
    /// <summary>
    /// True while blending from m_LastBehaviour to m_CurrentBehaviour.
    /// </summary>
    public bool InTransition { get; private set; }

    CameraBehaviourBase m_LastBehaviour;
    [SerializeField] CameraBehaviourBase m_CurrentBehaviour;
    Dictionary<string, CameraBehaviourBase> m_CameraBehaviours;
    public AnimationCurve m_EaseTween;
    /// <summary>
    /// m_TransitionWeight runs from 0 to 1 over m_TransitionTime seconds; a value of 1 means the
    /// camera is fully on the current behaviour.
    /// </summary>
    float m_TransitionWeight = 1f;
    float m_TransitionTime = 1f;
    /// <summary>
    /// Stays 0 until Start sets it to 1.5; follow behaviours multiply their distance by it.
    /// </summary>
    float m_AspectScale = 0;
    public float AspectScale
    {
        get
        {
            return m_AspectScale;
        }
    }
    public CameraBehaviourBase CurrentBehaviour
    {
        get
        {
            return m_CurrentBehaviour;
        }
    }

    private bool m_UseShake = false;
    private float m_ShakeTimer;
    private float m_ShakeIntensity;
    private Vector3 m_ShakeTime = Vector3.zero;
    private Vector3 m_ShakePos = Vector3.zero;

    public TrackCurveAnimator trackCurveAnimator;
    public HugoCurvedWorldController CurvedWorldController { get; private set; }

    /// <summary>
    /// Maps directly onto bIsDisabled, so assigning true sets the curved-world controller's
    /// disabled flag.
    /// </summary>
    public bool CurveWorld
    {
        get
        {
            return CurvedWorldController.bIsDisabled;
        }
        set
        {
            CurvedWorldController.bIsDisabled = value;
        }
    }

    // Use this for initialization
    void Start()
    {
        mainCameraSkyGradient.gameObject.SetActive(true);
        var cameraBehaviours = this.GetComponentsInChildren<CameraBehaviourBase>();
        m_CameraBehaviours = new Dictionary<string, CameraBehaviourBase>();
        CurvedWorldController = GetComponent<HugoCurvedWorldController>();
        foreach (CameraBehaviourBase behaviour in cameraBehaviours)
        {
            // The key is the part of the child's name between the first and second underscores, so
            // "Cam_Follow" is keyed as "Follow". A name with no underscore throws, and two
            // children that yield the same key throw on Add.
            m_CameraBehaviours.Add(behaviour.name.Split('_')[1], behaviour);
            behaviour.m_Controller = this;
            behaviour.Reset();
        }
        // m_AspectScale and trackCurveAnimator are assigned after this call, so the default
        // behaviour's first InternalUpdate sees an AspectScale of 0.
        this.BeginUse(defaultBehaviour, false);
        m_AspectScale = 1.5f;
        trackCurveAnimator = GetComponent<TrackCurveAnimator>();
    }

    /// <summary>
    /// Returns the raw track bend with no behaviour blend, which is the same result a
    /// CameraBehaviour gives at strength 0.
    /// </summary>
    private CurvedWorldState GetTrackCurvedWorldState()
    {
        var xBend = trackCurveAnimator.GetBendState(TrackCurveAnimator.BendPlane.xz);
        var yBend = trackCurveAnimator.GetBendState(TrackCurveAnimator.BendPlane.yz);
        return new CurvedWorldState
        {
            _V_CW_X_Bend_Size_GLOBAL = xBend.bend,
            _V_CW_X_Camera_Bend_Offset_GLOBAL = xBend.zOffset,
            _V_CW_Y_Bend_Size_GLOBAL = yBend.bend,
            _V_CW_Y_Camera_Bend_Offset_GLOBAL = yBend.zOffset,
        };
    }


    // Update is called once per frame
    void LateUpdate()
    {
        //Can't do a lot of stuff when we got no current...
        if (m_CurrentBehaviour != null)
        {
            //Need to update the current anyway, since we need to reference it outside of transition.
            m_CurrentBehaviour.InternalUpdate();
            // Each frame the current behaviour computes its pose and writes it to its own
            // transform before the controller reads that transform below.
            m_CurrentBehaviour.InterpolateUpdateResults();
            CurvedWorldState? start = null;
            // The cast requires every behaviour used here to be a CameraBehaviour; a plain
            // CameraBehaviourBase would throw InvalidCastException.
            var target = ((CameraBehaviour)m_CurrentBehaviour).GetCurvedWorldState(trackCurveAnimator);
            if (InTransition)
            {
                //Process the last behaviour since it exists and we are in transition:
                m_LastBehaviour.InternalUpdate();
                m_LastBehaviour.InterpolateUpdateResults();
                start = ((CameraBehaviour)m_LastBehaviour).GetCurvedWorldState(trackCurveAnimator);

                //Do actual transition:
                m_TransitionWeight += Time.deltaTime / m_TransitionTime;
                // The weight advances by deltaTime / m_TransitionTime each frame. With a
                // transitionTime of 0.5 at 60 fps each frame adds about 0.033, so the blend ends
                // after about 30 frames.
                if (m_TransitionWeight >= 1.0f)
                {
                    InTransition = false;
                    m_TransitionWeight = 1.0f;
                    // The last behaviour ends on the frame the weight reaches 1, but its transform
                    // is still read for this frame's blend.
                    this.EndUse(m_LastBehaviour);
                }
                // Position and rotation blend by the eased weight, while field of view blends
                // linearly by the raw weight.
                mainCameraTransform.localPosition = Vector3.Lerp(m_LastBehaviour.m_Transform.localPosition, m_CurrentBehaviour.m_Transform.localPosition, m_EaseTween.Evaluate(m_TransitionWeight));
                mainCameraTransform.localRotation = Quaternion.Lerp(m_LastBehaviour.m_Transform.localRotation, m_CurrentBehaviour.m_Transform.localRotation, m_EaseTween.Evaluate(m_TransitionWeight));
                mainCamera.fieldOfView = m_LastBehaviour.fieldOfView * (1 - m_TransitionWeight) + m_CurrentBehaviour.fieldOfView * m_TransitionWeight;
            }
            else
            {
                //transition dont care about these.
                this.DoShake(m_CurrentBehaviour);
                // DoShake has already added its offset to the current behaviour's transform, so
                // the copy below carries the shake.
                mainCameraTransform.localPosition = m_CurrentBehaviour.m_Transform.localPosition;
                mainCameraTransform.localRotation = m_CurrentBehaviour.m_Transform.localRotation;
                mainCamera.fieldOfView = m_CurrentBehaviour.fieldOfView;
            }
            // start has a value only on frames that began in a transition, including the final
            // one, where the weight of 1 yields exactly the target state.
            if (!start.HasValue)
            {
                target.Apply(HugoCurvedWorldController.get);
            }
            else
            {
                // If we have an start in range [0,1], then we're transitioning:
                CurvedWorldState.Lerp(start.Value, target, m_TransitionWeight).Apply(HugoCurvedWorldController.get);
            }
        }
    }

    /// <summary>
    /// An unknown name is logged and passed on as null, which the overload it calls ignores, so the
    /// current behaviour stays in place.
    /// </summary>
    public void BeginUse(string name, bool transition = true)
    {
        var behaviour = GetBehaviour(name);
        if (behaviour == null)
        {
            Debug.LogError("Unknown Camera Behaviour: " + name);
        }
        this.BeginUse(behaviour, transition);
    }

    /// <summary>
    /// Overwrites the time that BeginUse took from the behaviour's transitionTime; if the name is
    /// already current, only the time changes.
    /// </summary>
    public void BeginUse(string name, float lTransition)
    {
        var behaviour = GetBehaviour(name);
        if (behaviour == null)
        {
            Debug.LogError("Unknown Camera Behaviour: " + name);
        }
        this.BeginUse(behaviour, true);
        m_TransitionTime = lTransition;
    }

    /// <summary>
    /// If a transition is already under way, its outgoing behaviour ends immediately and the
    /// previously current behaviour becomes the new last. The new behaviour is updated once so its
    /// pose is valid for the first blended frame.
    /// </summary>
    public void BeginUse(CameraBehaviourBase lBehaviour, bool lTransition = true)
    {
        if (lBehaviour != null && lBehaviour != m_CurrentBehaviour)
        {
            if (InTransition && m_LastBehaviour != null)
            {
                m_LastBehaviour.EndUse();
            }
            lBehaviour.BeginUse();
            lBehaviour.InternalUpdate();
            m_LastBehaviour = m_CurrentBehaviour;
            m_CurrentBehaviour = lBehaviour;
            // There is no transition when one is not requested or when nothing was current; in
            // that case the old behaviour ends now.
            InTransition = lTransition && m_LastBehaviour != null;
            if (!InTransition && m_LastBehaviour != null)
            {
                this.EndUse(m_LastBehaviour);
            }
            m_TransitionTime = m_CurrentBehaviour.transitionTime;
            m_TransitionWeight = 0.0f;

            // A transitionTime of zero or less sets the weight to 1 but leaves InTransition true,
            // so the next LateUpdate ends the transition at once.
            if (!lTransition || m_LastBehaviour == null || m_CurrentBehaviour.transitionTime <= 0.0f)
            {
                m_TransitionWeight = 1.0f;
            }
        }
    }

    private void EndUse(CameraBehaviourBase behaviour)
    {
        behaviour.EndUse();
    }

    /// <summary>
    /// Returns null before Start builds the dictionary, or when the key is not found.
    /// </summary>
    public CameraBehaviourBase GetBehaviour(string name)
    {
        if (m_CameraBehaviours != null && m_CameraBehaviours.ContainsKey(name))
        {
            return this.m_CameraBehaviours[name];
        }
        return null;
    }

    /// <summary>
    /// After this call LateUpdate does nothing until BeginUse runs, and neither behaviour gets an
    /// EndUse call.
    /// </summary>
    public void ClearCameraBehaviour()
    {
        m_CurrentBehaviour = null;
        m_LastBehaviour = null;
    }

    /// <summary>
    /// A new request replaces a running shake only if it is at least as intense; otherwise the call
    /// is ignored, including its time.
    /// </summary>
    public void DoCamersShake(float lTime, float lIntensity)
    {
        if (m_UseShake == false || (m_UseShake == true && lIntensity >= m_ShakeIntensity))
        {
            m_UseShake = true;
            m_ShakeIntensity = lIntensity;
            m_ShakeTimer = lTime;
        }
    }

    public void StopShake()
    {
        m_UseShake = false;
    }

    /// <summary>
    /// The timer counts down by frame time, and each axis samples the curve at its own time, which
    /// grows by m_TimeAmplify and is never reset. In the last second the offset fades linearly, so
    /// 0.25 s left applies a quarter of it. The offset is added after InterpolateUpdateResults, so
    /// it is replaced on the next frame. The shake does not advance during transitions or while the
    /// behaviour disallows shake.
    /// </summary>
    private void DoShake(CameraBehaviourBase lCameraBehaviour)
    {
        if (m_UseShake == true && lCameraBehaviour.m_AllowShake == true)
        {
            m_ShakeTimer -= Time.deltaTime;

            if (m_ShakeTimer < 0)
            {
                m_ShakeTimer = 0;
                m_UseShake = false;
            }
            m_ShakeTime += Time.deltaTime * m_TimeAmplify;
            m_ShakePos.x = m_ShakeAmplify.x * m_Shake.Evaluate(m_ShakeTime.x);
            m_ShakePos.y = m_ShakeAmplify.y * m_Shake.Evaluate(m_ShakeTime.y);
            m_ShakePos.z = m_ShakeAmplify.z * m_Shake.Evaluate(m_ShakeTime.z);

            if (m_ShakeTimer < 1.0f)
            {
                lCameraBehaviour.m_Transform.localPosition += (m_ShakePos * m_ShakeTimer) * m_ShakeIntensity;
            }
            else
            {
                lCameraBehaviour.m_Transform.localPosition += m_ShakePos * m_ShakeIntensity;
            }
        }
    }
}
