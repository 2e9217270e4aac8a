/*
 * Chase camera that places itself behind the lane position and turns and slides sideways as the
 * lane position moves off centre. It also sets the cull controller's pre-cull field of view, using
 * a wider value for exterior lanes. Results go into the base position and rotation fields for the
 * controller to read.
 */
using UnityEngine;
using FullInspector;

public class CameraBehaviourFollow : CameraBehaviour
{
    [HeaderAttribute("~ Follow ~")]
    public float height = 1f;
    public float distance = 3f;
    [RangeAttribute(-180, 180)]
    public float pitch = 0f;

    [RangeAttribute(-180, 180)]
    public float m_YRoataionOffset = 0f;
    [RangeAttribute(-10, 10)]
    public float m_FocusOffset = 0f;

    public float m_PreCullFOV_Normal = 70f;
    [TooltipAttribute("Only applied when Hugo is in exterior lanes")]
    [UnityEngine.Serialization.FormerlySerializedAs("m_PreCullFOV")]
    public float m_PreCullFOV_ExteriorLane = 80f;

    public bool m_StaticHeight = false;

    public AnimationCurve m_LaneRotationCurve;
    public float m_LaneRotation = 0f;
    public AnimationCurve m_LaneDistanceCurve;


    /// <summary>
    /// Scratch vectors reused on every update instead of being allocated per frame.
    /// </summary>
    Vector3 m_tVector3 = Vector3.zero;
    Vector3 m_tDelta = Vector3.zero;
    Vector3 m_tLaneOrientation = Vector3.zero;

    public override void InternalUpdate()
    {
        base.InternalUpdate();
       
        m_tLaneOrientation = SingletonMonoBehaviour<HugoController>.Instance.InterpolatedLaneOrientation.eulerAngles;
        // m_tDelta is the unit forward direction of the lane orientation with the yaw offset added
        // and roll dropped; it is scaled by distance further down to pull the camera back.
        m_tDelta = Quaternion.Euler(m_tLaneOrientation.x, m_tLaneOrientation.y + m_YRoataionOffset, 0) * Vector3.forward;

        float laneOffset = SingletonMonoBehaviour<HugoController>.Instance.LaneOffset;

        // lanePosition is the sideways position measured from the lane offset; beyond ±3.5 it
        // counts as an exterior lane.
        float lanePosition = SingletonMonoBehaviour<HugoController>.Instance.CameraHeight.x - laneOffset;

        if (lanePosition < -3.5f || lanePosition > 3.5f)
        {
            SingletonMonoBehaviour<CameraCullController>.Instance.EnableOverdraw = true;
            SingletonMonoBehaviour<CameraCullController>.Instance.PreCullFOV = m_PreCullFOV_ExteriorLane;
        }
        else
        {
            SingletonMonoBehaviour<CameraCullController>.Instance.EnableOverdraw = true;
            SingletonMonoBehaviour<CameraCullController>.Instance.PreCullFOV = m_PreCullFOV_Normal;
        } 
        // The curve is sampled at |lanePosition| and negated on the left side, so -2 gives the
        // negative of the rotation at 2 and both sides mirror each other.
        if (lanePosition < 0)
        {
            m_tVector3.y = m_YRoataionOffset + -m_LaneRotationCurve.Evaluate(Mathf.Abs(lanePosition)) * m_LaneRotation;
        }
        else
        {
            m_tVector3.y = m_YRoataionOffset + m_LaneRotationCurve.Evaluate(lanePosition) * m_LaneRotation;
        }
        // This cancels the lane's own pitch and then applies the configured pitch.
        m_tVector3.x = -m_tLaneOrientation.x + pitch;
        m_tVector3.z = 0; 
        m_Rotation.eulerAngles = m_tVector3;
        // m_tVector3 is cleared here and reused as the position offset, starting with the height
        // above the lane.
        m_tVector3 = Vector3.zero;
        m_tVector3.y = height;
        
        if (!m_StaticHeight)
        {
            m_tVector3 += SingletonMonoBehaviour<HugoController>.Instance.CameraHeight;
            if (lanePosition < 0)
            {
                // The lateral position comes from the distance curve, mirrored for the left side,
                // and overwrites the CameraHeight x added just above.
                m_tVector3.x = -m_LaneDistanceCurve.Evaluate(Mathf.Abs(lanePosition));
            }
            else
            {
                m_tVector3.x = m_LaneDistanceCurve.Evaluate(lanePosition);
            }
            m_tVector3.x += laneOffset;
            // Pulls back along the lane forward by distance times the controller's AspectScale;
            // after Start that scale is 1.5, so a distance of 3 gives 4.5. It then moves forward
            // by m_FocusOffset along the lane direction without the yaw offset.
            m_Position = m_tVector3 - m_tDelta * (distance * m_Controller.AspectScale);
            m_Position += (Quaternion.Euler(m_tLaneOrientation.x, m_tLaneOrientation.y, 0) * (Vector3.forward * m_FocusOffset));
        }
        else
        {
            // Static height places the camera relative to the interpolated lane position and
            // ignores the lane curves and the focus offset.
            m_Position = SingletonMonoBehaviour<HugoController>.Instance.InterpolatedLanePosition + m_tVector3 - m_tDelta * (distance * m_Controller.AspectScale);
        }
    }

    public override void Reset()
    {
        base.Reset();
        if (this.m_Controller != null)
        {
            if (this.m_Controller.focusTransform)
            {
                // Only when the controller has a focus transform is the rotation seeded from it,
                // with pitch applied.
                m_Rotation = this.m_Controller.focusTransform.localRotation * Quaternion.Euler(pitch, 0, 0);
                m_Position = Vector3.zero;
            }
        }
    }

    public override void BeginUse()
    {
        base.BeginUse();
    }

    public override void EndUse()
    {
        base.EndUse();
        // Overdraw is switched off on leaving, because InternalUpdate turns it on every frame.
        SingletonMonoBehaviour<CameraCullController>.Instance.EnableOverdraw = false;
       
    }

}
