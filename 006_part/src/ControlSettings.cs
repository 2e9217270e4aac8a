/*
 * Holds one serializable set of movement tuning values, such as lane-change curves and limits,
 * lean and jump amounts, audio clips and cast sizes, edited in the inspector so several sets can
 * cover different scenarios. LanvoRioBase keeps an array of these and reads its lane width through
 * m_CurrentControlSettings. The two methods turn lane-change progress into a lane-switch speed by
 * running it through m_SwitchLaneVelocityCurve and blending between a min and a max value.
 */
using UnityEngine;
using System;

///<summary>
/// Specification for moving settings
/// e.g. Character Controller sizes, Animation curves and Audio. 
/// Multiple settings for multiple scenarios e.g.(Standing still, jogging, running and sprinting.)
///</summary>
[System.Serializable]
public class ControlSettings
{
    public string m_ControlName = "";

    public AnimationCurve m_LaneChangeYRotationCurve;
    public AnimationCurve m_LaneChangeZRotationCurve;

    public AnimationCurve m_LaneChangePositionCurve;

    /// <summary>
    /// Shared by both speed methods below; its output is the blend factor, and Mathf.Lerp clamps
    /// values outside 0..1 to the min or max.
    /// </summary>
    public AnimationCurve m_SwitchLaneVelocityCurve;

    public float m_LeanAngleMax = 30;
    public float m_SwipeJumpForce = 30;

    [Header("~ Audio ~")]
    public AudioPoolClip m_AudioMove;
    public AudioPoolRandomClip m_AudioJump;
    public AudioPoolRandomClip m_AudioLand;
    public AudioPoolRandomClip m_AudioSlam;
    public AudioPoolClip m_AudioDuck;
    public AudioPoolClip m_AudioDoubleJump;
    public AudioPoolRandomClip m_AudioLaneSwap;

    [Header("~ Collision ~")]
    public float m_CC_Distance = 0.25f;

    [Header("~ Walking Cast ~")]
    public float m_WalkableSphereRadius = 0.28f;
    public float m_WalkableLenght = 0.01f;

    [Header("~ LaneChange ~")]
    public float m_LaneWidth = 3f;
    public float m_LaneChangeYRotationAirMax = 85;
    public float m_LaneChangeYRotationGroundMax = 85;
    public float m_LaneChangeZRotationAirMax = 25;
    public float m_LaneChangeZRotationGroundMax = 25;
    public float m_LaneChangeRadius = 0.3f;
    public float m_LaneChangeLength = 3f;

    public float m_LaneChangeSize = 0.35f;

    public Vector3 m_LaneChangePosition = new Vector3(0, 0.75f, 0.5f);

    public float m_SwitchLaneSpeedGroundMin = 0.3f;
    public float m_SwitchLaneSpeedGroundMax = 0.2f;

    public float m_SwitchLaneSpeedAirMin = 0.2f;
    public float m_SwitchLaneSpeedAirMax = 0.125f;

    public float SwitchLaneSpeedAir(float lProgress)
    {
        // Example: a curve value of 0.5 gives 0.2 + (0.125 - 0.2) * 0.5 = 0.1625; a value of 0
        // gives the min 0.2 and a value of 1 gives the max 0.125.
        return Mathf.Lerp(m_SwitchLaneSpeedAirMin, m_SwitchLaneSpeedAirMax, m_SwitchLaneVelocityCurve.Evaluate(lProgress));
    }

    public float SwitchLaneSpeedGround(float lProgress)
    {
        // Same blend with the ground pair: a curve value of 0.5 gives 0.3 + (0.2 - 0.3) * 0.5 =
        // 0.25.
        return Mathf.Lerp(m_SwitchLaneSpeedGroundMin, m_SwitchLaneSpeedGroundMax, m_SwitchLaneVelocityCurve.Evaluate(lProgress));
    }
}//End Class:ControlSettings
