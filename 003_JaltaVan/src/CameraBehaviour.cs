/*
 * Blends the track's live curved-world bend with this behaviour's own bend values, so a camera
 * behaviour can pull the world curvature toward its own settings while it is active.
 */
using UnityEngine;
using UnityEngine.Events;
using FullInspector;
using VacuumShaders.CurvedWorld;

public class CameraBehaviour : CameraBehaviourBase
{
    [HeaderAttribute("~ Curved World ~")]
    [TooltipAttribute("How much to blend this CameraBehaviour with the track curve")]
    [RangeAttribute(0f, 1f)]
    public float cameraBehaviourCurveStrength;

    [UnityEngine.Serialization.FormerlySerializedAs("XAxisBendMax")]
    public float curveX;
    public float curveOffsetX;

    [UnityEngine.Serialization.FormerlySerializedAs("YAxisBendMax")]
    public float curveY;
    public float curveOffsetY;

    /// <summary>
    /// Reads the current bend of both planes from the animator and lerps each field toward this
    /// behaviour's value by cameraBehaviourCurveStrength. For example, a track bend of 2, a curveX
    /// of 6 and a strength of 0.25 give 3. At strength 0 the track curve passes through unchanged.
    /// </summary>
    public virtual CameraController.CurvedWorldState GetCurvedWorldState(TrackCurveAnimator lTrackCurveAnimator)
    {
        var xBend = lTrackCurveAnimator.GetBendState(TrackCurveAnimator.BendPlane.xz);
        var yBend = lTrackCurveAnimator.GetBendState(TrackCurveAnimator.BendPlane.yz);
        var lBehaviourState = new CameraController.CurvedWorldState
        {
            _V_CW_X_Bend_Size_GLOBAL = Mathf.Lerp(xBend.bend, curveX, cameraBehaviourCurveStrength),
            _V_CW_Y_Bend_Size_GLOBAL = Mathf.Lerp(yBend.bend, curveY, cameraBehaviourCurveStrength),
            _V_CW_X_Camera_Bend_Offset_GLOBAL = Mathf.Lerp(xBend.zOffset, curveOffsetX, cameraBehaviourCurveStrength),
            _V_CW_Y_Camera_Bend_Offset_GLOBAL = Mathf.Lerp(yBend.zOffset, curveOffsetY, cameraBehaviourCurveStrength)
        };
        return lBehaviourState;
    }
}
