/*
 * Follow camera that lifts the camera along an arc curve scaled by the jump height while a
 * CoinJump pickup is active.
 */
using UnityEngine;
using FullInspector;

public class CameraBehaviourCoinJump : CameraBehaviourFollow
{
    public AnimationCurve m_CoinJumpCameraArc;

    public override void InternalUpdate()
    {
        base.InternalUpdate();

        PickupManager.PickupHandler pickupHandler = SingletonMonoBehaviour<PickupManager>.Instance.GetActivePickupHandler(ePickups.CoinJump);
        // With no active handler the arc is sampled at its end, 1.0; otherwise progress rises from
        // 0 to 1 as TimeLeft falls.
        float percentDone = 1.0f;
        if (pickupHandler != null)
        {
            percentDone = (pickupHandler.Duration - pickupHandler.TimeLeft) / pickupHandler.Duration;
        }       
        m_Position.y = height + m_CoinJumpCameraArc.Evaluate(percentDone) * SingletonMonoBehaviour<HugoController>.Instance.m_CoinJumpHeight;
    }
}
